/*
 * Runs a story-mode game scene. Construction and first sync build hidden pause-menu buttons and
 * dialogue actors. OnUpdateSync then steps the engine's and the subclass's initialization
 * coroutines one step per frame while a loading animation is drawn, and afterwards creates the
 * users and starts the game. During play, OnUpdated advances the subclass's script coroutine,
 * which drives dialogue through the protected helpers. Those helpers only enqueue actions, and
 * UpdateTalking runs them on input. A small state machine, debounced by isPushed, switches between
 * play, the pause overlay with speed buttons, and the confirm-to-leave prompt.
 */
using System;
using Action = System.Action;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorsaNia.Actor;
using DorsaNia.Game.Main;
using DorsaNia.Game.User;
using Uguu.IO.Csv;
using umw;

namespace DorsaNia.Game
{
	/// <summary>
	/// Subclasses provide the story by overriding CreateInitializeStoryParamater,
	/// GetInitializeMethod and GetUpdateMethod. The base versions return null or yield a single
	/// null.
	/// </summary>
	class ScnGameStory : ScnGame
	{
		/// <summary>
		/// Default length in frames of the fades and text reveals queued by the talk helpers. Each
		/// helper drops it to 5 while Ctrl reads KeyState.Pull.
		/// </summary>
		private const Int32 EasingFrame = 15;
		private const Int32 textWindowPriority = 10;
		private const Int32 textPriority = 20;

		/// <summary>
		/// Initialize lasts while the initialization enumerators still have steps. Playing begins
		/// after users are created and StartGame has run.
		/// </summary>
		enum StoryState
		{
			Initialize,
			Playing,
		}
		/// <summary>
		/// Pause shows the escape and speed buttons. SelectEscape shows the yes/no prompt. Escaping
		/// hides every menu control after the player confirmed leaving.
		/// </summary>
		enum State
		{
			Playing,
			Pause,
			SelectEscape,
			Escaping,
		}

		private State state;
		private ActTextButton escapeBtn;
		private ActTextButton escapeYesBtn;
		private ActTextButton escapeNoBtn;
		private ActTextButton[] speedBtns = new ActTextButton[5];
		/// <summary>
		/// Corner colors for the full-screen dimming drawn in every state except Playing; all four
		/// are black at 0.7 alpha.
		/// </summary>
		private Color[] colors = new Color[4];
		/// <summary>
		/// Set by the first button or menu handler that acts, and cleared once per frame in
		/// OnUpdating. This keeps one click from triggering more than one handler in the same
		/// frame.
		/// </summary>
		private bool isPushed;
		private IEnumerator initializeMethod;
		/// <summary>
		/// Subclass initialization enumerator. OnUpdateSync steps it only after initializeMethod
		/// has run out of steps.
		/// </summary>
		private IEnumerator initializeStoryMethod;
		/// <summary>
		/// Subclass script coroutine. It is created once when the story turns to Playing and
		/// advanced one step per OnUpdated.
		/// </summary>
		private IEnumerator updateMethod;
		/// <summary>
		/// Camera position from the story parameters, applied to player 0 once the game has
		/// started.
		/// </summary>
		private Vector2D firstSightPosition;

		private StoryState storyState;
		/// <summary>
		/// True between StartTalking and EndTalking. While it is false, UpdateTalking returns false
		/// at once.
		/// </summary>
		protected Boolean IsTalking { get; private set; }
		/// <summary>
		/// Asks the next UpdateTalking call to run queued actions. It is set by a click, Enter,
		/// Space, Ctrl, ClickTalking and the end of Sleep, and cleared at the end of every
		/// UpdateTalking call.
		/// </summary>
		private Boolean isClickedTalking;
		/// <summary>
		/// True while a synchronous action's fade, reveal or wait is running. UpdateTalking takes
		/// nothing from the queue until that action's completion callback clears it.
		/// </summary>
		private Boolean isExecutingTalkingEvent;
		/// <summary>
		/// Dialogue actions in script order. The helpers enqueue them, UpdateTalking dequeues them,
		/// and StartTalking clears the queue.
		/// </summary>
		private Queue<Action> talkingEvent = new Queue<Action>();
		private Actor2DSprite backBlackA;
		private Actor2DSprite humanLA;
		private Actor2DSprite humanCA;
		private Actor2DSprite humanRA;
		private Actor2DSprite textWindowA;
		private Actor2DMultiLineText textA;
		private Actor2DSprite imageA;
		private Texture textWindowTex;
		private Texture loadingTex;
		/// <summary>
		/// Frames spent initializing. OnDraw uses it to pick the loading spinner's animation cell.
		/// </summary>
		private Int32 loadingCount;
		private Actor2DAim aim;

		/// <summary>
		/// Home buildings and their free spawn cells, per player number. AddRandomUnit indexes it
		/// by playerNum, so an entry must exist for that player or the lookup throws.
		/// </summary>
		protected Dictionary<Int32, List<Home>> BuildingUnitPos;

		/// <summary>
		/// Passes 0 to the base scene and resets game settings. All pause-menu controls start
		/// hidden, not updated and disabled; the Change methods switch them on.
		/// </summary>
		public ScnGameStory() : base(0)
		{
			GameSetting.Reset();
			IsStoryMode = true;
			IsTalking = false;

			for (int i = 0; i < 4; i++)
			{
				colors[i] = new Color(0, 0, 0, 0.7f);
			}

			escapeBtn = new ActTextButton();
			escapeBtn.ColorOver = Color.Red;
			escapeBtn.Font = CommonResource.BigFont;
			escapeBtn.Text = "選択画面に戻る";
			escapeBtn.IsShown = false;
			escapeBtn.IsUpdated = false;
			escapeBtn.Enabled = false;
			// 2147483646 is Int32.MaxValue - 1. This puts the buttons above the dimming rectangle,
			// which OnDraw draws at Int32.MaxValue - 2.
			escapeBtn.DrawingPriority = 2147483646;
			escapeBtn.MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				ChangeSelectEscape();
			};

			escapeYesBtn = new ActTextButton();
			escapeYesBtn.ColorOver = Color.Red;
			escapeYesBtn.Font = CommonResource.BigFont;
			escapeYesBtn.Text = "はい";
			escapeYesBtn.IsShown = false;
			escapeYesBtn.IsUpdated = false;
			escapeYesBtn.Enabled = false;
			escapeYesBtn.DrawingPriority = 2147483646;
			escapeYesBtn.MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				// Ends the game, then ChangeEscape sets the Escaping state. In that state
				// OnUpdating no longer reacts to Menu or right-click.
				GameOver();
				ChangeEscape();
			};

