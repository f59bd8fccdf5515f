/*
 * Runs the online connection screen, with a background, a black fade overlay and three buttons:
 * listen as a server, connect as a client, or cancel. OnFirstSync loads the textures and builds
 * the actors. It reads the port, address and delay settings from NetIP.txt and keeps the buttons
 * disabled until the opening fade-in ends. OnUpdated polls P2P every frame and moves a three-state
 * machine. A finished connection fades out to GameSelectOnline, and a failed attempt re-enables
 * the buttons.
 */
using System;
using System.IO;
using System.Linq;
using umw;

namespace DorsaNia.Scene
{
	class ConnectOnline : Scene2D
	{
		enum TaskState
		{
			Disconnect,
			Connecting,
			Connected,
		};

		TaskState m_state = TaskState.Disconnect;	// 接続状態.
		static Texture background;	// 背景の画像.
		static Texture build;					// build(接続待機)ボタンの画像.
		static Texture buildSelected;	// ↑が選択されていた時.
		static Texture connect;				// connect(探して接続)ボタンの画像.
		static Texture connectSelected;	// ↑が選択されていた時.
		static Texture cancel;				// cancel(戻る)ボタンの画像.
		static Texture cancelSelected;	// ↑が選択されていた時.
		int m_server_port;					// サーバーとしてのポート番号.
		string m_client_address;			// client側の-接続先アドレス.
		int m_client_port;					// client側の-接続先ポート番号.
		int m_delay;								// 通信のディレイ.
		Actor2DSprite fadeA;				// フェードのアルファ値用スプライト.

		// 次のSceneへの画面フェードを行う.
		void ToNext(bool connectOnline)
		{
			SetButtonEnabled(false);

			// The scene is only removed, and the next one chosen, in the completion callback.
			// Connection state is checked again at that point, so a link that drops during the
			// fade sends the player to Title instead.
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Linear, EasingEnd.Linear), 0, 30, actor =>
			{
				this.BeVanished();

				if (connectOnline && P2P.IsConnected())
				{
					// 接続できていたなら、ゲームセレクトへ.
					Core.AddScene(new GameSelectOnline());
				}
				else
				{
					// 戻る.
					Core.AddScene(new Title());
				}
			});
		}

		void SetButtonEnabled(bool value)
		{
			// Reaches every ButtonActor among the scene's actors, so all three buttons are
			// switched together.
			foreach (var button in AllActors.Where(act => act is ButtonActor).Select(act => act as ButtonActor))
			{
				button.Enabled = value;
			}
		}


		public override void OnFirstSync()
		{
			background = GraphicsManager.CreateTexture("System/title_background.png");
			build = GraphicsManager.CreateTexture("System/BuildServer.png");
			buildSelected = GraphicsManager.CreateTexture("System/BuildServerOver.png");
			connect = GraphicsManager.CreateTexture("System/Connect.png");
			connectSelected = GraphicsManager.CreateTexture("System/ConnectOver.png");
			cancel = GraphicsManager.CreateTexture("System/Cancel.png");
			cancelSelected = GraphicsManager.CreateTexture("System/CancelOver.png");

			// 背景.
			{
				Actor2DSprite a = new Actor2DSprite();
				a.Texture = background;
				a.Src = new RectF(0, 0, 800, 600);
				a.CenterPosition = CenterPosition.CENTER;

				this.AddActor(a);
			}

			fadeA = new Actor2DSprite();
			fadeA.Src = new RectF(0, 0, 800, 600);
			fadeA.CenterPosition = CenterPosition.CENTER;
			fadeA.Color = Color.Black;
			fadeA.DrawingPriority = 255;
			// Fades the overlay from its current alpha to transparent, and turns the buttons on
			// only when the fade finishes.
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Linear, EasingEnd.Linear), 0, 30, actor =>
			{
				SetButtonEnabled(true);
			});
			this.AddActor(fadeA);

			// ボタン配置.
			{
				var b = new ButtonActor(build, buildSelected);
				b.Position = new Vector2D(400, 200);
				b.MouseDown += () =>
				{
					// Buttons stay off while connecting; OnUpdated turns them back on if the
					// attempt fails.
					SetButtonEnabled(false);
					// サーバーとして指定の待ち受けポートで接続.
					P2P.ConnectAsServer(m_server_port, 2, m_delay, 0);
				};

				this.AddActor(b);

				var c = new ButtonActor(connect, connectSelected);
				c.Position = new Vector2D(400, 350);
				c.MouseDown += () =>
				{
					SetButtonEnabled(false);
					// クライアントとして指定先のアドレスとポートで接続.
					P2P.ConnectAsClient(m_client_address, m_client_port, 0);
				};

				this.AddActor(c);

				var d = new ButtonActor(cancel, cancelSelected);
				d.Position = new Vector2D(400, 500);
				d.MouseDown += () =>
				{
					SetButtonEnabled(false);
					P2P.Disconnect();
					ToNext(false);
				};

				this.AddActor(d);
			}

			// カーソル.
			this.AddActor(new CursorActor());

			// Only indices 1, 4, 5 and 8 are used, and other lines are ignored. A file with fewer
			// than nine lines throws IndexOutOfRangeException, and a non-numeric port or delay
			// throws FormatException.
			string[] file = File.ReadAllLines("NetIP.txt");
			m_server_port = int.Parse(file[1]);
			m_client_address = file[4];
			m_client_port = int.Parse(file[5]);
			m_delay = int.Parse(file[8]);

			// Blocks clicks during the fade-in; the callback set on fadeA above undoes this.
			SetButtonEnabled(false);

			// ゲーム進行状況を読み込む.
			SaveConfig.Load();

			GameSelectModel.Reset(GameMode.Online);
		}

		/// <summary>
		/// P2P.Update runs before the state checks, so each frame reads fresh connection status.
		/// </summary>
		public override void OnUpdated()
		{
			// 更新.
			P2P.Update(P2P.BufferType.None, null, 0);

			switch (m_state)
			{
				// IsConnecting is tested first; a connection that completes between two polls goes
				// straight to Connected and skips Connecting.
				case TaskState.Disconnect:
					// 接続前 から 接続開始.
					if (P2P.IsConnecting())
					{
						Console.WriteLine("Network : Disconnect : 接続開始");
						m_state = TaskState.Connecting;
					}
					else if (P2P.IsConnected())
					{
						// Runs only on the frame of the transition, because m_state leaves this
						// case right after.
						ToNext(true);

						// 接続前 から 接続完了.
						Console.WriteLine("Network : Disconnect : 接続完了");
						m_state = TaskState.Connected;
					}
					break;

				case TaskState.Connecting:
					// 接続中から 接続失敗.
					if (P2P.IsDisconnect())
					{
						Console.WriteLine("Network : Connecting : 接続失敗");
						// Re-enabling lets the user retry or cancel after a failed attempt.
						SetButtonEnabled(true);
						P2P.Disconnect();
						m_state = TaskState.Disconnect;
					}
					// 接続中から 接続完了.
					else if (P2P.IsConnected())
					{
						ToNext(true);
						Console.WriteLine("Network : Connecting : 接続完了");
						m_state = TaskState.Connected;
					}
					break;

				// A drop here may happen while ToNext's fade is still running.
				case TaskState.Connected:
					// 接続時の切断.
					if (P2P.IsDisconnect())
					{
						P2P.Disconnect();
						SetButtonEnabled(true);
						Console.WriteLine("Network : Connected : 切断されました。");
						m_state = TaskState.Disconnect;
					}
					break;
			}
		}
	}
}
