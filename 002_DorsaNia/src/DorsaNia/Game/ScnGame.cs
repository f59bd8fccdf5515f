/*
 * Runs one match as a 2D scene. OnStart requires the field and UI subscenes to be set already,
 * adds them, and adds a full-screen black fade. OnFirstSync creates the shared static collision
 * manager, the GameMain, buttons, bars and cursor, and leaves the game paused. Each frame,
 * OnUpdating refreshes the screen and, unless paused, either advances GameMain with
 * receivedMessages and the user array or runs the post-game update. StartGame fades the overlay
 * out and resumes; GameOver fades it back in and vanishes the scene. Helpers build a state
 * checksum, write a state dump, set per-user scroll offsets and queue the result screen.
 */
using System;
using Action = System.Action;
using System.Text;
using umw;
using System.IO;
using DorsaNia.Game.Main;
using DorsaNia.Game.User;

namespace DorsaNia.Game
{
	/// <summary>
	/// ゲーム画面制御クラス。
	/// </summary>
	class ScnGame : Scene2D
	{
		/// <summary>
		/// Black overlay covering 800x600 from the upper left, drawn at int.MaxValue - 100 so it
		/// sits above nearly everything; it is shown from the start, hidden by StartGame and shown
		/// again by GameOver.
		/// </summary>
		private Actor2DSprite fade;
		public GameMain Main { get; private set; }
		internal Main.Button m_Button;
		internal Main.Bars m_Bars;
		/// <summary>
		/// Sized by SetPlayerCount, which must run before UpdateUser or any use of DrawnUser, since
		/// both index this array. Slot i is the user that receives index i in UpdateUser.
		/// </summary>
		internal UserBase[] m_Users;

		/// <summary>
		/// UpdateUser fills usermessages with one entry per user. receivedMessages is what
		/// Main.Update gets on every running frame; it is protected, so derived scenes can set it.
		/// </summary>
		protected UserMessage[] usermessages;
		protected UserMessage[] receivedMessages;
		/// <summary>
		/// Kept only until OnFirstSync hands it to the GameMain constructor.
		/// </summary>
		private int initDrawnUserNumber;

		/// <summary>
		/// Static, so only one game scene can own it at a time: OnFirstSync throws if it is already
		/// set, and OnDestruct disposes it and sets it back to null.
		/// </summary>
		public static Collision2D.Manager Collision2DManager { get; private set; }

		public UserBase DrawnUser { get { return m_Users[Main.DrawnUserNumber]; } }

		public ScnUI SceneUI { get; protected set; }
		public ScnField SceneField { get; protected set; }
		public ActCursor Cursor { get; private set; }
		public int TimeAfterGameOver { get; private set; }
		public bool IsStoryMode { get; protected set; }
		public bool IsRecording { get; protected set; }

		/// <summary>
		/// コンストラクタ!
		/// </summary>
		/// <param name="drawnUserNumber"></param>
		public ScnGame(int drawnUserNumber)
		{
			Priority = 10;
			initDrawnUserNumber = drawnUserNumber;
			IsStoryMode = false;
		}

