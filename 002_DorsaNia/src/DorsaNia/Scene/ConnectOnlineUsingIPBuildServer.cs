/*
 * Shows the screen for hosting an online match on a typed port. Each update, OnUpdated greys out
 * or enables the start button, pumps P2P.Update and advances a three-state connection machine.
 * When a peer connects, ToNext fades to black and switches scenes, and the port and delay are
 * saved. The buttons stay disabled until the opening fade finishes, and SetButtonEnabled is the
 * one switch for all of them. PortActor edits the port through the shared InputMethod and keeps it
 * to at most five half-width digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using umw;

namespace DorsaNia.Scene
{
    class ConnectOnlineUsingIPBuildServer : Scene2D
    {
		#region PortActor

		/// <summary>
		/// Text box for the port number; it reads and writes the shared InputMethod.Text and
		/// mirrors accepted edits into its own Text.
		/// </summary>
		class PortActor : Actor2DInputMethod
		{
			/// <summary>
			/// Shift_JIS encoder used only by isZenkaku to tell double-byte characters from
			/// single-byte ones.
			/// </summary>
			static System.Text.Encoding sjisEnc = System.Text.Encoding.GetEncoding("Shift_JIS");

			Texture texture;
			/// <summary>
			/// Clipboard text cached by OnUpdateSync so OnUpdate can paste without touching the
			/// clipboard itself.
			/// </summary>
			string clipboard = "";


			public PortActor()
			{
				TextBoxSize = new Point2D(140, 14);
				TextMergin = 1;
				Font = CommonResource.Font;

				TextBoxBackgroundColor = new Color(0f, 0f, 0f, 0f);
				ComposingColor.A = 0.7f;
				ComposingSelectedColor.A = 0.7f;
				CandidateColor.A = 0.7f;
				CandidateSelectedColor.A = 0.7f;

				DrawingPriority = 2;
				DoAlwaysShowsCursor = false;

				InputMethod.Text = "";
				// The box starts with input switched off.
				InputMethod.Enable = false;
			}

			public override void OnFirstSync()
			{
				texture = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/messageboxSmall.png");
			}

			public override void OnUpdateSync()
			{
				base.OnUpdateSync();
				// The clipboard is read here on every sync step, not in OnUpdate, and the cached
				// copy is used on the next Ctrl+V.
				clipboard = System.Windows.Forms.Clipboard.GetText();
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				// Edits are filtered only while no IME composition or candidate list is open, so
				// half-typed text is never rewritten.
				if (!InputMethod.IsComposing && !InputMethod.IsOpenedCandidate())
				{
					string buf = InputMethod.Text;
					bool changed = false;
					// Ctrl must be held (Pushed) while V is Clicked; an empty clipboard adds
					// nothing.
					if (Keyborad.GetState(KeyCode.LControl) == KeyState.Pushed || Keyborad.GetState(KeyCode.RControl) == KeyState.Pushed)
					{
						if (Keyborad.GetState(KeyCode.V) == KeyState.Clicked && clipboard != "")
						{
							buf += clipboard;
							changed = true;
						}
					}
					int val = 0;
					// Filtering runs only when the text does not parse as an int; for example,
					// "12a3" fails, the loop drops 'a' and leaves "123".
					if (!int.TryParse(buf, out val))
					{
						for (int i = 0; i < buf.Length; )
						{
							// char.IsDigit also accepts full-width digits, so isZenkaku removes
							// them as well; i advances only when a character is kept, because
							// Remove shifts the next one into index i.
							if (char.IsDigit(buf[i]) && isZenkaku(buf[i].ToString()) == false)
							{
								++i;
								continue;
							}
							buf = buf.Remove(i, 1);
						}
						// Set even when nothing was removed, such as for an empty string, so the
						// text is always written back after a failed parse.
						changed = true;
					}

					// Caps the text at five characters; a pasted "123456789" parses, skips the
					// filter and becomes "12345".
					if (buf.Length > 5)
					{
						buf = buf.Substring(0, 5);
						changed = true;
					}

					if (changed)
					{
						// Both copies are updated so the IME buffer and the displayed text stay
						// the same.
						InputMethod.Text = buf;
						Text = buf;
					}
				}
			}

			protected override void DrawActor()
			{
				// The hint sits 40 px below the box, and the frame texture is drawn at (-17, -8)
				// behind the text box that base.DrawActor draws.
				DrawText(new Vector2D(0f, 40f), Vector2D.Zero, CenterPosition.Left, "Ctrl+Vでコピーした文字列を貼り付けることが出来ます。", CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
				// The texture is null until OnFirstSync has run.
				if (texture != null)
				{
					DrawRectangle(new Vector2D(-17f, -8f), Vector2D.Zero, CenterPosition.Left, 0f, new Vector2D(1f, 1f), new umw.RectF(0f, 0f, (float)texture.Size.X, (float)texture.Size.Y), texture, new Color[]
						{
							Color.White,
							Color.White,
							Color.White,
							Color.White
						}, AlphaBlend.LogicalButNotMinus, DrawingPriority);
				}
				base.DrawActor();
			}

			public override void OnDestruct()
			{
				InputMethod.Enable = false;
			}

			/// <summary>
			/// True when the Shift_JIS byte count is twice the character count, that is, when every
			/// character takes two bytes; "１" gives 2 bytes for 1 char and is true, while "1" is
			/// false.
			/// </summary>
			public static bool isZenkaku(String str)
			{
				int num = sjisEnc.GetByteCount(str);
				return num == str.Length * 2;
			}
		}

		#endregion

		/// <summary>
		/// Connection phase that OnUpdated tracks from P2P's status queries.
		/// </summary>
		enum TaskState
		{
			Disconnect,
			Connecting,
			Connected,
		}

		TaskState m_state;

        /// <summary>
        /// Status message drawn at the bottom of the screen; it is set when the server fails to
        /// start.
        /// </summary>
        string state = string.Empty;

        /// <summary>
        /// Arrow textures are static but reloaded on each OnFirstSync; allows passes them to the
        /// delay selector in left, left-selected, right, right-selected order.
        /// </summary>
        static Texture lallow;
        static Texture lallowSelected;
        static Texture rallow;
        static Texture rallowSelected;

        List<Texture> allows = new List<Texture>();

        Texture background;
        Texture background2;
        Texture start;
        Texture startOver;
        Texture cancel;
        Texture cancelOver;

		/// <summary>
		/// Full-screen black overlay at priority 255; it fades out on entry and fades in again in
		/// ToNext.
		/// </summary>
		Actor2DSprite fadeA;

        PortActor portA;
        NumericLRTextActor delayA;
        ButtonActor startA;

        /// <summary>
        /// Mirrors the last SetButtonEnabled value; OnUpdated needs it to decide the start button's
        /// state every frame.
        /// </summary>
        bool buttonEnable;

        /// <summary>
        /// Leaves the scene after a black fade. When connectOnline is true it also locks the
        /// buttons and fades the music. The fade callback checks P2P.IsConnected again, so a link
        /// lost during the fade leads to ConnectOnlineUsingIP(false) rather than GameSelectOnline.
        /// </summary>
        void ToNext(bool connectOnline)
        {
            // Read by OnVanish to decide whether to stop the stream sound.
            isNextScnGameSelect = connectOnline;

            if (connectOnline)
            {
                SetButtonEnabled(false);
                ResourceSound.GetStreamSound("SelectAny").FadeOut(2f);
            }

            fadeA.AddMover(Actor2DMover.EaseAlphaTo(1f, EasingStart.Slow, EasingEnd.Slow), 0, 30, delegate(Actor2D a)
            {
                BeVanished();

                if (connectOnline && P2P.IsConnected())
                {
					Core.AddScene(new GameSelectOnline());
                }
                else
                {
                    Core.AddScene(new ConnectOnlineUsingIP(false));
                }
            });
        }

        void SetButtonEnabled(bool value)
        {
            buttonEnable = value;
            // Applies to every ButtonActor among AllActors, including cancel and start.
            foreach (var a in AllActors.Where(act => act is ButtonActor).Select(act => act as ButtonActor))
            {
                a.Enabled = value;
            }
        }

        public override void OnFirstSync()
        {
            background = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/background.png");
            background2 = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/backgroundBuildServer.png");
            start = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/start.png");
            startOver = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/startOver.png");
            cancel = GraphicsManager.CreateTexture("System/return.png");
            cancelOver = GraphicsManager.CreateTexture("System/returnOver.png");

            lallow = GraphicsManager.CreateTexture("System/select_left.png");
            lallowSelected = GraphicsManager.CreateTexture("System/select_left_selected.png");
            rallow = GraphicsManager.CreateTexture("System/select_right.png");
            rallowSelected = GraphicsManager.CreateTexture("System/select_right_selected.png");

            allows.Add(lallow);
            allows.Add(lallowSelected);
            allows.Add(rallow);
            allows.Add(rallowSelected);

            var A = new Actor2DSprite();
            A.Texture = background;
            A.CenterPosition = CenterPosition.Upper_Left;
            AddActor(A);

            var B = new Actor2DSprite();
            B.Texture = background2;
            B.CenterPosition = CenterPosition.Upper_Left;
            AddActor(B);

			fadeA = new Actor2DSprite();
			fadeA.Src = new umw.RectF(0f, 0f, 800f, 600f);
			fadeA.CenterPosition = CenterPosition.Upper_Left;
			fadeA.Color = Color.Black;
			fadeA.DrawingPriority = 255;
			// When the opening fade ends the buttons become usable; until then the
			// SetButtonEnabled(false) at the end of this method keeps them off.
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0f, EasingStart.Slow, EasingEnd.Slow), 0, 30, delegate(Actor2D a)
			{
				SetButtonEnabled(true);
			});
			AddActor(fadeA);

            var cancelA = new ButtonActor(cancel, cancelOver);
            cancelA.Position = new Vector2D(700f, 550f);
            cancelA.MouseDown += () =>
            {
                // Cancelling drops any pending server and returns through ToNext(false) to the
                // ConnectOnlineUsingIP scene.
                SetButtonEnabled(false);
                P2P.Disconnect();
                ToNext(false);
            };
            AddActor(cancelA);

            portA = new PortActor();
            portA.Position = new Vector2D(100f, 150f);
            AddActor(portA);

            List<string> elements = new List<string>();
            elements.Add("1");
            elements.Add("2");
            elements.Add("3");
            elements.Add("4");
            elements.Add("5");

            // The delay selector picks an index into elements, so the delay value is m_NowValue +
            // 1.
            delayA = new NumericLRTextActor(2, 0, new Vector2D(80f, 370f), 100, elements, allows);
            delayA.DoButtonShow(20);
            delayA.m_NowValue = 2;
            delayA.Regist(this);

            // Saved settings replace the defaults; a saved Delay of 3 gives index 2, which shows
            // "3".
            SaveConfig.Load();
            portA.Text = SaveConfig.Port.ToString();
            // The shared InputMethod gets the same text, so PortActor's next edit starts from the
            // saved port.
            InputMethod.Text = SaveConfig.Port.ToString();
            delayA.m_NowValue = SaveConfig.Delay - 1;

            startA = new ButtonActor(start, startOver);
            startA.Position = new Vector2D(400f, 500f);
            startA.MouseDown += () =>
            {
                // Parse is reached only when the button is enabled, and OnUpdated enables it only
                // when the text parses.
                int port = int.Parse(portA.Text);
                // The delay is passed as index + 1. When starting fails, the message is shown and
                // the buttons stay usable for another try.
                if (!P2P.ConnectAsServer(port, 2, delayA.m_NowValue+1, 0))
                {
                    state = "サーバーの起動に失敗しました。指定したポート番号が使用できない可能性があります。";
                    return;
                }
                SetButtonEnabled(false);
                // After a successful start only cancel stays active, so the wait for a client can
                // be aborted.
                cancelA.Enabled = true;
            };
            AddActor(startA);

			AddActor(new CursorActor());

            SetButtonEnabled(false);

            // Resets the game-selection model to online mode before the next scene uses it.
            GameSelectModel.Reset(GameMode.Online);
        }

        public override void OnUpdated()
        {
            int val = 0;

            // Runs every frame, so the start button follows edits to the port text.
            if (buttonEnable && int.TryParse(portA.Text,out val))
            {
                startA.Enabled = true;
                startA.Color = Color.White;
            }
            else
            {
                startA.Enabled = false;
                startA.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            }
            // P2P is pumped once per update before its state is polled.
            P2P.Update(P2P.BufferType.None, null, 0);
            if (m_state == TaskState.Disconnect)
            {
                if (P2P.IsConnecting())
                {
                    Console.WriteLine("Network : Disconnect : 接続開始");
                    m_state = TaskState.Connecting;
                }
                else if (P2P.IsConnected())
                {
                    // A connection seen while still in Disconnect goes straight to the next scene;
                    // only the Connecting path below saves the settings.
                    ToNext(true);
                    Console.WriteLine("Network : Disconnect : 接続完了");
                    m_state = TaskState.Connected;
                }
            }
            else if (m_state == TaskState.Connecting)
            {

                // A drop while connecting re-enables the buttons and clears the session so another
                // start can be tried.
                if (P2P.IsDisconnect())
                {
                    Console.WriteLine("Network : Connecting : 接続失敗");
                    SetButtonEnabled(true);
                    P2P.Disconnect();
                    m_state = TaskState.Disconnect;
                }
                else if (P2P.IsConnected())
                {
                    ToNext(true);
                    Console.WriteLine("Network : Connecting : 接続完了");
                    m_state = TaskState.Connected;

					// Port and delay are saved only after a connection succeeds.
					SaveConfig.Port = int.Parse(portA.Text);
					SaveConfig.Delay = delayA.m_NowValue+1;
					SaveConfig.Save();
                }
            }
            else if (m_state == TaskState.Connected)
            {
                // A drop after connecting returns to Disconnect; ToNext's fade callback falls back
                // to ConnectOnlineUsingIP if the link is gone by then.
                if (P2P.IsDisconnect())
                {
                    P2P.Disconnect();
                    SetButtonEnabled(true);
                    Console.WriteLine("Network : Connected : 切断されました。");
                    m_state = TaskState.Disconnect;
                }
            }
        }

        public override void OnVanish()
        {
            // The music is stopped only when ToNext(true) was called for this scene.
            if (isNextScnGameSelect)
            {
                ResourceSound.GetStreamSound("SelectAny").Stop();
            }
        }

        public override void OnDraw()
        {
            int val = 0;

            // Shows the invalid-port warning whenever the text does not parse, for example when it
            // is empty.
            if (!int.TryParse(portA.Text, out val))
            {
                DrawText(new Vector2D(100f, 540f), Vector2D.Zero, CenterPosition.Upper_Left, "無効なポート番号です。", CommonResource.Font.FontSize, Color.Red, CommonResource.Font, 2);
            }

            DrawText(new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y - 30f), Vector2D.Zero, CenterPosition.Center, state, CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);


        }

        bool isNextScnGameSelect;
    }

}
