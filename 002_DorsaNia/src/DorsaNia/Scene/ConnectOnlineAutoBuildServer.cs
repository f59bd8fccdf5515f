/*
 * Runs the auto-matching lobby. The player types a port and picks an input delay from 1 to 5.
 * Either start button test-starts a P2P server, which decides whether this machine may host, and
 * then sets the match type. Every frame OnUpdated refreshes the start buttons, pumps P2P, and
 * drives either OnFirstFetch or OnAutoMatching; these share m_state and the on-screen status
 * string. OnAutoMatching asks the matching client for a host and either starts a server or
 * connects through TryConnect. A completed connection calls ToNext, which fades out and replaces
 * this scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using umw;

namespace DorsaNia.Scene
{
	class ConnectOnlineAutoBuildServer : Scene2D
	{
		/// <summary>
		/// Connection phase read by OnFirstFetch and OnAutoMatching. Each branch compares the live
		/// P2P status with it, so a transition is acted on once; for example, ToNext runs only on
		/// the step into Connected.
		/// </summary>
		private enum TaskState
		{
			Disconnect,
			Connecting,
			Connected,
		}
		private TaskState m_state;

		/// <summary>
		/// Port entry box. It keeps its text to at most five half-width digits, filtering whenever
		/// no IME composition or candidate list is open, and accepts Ctrl+V pastes from the system
		/// clipboard.
		/// </summary>
		private class PortActor : Actor2DInputMethod
		{
			private Texture texture;

			public PortActor()
			{
				TextBoxSize = new Point2D(140, 14);
				TextMergin = 1;
				Font = CommonResource.Font;
				TextBoxBackgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				ComposingColor.A = 0.7f;
				ComposingSelectedColor.A = 0.7f;
				CandidateColor.A = 0.7f;
				CandidateSelectedColor.A = 0.7f;
				DrawingPriority = 2;
				DoAlwaysShowsCursor = false;
				InputMethod.Text = "";
				// Starts with an empty, disabled IME; the scene afterwards writes the saved port
				// into the visible Text.
				InputMethod.Enable = false;
			}

			public override void OnFirstSync()
			{
				texture = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/messageboxSmall.png");
			}

			/// <summary>
			/// Clipboard text captured in OnUpdateSync and consumed in OnUpdate, so the paste check
			/// uses the value read during the sync pass.
			/// </summary>
			string clipboard = "";

			public override void OnUpdateSync()
			{
				base.OnUpdateSync();

				clipboard = System.Windows.Forms.Clipboard.GetText();
			}
			
			public override void OnUpdate()
			{
				base.OnUpdate();

				// Filtering runs only while the IME is idle, so half-composed input is not cut.
				if( !InputMethod.IsComposing && !InputMethod.IsOpenedCandidate() ){
					// 入力文字列
					string text = InputMethod.Text;

					// 文字列を整える
					bool shape = false;
					
					// CTRLを監視し ctrl+v=貼り付け
					if (Keyborad.GetState(KeyCode.LCTRL) == KeyState.Hold || Keyborad.GetState(KeyCode.RCTRL) == KeyState.Hold)
					{
						// Appends the clipboard only on the frame V is pushed while either Ctrl is
						// held; an empty clipboard is ignored.
						if (Keyborad.GetState(KeyCode.V) == KeyState.Push && clipboard != "")
						{
							text += clipboard;
							shape = true;
						}
					}

					{	// 数値 以外が書いてあったら削除
						int value = -1;
						// Text that already parses as an int is kept as is. Otherwise every
						// character that is not a half-width digit is removed, e.g. "12a３4"
						// becomes "124". The index advances only past a kept character, because
						// Remove shifts the next character into position i.
						if( !int.TryParse(text,out value) ){
							for (int i = 0; i < text.Length; )
							{
								if (char.IsDigit(text[i]))
								{
									if (!isZenkaku(text[i].ToString()))
									{
										i++;
										continue;
									}
								}

								text = text.Remove(i, 1);

							}
							shape = true;
						}
					}

					// 6文字以上を入力不可に
					if (text.Length > 5)
					{
						// Keeps the first five characters, e.g. "123456" becomes "12345".
						text = text.Substring(0, 5);
						shape = true;
					}

					// The IME buffer and the displayed Text are rewritten only when a paste,
					// filter or cut changed the text.
					if (shape)
					{
						InputMethod.Text = text;
						Text = text;
					}
				}
			}

			protected override void DrawActor()
			{
				// Draws the paste hint 40 units below the box, and the small frame texture once
				// OnFirstSync has loaded it, before the base class draws the box itself.
				DrawText( new Vector2D( 00, 40 ),Vector2D.Zero,CenterPosition.Center,"Ctrl+Vでコピーした文字列を貼り付けることが出来ます。",CommonResource.Font.FontSize,Color.White,CommonResource.Font,2, 1.0f, AlphaBlend.Trans);
				if (texture != null)
				{
					DrawRectangle(new Vector2D(-17, -8), Vector2D.Zero, CenterPosition.Center, 0.0f, new Vector2D(1.0f, 1.0f), new RectF(0, 0, texture.Size.X, texture.Size.Y), texture, new Color[]{Color.White,Color.White,Color.White,Color.White}, AlphaBlend.Trans, DrawingPriority);
				}
				base.DrawActor();
			}

			public override void OnDestruct()
			{
				// Turns the IME off when the box is destroyed so it does not stay enabled after
				// the scene leaves.
				InputMethod.Enable = false;
			}

			/// <summary>
			/// 文字列がすべて全角かどうかを取得する。
			/// </summary>
			/// <param name="str">調べる文字列。</param>
			/// <returns>すべて全角ならtrue。</returns>
			public static bool isZenkaku(string str)
			{
				// In Shift_JIS a full-width character takes two bytes and a half-width one takes
				// one. The byte count therefore equals twice the length only when every character
				// is full-width; e.g. "１" gives 2 bytes for length 1 (true), while "1" gives 1
				// byte (false).
				int byteCnt = sjisEnc.GetByteCount(str);

				//全角のみかどうかを判定
				if (byteCnt == str.Length * 2)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			private static System.Text.Encoding sjisEnc = System.Text.Encoding.GetEncoding("Shift_JIS");
		}

		private static Texture lallow;
		private static Texture lallowSelected;
		private static Texture rallow;
		private static Texture rallowSelected;
		/// <summary>
		/// Arrow textures handed to the delay selector in the order left, left selected, right,
		/// right selected.
		/// </summary>
		private List<Texture> allows = new List<Texture>();

		private Texture background;
		private Texture background2;
		private Texture start1v1;
		private Texture start1v1Over;
		private Texture startTeam;
		private Texture startTeamOver;
		private Texture cancel;
		private Texture cancelOver;

		private Actor2DSprite fadeA;
		private PortActor portA;
		private NumericLRTextActor delayA;
		private ButtonActor start1v1A;
		private ButtonActor startTeamA;

		/// <summary>
		/// Set by SetButtonEnabled. OnUpdated reads it each frame, so the start buttons stay off
		/// while it is false even if a valid port is typed.
		/// </summary>
		bool buttonEnable = false;
		/// <summary>
		/// Status message drawn centred near the bottom of the screen by OnDraw.
		/// </summary>
		string state = "";

		/// <summary>
		/// Recorded by ToNext; OnVanish stops the lobby music only when leaving toward online game
		/// select.
		/// </summary>
		bool isNextScnGameSelect = false;        

        // 接続中ｶｳﾝﾄ
        int connectingTime = 0;

        // CONNECT直後はIN側が切れてるみたい？
        int failRetryDelay = 0;

		/// <summary>
		/// ゲーム選択シーンへ
		/// </summary>
		void ToNext(bool connectOnline)
		{
			isNextScnGameSelect = connectOnline;

			// Only the online path locks the buttons and fades the music out, with argument 2.0;
			// the cancel handler has already disabled them itself.
			if (connectOnline)
			{
				SetButtonEnabled(false);
				ResourceSound.GetStreamSound("SelectAny").FadeOut(2.0f);
			}

			// Fades the black overlay to opaque over the mover's 0 to 30 range, then removes this
			// scene. The connection is checked again at that point, so a link lost during the fade
			// sends the player to ConnectOnlineUsingIP instead of GameSelectOnline.
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.None, EasingEnd.None), 0, 30, delegate(Actor2D a)
			{
				BeVanished();
				if (connectOnline)
				{
					if (P2P.IsConnected())
					{
						// 成功！次のシーンへ
                        Core.AddScene(new GameSelectOnline());
					}
					else
					{
						Core.AddScene(new ConnectOnlineUsingIP(false));
					}
				}
				else
				{
					Core.AddScene(new ConnectOnlineUsingIP(false));
				}
			});
		}

		private void SetButtonEnabled(bool value)
		{
			buttonEnable = value;
			// Applies to every ButtonActor in the scene, cancel included; OnUpdated then overrides
			// the two start buttons each frame.
			foreach (ButtonActor a in from act in AllActors where act is ButtonActor select act as ButtonActor)
			{
				a.Enabled = value;
			}
		}

		public override void OnFirstSync()
		{
            // Marks matching as a test auto-match and prepares the client before any button is
            // pressed; the start handlers repeat this with the chosen port.
            NetMatchingClient.Match.Instance.gameType = NetMatchingClient.Match.GameType.AUTOMATCH_TEST;
            NetMatchingClient.AutoMatching.Instance.setupAutoMatching();
            GameSelectModel.IsAutoMatching = true;

			// 画像
			background = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/background.png");
			background2 = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/backgroundBuildServerAutoMuching.png");
			start1v1 = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/start1v1.png");
			start1v1Over = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/start1v1Over.png");
			startTeam = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/startTeam.png");
			startTeamOver = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/startTeamOver.png");
			cancel = GraphicsManager.CreateTexture("System/return.png");
			cancelOver = GraphicsManager.CreateTexture("System/returnOver.png");
			// カーソル
			lallow = GraphicsManager.CreateTexture("System/select_left.png");
			lallowSelected = GraphicsManager.CreateTexture("System/select_left_selected.png");
			rallow = GraphicsManager.CreateTexture("System/select_right.png");
			rallowSelected = GraphicsManager.CreateTexture("System/select_right_selected.png");
			allows.Add(lallow); allows.Add(lallowSelected); allows.Add(rallow); allows.Add(rallowSelected);

			// 背景
			var bg = new Actor2DSprite();
			bg.Texture = background;
			bg.CenterPosition = CenterPosition.UpperLeft;
			AddActor(bg);

			var bg2 = new Actor2DSprite();
			bg2.Texture = background2;
			bg2.CenterPosition = CenterPosition.UpperLeft;
			AddActor(bg2);

			// フェード用テクスチャーの準備
			fadeA = new Actor2DSprite();
			// The overlay covers 800 by 600 at priority 255 and fades from black to clear. Buttons
			// are enabled only when that fade finishes, which is why setup ends by disabling them.
			fadeA.Src = new RectF(0, 0, 800, 600);
			fadeA.CenterPosition = CenterPosition.UpperLeft;
			fadeA.Color = Color.Black;
			fadeA.DrawingPriority = 255;
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0.0f, EasingStart.None, EasingEnd.None), 0, 30, delegate(Actor2D a)
			{
				SetButtonEnabled(true);
			});
			AddActor(fadeA);

			ButtonActor cancelA = new ButtonActor(cancel, cancelOver);
			cancelA.Position = new Vector2D(700, 550);

			// Cancel drops any P2P session before leaving, so ToNext(false) always leads back to
			// ConnectOnlineUsingIP.
			cancelA.MouseDown += delegate()
			{
				SetButtonEnabled(false);
				P2P.Disconnect();
				ToNext(false);
			};
			AddActor(cancelA);

			// 入力コントローラー
			portA = new PortActor();
			portA.Position = new Vector2D(100, 130);
			AddActor(portA);

			List<string> delayA_ValueStrings = new List<string>();
			delayA_ValueStrings.Add("1");
			delayA_ValueStrings.Add("2");
			delayA_ValueStrings.Add("3");
			delayA_ValueStrings.Add("4");
			delayA_ValueStrings.Add("5");
			// The choices are the strings 1 to 5, so m_NowValue is a zero-based index. The delay
			// passed to P2P or saved is m_NowValue + 1.
			delayA = new NumericLRTextActor(2, 0, new Vector2D(80, 260), 100, delayA_ValueStrings, allows);
			delayA.DoButtonShow(20);
			delayA.m_NowValue = 2;
			delayA.Regist(this);

            // 設定ファイルから初期値を取得
            SaveConfig.Load();
            portA.Text = SaveConfig.Port.ToString();
            InputMethod.Text = SaveConfig.Port.ToString();
            // Converts the saved delay back to an index; e.g. a saved delay of 3 selects index 2,
            // shown as "3".
            delayA.m_NowValue = SaveConfig.Delay - 1;

			start1v1A = new ButtonActor(start1v1, start1v1Over);
			start1v1A.Position = new Vector2D(400, 400);
			start1v1A.MouseDown += delegate()
			{
				// ポートを取得
				int port = int.Parse(portA.Text);

                // This button is enabled only while portA.Text parses as an int, which the
                // int.Parse above relies on.
                NetMatchingClient.Match.Instance.wait_port = port;
                NetMatchingClient.AutoMatching.Instance.setupAutoMatching();
                GameSelectModel.IsAutoMatching = true;
                NetMatchingClient.Match.Instance.gameType = NetMatchingClient.Match.GameType.AUTOMATCH_TEST;

				// 試しにサーバーを立てる
				if (!P2P.ConnectAsServer(port, 2, delayA.m_NowValue + 1, (int)NetMatchingClient.Match.Instance.gameType))
				{
					// A failed test start flags this machine as not hostable. If fetchSubmitted
					// also returns an empty string, the handler stops here and leaves the buttons
					// enabled, so the player can try again.
					state = "サーバーの起動テストに失敗しました。クライアントとして接続します。";

                    // マッチングサーバーへの通信に失敗してたら戻る。
                    if (NetMatchingClient.AutoMatching.Instance.fetchSubmitted() == String.Empty)
                    {
                        state = "マッチングサーバーへの接続に失敗しました";
                        return;
                    }

                    NetMatchingClient.AutoMatching.Instance.isHostable = false;
				}
                else
                {
                    // A successful test start marks this machine as hostable.
                    NetMatchingClient.AutoMatching.Instance.isHostable = true;
                }
                // After a start only cancel stays usable. The game type changes from the test
                // value, which the test server call used, to 1v1.
                SetButtonEnabled(false);
                cancelA.Enabled = true;
                NetMatchingClient.Match.Instance.gameType = NetMatchingClient.Match.GameType.AUTOMATCH_1V1;
			};
			AddActor(start1v1A);

			startTeamA = new ButtonActor(startTeam, startTeamOver);
			startTeamA.Position = new Vector2D(400, 500);
			// Same flow as the 1v1 handler, except that no message is set before the
			// matching-server check and the final game type is the team mode.
			startTeamA.MouseDown += delegate()
			{
                // ポートを取得
                int port = int.Parse(portA.Text);

                NetMatchingClient.Match.Instance.wait_port = port;
                NetMatchingClient.AutoMatching.Instance.setupAutoMatching();
                GameSelectModel.IsAutoMatching = true;
                NetMatchingClient.Match.Instance.gameType = NetMatchingClient.Match.GameType.AUTOMATCH_TEST;

				// 試しにサーバーを立てる
				if (!P2P.ConnectAsServer(port, 2, delayA.m_NowValue + 1, (int)NetMatchingClient.Match.Instance.gameType))
				{
                    // マッチングサーバーへの通信に失敗してたら戻る。
                    if (NetMatchingClient.AutoMatching.Instance.fetchSubmitted() == String.Empty)
                    {
                        state = "マッチングサーバーへの接続に失敗しました";
                        return;
                    }

                    NetMatchingClient.AutoMatching.Instance.isHostable = false;
				}
                else
                {
                    NetMatchingClient.AutoMatching.Instance.isHostable = true;
                }
                SetButtonEnabled(false);
                cancelA.Enabled = true;
                NetMatchingClient.Match.Instance.gameType = NetMatchingClient.Match.GameType.AUTOMATCH_TEAM;
            };
			AddActor(startTeamA);

			AddActor(new CursorActor());
			
			SetButtonEnabled(false);

			GameSelectModel.Reset(GameMode.OnlineAutoMaching);
		}

		public override void OnUpdated()
		{
			int val = 0;
			// The start buttons are live only when buttons are enabled and the port parses;
			// otherwise they are greyed to half brightness.
			if (buttonEnable && int.TryParse(portA.Text, out val))
			{
				start1v1A.Enabled = true;
				start1v1A.Color = Color.White;
				startTeamA.Enabled = true;
				startTeamA.Color = Color.White;
			}
			else
			{
				start1v1A.Enabled = false;
				start1v1A.Color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
				startTeamA.Enabled = false;
				startTeamA.Color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
			}

			// P2P is pumped before the state machines read its status, so they act on this frame's
			// state.
			P2P.Update(P2P.BufferType.None);

			// While the matching client reports onFirstFetch, OnFirstFetch runs instead of
			// OnAutoMatching; the two never run in the same frame.
			if(NetMatchingClient.AutoMatching.Instance.onFirstFetch) {
                this.OnFirstFetch();
                return;
            }

            this.OnAutoMatching();
		}

        void OnFirstFetch()
        {
            // In Disconnect, a session that is already connected is closed at once after the
            // fetchSubmitted check; a connecting one moves to Connecting.
            if (m_state == TaskState.Disconnect)
            {
                if (P2P.IsConnecting())
                {
                    System.Console.WriteLine("Network : Disconnect : 接続開始");
                    m_state = TaskState.Connecting;
                }
                else if (P2P.IsConnected())
                {
                    System.Console.WriteLine("Network : Disconnect : 接続完了");
                    m_state = TaskState.Connected;

                    // マッチングサーバーへの通信に失敗していたら表示
                    if (NetMatchingClient.AutoMatching.Instance.fetchSubmitted() == String.Empty) {
                        state = "マッチングサーバーへの接続に失敗しました";
                    }

                    P2P.Disconnect();
                }
            }
            else if (m_state == TaskState.Connecting)
            {
                if (P2P.IsDisconnect())
                {
                    System.Console.WriteLine("Network : Connecting : 接続失敗");
                    SetButtonEnabled(true);
                    P2P.Disconnect();
                    m_state = TaskState.Disconnect;
                }
                else if (P2P.IsConnected())
                {
                    System.Console.WriteLine("Network : Connecting : 接続完了");
                    m_state = TaskState.Connected;

                    // Port and delay are saved only when a connection in this phase completes, so
                    // the next visit starts with them.
                    SaveConfig.Port = int.Parse(portA.Text);
                    SaveConfig.Delay = delayA.m_NowValue + 1;
                    SaveConfig.Save();

                    // マッチングサーバーへの通信に失敗していたら表示
                    if (NetMatchingClient.AutoMatching.Instance.fetchSubmitted() == String.Empty) {
                        state = "マッチングサーバーへの接続に失敗しました";
                    }

                    P2P.Disconnect();
                }
            }
            else if (m_state == TaskState.Connected)
            {
                if (P2P.IsDisconnect())
                {
                    // A lost link re-enables the buttons so the player can start again.
                    P2P.Disconnect();
                    SetButtonEnabled(true);
                    System.Console.WriteLine("Network : Connected : 切断されました。");
                    m_state = TaskState.Disconnect;
                }
            }

            return;
        }

        private void OnAutoMatching()
        {
            if (m_state == TaskState.Disconnect)
            {
                if (P2P.IsDisconnect())
                {
                    try
                    {
                        // だめだったらリトライ
                        if (failRetryDelay > 0)
                        {
                            // After a failed fetch this skips one update per count, so the 150 set
                            // in the catch below waits 150 updates before asking again.
                            failRetryDelay--;
                            return;
                        }

                        string host_addr = NetMatchingClient.AutoMatching.Instance.fetchHost();

                        // An address beginning with "localhost" means this side hosts, so it
                        // starts a server on its own port; any other value goes to TryConnect.
                        if (host_addr.StartsWith("localhost"))
                        {
                            // ポートを取得
                            int port = int.Parse(portA.Text);

                            if (P2P.ConnectAsServer(port, 2, delayA.m_NowValue + 1, (int)NetMatchingClient.Match.Instance.gameType))
                            {
                                state = "ホストを起動します。";
                            }
                            else
                            {
                                state = "サーバーの起動に失敗しました。指定したポート番号が使用できない可能性があります。";
                            }
                        }
                        else
                        {
                            this.TryConnect(host_addr);
                            state = "ホストへ接続します。";
                        }
                    }
                    catch
                    {
                        // Any exception from fetching or connecting lands here.
                        state = "マッチングサーバーへの接続に失敗しました";
                        this.failRetryDelay = 150;
                    }
                }
                else
                {
                    if (P2P.IsConnecting())
                    {
                        System.Console.WriteLine("Network : Disconnect : 接続開始");
                        m_state = TaskState.Connecting;
                        state = "接続中...";
                    }
                    else if (P2P.IsConnected())
                    {
                        this.ToNext(true);
                        System.Console.WriteLine("Network : Disconnect : 接続完了");
                        m_state = TaskState.Connected;
                    }
                    else
                    {
                        // Counts updates in which P2P is neither disconnected, connecting nor
                        // connected. The check first passes when the counter reaches 31; the
                        // session is then dropped and the counter is cleared.
                        this.connectingTime++;
                        if (this.connectingTime > 30)
                        {
                            P2P.Disconnect();
                            this.connectingTime = 0;
                            state = "接続に失敗しました。";
                        }
                    }
                }
            }
            else if (m_state == TaskState.Connecting)
            {
                if (P2P.IsDisconnect())
                {
                    System.Console.WriteLine("Network : Connecting : 接続失敗");
                    this.connectingTime = 0;
                    P2P.Disconnect();
                    m_state = TaskState.Disconnect;
                    state = "接続に失敗しました。";
                }
                else if (P2P.IsConnected())
                {
                    this.ToNext(true);
                    System.Console.WriteLine("Network : Connecting : 接続完了");
                    m_state = TaskState.Connected;
                }
                // The timeout check runs even in a frame that has just connected or failed. The
                // counter grows by one per update in Connecting and is cleared on failure or
                // timeout. After a timeout, the next update sees the disconnect and moves back to
                // Disconnect.
                if (this.connectingTime > 30)
                {
                    P2P.Disconnect();
                    this.connectingTime = 0;
                    state = "接続に失敗しました。";
                }

                this.connectingTime++;
            }
            else if (m_state == TaskState.Connected)
            {
                // A drop after connecting returns to Disconnect, where the next update fetches a
                // host again.
                if (P2P.IsDisconnect())
                {
                    P2P.Disconnect();
                    this.connectingTime = 0;
                    state = "接続に失敗しました。";
                    System.Console.WriteLine("Network : Connected : 切断されました。");
                    m_state = TaskState.Disconnect;
                }
            }

            return;
        }

        private void TryConnect(string host_addr)
        {
            // Short addresses, such as an empty result, set a searching message, and processing
            // continues.
            if (host_addr.Length < 9)
            {
                state = "少女検索中......";
            }
            // ホストとポートを分離
            string host;
            int port;

            // Only a host:port form with exactly one colon connects; e.g. "name:7000" gives host
            // "name" and port 7000. A string with no colon or with several colons returns without
            // connecting, and an unparsable port is sent as -1.
            string[] a = host_addr.Split(':');

            if (a.Length != 2)
            {
                host = host_addr;
                port = -1;
                return;
            }
            else
            {
                host = a[0];
                if (!Int32.TryParse(a[1], out port))
                {
                    port = -1;
                }
            }

            P2P.ConnectAsClient(host, port, (int)NetMatchingClient.Match.Instance.gameType);
        }

		public override void OnVanish()
		{
			if (isNextScnGameSelect)
			{
				// The music was already fading in ToNext; stopping it here ends it when moving on
				// to online game select.
				ResourceSound.GetStreamSound("SelectAny").Stop();
			}
		}
		public override void OnDraw()
		{
			int val = 0;
			// Warns in red when the port text does not parse, which is also when the start buttons
			// are disabled.
			if( !int.TryParse(portA.Text, out val) ){
				DrawText(new Vector2D(100, 540), Vector2D.Zero, CenterPosition.UpperLeft, "無効なポート番号です。", CommonResource.Font.FontSize, Color.Red, CommonResource.Font, 2);
			}

			DrawText(new Vector2D(Core.DisplaySize.X/2,Core.DisplaySize.Y - 30), Vector2D.Zero, CenterPosition.Center, state, CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
		}
	}
}