		public void SetPlayerCount(int playerCount)
		{
			// Replaces any earlier array; every slot stays null until something assigns a user.
			m_Users = new UserBase[playerCount];
		}
		public override void OnStart()
		{
			// Both subscenes have protected setters and must be assigned before the scene starts;
			// otherwise a plain Exception is thrown.
			if (SceneField == null) { throw new Exception(); }
			if (SceneUI == null) { throw new Exception(); }
			Core.AddScene(SceneField);
			Core.AddScene(SceneUI);
			fade = new Actor2DSprite();
			fade.Src = new RectF(0, 0, 800, 600);
			fade.CenterPosition = CenterPosition.UpperLeft;
			fade.Color = Color.Black;
			fade.DrawingPriority = int.MaxValue - 100;
			AddActor(fade);
		}
		public override void OnFirstSync()
		{
			if (Collision2DManager != null)
			{
				throw new Exception("Invalid Collision2D.Manager");
			}
			// The manager spans from the origin over 8192 units, with a byte argument of 7.
			Collision2DManager = new Collision2D.Manager(0.0f, 0.0f, 8192.0f, (Byte)(7));
			Main = new GameMain(this, initDrawnUserNumber);

			m_Button = new Main.Button();//ボタン
			m_Bars = new Main.Bars(this);
			Cursor = new ActCursor(this);
			// The game is created paused, so OnUpdating skips simulation until StartGame calls
			// Resume.
			Main.Pause();
			
		}
		public override void OnUpdateSync()
		{
		}
		public override void OnUpdating()
		{
		
			// UpdateScreen runs before the pause check, so the view keeps refreshing while paused.
			Main.UpdateScreen();

			if ( Main.IsPaused() )
			{
				return; // ポーズ=何もしない。
			}
			if ( Main.IsGameOver())
			{
				// Outside story mode, the whole map is revealed once the game is over.
				if (!IsStoryMode)
                {
					Main.map.OpenAllSights();
				}
				Main.UpdateAfterGameOver();

				// Counts frames spent in the game-over state; it does not advance while paused.
				TimeAfterGameOver++;
			}
			else
			{
				Main.Update(receivedMessages,m_Users);
			}
		}
		public override void OnUpdated()
		{
			// Collisions are calculated after every scene update and then finished, once per
			// frame.
			Collision2DManager.Calculation(true);
			Collision2DManager.FinishCalculation();
		}
		public override void OnUpdateEndSync()
		{
		}
		public override void OnDraw()
		{
            // Main is null until OnFirstSync, so drawing before then does nothing.
            if (Main != null && Main.resourceManager != null)
                Main.resourceManager.Draw();
        }
		public override void OnDestruct()
		{
			System.Console.WriteLine("Scene:Game:OnDestruct:Start");
			SceneUI.BeVanished();
			SceneField.BeVanished();

			if (Main != null)
				Main.resourceManager.Destruct();
			// Clearing the static manager lets the next ScnGame's OnFirstSync create a new one
			// instead of throwing.
			Collision2DManager.Dispose();
			Collision2DManager = null;
			System.Console.WriteLine("Scene:Game:OnDestruct:End");
		}

		public void StartGame()
		{
			// Fades the overlay to alpha 0 over 30 ticks starting immediately, then hides it so it
			// is no longer drawn.
			fade.AddMover(Actor2DMover.EaseAlphaTo(0f, EasingStart.Start, EasingEnd.Start), 0, 30,
						  _fade => { fade.IsShown = false; });
			AddActor(Cursor);

			Main.Resume();
		}

