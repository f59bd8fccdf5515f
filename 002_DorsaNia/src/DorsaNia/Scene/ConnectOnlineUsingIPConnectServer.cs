/*
 * Shows the screen for joining a hosted match by typing "address:port". IPAddressPortActor splits
 * that text into Address and Port every update. The start button is enabled only when buttons are
 * on, the address is non-empty and the port is in range. Pressing start calls P2P.ConnectAsClient,
 * and OnUpdated then polls P2P through a Disconnect/Connecting/Connected machine, with a counter
 * that gives up after 60 updates. A successful connection saves the address and port and hands off
 * through ToNext, which fades to black and picks the next scene.
 */
using System;
using System.Linq;
using System.Text;
using umw;

namespace DorsaNia.Scene
{
    class ConnectOnlineUsingIPConnectServer : Scene2D
    {
		#region IPAddressPortActor

		/// <summary>
		/// Text box for "address:port"; it edits through the shared InputMethod like the port box
		/// but has no digit filter.
		/// </summary>
		class IPAddressPortActor : Actor2DInputMethod
		{
			static System.Text.Encoding sjisEnc = System.Text.Encoding.GetEncoding("Shift_JIS");

			Texture texture;
			string clipboard = "";

			/// <summary>
			/// Derived from Text on every update; never edited directly.
			/// </summary>
			string address = "";
			/// <summary>
			/// -1 means that no valid port could be read.
			/// </summary>
			int port = -1;

			public IPAddressPortActor()
			{
				TextBoxSize = new Point2D(520, 14);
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
				InputMethod.Enable = false;
			}

			public string Address { get { return address; } }
			public int Port { get { return port; } }
			/// <summary>
			/// Accepts 0 through 65535; the -1 marker and anything from 65536 up are invalid.
			/// </summary>
			public bool IsValidPort { get { return 65536 > port && port >= 0; } }

			public override void OnFirstSync()
			{
				texture = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/messagebox.png");
			}

			public override void OnUpdateSync()
			{
				base.OnUpdateSync();
				clipboard = System.Windows.Forms.Clipboard.GetText();
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				if (!InputMethod.IsComposing && !InputMethod.IsOpenedCandidate())
				{
					string buf = InputMethod.Text;
					bool changed = false;
					// Ctrl+V appends the cached clipboard text; it is skipped while the IME is
					// composing or showing candidates.
					if (Keyborad.GetState(KeyCode.LControl) == KeyState.Pushed || Keyborad.GetState(KeyCode.RControl) == KeyState.Pushed)
					{
						if (Keyborad.GetState(KeyCode.V) == KeyState.Clicked && clipboard != "")
						{
							buf += clipboard;
							changed = true;
						}
					}

					// The text is capped at 40 characters, the limit for pasted input.
					if (buf.Length > 40)
					{
						buf = buf.Substring(0, 40);
						changed = true;
					}

					if (changed)
					{
						InputMethod.Text = buf;
						Text = buf;
					}
				}

				// Parsing runs on every update, even while composing, so Address and Port always
				// follow the text shown.
				var slices = Text.Split(':');

				if (slices.Length != 2)
				{
					address = Text;
					port = -1;
					return;
				}


				address = slices[0];

				// A missing or non-numeric port, as in "host:", sets -1.
				if (!int.TryParse(slices[1], out port))
				{
					port = -1;
				}

			}

