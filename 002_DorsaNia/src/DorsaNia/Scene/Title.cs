/*
 * Title screen. On its first sync it loads the textures, starts the title music and builds a
 * background with a pulsing additive light, a bobbing logo, and buttons that lead to story,
 * offline versus, network versus, replay or exit. A black cover fades out to reveal the screen and
 * then enables the buttons. Any button choice runs `toNext`, which disables the buttons, fades the
 * screen back to black and the music out, and then swaps in the next scene or exits. A button for
 * a newer version is added only when the version check reports a higher ID, and `OnVanish` stops
 * the music.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using umw;

namespace DorsaNia.Scene
{
    class Title : Scene2D
    { /**
      * @brief タイトル背景のテクスチャ
      */
		private static Texture background;

		/**
		 * @brief タイトル背景（光）のテクスチャ
		 */
		
		private static Texture backgroundLight;
		
		/**
		 * @brief タイトルロゴテクスチャ
		 */
		
		private static Texture titleLogo;
		
		/**
		 * @brief ボタンのテクスチャ（ストーリーモード）
		 */
		
		private static Texture story;
		private static Texture storySelected;
		
		/**
		 * @brief ボタンのテクスチャ（コンピュータ対戦）
		 */
		
		private static Texture vscom;
		private static Texture vscomSelected;
		
		/**
		 * @brief ボタンのテクスチャ（ネットワーク対戦）
		 */
		
		private static Texture vsnetwork;
		private static Texture vsnetworkSelected;
		
		/**
		 * @brief ボタンのテクスチャ（リプレイ）
		 */
		
		private static Texture replay;
		private static Texture replaySelected;
		
		/**
		 * @brief ボタンのテクスチャ（終了）
		 */
		private static Texture exit;
		private static Texture exitSelected;
		
		/**
		 * @brief 新しいバージョンがあるときのボタンのテクスチャ
		 */
		private static Texture version;
		private static Texture versionSelected;
		private static Texture dousa;
		
		/**
		 * @brief 試遊版の文字
		 */
		private static Texture trial;

		public override void OnFirstSync()
		{
			Console.WriteLine("Scene:Title:OnFirstSync:Start");

			//背景画像を読み込むよ。
			background = GraphicsManager.CreateTexture("System/title_background.png");
			backgroundLight = GraphicsManager.CreateTexture("System/title_background_light.png");
			titleLogo = GraphicsManager.CreateTexture("System/title_logo.png");
			story = GraphicsManager.CreateTexture("System/title_story.png");
			storySelected =  GraphicsManager.CreateTexture("System/title_story_selected.png");
			vscom = GraphicsManager.CreateTexture("System/title_vscom.png");
			vscomSelected = GraphicsManager.CreateTexture("System/title_vscom_selected.png");
			vsnetwork = GraphicsManager.CreateTexture("System/title_vsnetwork.png");
			vsnetworkSelected = GraphicsManager.CreateTexture("System/title_vsnetwork_selected.png");
			replay = GraphicsManager.CreateTexture("System/title_replay.png");
			replaySelected = GraphicsManager.CreateTexture("System/title_replay_selected.png");
			exit = GraphicsManager.CreateTexture("System/title_exit.png");
			exitSelected = GraphicsManager.CreateTexture("System/title_exit_selected.png");
			version = GraphicsManager.CreateTexture("System/title_new.png");
			versionSelected = GraphicsManager.CreateTexture("System/title_new_selected.png");
			trial = GraphicsManager.CreateTexture("System/title_trial.png");
			dousa = GraphicsManager.CreateTexture("System/title_dousa.png");

			//BGMを再生するよ
			ResourceSound.GetStreamSound("Title").FadeIn(2, 1);
			ResourceSound.GetStreamSound("Title").Play(-1);

			//実際の表示を作成するね
			Actor2DSprite bg = new Actor2DSprite();
			bg.Texture = background;
			bg.CenterPosition = CenterPosition.LeftTop;
			AddActor(bg);

			Actor2DSprite bgLight = new Actor2DSprite();
			bgLight.Texture = backgroundLight;
			bgLight.CenterPosition = CenterPosition.LeftTop;
			bgLight.Update += delegate(Actor2D a)
			{
				// Opacity follows a sine wave mapped into 0 to 0.5: at time 15 the sine term is 1,
				// giving (1+1)/2 × 0.5 = 0.5, and the cycle repeats every 60 time units.
				a.Color.A = (float)(Math.Sin(a.Time / 30.0f * Math.PI) + 1.0f) / 2.0f * 0.5f;
			};
			bgLight.AlphaBlend = AlphaBlend.Add;
			AddActor(bgLight);

			//画面が始まった瞬間に黒から、だんだん明るくなるフェードアウトを処理するね
			Actor2DSprite fadeA = new Actor2DSprite();
			fadeA.Src = new RectF(0, 0, 800, 600);
			fadeA.CenterPosition = CenterPosition.LeftTop;
			fadeA.Color = Color.Black;
			fadeA.DrawingPriority = 255;
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Smooth, EasingEnd.Smooth), 0, 30, delegate(Actor2D a)
			{
				foreach(var act in AllActors.Where(act => act is ButtonActor).Select(act => act as ButtonActor))
				{
					act.Enabled = true;
				}
			});
			AddActor(fadeA);

			//ボタンが押されたり、キーが押された後に、当たった文があってたりすれば、この書いているものを実行しますね
			Action<Scene2D> toNext = delegate(Scene2D s){
			    foreach(var act in AllActors.Where(act => act is ButtonActor).Select(act => act as ButtonActor))
				{
					act.Enabled = false;
				}
				fadeA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Smooth, EasingEnd.Smooth), 0, 30, delegate(Actor2D a){
					this.BeVanished();
					if(s != null)
						Core.AddScene(s);
					else
						Core.Exit();
				});
				ResourceSound.GetStreamSound("Title").FadeOut(2);
			};

			//画面が始まった後にロゴが動くようなもの
			Actor2DSprite logo = new Actor2DSprite();
			logo.Texture = titleLogo;
			logo.Update += delegate(Actor2D a)
			{
				a.Position.X = 300;
				// The logo stays at x = 300 and bobs between y = 190 and 210 with a period of 120
				// time units.
				a.Position.Y = 200 + 10 * (float)Math.Sin(a.Time / 60.0 * Math.PI);
			};
			AddActor(logo);



            //ストーリーモードのボタンその1。
			ButtonActor storyB = new ButtonActor(story, storySelected);
			storyB.CenterPosition = CenterPosition.LeftTop;
			storyB.Position = new Vector2D(580, 360);
			storyB.Enabled = false;
			storyB.MouseDown += delegate(){
				toNext(new SelectStory());
			};
			AddActor(storyB);

            //タイトル画面のボタンその２（コンピュータと対戦する方）
			ButtonActor versusComputerB = new ButtonActor(vscom, vscomSelected);
			versusComputerB.CenterPosition = CenterPosition.LeftTop;
			versusComputerB.Position = new Vector2D(550, 410);
			versusComputerB.Enabled = false;
			versusComputerB.MouseDown += delegate(){
				toNext(new GameSelectOffline());
			};
			AddActor(versusComputerB);

            //タイトル画面のボタンその３（ネットワークで対戦する方）
			ButtonActor versusNetworkB = new ButtonActor(vsnetwork, vsnetworkSelected);
			versusNetworkB.CenterPosition = CenterPosition.LeftTop;
			versusNetworkB.Position = new Vector2D(520, 460);
			versusNetworkB.Enabled = false;
			versusNetworkB.MouseDown += delegate(){
				toNext(new ConnectOnlineUsingIP(true));
			};
			AddActor(versusNetworkB);

			//タイトル画面のボタンその４（リプレイを見れるよ！）
			ButtonActor replayB = new ButtonActor(replay, replaySelected);
			replayB.CenterPosition = CenterPosition.LeftTop;
			replayB.Position = new Vector2D(490, 510);
			replayB.Enabled = false;
			replayB.MouseDown += delegate(){
				toNext(new SelectReplay());
			};
			AddActor(replayB);

			//タイトル画面のボタンその５（閉じる）
            ButtonActor exitB = new ButtonActor(exit, exitSelected);
            exitB.CenterPosition = CenterPosition.LeftTop;
            exitB.Position = new Vector2D(460, 560);
            exitB.Enabled = false;
			exitB.MouseDown += delegate()
			{
				// Passing null makes `toNext` close the game after the fade.
				toNext(null);
			};
			AddActor(exitB);
			
		// Blocks the thread building the scene for one second, once, to give the version lookup
		// time to finish. It is not retried, so a result that arrives later is not shown on this
		// visit.
		if(!Version.HasLatestVersionID)
		{	
			Thread.Sleep(1000);
		}

			// The new-version button is added only when a latest ID is known and it exceeds the
			// fixed value compared here; otherwise the title screen has no such button.
			if(Version.HasLatestVersionID && (Version.LatestVersionID > 2031))
			{
			ButtonActor versionnb = new ButtonActor(version, versionSelected);
            versionnb.CenterPosition = CenterPosition.LeftTop;
            versionnb.Position = new Vector2D(10 ,500);
            versionnb.DrawingPriority = 0;
            versionnb.Enabled = false;
				versionnb.MouseDown += delegate()
				{
					// The game is told to exit before the browser is launched. If starting the
					// browser throws, the user gets a message box telling them to fetch the patch
					// from the official page by hand.
					Core.Exit();
					try
					{
						Process.Start("http://dorsarex.example/dl.html");
					}
					catch
					{
						MessageBox.Show("ブラウザを起動することが出来ません。直接、Dorsarexの公式ページから修正パッチをダウンロードしてください。");
					}
					
				};
				AddActor(versionnb);
			}

			AddActor(new CursorActor());

			Console.WriteLine("Scene:Title:OnFirstSync:End");
		}

		/// <summary>
		/// Stops the title music that `OnFirstSync` started, even if `toNext`'s fade-out has not
		/// finished.
		/// </summary>
		public override void OnVanish()
		{
			Console.WriteLine("Scene:Title:OnVanish:Start");
			ResourceSound.GetStreamSound("Title").Stop();
			Console.WriteLine("Scene:Title:OnVanish:End");
		}
    }
}