		/// <summary>
		/// ユーザーの行動
		/// </summary>
		public void UpdateUser()
		{
			// A new array is built on each call; each user's Update receives its own index, the
			// GameMain and this scene.
			usermessages = new UserMessage[m_Users.Length];
			for (int i = 0; i < m_Users.Length; ++i)
			{
				usermessages[i] = m_Users[i].Update(i, this.Main,this);

			}

		}
		public void GameOver()
		{
			System.Console.WriteLine("Scene:Game:GameOver:Start");
			// Stops the subscenes and removes the cursor, then fades the overlay to opaque over 30
			// ticks. When the fade completes, this scene is vanished.
			SceneUI.IsUpdated = false;
			SceneField.IsUpdated = false;
			Cursor.BeVanished();
			fade.IsShown = true;
			fade.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Start, EasingEnd.Start), 0, 30,
						  a =>
						  {
							  System.Console.WriteLine("Scene:Game:GameOver:Fade:EaseEvent:Start");
							  BeVanished();
							  System.Console.WriteLine("Scene:Game:GameOver:Fade:EaseEvent:End");
						  }
				);
			System.Console.WriteLine("Scene:Game:GameOver:End");
		}
		/// <summary>
		/// Sums truncated coordinates of living objects (DeathTime == 0) in enumeration order,
		/// using X for even counters and Y for odd ones. Example: living units at (10.7, 5), (3,
		/// 8.9) and (2, 2) give 10 + 8 + 2 = 20. Every civilization's Score is then added. Any
		/// change in order or position changes the result.
		/// </summary>
		public int GetHash()
		{
			int hash = 0;
			int i = 0;

			foreach (var unit in Main.m_UnitManager.Units)
			{
				if (unit.DeathTime == 0)
				{
					if (i % 2 == 0)
					{
						hash += (int)unit.PositionX;
					}

					if (i % 2 == 1)
					{
						hash += (int)unit.PositionY;
					}

					++i;

					// The counter reaches 41 after the 41st living object, so each category
					// contributes at most 41 objects.
					if (i > 40)
					{
						break;
					}
				}
			}

			int j = 0;

			foreach (var unit in Main.m_BuildingManager.Buildings)
			{
				if (unit.DeathTime == 0)
				{
					if (j % 2 == 0)
					{
						hash += (int)unit.PositionX;
					}

					if (j % 2 == 1)
					{
						hash += (int)unit.PositionY;
					}

					++j;

					if (j > 40)
					{
						break;
					}
				}
			}

			int k = 0;

			foreach (var bullet in Main.m_BulletManager.Bullets)
			{
				if (bullet.DeathTime == 0)
				{
					if (k % 2 == 0)
					{
						hash += (int)bullet.PositionX;
					}

					if (k % 2 == 1)
					{
						hash += (int)bullet.PositionY;
					}

					++k;

					if (k > 40)
					{
						break;
					}
				}
			}

			foreach (var civilization in Main.Civilizations)
			{
				hash += civilization.Score;
			}

			return hash;
		}

		/// <summary>
		/// Writes blank-line-separated sections: one line per civilization with its name, player
		/// and four RS values, then the frame, then living units, buildings and bullets.
		/// Coordinates use the "r" round-trip format. The file is written in code page 932
		/// (Shift_JIS).
		/// </summary>
		public void ExportGameData(string path)
		{
			StringWriter sw = new StringWriter();
			foreach (var civilization in this.Main.Civilizations)
			{
				sw.WriteLine("{0},{1},{2},{3},{4},{5}", civilization.Name, civilization.PlayerName, civilization.RS[0], civilization.RS[1], civilization.RS[2], civilization.RS[3]);
			}

			sw.WriteLine();
			sw.WriteLine("Frame = {0}", Main.Time);
			sw.WriteLine();
			foreach (var unit in Main.m_UnitManager.Units)
			{
				if (unit.Alives())
				{
					sw.WriteLine("{0},{1},{2},{3:r},{4:r}", unit.GameID, unit.Category.Name, unit.time, unit.PositionX, unit.PositionY);
				}
			}

			sw.WriteLine();
			sw.WriteLine();

			foreach (var unit in Main.m_BuildingManager.Buildings)
			{
				if (unit.Alives())
				{
					sw.WriteLine("{0},{1},{2},{3:r},{4:r}", unit.GameID, unit.Category.Name, unit.time, unit.PositionX, unit.PositionY);
				}
			}

			sw.WriteLine();
			sw.WriteLine();
			int i = 0;
			foreach (var bullet in Main.m_BulletManager.Bullets)
			{
				if (bullet.Alives())
				{
					sw.WriteLine("{0},{1},{2},{3:r},{4:r},{5:r}", i, bullet.Category.Name, bullet.time, bullet.PositionX, bullet.PositionY, bullet.PositionZ);
				}

				// The counter also advances for dead bullets, so each printed index is the
				// bullet's position in the full list.
				++i;
			}
			sw.WriteLine();
			sw.WriteLine();

			System.IO.File.WriteAllText(path, sw.ToString(), System.Text.Encoding.GetEncoding(932));
		}

		public void SetSight(int n, float x, float y)
		{
			int scrX, scrY;
			Utls.MapPostoScreenPos(out scrX, out scrY, x, y);

			// Subtracting 400 (half of the 800 width) centres the map point horizontally.
			// Vertically, 300 (half of 600) is used when recording and 235 otherwise. n must be a
			// valid index into m_Users.
			this.m_Users[n].AllScreenX = scrX - 400;
			if (IsRecording)
			{
				this.m_Users[n].AllScreenY = scrY - 300;
			}
			else
			{
				this.m_Users[n].AllScreenY = scrY - 235;
			}
		}

		/// <summary>
		/// Registers an event whose condition stays Suspend until Main.IsGameOver() is true. Its
		/// action then stops the battle BGM and builds the result screen for the drawn user's
		/// civilization. It compares that civilization's team with the winner returned by
		/// IsGameOver(ref winner).
		/// </summary>
		protected void AddGameOverActors(Action winEvent = null, Action loseEvent = null)
		{
			// ゲームが終了した時の処理です。
			AddEvent(
				s => (Main.IsGameOver()) ? Scene2DEventState.Vanish : Scene2DEventState.Suspend,
				s =>
				{
					if (ResourceSound.Battle_BGM != null)
						ResourceSound.Battle_BGM.Stop();
					int winner = 0;
					if (Main.IsGameOver(ref winner))
					{

						Actor2DSprite _GameOverLogo = new Actor2DSprite();
						_GameOverLogo.CenterPosition = CenterPosition.UpperCenter;
						_GameOverLogo.Position.X = -100;
						_GameOverLogo.Position.Y = -100;
						_GameOverLogo.Color.A = 0;
						_GameOverLogo.DrawingPriority = 10;
						// The logo slides from (-100,-100) to (320,120) and fades in over 30
						// ticks; the win or lose stream then plays with Play(-1).
						_GameOverLogo.AddMover(Actor2DMover.EasePositionTo(new Vector2D(320, 120), EasingStart.Start, EasingEnd.Stop), 0, 30);
						_GameOverLogo.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Start, EasingEnd.Stop), 0, 30);
						if (Main.Civilizations[Main.DrawnUserNumber].team == winner)
						{
							ResourceSound.GetStreamSound("Win").FadeIn(0.5f, 1.0f);
							ResourceSound.GetStreamSound("Win").Play(-1);
							_GameOverLogo.Texture = SystemData.Winner;
						}
						else
						{
							ResourceSound.GetStreamSound("Lose").FadeIn(0.5f, 1.0f);
							ResourceSound.GetStreamSound("Lose").Play(-1);
							_GameOverLogo.Texture = SystemData.Loser;
						}
						AddActor(_GameOverLogo);

						// 勝利した人の顔を表示
						if (Main.Civilizations[Main.DrawnUserNumber].team == winner)
						{
							Actor2DSprite result = new Actor2DSprite();
							result.CenterPosition = CenterPosition.BottomRight;
							// Anchored bottom-right, the portrait starts 600 px past the display's
							// right edge and slides in to 250 px from it.
							result.Position = new Vector2D(Core.DisplaySize.X + 600, Core.DisplaySize.Y);
							result.Color.A = 0;
							result.DrawingPriority = 9;
							result.AddMover(Actor2DMover.EasePositionTo(new Vector2D(Core.DisplaySize.X - 250, Core.DisplaySize.Y), EasingStart.Start, EasingEnd.Stop), 0, 30);
							result.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Start, EasingEnd.Stop), 0, 30);
							// The texture is chosen at first sync from the civilization name. Any
							// name not listed leaves the texture null.
							result.FirstSync += delegate(Actor2D a)
							{
								Texture img = null;
								string name = Main.Civilizations[Main.DrawnUserNumber].Name;
								if (name == "Shujinkou")
								{
									img = GraphicsManager.CreateTexture("Story/Human/reimu.png");
								}
								else if (name == "Koumakyou")
								{
									img = GraphicsManager.CreateTexture("Story/Human/remiria.png");
								}
								else if (name == "Youyoumu")
								{
									img = GraphicsManager.CreateTexture("Story/Human/youmu.png");
								}
								else if (name == "Eiyashou")
								{
									img = GraphicsManager.CreateTexture("Story/Human/erin.png");
								}
								else if (name == "Chireiden")
								{
									img = GraphicsManager.CreateTexture("Story/Human/satori.png");
								}
								else if (name == "Kaeizuka")
								{
									img = GraphicsManager.CreateTexture("Story/Human/komachi.png");
								}
								else if (name == "Fuujinroku")
								{
									img = GraphicsManager.CreateTexture("Story/Human/sanae.png");
								}
								else if (name == "Seirensen")
								{
									img = GraphicsManager.CreateTexture("Story/Human/hijiri.png");
								}
								else if (name == "Hisouten")
								{
									img = GraphicsManager.CreateTexture("Story/Human/tenshi.png");
								}
								else if (name == "Sangetsusei")
								{
									img = GraphicsManager.CreateTexture("Story/Human/sunyMilk.png");
								}
								else if (name == "Alice")
								{
									img = GraphicsManager.CreateTexture("Story/Human/alice2.png");
								}
								(a as Actor2DSprite).Texture = img;
							};
							AddActor(result);
						}

						// Despite their names, height is used as the X target and width as the Y.
						// Traced through: the score label moves from (-100,240) to (50,240) after
						// a 30-tick delay. The unit label moves to (90,280) after 45 ticks, and
						// the building label to (130,320) after 60. time ends at 75.
						float height = 50;
						float width = 240;
						int time = 30;
						Actor2DText _ScoreLabel = new Actor2DText();
						_ScoreLabel.CenterPosition = CenterPosition.UpperLeft;
						_ScoreLabel.Font = CommonResource.BigFont;
						_ScoreLabel.Text = "スコア：" + Main.Civilizations[Main.DrawnUserNumber].Score;
						_ScoreLabel.Position.X = -100;
						_ScoreLabel.Position.Y = width;
						_ScoreLabel.Color.A = 0;
						_ScoreLabel.DrawingPriority = 10;
						_ScoreLabel.AddMover(Actor2DMover.EasePositionTo(new Vector2D(height, width), EasingStart.Start, EasingEnd.Stop), time, 30);
						_ScoreLabel.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Start, EasingEnd.Stop), time, 30);
						AddActor(_ScoreLabel); height += 40; width += 40; time += 15;

						Actor2DText _KillUnitLabel = new Actor2DText();
						_KillUnitLabel.CenterPosition = CenterPosition.UpperLeft;
						_KillUnitLabel.Font = CommonResource.BigFont;
						_KillUnitLabel.Text = "倒したユニット数：" + Main.Civilizations[Main.DrawnUserNumber].KillUnitsCount;
						_KillUnitLabel.Position.X = -100;
						_KillUnitLabel.Position.Y = width;
						_KillUnitLabel.Color.A = 0;
						_KillUnitLabel.DrawingPriority = 10;
						_KillUnitLabel.AddMover(Actor2DMover.EasePositionTo(new Vector2D(height, width), EasingStart.Start, EasingEnd.Stop), time, 30);
						_KillUnitLabel.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Start, EasingEnd.Stop), time, 30);
						AddActor(_KillUnitLabel); height += 40; width += 40; time += 15;

						Actor2DText _KillBuildingLabel = new Actor2DText();
						_KillBuildingLabel.CenterPosition = CenterPosition.UpperLeft;
						_KillBuildingLabel.Font = CommonResource.BigFont;
						_KillBuildingLabel.Text = "倒した建築物数：" + Main.Civilizations[Main.DrawnUserNumber].KillBuildingsCount;
						_KillBuildingLabel.Position.X = -100;
						_KillBuildingLabel.Position.Y = width;
						_KillBuildingLabel.Color.A = 0;
						_KillBuildingLabel.DrawingPriority = 10;
						_KillBuildingLabel.AddMover(Actor2DMover.EasePositionTo(new Vector2D(height, width), EasingStart.Start, EasingEnd.Stop), time, 30);
						_KillBuildingLabel.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Start, EasingEnd.Stop), time, 30);
						AddActor(_KillBuildingLabel); height += 40; width += 40; time += 15;

						if (Main.Civilizations[Main.DrawnUserNumber].team == winner)
						{
							AddEvent(
								(_s) =>
								{
									// time is captured after the three increments, so the callback
									// fires only on the frame where the logo's Time equals exactly
									// 75.
									if (_GameOverLogo.Time == time)
									{
										return Scene2DEventState.Vanish;
									}
									else
									{
										return Scene2DEventState.Suspend;
									}
								},
								(_s) =>
								{
									if (winEvent != null)
										winEvent();
									return false;
								});
						}
						else
						{
							AddEvent(
								(_s) =>
								{
									if (_GameOverLogo.Time == time)
									{
										return Scene2DEventState.Vanish;
									}
									else
									{
										return Scene2DEventState.Suspend;
									}
								},
								(_s) =>
								{
									if (loseEvent != null)
										loseEvent();
									return false;
								});
						}
					}
					return false;
				}
			);
		}
	}
}