			protected override void DrawActor()
			{
				DrawText(new Vector2D(0f, 40f), Vector2D.Zero, CenterPosition.Left, "Ctrl+Vでコピーした文字列を貼り付けることが出来ます。", CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
				// The parsed address and port are echoed below the box so the user can check the
				// split before connecting.
				DrawText(new Vector2D(0f, 80f), Vector2D.Zero, CenterPosition.Left, "入力されているアドレス：" + Address, CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
				if (IsValidPort)
				{
					DrawText(new Vector2D(0f,100f), Vector2D.Zero, CenterPosition.Left, "入力されているポート　：" + port.ToString(), CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
				}
				else
				{
					DrawText(new Vector2D(0f, 100f), Vector2D.Zero, CenterPosition.Left, "入力されているポート　：" + "無効なポートです。", CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
				}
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
			/// True when every character of str takes two bytes in Shift_JIS.
			/// </summary>
			public static bool isZenkaku(String str)
			{
				int num = sjisEnc.GetByteCount(str);
				return num == str.Length * 2;
			}
		}

		#endregion

		enum TaskState
		{
			Disconnect,
			Connecting,
			Connected,
		}

		TaskState m_state;

        /// <summary>
        /// Status message at the bottom; set to a connecting notice and to a failure notice.
        /// </summary>
        string state = string.Empty;

        Texture background;
        Texture background2;



        Texture start;
        Texture startOver;
        Texture cancel;
        Texture cancelOver;

		Actor2DSprite fadeA;

        IPAddressPortActor ipAddressA;
        ButtonActor startA;

        bool buttonEnable;
        /// <summary>
        /// Counts updates after start is pressed. It is not reset on entering Connecting, so the
        /// 60-update limit covers both phases together.
        /// </summary>
        int connectingTime;
        /// <summary>
        /// True between pressing start and success or timeout; it lets the Disconnect state count
        /// time before P2P reports that it is connecting.
        /// </summary>
        bool pushingStart;

        /// <summary>
        /// Same handoff as in the server scene: a black fade, then GameSelectOnline only if P2P is
        /// still connected, otherwise ConnectOnlineUsingIP(false).
        /// </summary>
        void ToNext(bool connectOnline)
        {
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

        /// <summary>
        /// Besides toggling every ButtonActor, this re-applies the start-button rule and turns text
        /// input off when buttons are off. It reads ipAddressA and startA, so it must not run
        /// before both are assigned.
        /// </summary>
        void SetButtonEnabled(bool value)
        {
            buttonEnable = value;
            foreach (var a in AllActors.Where(act => act is ButtonActor).Select(act => act as ButtonActor))
            {
                a.Enabled = value;
            }

            if (buttonEnable && ipAddressA.Address != string.Empty && ipAddressA.IsValidPort)
            {
                startA.Enabled = true;
                startA.Color = Color.White;
            }
            else
            {
                startA.Enabled = false;
                startA.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            }

            if (!buttonEnable)
            {
                InputMethod.Enable = false;
            }
        }

        public override void OnFirstSync()
        {
            background = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/background.png");
            background2 = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/backgroundConnectServer.png");
            start = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/start.png");
            startOver = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/startOver.png");
            cancel = GraphicsManager.CreateTexture("System/return.png");
            cancelOver = GraphicsManager.CreateTexture("System/returnOver.png");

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
			// Buttons become usable only after the opening fade.
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0f, EasingStart.Slow, EasingEnd.Slow), 0, 30, delegate(Actor2D a)
			{
				SetButtonEnabled(true);
			});
			AddActor(fadeA);

            var cancelA = new ButtonActor(cancel, cancelOver);
            cancelA.Position = new Vector2D(700f, 550f);
            cancelA.MouseDown += () =>
            {
                SetButtonEnabled(false);
                P2P.Disconnect();
                ToNext(false);
            };
            AddActor(cancelA);


            // The config is loaded before the text box is filled from ServerAddress and
            // ServerPort.
            SaveConfig.Load();
            ipAddressA = new IPAddressPortActor();
            ipAddressA.Position = new Vector2D(100f, 150f);
            AddActor(ipAddressA);
            
            ipAddressA.Text = SaveConfig.ServerAddress+":"+ SaveConfig.ServerPort.ToString();
            // The shared InputMethod gets the same text, so the first edit continues from the
            // saved value.
            InputMethod.Text = ipAddressA.Text;


            startA = new ButtonActor(start, startOver);
            startA.Position = new Vector2D(400f, 500f);
            startA.MouseDown += () =>
            {
                pushingStart = true;
                SetButtonEnabled(false);
                // The return value is not checked here; OnUpdated's state polling and timeout
                // decide the outcome.
                P2P.ConnectAsClient(ipAddressA.Address, ipAddressA.Port, 0);
            };
            AddActor(startA);

			AddActor(new CursorActor());

            // Called after startA exists, which SetButtonEnabled requires.
            SetButtonEnabled(false);

            GameSelectModel.Reset(GameMode.Online);
        }

        
        public override void OnUpdated()
        {
            // Repeated each frame so the start button tracks edits to the address and port.
            if (buttonEnable && ipAddressA.Address != string.Empty && ipAddressA.IsValidPort)
            {
                startA.Enabled = true;
                startA.Color = Color.White;
            }
            else
            {
                startA.Enabled = false;
                startA.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            }

            if (!buttonEnable)
            {
                // Keeps text input off while the buttons are locked, for example during a
                // connection attempt.
                InputMethod.Enable = false;
            }

            P2P.Update(P2P.BufferType.None, null, 0);


            if (m_state == TaskState.Disconnect)
            {
                if (P2P.IsConnecting())
                {
                    Console.WriteLine("Network : Disconnect : 接続開始");
                    m_state = TaskState.Connecting;
                    state = "接続中...";
                }
                else if (P2P.IsConnected())
                {
                    ToNext(true);
                    Console.WriteLine("Network : Disconnect : 接続完了");
                    m_state = TaskState.Connected;
                }
                else if (pushingStart)
                {
                    connectingTime++;
                    if (connectingTime > 60 * 1)
                    {
                        P2P.Disconnect();
                        SetButtonEnabled(true);
                        pushingStart = false;
                        connectingTime = 0;
                        state = "接続に失敗しました。";
                    }
                }
            }
            else if (m_state == TaskState.Connecting)
            {

                if (P2P.IsDisconnect())
                {
                    Console.WriteLine("Network : Connecting : 接続失敗");
                    SetButtonEnabled(true);
                    pushingStart = false;
                    connectingTime = 0;
                    P2P.Disconnect();
                    m_state = TaskState.Disconnect;
                    state = "接続に失敗しました。";
                }
                else if (P2P.IsConnected())
                {
                    ToNext(true);
                    Console.WriteLine("Network : Connecting : 接続完了");
                    m_state = TaskState.Connected;

                    // The address and port are saved only after a connection succeeds.
                    SaveConfig.ServerAddress = ipAddressA.Address;
                    SaveConfig.ServerPort = ipAddressA.Port;
                    SaveConfig.Save();
                }

                // Timeout during Connecting disconnects but leaves m_state as is; m_state returns
                // to Disconnect, and the buttons come back on, only through the IsDisconnect
                // branch above.
                if (connectingTime > 60 * 1)
                {
                    P2P.Disconnect();
                    pushingStart = false;
                    connectingTime = 0;
                    state = "接続に失敗しました。";
                }
                connectingTime++;
            }
            else if (m_state == TaskState.Connected)
            {
                // A drop after connecting resets the attempt and shows the failure notice.
                if (P2P.IsDisconnect())
                {
                    P2P.Disconnect();
                    SetButtonEnabled(true);
                    pushingStart = false;
                    connectingTime = 0;
                    state = "接続に失敗しました。";
                    Console.WriteLine("Network : Connected : 切断されました。");
                    m_state = TaskState.Disconnect;
                }
            }
        }

        

        public override void OnVanish()
        {
            // The music is stopped only when ToNext(true) was called.
            if (isNextScnGameSelect)
            {
                ResourceSound.GetStreamSound("SelectAny").Stop();
            }
        }

        public override void OnDraw()
        {
            DrawText(new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y - 30f), Vector2D.Zero, CenterPosition.Center, state, CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
        }

        bool isNextScnGameSelect;
    }

}