			escapeNoBtn = new ActTextButton();
			escapeNoBtn.ColorOver = Color.Red;
			escapeNoBtn.Font = CommonResource.BigFont;
			escapeNoBtn.Text = "いいえ";
			escapeNoBtn.IsShown = false;
			escapeNoBtn.IsUpdated = false;
			escapeNoBtn.Enabled = false;
			escapeNoBtn.DrawingPriority = 2147483646;
			escapeNoBtn.MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				ChangePause();
			};

			AddActor(escapeBtn);
			AddActor(escapeYesBtn);
			AddActor(escapeNoBtn);

			// Lays the five speed buttons 100 pixels apart around x 400. (i - 2) * 100 + 400 gives
			// 200, 300, 400, 500 and 600, all at y 430.
			for (int i = 0; i < 5; i++)
			{
				speedBtns[i] = new ActTextButton();
				speedBtns[i].ColorOver = Color.Red;
				speedBtns[i].Font = CommonResource.BigFont;
				speedBtns[i].IsShown = false;
				speedBtns[i].IsUpdated = false;
				speedBtns[i].Enabled = false;
				speedBtns[i].DrawingPriority = 2147483646; ;
				speedBtns[i].Position = new Vector2D((i - 2) * 100 + 400, 430);

				AddActor(speedBtns[i]);
			}

			// Each speed button writes its value to Program.DefaultFPS, copies it to SaveData.FPS
			// through a string round trip to Byte, and saves. The first two use the constants
			// textWindowPriority and textPriority, which are 10 and 20.
			speedBtns[0].Text = "凄く遅い";
			speedBtns[0].MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				Program.DefaultFPS = textWindowPriority;
				SaveData.FPS = Byte.Parse(Program.DefaultFPS.ToString());
				SaveData.Save();
			};
			// Each frame this grays the button whose value equals the current Program.DefaultFPS.
			speedBtns[0].Update += delegate
			{
				if (Program.DefaultFPS == textWindowPriority)
				{
					speedBtns[0].ColorNormal = Color.Gray;
				}
				else
				{
					speedBtns[0].Color = Color.White;
				}
			};

			speedBtns[1].Text = "遅い";
			speedBtns[1].MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				Program.DefaultFPS = textPriority;
				SaveData.FPS = Byte.Parse(Program.DefaultFPS.ToString());
				SaveData.Save();
			};
			speedBtns[1].Update += delegate
			{
				if (Program.DefaultFPS == textPriority)
				{
					speedBtns[1].ColorNormal = Color.Gray;
				}
				else
				{
					speedBtns[1].Color = Color.White;
				}
			};

			speedBtns[2].Text = "普通";
			speedBtns[2].MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				Program.DefaultFPS = 30;
				SaveData.FPS = Byte.Parse(Program.DefaultFPS.ToString());
				SaveData.Save();
			};
			speedBtns[2].Update += delegate
			{
				if (Program.DefaultFPS == 30)
				{
					speedBtns[2].ColorNormal = Color.Gray;
				}
				else
				{
					speedBtns[2].Color = Color.White;
				}
			};

			speedBtns[3].Text = "速い";
			speedBtns[3].MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				Program.DefaultFPS = 45;
				SaveData.FPS = Byte.Parse(Program.DefaultFPS.ToString());
				SaveData.Save();
			};
			speedBtns[3].Update += delegate
			{
				if (Program.DefaultFPS == 45)
				{
					speedBtns[3].ColorNormal = Color.Gray;
				}
				else
				{
					speedBtns[3].Color = Color.White;
				}
			};

			speedBtns[4].Text = "凄く速い";
			speedBtns[4].MouseDown += delegate
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;
				Program.DefaultFPS = 60;
				SaveData.FPS = Byte.Parse(Program.DefaultFPS.ToString());
				SaveData.Save();
			};
			speedBtns[4].Update += delegate
			{
				if (Program.DefaultFPS == 60)
				{
					speedBtns[4].ColorNormal = Color.Gray;
				}
				else
				{
					speedBtns[4].Color = Color.White;
				}
			};
		}

		/// <summary>
		/// Creates the field and UI scenes before base.OnStart runs.
		/// </summary>
		public override void OnStart()
		{
			SceneField = new ScnField(this);
			SceneUI = new ScnUI(this);
			base.OnStart();
		}

		/// <summary>
		/// Builds the dialogue actors hidden and prepares the initialization enumerators.
		/// OnUpdateSync is what actually steps the enumerators.
		/// </summary>
		public override void OnFirstSync()
		{
			base.OnFirstSync();

			textWindowTex = GraphicsManager.CreateTexture("Story/TalkingWindow.png");
			loadingTex = GraphicsManager.CreateTexture("System/Loading/loading.png");

			// Field and UI stay frozen and hidden until OnUpdateSync finishes initialization.
			SceneField.IsUpdated = false;
			SceneUI.IsUpdated = false;
			SceneField.IsShown = false;
			SceneUI.IsShown = false;

			backBlackA = new Actor2DSprite();
			backBlackA.IsShown = false;
			AddActor(backBlackA);
			humanLA = new Actor2DSprite();
			humanLA.IsShown = false;
			AddActor(humanLA);
			humanCA = new Actor2DSprite();
			humanCA.IsShown = false;
			AddActor(humanCA);
			humanRA = new Actor2DSprite();
			humanRA.IsShown = false;
			AddActor(humanRA);
			imageA = new Actor2DSprite();
			imageA.IsShown = false;
			imageA.CenterPosition = CenterPosition.Center;
			AddActor(imageA);
			// The dialogue window's top-left corner sits at (0, 440). The text inside it starts at
			// (80, 470) and wraps at 640 pixels.
			textWindowA = new Actor2DSprite();
			textWindowA.CenterPosition = CenterPosition.UpLeft;
			textWindowA.Position = new Vector2D(0, 440);
			textWindowA.Texture = textWindowTex;
			textWindowA.IsShown = false;
			textWindowA.DrawingPriority = textWindowPriority;
			AddActor(textWindowA);
			textA = new Actor2DMultiLineText();
			textA.CenterPosition = CenterPosition.UpLeft;
			textA.Width = 640;
			textA.Position = new Vector2D(80f, 470f);
			textA.IsShown = false;
			textA.DrawingPriority = textPriority;
			AddActor(textA);

			aim = new Actor2DAim();
			AddActor(aim);

			// A subclass must override CreateInitializeStoryParamater to return a Story, because
			// Civilizations and SightPosition are read from the result straight away.
			var param = CreateInitializeStoryParamater();
			SetPlayerCount(param.Civilizations.Length);
			initializeMethod = Main.InitializeStory(this, param).GetEnumerator();

			firstSightPosition = param.SightPosition;

			GetInitializeMethod();

			initializeStoryMethod = GetInitializeMethod().GetEnumerator();

			// Restores the frame rate from the saved setting, which the speed buttons also write.
			Program.DefaultFPS = SaveData.FPS;
		}

		public override void OnUpdateSync()
		{
			if (storyState == StoryState.Initialize)
			{
				// Thanks to short-circuiting, the subclass enumerator starts only after Main's
				// returns false. Any frame that still has work increments loadingCount and
				// returns.
				if (initializeMethod.MoveNext() ||
					(initializeStoryMethod != null && initializeStoryMethod.MoveNext()))
				{
					loadingCount++;
					return;
				}

				// Player 0 is the local user under SystemData.MyName. Every other civilization
				// gets InitializeData(1, ...) and is named "Com" plus its index, for example
				// "Com1" and "Com2".
				m_Users[0] = UserCreator.CreateUser(new User.InitializeData(0, SystemData.MyName));
				m_Users[0].main = Main;
				m_Users[0].ai = Main.Civilizations[0].AI;
				Main.Civilizations[0].PlayerName = SystemData.MyName;
				for (Int32 i = 1; i < Main.Civilizations.Length; i++)
				{
					m_Users[i] = UserCreator.CreateUser(new User.InitializeData(1, "Com" + i));
					m_Users[i].main = Main;
					m_Users[i].ai = Main.Civilizations[i].AI;
					Main.Civilizations[i].PlayerName = "Com" + i;
				}

				// Casts user 0 to Human, so UserCreator must return a Human for InitializeData(0,
				// ...).
				m_Button.human = (Human)this.m_Users[0];
				m_Button.human.btn = m_Button;

				GC.Collect();
				storyState = StoryState.Playing;
				// The null check keeps a coroutine that already exists from being restarted.
				if (updateMethod == null)
				{
					updateMethod = GetUpdateMethod().GetEnumerator();
				}

				SceneField.IsUpdated = true;
				SceneUI.IsUpdated = true;
				SceneField.IsShown = true;
				SceneUI.IsShown = true;
				StartGame();
				SetSight(0, firstSightPosition.X, firstSightPosition.Y);

				// Each handler queues an event whose callback returns true every frame until the
				// left mouse button reads Release. It then calls GameOver and returns false.
				Action onWin = delegate
				{
					// 勝利条件が満たされた時
					AddEvent(s => Scene2DEventState.Wait, s =>
					{
						if (Mouse.LeftState == MouseState.Release)
						{
							Console.WriteLine("Scene:GameStory:WinEvent:MousePull");
							GameOver();
							return false;
						}
						return true;
					});
				};
				Action onLose = delegate
				{
					// 敗北条件が満たされた時
					AddEvent(s => Scene2DEventState.Wait, s =>
					{
						if (Mouse.LeftState == MouseState.Release)
						{
							Console.WriteLine("Scene:GameStory:LoseEvent:MousePull");
							GameOver();
							return false;
						}
						return true;
					});
				};

				AddGameOverActors(onWin, onLose);

				// メッセージの設定
				Main.messageManager.MessagePosition = new Point2D(textWindowPriority, 30);

				// From this point the UI menu button opens the pause menu through PushMenuButton.
				Main.G.SceneUI.MenuButton.MouseDown += this.PushMenuButton;
			}
		}

		public override void OnUpdating()
		{
			if (storyState == StoryState.Playing)
			{
				// Users are updated and their messages handed over before base.OnUpdating
				// processes the frame.
				UpdateUser();
				receivedMessages = usermessages;
				base.OnUpdating();

				// Returning on game over skips the isPushed reset below. After the first handled
				// click, buttons therefore stay ignored.
				if (Main.IsGameOver())
				{
					return;
				}

				isPushed = false;

				// In Playing, the menu shortcut pauses. In Pause or SelectEscape, the shortcut or
				// a right-click returns to Playing. In Escaping, neither works.
				if (state == State.Playing)
				{
					if (User.ShortCut.Utl.IsPushed(SystemData.cdata.Menu))
					{
						ChangePause();
					}
				}
				else if (state != State.Escaping)
				{
					if (User.ShortCut.Utl.IsPushed(SystemData.cdata.Menu) ||
						Mouse.RightState == MouseState.Push)
					{
						ChangePlaying();
					}
				}
			}
		}

		public override void OnUpdated()
		{
			if (storyState == StoryState.Initialize)
			{
				return;
			}
			else if (storyState == StoryState.Playing)
			{
				base.OnUpdated();
				// Runs the script one step per frame, after base.OnUpdated. Its return value is
				// ignored, so a finished script simply has no further effect.
				updateMethod.MoveNext();
			}
		}

		public override void OnDraw()
		{
			base.OnDraw();

			if (storyState == StoryState.Initialize)
			{
				// loadingTex is read as a vertical strip of 32x32 cells, and loadingCount % 8
				// picks the row. For example, a count of 11 gives row 3, a source rectangle
				// starting at y 96.
				DrawRectangle(new Vector2D(750.0f, 550.0f), Vector2D.Zero, CenterPosition.Center,
							  0.0f, new Vector2D(1.0f, 1.0f), new RectF(0, 32.0f * (loadingCount % 8), 32, 32),
							  loadingTex, new Color[] { Color.White, Color.White, Color.White, Color.White },
							  AlphaBlend.Blend, Int32.MaxValue);
				DrawText(new Vector2D(500.0f, 550.0f), Vector2D.Zero, CenterPosition.Center, "少女読込中...",
						 CommonResource.Font.FontSize, Color.White, CommonResource.Font, Int32.MaxValue);
			}

			// Dims the whole display and shows the right-click hint behind the menu controls in
			// every non-Playing state.
			if (state != State.Playing)
			{
				DrawRectangle(new Vector2D(0, 0), new Vector2D(), CenterPosition.UpLeft,
							  0.0f, new Vector2D(1.0f, 1.0f), new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y),
							  null, colors, AlphaBlend.Blend, 2147483645);

				DrawText(new Vector2D(580, 580), Vector2D.Zero, CenterPosition.Center, "右クリックでゲーム画面に戻ります。",
						 CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont, 2147483646);
			}
			if (state == State.Pause)
			{
				DrawRectangle(new Vector2D(0, 100), new Vector2D(), CenterPosition.UpLeft,
							  0.0f, new Vector2D(1.0f, 1.0f), new RectF(0, 0, SystemData.Pause.Size.X, SystemData.Pause.Size.Y),
							  SystemData.Pause, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Blend, 2147483646);

				DrawText(new Vector2D(400, 400), Vector2D.Zero, CenterPosition.Center, "■　ゲームの速度",
						 CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont, 2147483646);
			}
			else if (state == State.SelectEscape)
			{
				DrawText(new Vector2D(400, 200), Vector2D.Zero, CenterPosition.Center, "■　選択画面に戻りますか？",
						 CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont, 2147483646);
			}
		}

		#region callback

		/// <summary>
		/// Stops battle, win and lose music, and resets Program.DefaultFPS to 30 so the story's
		/// speed setting does not carry over.
		/// </summary>
		public override void OnDestruct()
		{
			base.OnDestruct();

			if (ResourceSound.Battle_BGM != null)
			{
				ResourceSound.Battle_BGM.Stop();
			}
			ResourceSound.GetStreamSound("Win").Stop();
			ResourceSound.GetStreamSound("Lose").Stop();

			Program.DefaultFPS = 30;
			GC.Collect();
		}

		/// <summary>
		/// Hooked to the UI menu button. It only pauses from Playing and respects the per-frame
		/// isPushed guard.
		/// </summary>
		private void PushMenuButton()
		{
			if (state == State.Playing)
			{
				if (isPushed)
				{
					return;
				}
				isPushed = true;

				ChangePause();
			}
		}
		#endregion

		protected virtual Story CreateInitializeStoryParamater()
		{
			return null;
		}

		protected virtual IEnumerable GetInitializeMethod()
		{
			yield return null;
		}

		protected virtual IEnumerable GetUpdateMethod()
		{
			yield return null;
		}

		/// <summary>
		/// Pauses Main and clears the action queue, so any helper calls made before this one are
		/// lost: call StartTalking first, then queue actions. Portraits start at alpha 0 along the
		/// bottom edge at quarter widths; an 800-pixel display gives x 200, 400 and 600.
		/// </summary>
		protected void StartTalking()
		{
			Cursor.ShowMessage = false;
			Main.Pause();
			IsTalking = true;
			talkingEvent.Clear();
			backBlackA.Color = Color.Black;
			backBlackA.Color.A = 0.5f;
			backBlackA.DrawingPriority = 0;
			backBlackA.IsShown = true;
			backBlackA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			backBlackA.CenterPosition = CenterPosition.UpLeft;
			humanLA.Color = Color.White;
			humanLA.Color.A = 0;
			humanLA.CenterPosition = CenterPosition.DownCenter;
			humanLA.Position = new Vector2D(Core.DisplaySize.X / 4f * 1, Core.DisplaySize.Y);
			humanLA.IsShown = true;
			humanCA.Color = Color.White;
			humanCA.Color.A = 0;
			humanCA.CenterPosition = CenterPosition.DownCenter;
			humanCA.Position = new Vector2D(Core.DisplaySize.X / 4f * 2, Core.DisplaySize.Y);
			humanCA.IsShown = true;
			humanRA.Color = Color.White;
			humanRA.Color.A = 0f;
			humanRA.CenterPosition = CenterPosition.DownCenter;
			humanRA.Position = new Vector2D(Core.DisplaySize.X / 4f * 3, Core.DisplaySize.Y);
			humanRA.IsShown = true;
			imageA.Color = Color.White;
			imageA.Color.A = 0f;
			imageA.IsShown = true;
			textWindowA.IsShown = true;
			textA.Font = CommonResource.TalkingFont;
			textA.IsShown = true;
			isExecutingTalkingEvent = false;

			// Requests an advance so the first batch of queued actions runs on the next
			// UpdateTalking without any input.
			ClickTalking();
		}

		/// <summary>
		/// Resumes Main and hides every dialogue actor. The queue is not cleared here.
		/// </summary>
		protected void EndTalking()
		{
			Cursor.ShowMessage = true;
			Main.Resume();
			IsTalking = false;
			backBlackA.IsShown = false;
			humanLA.IsShown = false;
			humanCA.IsShown = false;
			humanRA.IsShown = false;
			imageA.IsShown = false;
			textWindowA.IsShown = false;
			textA.IsShown = false;
		}

		/// <summary>
		/// Returns true while dialogue should keep blocking. Returns false when not talking, or
		/// when the queue is empty and an advance was requested. For example, with SetHuman(0, t,
		/// false) and then SetText(s) queued, one advance runs the portrait fade and then the text.
		/// The text action sets isExecutingTalkingEvent, so the loop stops there.
		/// </summary>
		protected Boolean UpdateTalking()
		{
			if (!IsTalking)
			{
				return false;
			}

			// While a pause menu is open, dialogue keeps blocking without reading any input.
			if (state != State.Playing)
			{
				return true;
			}
			Main.Pause();

			Boolean isClicked = false;
			// Only a real press (left click, Enter, Space) sets isClicked and plays the click
			// sound; holding Ctrl advances silently. An advance already requested, for example by
			// ClickTalking, is kept.
			if (!isClickedTalking)
			{
				isClicked = Mouse.LeftState == MouseState.Push ||
									Keyborad.GetState(KeyCode.ENTER) == KeyState.Push ||
									Keyborad.GetState(KeyCode.KEY_SPACE) == KeyState.Push;
				isClickedTalking = isClicked ||
					Keyborad.GetState(KeyCode.LCTRL) == KeyState.Pull ||
					Keyborad.GetState(KeyCode.RCTRL) == KeyState.Pull;
			}
			if (!isExecutingTalkingEvent)
			{
				if (!isExecutingTalkingEvent &&
					talkingEvent.Count == 0 &&
					isClickedTalking)
				{
					return false;
				}
				if (isClicked)
				{
					CommonResource.StaticSounds.GetSound("Click").Play(false);
				}
				// Runs non-synchronous actions back to back. It stops after the first synchronous
				// action, because that action sets isExecutingTalkingEvent.
				while (!isExecutingTalkingEvent &&
					talkingEvent.Count > 0 &&
					isClickedTalking)
				{
					var call = talkingEvent.Dequeue();
					call();
				}
			}

			// Clears the request, so input arriving while a synchronous action is still running is
			// dropped.
			isClickedTalking = false;

			return true;
		}

		protected void ClickTalking()
		{
			isClickedTalking = true;
		}

		/// <summary>
		/// target 0, 1 and 2 select the left, center and right portrait. Any other value leaves
		/// targetA null, and the queued action throws when it runs.
		/// </summary>
		protected void SetHuman(Int32 target, Texture texture, Boolean isSync = true)
		{
			Actor2DSprite targetA = null;
			Actor2DSprite nontarget0A = null;
			Actor2DSprite nontarget1A = null;
			if (target == 0)
			{
				targetA = humanLA;
				nontarget0A = humanCA;
				nontarget1A = humanRA;
			}
			else if (target == 1)
			{
				targetA = humanCA;
				nontarget0A = humanLA;
				nontarget1A = humanRA;
			}
			else if (target == 2)
			{
				targetA = humanRA;
				nontarget0A = humanLA;
				nontarget1A = humanCA;
			}
			Action addEvent = delegate
			{
				if (isSync)
				{
					isExecutingTalkingEvent = true;
				}
				targetA.Texture = texture;
				// The new speaker gets priority 1 so it is drawn over the other two portraits at
				// 0.
				targetA.DrawingPriority = 1;
				nontarget0A.DrawingPriority = 0;
				nontarget1A.DrawingPriority = 0;

				Int32 count = EasingFrame;
				if (Keyborad.GetState(KeyCode.LCTRL) == KeyState.Pull ||
					Keyborad.GetState(KeyCode.RCTRL) == KeyState.Pull)
				{
					count = 5;
				}
				targetA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Ready, EasingEnd.Stop), 0, count,
					a =>
					{
						if (isSync)
						{
							isExecutingTalkingEvent = false;
						}
					});
				// Only portraits at exactly full alpha are dimmed to 0.5. Portraits already dimmed
				// or hidden are left as they are.
				if (nontarget0A.Color.A == 1)
				{
					nontarget0A.AddMover(Actor2DMover.EaseAlphaTo(0.5f, EasingStart.Ready, EasingEnd.Stop), 0, count, null);
				}
				if (nontarget1A.Color.A == 1)
				{
					nontarget1A.AddMover(Actor2DMover.EaseAlphaTo(0.5f, EasingStart.Ready, EasingEnd.Stop), 0, count, null);
				}
			};
			talkingEvent.Enqueue(addEvent);
		}

		/// <summary>
		/// Fades one portrait to alpha 0 and removes its texture once the fade completes. An
		/// unknown target throws when the action runs.
		/// </summary>
		protected void ClearHuman(Int32 target, Boolean isSync = true)
		{
			Actor2DSprite targetA = null;
			if (target == 0)
			{
				targetA = humanLA;
			}
			else if (target == 1)
			{
				targetA = humanCA;
			}
			else if (target == 2)
			{
				targetA = humanRA;
			}
			Action addEvent = delegate
			{
				if (isSync)
				{
					isExecutingTalkingEvent = true;
				}

				Int32 count = EasingFrame;
				if (Keyborad.GetState(KeyCode.LCTRL) == KeyState.Pull ||
					Keyborad.GetState(KeyCode.RCTRL) == KeyState.Pull)
				{
					count = 5;
				}
				targetA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Ready, EasingEnd.Stop), 0, count,
					a =>
					{
						targetA.Texture = null;
						if (isSync)
						{
							isExecutingTalkingEvent = false;
						}
					});
			};
			talkingEvent.Enqueue(addEvent);
		}

		/// <summary>
		/// Fades all three portraits with the same frame count. In synchronous mode, any of the
		/// three completion callbacks clears isExecutingTalkingEvent.
		/// </summary>
		protected void ClearHuman(Boolean isSync = true)
		{
			Action addEvent = delegate
			{
				if (isSync)
				{
					isExecutingTalkingEvent = true;
				}

				Int32 count = EasingFrame;
				if (Keyborad.GetState(KeyCode.LCTRL) == KeyState.Pull ||
					Keyborad.GetState(KeyCode.RCTRL) == KeyState.Pull)
				{
					count = 5;
				}
				humanLA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Ready, EasingEnd.Stop), 0, count,
					a =>
					{
						humanLA.Texture = null;
						if (isSync)
						{
							isExecutingTalkingEvent = false;
						}
					});
				humanCA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Ready, EasingEnd.Stop), 0, count,
					a =>
					{
						humanCA.Texture = null;
						if (isSync)
						{
							isExecutingTalkingEvent = false;
						}
					});
				humanRA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Ready, EasingEnd.Stop), 0, count,
					a =>
					{
						humanRA.Texture = null;
						if (isSync)
						{
							isExecutingTalkingEvent = false;
						}
					});
			};
			talkingEvent.Enqueue(addEvent);
		}

		/// <summary>
		/// Replaces the text and reveals it character by character over count frames. A None mover
		/// of the same length waits out the reveal before clearing isExecutingTalkingEvent.
		/// </summary>
		protected void SetText(String text, Boolean isSync = true)
		{
			Action addEvent = delegate
			{
				if (isSync)
				{
					isExecutingTalkingEvent = true;
				}

				Int32 count = EasingFrame;
				if (Keyborad.GetState(KeyCode.LCTRL) == KeyState.Pull ||
					Keyborad.GetState(KeyCode.RCTRL) == KeyState.Pull)
				{
					count = 5;
				}

				textA.Text = text;
				textA.ShowScrollText(count);
				textA.AddMover(Actor2DMover.None(), 0, count,
					a =>
					{
						if (isSync)
						{
							isExecutingTalkingEvent = false;
						}
					});
			};
			talkingEvent.Enqueue(addEvent);
		}

		/// <summary>
		/// With a texture, sets it at the given position and fades it in. With null, fades the
		/// current image out and leaves its texture and position in place.
		/// </summary>
		protected void ShowImage(Texture texture, Vector2D position, Boolean isSync = true)
		{
			Action addEvent = delegate
			{
				if (isSync)
				{
					isExecutingTalkingEvent = true;
				}

				Int32 count = EasingFrame;
				if (Keyborad.GetState(KeyCode.LCTRL) == KeyState.Pull ||
					Keyborad.GetState(KeyCode.RCTRL) == KeyState.Pull)
				{
					count = 5;
				}
				if (texture != null)
				{
					imageA.Texture = texture;
					imageA.Position = position;
					imageA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Ready, EasingEnd.Stop), 0, count,
						a =>
						{
							if (isSync)
							{
								isExecutingTalkingEvent = false;
							}
						});
				}
				else
				{
					imageA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Ready, EasingEnd.Stop), 0, count,
						a =>
						{
							if (isSync)
							{
								isExecutingTalkingEvent = false;
							}
						});
				}
			};
			talkingEvent.Enqueue(addEvent);
		}

		protected void ClearImage(Boolean isSync = true)
		{
			Action addEvent = delegate
			{
				if (isSync)
				{
					isExecutingTalkingEvent = true;
				}

				Int32 count = EasingFrame;
				if (Keyborad.GetState(KeyCode.LCTRL) == KeyState.Pull ||
					Keyborad.GetState(KeyCode.RCTRL) == KeyState.Pull)
				{
					count = 5;
				}
				imageA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Ready, EasingEnd.Stop), 0, count,
					a =>
					{
						if (isSync)
						{
							isExecutingTalkingEvent = false;
						}
					});
			};
			talkingEvent.Enqueue(addEvent);
		}

		/// <summary>
		/// Always synchronous, whatever the other helpers' isSync is. If Ctrl registers as clicked,
		/// the wait is divided by three using integer division (30 frames becomes 10). When the
		/// wait ends, ClickTalking makes the queue continue without input.
		/// </summary>
		protected void Sleep(Int32 frame)
		{
			Action addEvent = () =>
			{
				isExecutingTalkingEvent = true;
				if (Keyborad.IsClicked(KeyCode.LCTRL) ||
					Keyborad.IsClicked(KeyCode.RCTRL))
				{
					frame /= 3;
				}
				textA.AddMover(Actor2DMover.None(), 0, frame,
					a =>
					{
						isExecutingTalkingEvent = false;
						ClickTalking();
					});
			};
			talkingEvent.Enqueue(addEvent);
		}

		/// <summary>
		/// Uses the first category, in dictionary order, whose Pattern[0] is set; if there is none,
		/// nothing is added. Tiles become pixel centers at x * 32 + 16, so tile 3 maps to 112.
		/// </summary>
		protected void AddUnitFarmer(Int32 x, Int32 y, Int32 pnum)
		{
			var civ = Main.Civilizations[pnum];
			UnitCategory category = null;
			foreach (var pair in civ.UnitCategories)
			{
				var cat = pair.Value;
				if (cat.Pattern[0])
				{
					category = cat;
					break;
				}
			}
			if (category == null)
			{
				return;
			}
			Main.m_UnitManager.AddUnit(x * 32.0f + 16.0f, y * 32.0f + 16.0f, civ.pnum, category);
		}

		/// <summary>
		/// unique is a zero-based index over the categories with Unique set, in dictionary order.
		/// Returns null when there are fewer such categories, for example when asking for index 2
		/// with only two available.
		/// </summary>
		protected Unit AddUnitUnique(Int32 x, Int32 y, Int32 unique, Int32 pnum)
		{
			var civ = Main.Civilizations[pnum];
			UnitCategory category = null;
			Int32 count = 0;
			foreach (var pair in civ.UnitCategories)
			{
				var cat = pair.Value;
				if (cat.Unique)
				{
					if (count == unique)
					{
						category = cat;
						break;
					}
					count++;
				}
			}
			if (category == null)
			{
				return null;
			}
			return Main.m_UnitManager.AddUnit(x * 32.0f + 16.0f, y * 32.0f + 16.0f, civ.pnum, category);
		}

		protected Unit AddUnit(int x, int y, UnitCategory category, int pnum)
		{
			var civ = Main.Civilizations[pnum];
			return Main.m_UnitManager.AddUnit(x * 32.0f + 16.0f, y * 32.0f + 16.0f, civ.pnum, category);
		}

		/// <summary>
		/// Converts a tile to a pixel position at x * 32 + 64, so tile 3 maps to 160. The last
		/// argument passed is 100f.
		/// </summary>
		protected void AddBuilding(Int32 x, Int32 y, Int32 pnum, BuildingCategory category)
		{
			Main.m_BuildingManager.AddBuilding(x * 32.0f + 64.0f, y * 32.0f + 64.0f, Main.Civilizations[pnum].pnum, category, 100f);
		}

		/// <summary>
		/// Has an effect only when the drawn user is a Human. It posts the defeat notice and then
		/// gives up for that user.
		/// </summary>
		protected void GiveUp()
		{
			if (DrawnUser is Human)
			{
				SendMessage("敗北条件を満たしました。自動的にゲームを放棄します。");

				((Human)DrawnUser).GiveUp();
			}
		}

		protected void SendMessage(String text)
		{
			Main.messageManager.AddMessage(0, text, 1, true);
		}

		protected void SetAim(String text)
		{
			aim.Text = text;
		}

		/// <summary>
		/// Resumes Main and turns off every menu control.
		/// </summary>
		private void ChangePlaying()
		{
			state = State.Playing;
			Cursor.ShowMessage = true;
			Main.Resume();

			escapeBtn.IsUpdated = false;
			escapeBtn.IsShown = false;
			escapeBtn.Enabled = false;

			escapeYesBtn.IsUpdated = false;
			escapeYesBtn.IsShown = false;
			escapeYesBtn.Enabled = false;

			escapeNoBtn.IsUpdated = false;
			escapeNoBtn.IsShown = false;
			escapeNoBtn.Enabled = false;

			foreach (var btn in speedBtns)
			{
				btn.IsUpdated = false;
				btn.IsShown = false;
				btn.Enabled = false;
			}
		}

		/// <summary>
		/// Pauses Main and shows the escape button centered horizontally at y 350 with the five
		/// speed buttons. The yes/no prompt stays hidden.
		/// </summary>
		private void ChangePause()
		{
			state = State.Pause;
			Cursor.ShowMessage = false;
			Main.Pause();

			escapeBtn.Position.X = Core.DisplaySize.X / 2;
			escapeBtn.Position.Y = 350;
			escapeBtn.IsUpdated = true;
			escapeBtn.IsShown = true;
			escapeBtn.Enabled = true;

			escapeYesBtn.IsUpdated = false;
			escapeYesBtn.IsShown = false;
			escapeYesBtn.Enabled = false;

			escapeNoBtn.IsUpdated = false;
			escapeNoBtn.IsShown = false;
			escapeNoBtn.Enabled = false;

			foreach (var btn in speedBtns)
			{
				btn.IsUpdated = true;
				btn.IsShown = true;
				btn.Enabled = true;
			}
		}

		/// <summary>
		/// Places "yes" and "no" 150 pixels either side of the display center; an 800-pixel display
		/// gives x 250 and 550.
		/// </summary>
		private void ChangeSelectEscape()
		{
			state = State.SelectEscape;

			escapeBtn.IsUpdated = false;
			escapeBtn.IsShown = false;
			escapeBtn.Enabled = false;

			escapeYesBtn.Position.X = Core.DisplaySize.X / 2 - 150;
			escapeYesBtn.Position.Y = 350;
			escapeYesBtn.IsUpdated = true;
			escapeYesBtn.IsShown = true;
			escapeYesBtn.Enabled = true;

			escapeNoBtn.Position.X = Core.DisplaySize.X / 2 + 150;
			escapeNoBtn.Position.Y = 350;
			escapeNoBtn.IsUpdated = true;
			escapeNoBtn.IsShown = true;
			escapeNoBtn.Enabled = true;

			foreach (var btn in speedBtns)
			{
				btn.IsUpdated = false;
				btn.IsShown = false;
				btn.Enabled = false;
			}
		}

		private void ChangeEscape()
		{
			state = State.Escaping;

			escapeBtn.IsUpdated = false;
			escapeBtn.IsShown = false;
			escapeBtn.Enabled = false;

			escapeYesBtn.Position.Y = 350;
			escapeYesBtn.IsUpdated = false;
			escapeYesBtn.IsShown = false;
			escapeYesBtn.Enabled = false;

			escapeNoBtn.Position.Y = 350;
			escapeNoBtn.IsUpdated = false;
			escapeNoBtn.IsShown = false;
			escapeNoBtn.Enabled = false;

			foreach (var btn in speedBtns)
			{
				btn.IsUpdated = false;
				btn.IsShown = false;
				btn.Enabled = false;
			}
		}

		protected void AddRandomUnit(Random random, Int32 playerNum, UInt32 unitPosIndex, Int32 loopCount)
		{
			AddRandomUnit(random, playerNum, unitPosIndex, loopCount, _ => { });
		}

		/// <summary>
		/// For each of the player's homes, adds loopCount units. Each unit's army category is
		/// chosen at random, and onAdding is called with every new unit.
		/// </summary>
		protected void AddRandomUnit(Random random, Int32 playerNum, UInt32 unitPosIndex, Int32 loopCount, Action<Unit> onAdding)
		{
			UnitCategory category = null;
			// Skips homes whose building has changed owner or is no longer a HomeCenter.
			foreach (var home in BuildingUnitPos[playerNum].Where(a =>
					this.Main.m_BuildingManager.Buildings[a.Index].pnum == playerNum &&
					this.Main.m_BuildingManager.Buildings[a.Index].Category.type ==
						BuildingType.HomeCenter))
			{
				for (Int32 i = 0; i < loopCount; i++)
				{
					// random.Next(3) returns 0, 1 or 2. First throws InvalidOperationException if
					// no category has the matching HotKeyName.
					switch (random.Next(3))
					{
						case 0:
							category = this.Main.Civilizations[playerNum].UnitCategories
								.Where(a => a.Value.HotKeyName == "RedArmy")
									.Select(a => a.Value)
									.First();
							break;
						case 1:
							category = this.Main.Civilizations[playerNum].UnitCategories
								.Where(a => a.Value.HotKeyName == "GreenArmy")
									.Select(a => a.Value)
									.First();
							break;
						case 2:
							category = this.Main.Civilizations[playerNum].UnitCategories
								.Where(a => a.Value.HotKeyName == "BlueArmy")
									.Select(a => a.Value)
									.First();
							break;
					}
					// Steps through the spawn cells starting at unitPosIndex and wraps around.
					// With index 3, loopCount 4 and 20 cells, cells 3 to 6 are used. An empty
					// UnitPos makes the modulo divide by zero.
					var unit = AddUnit(
						home.UnitPos[(unitPosIndex + i) % home.UnitPos.Length].Item1,
						home.UnitPos[(unitPosIndex + i) % home.UnitPos.Length].Item2,
						category, playerNum);
					onAdding.Invoke(unit);
				}
			}
		}

		/// <summary>
		/// Index is a position in Main.m_BuildingManager.Buildings. UnitPos holds the free CSV
		/// cells around that building as (row, column).
		/// </summary>
		protected class Home
		{
			public Int32 Index;
			public Tuple<Int32, Int32>[] UnitPos;
		}

		/// <summary>
		/// Reads the map CSV and, for each cell whose text contains key, collects the empty
		/// in-bounds cells on a square ring around it. The ring lists are grouped by the player
		/// number written before the first underscore.
		/// </summary>
		private Dictionary<Int32, List<Tuple<Int32, Int32>[]>> GetStaticUnitPos(String mapFilePath, String key, Int32 widthh)
		{
			List<Tuple<Int32, Int32>> round = new List<Tuple<Int32, Int32>>();
			// The four ranges trace the ring edges as (row offset, column offset): left column
			// downward, bottom row rightward, right column upward, top row leftward. Each corner
			// appears twice.
			round.AddRange(Enumerable.Range(0, widthh).Select(a => new Tuple<int,int>(-1 + a, -1)));
			round.AddRange(Enumerable.Range(0, widthh).Select(a => new Tuple<int,int>(-1 + (widthh-1), -1 + a)));
			round.AddRange(Enumerable.Range(0, widthh).Select(a => new Tuple<int,int>(-1 + (widthh-1) - a, -1 + (widthh-1))));
			round.AddRange(Enumerable.Range(0, widthh).Select(a => new Tuple<int,int>(-1,  -1 + (widthh-1) - a)));

			Dictionary<Int32, List<Tuple<Int32, Int32>[]>> dic = new Dictionary<int, List<Tuple<int, int>[]>>();
			// Only players 0 to 7 have keys. A larger parsed player number makes dic[playerNum]
			// throw.
			foreach (var i in Enumerable.Range(0, 8))
			{
				dic.Add(i, new List<Tuple<int,int>[]>());
			}

			List<List<String>> data = new List<List<String>>();
			using (var stream = FileManager.OpenRead(mapFilePath))
			using (var reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(932)))
			using (var csvReader = new CsvReader(reader))
			{
				while (csvReader.Read())
				{
					List<String> strs = new List<String>();
					for (int i = 0; i < csvReader.FieldCount; i++)
					{
						strs.Add(csvReader[i]);
					}
					data.Add(strs);
				}
			}

			for (int i = 0; i < data.Count; i++)
			{
				for (int j = 0; j < data[i].Count; j++)
				{
					if (data[i][j].Contains(key))
					{
						// A cell like "2_Home" yields player 2. Text before the underscore that is
						// not a number makes Int32.Parse throw.
						Int32 playerNum = Int32.Parse(data[i][j].Split('_')[0]);
						List<Tuple<Int32, Int32>> pos = new List<Tuple<int,int>>();
						for (int k = 0; k < round.Count; k++)
						{
							// Keeps ring cells that lie inside the grid and hold an empty string.
							// A cell already taken by another marker or tile text is skipped.
							if (0 <= i + round[k].Item1 && i + round[k].Item1 < data.Count &&
							0 <= j + round[k].Item2 && j + round[k].Item2 < data[i].Count &&
							data[i + round[k].Item1][j + round[k].Item2] == "")
							{
								pos.Add(new Tuple<int, int>(
									i + round[k].Item1,
									j + round[k].Item2));
							}
						}
						dic[playerNum].Add(pos.ToArray());
					}
				}
			}


			return dic;
		}

		// Homeの位置情報を取得
		protected Dictionary<Int32, List<Home>> GetHomeCenter(String mapFilePath)
		{
			// A width of 6 gives ring offsets from -1 to 4 on both axes. That is 24 entries
			// covering 20 distinct cells.
			var dic = GetStaticUnitPos(mapFilePath, "Home", 6);

			Dictionary<Int32, List<Home>> d = new Dictionary<int, List<Home>>();
			foreach (var i in Enumerable.Range(0, 8))
			{
				d.Add(i, new List<Home>());
			}

			foreach (var pos in dic)
			{
				// Pairs a player's n-th HomeCenter, in building-list order, with that player's
				// n-th "Home" marker in row-major CSV order. Having more HomeCenters than markers
				// makes pos.Value[b.Index] throw.
				foreach (var b in this.Main.m_BuildingManager.Buildings.Select((a, __) => new { Index = __, Value = a })
					.Where(a => a.Value.pnum == pos.Key &&
						a.Value.Category.type == BuildingType.HomeCenter)
					.Select((a, __) => new { Index = __, BuildingIndex = a.Index }))
				{
					d[pos.Key].Add(new Home
					{
						Index = b.BuildingIndex,
						UnitPos = pos.Value[b.Index]
					});
				}
			}

			return d;
		}

		/// <summary>
		/// Marks every unit whose pnum is above 0 as waiting, which leaves player 0's units alone.
		/// </summary>
		protected void DefaultUnitStay()
		{
			DefaultUnitStay(a => 0 < a.pnum);
		}

		protected void DefaultUnitStay(Func<Unit, Boolean> predicate)
		{
			foreach (var unit in this.Main.m_UnitManager.Units.Where(a => predicate(a)))
			{
				unit.ComIsWaitingUnit = true;
			}
		}

		/// <summary>
		/// Shows the objective text set by SetAim at the top-left. Layout is reapplied every
		/// update.
		/// </summary>
		private class Actor2DAim : Actor2DText
		{
			public override void OnUpdate()
			{
				DrawingPriority = 240;
				Position.X = 10f;
				Position.Y = 5f;
				CenterPosition = CenterPosition.UpLeft;
				Font = CommonResource.Font;
				FontSize = CommonResource.Font.FontSize;
			}

			public override void OnDraw()
			{
				// Draws a half-transparent black box 2 pixels larger than the text on every side.
				// At priority 230 it sits beneath the text at 240.
				DrawRectangle(Vector2D.Zero, Vector2D.Zero, CenterPosition.UpLeft,
							  0.0f, new Vector2D(1.0f, 1.0f), new RectF(-2, -2, Font.GetTextLength(Text) + 4, Font.FontSize + 4),
							  null, new Color[] { new Color(0, 0, 0, 0.5f), new Color(0, 0, 0, 0.5f), new Color(0, 0, 0, 0.5f), new Color(0, 0, 0, 0.5f) },
							  AlphaBlend.Blend, 230);
			}
		}

		private class Actor2DMultiLineText : Actor2D
		{
			private Font font;
			private Int32 frame;
			private Int32 frameMax;
			public Int32 Width;
			public String Text = String.Empty;

			public Font Font
			{
				get { return font; }
				set { font = value; }
			}

			public Actor2DMultiLineText()
			{
				CenterPosition = CenterPosition.UpLeft;
			}

			/// <summary>
			/// Restarts the reveal. A frameCount of 0 shows the whole text at once.
			/// </summary>
			public void ShowScrollText(Int32 frameCount)
			{
				frame = 0;
				frameMax = frameCount;
			}

			public override void OnUpdate()
			{
				if (frameMax > frame)
				{
					frame++;
				}
			}

			protected override void DrawActor()
			{
				if (font == null)
				{
					return;
				}
				if (Text == String.Empty)
				{
					return;
				}
				if (!IsShown)
				{
					return;
				}

				Int32 length;
				if (frameMax == 0)
				{
					length = Text.Length;
				}
				else
				{
					// Reveals a share of the text proportional to frame / frameMax; 40 characters
					// at frame 6 of 15 show 16.
					length = (Int32)((float)Text.Length * frame / frameMax);
				}

				Int32 x = 2;
				Int32 y = 2;
				Int32 start = 0;
				// Breaks the revealed text into lines. Each line grows one character at a time
				// while the measured substring is narrower than Width.
				while (length > start)
				{
					Int32 count = 1;
					while (length > start + count && font.GetTextLength(Text.Substring(start, count)) < Width)
					{
						count++;
						// A newline directly after the current span is included in that line and
						// ends it.
						if (length > start + count && Text[start + count] == '\n')
						{
							count++;
							break;
						}
					}
					String line = Text.Substring(start, count);
					DrawText(new Vector2D(x, y), CenterOffset, CenterPosition, line, font.FontSize, Color, Font, DrawingPriority);
					start += count;
					// Moves the next line down by 1.5 times the font size plus 2; a 16-point font
					// steps 26 pixels.
					y += (Int32)(font.FontSize * 1.5f) + 2;
				}
			}
		}
	}
}
