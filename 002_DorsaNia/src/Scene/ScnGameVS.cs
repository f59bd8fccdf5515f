/*
 * Runs versus-mode game scenes. The base scene advances an initialization sequence one step per
 * sync frame and draws a loading animation meanwhile. Once the sequence is exhausted it creates
 * one user per civilization, centres each player's sight, starts the battle music and the game,
 * and then reveals the field and UI. The offline subclass adds a pause menu that pauses Main and
 * offers surrender or a return to the title screen. The online subclass offers only surrender,
 * never calls Pause or Resume, and has the server report the match once the game is over.
 * NowLoading gates all updating and menu drawing until setup finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using umw;
using DorsaNia.Actor;
using DorsaNia.Game.User;
using DorsaNia.Scene;
using NetMatchingClient;
using Core = umw.Core;

namespace DorsaNia.Game
{
    /// <summary>
    /// Call order is constructor, then OnStart (builds field and UI), then OnFirstSync (hides them
    /// and creates the initialization enumerator), then repeated OnUpdateSync calls until
    /// NowLoading becomes false.
    /// </summary>
    class ScnGameVS : ScnGame
    {
        #region メンバ変数
        /// <summary>
        /// Counts initialization steps taken. It selects one of 8 vertically stacked 32-pixel
        /// frames of the loading texture; for example, a count of 11 gives 11 % 8 = 3, a source
        /// rectangle at y = 96.
        /// </summary>
        private int loadingCount;
        /// <summary>
        /// MainData is fed to Main.Initialize. UsersData holds one entry per player and is indexed
        /// in parallel with Main.Civilizations, so it must be at least that long.
        /// </summary>
        private InitializeData initalizeData;
        private int drawnUserNum;
        /// <summary>
        /// Created in OnFirstSync and advanced exactly once per OnUpdateSync while loading, so it
        /// must not be null before the first sync.
        /// </summary>
        private IEnumerator initializeMethod;
        private Texture loadingTex;
        #endregion
        #region プロパティ
        /// <summary>
        /// True from construction until the frame that finishes setup. OnUpdating and the
        /// subclasses' OnDraw return early while it is set.
        /// </summary>
        public bool NowLoading { get; private set; }
        #endregion
        #region コンストラクタ
        /// <summary>
        /// The player count is taken from UsersData.Length, so data and its UsersData must be
        /// non-null here.
        /// </summary>
        public ScnGameVS(InitializeData data, int drawnUserNumber)
            : base (drawnUserNumber)
        {
            NowLoading = true;
            this.initalizeData = data;
            this.drawnUserNum = drawnUserNumber;
            this.SetPlayerCount(data.UsersData.Length);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Field and UI are assigned before base.OnStart runs, so they already exist when it does.
        /// </summary>
        public override void OnStart()
        {
            this.SceneField = new ScnField(this);
            this.SceneUI = new ScnUI(this);
            base.OnStart();
        }
        /// <summary>
        /// Field and UI are frozen and hidden so nothing half-initialized is updated or drawn while
        /// the enumerator runs.
        /// </summary>
        public override void OnFirstSync()
        {
            base.OnFirstSync();
            loadingTex = GraphicsManager.CreateTexture("System/Loading/loading.png");
            this.SceneField.IsUpdated = SceneUI.IsUpdated = false;
            this.SceneField.IsShown = SceneUI.IsShown = false;
            initializeMethod = Main.Initialize(initalizeData.MainData, this).GetEnumerator();
        }
        public override void OnUpdateSync()
        {
            if (NowLoading == true)
            {
                // The return inside the loop body makes this an if: only one MoveNext runs per
                // frame, so between steps control goes back to the frame loop and the loading
                // animation keeps advancing.
                while (initializeMethod.MoveNext() == true)
                {
                    // For the online scene the P2P layer is still updated on every loading step.
                    if (this is ScnGameVSOnline)
                        P2P.Update(P2P.BufferType.None);

                    loadingCount++;
                    return;
                }

                // Runs only in the frame where the enumerator is exhausted. m_Users and UsersData
                // must hold at least Main.Civilizations.Length entries, or indexing throws.
                for (int i = 0; i < Main.Civilizations.Length; i++)                
                {
                    m_Users[i] = UserCreator.CreateUser(initalizeData.UsersData[i]);
                    m_Users[i].main = Main;
                    m_Users[i].ai = Main.Civilizations[i].AI;
                    Main.Civilizations[i].PlayerName = initalizeData.UsersData[i].PlayerName;
                    // Each player's view starts on that player's first map position.
                    this.SetSight(i,Main.map.FirstPositions[i].X,Main.map.FirstPositions[i].Y);
                }
                // Binds the menu button to the drawn user if that user is a Human; see
                // ChangeDrawnUserNumber.
                this.ChangeDrawnUserNumber(Main.DrawnUserNumber);
                AddGameOverActors();
                ResourceSound.Battle_BGM.FadeIn(2, 1);
                ResourceSound.Battle_BGM.Play(-1);
                this.StartGame();
                // Forces a collection after setup and before the first gameplay frame.
                GC.Collect();
                this.SceneField.IsUpdated = SceneUI.IsUpdated = true;
                this.SceneField.IsShown = SceneUI.IsShown = true;
                // Cleared last. The return means base.OnUpdateSync first runs on the following
                // frame.
                NowLoading = false;
                return;
            }
            base.OnUpdateSync();
        }
        /// <summary>
        /// While loading, base updating is skipped entirely.
        /// </summary>
        public override void OnUpdating()
        {
            if (NowLoading == true) return;
            base.OnUpdating();
        }
        /// <summary>
        /// The loading spinner and label use int.MaxValue as the last argument, the same value that
        /// is passed for the loading overlay.
        /// </summary>
        public override void OnDraw()
        {
            base.OnDraw();
            if (NowLoading == true)
            {
                DrawRectangle(new Vector2D(750, 550), Vector2D.Zero, CenterPosition.LeftUp, 0, new Vector2D(1, 1),
                    new RectF(0, 32 * (loadingCount % 8), 32, 32), loadingTex, Color.White, AlphaBlend.None, int.MaxValue);
                DrawText(new Vector2D(500, 550), Vector2D.Zero, CenterPosition.LeftUp, "少女読込中...", CommonResource.Font.FontSize, Color.White, CommonResource.Font, int.MaxValue);
            }
        }
        /// <summary>
        /// The battle BGM is stopped only if it exists, but the Win and Lose streams are stopped
        /// without a null check. The frame rate is then reset to 30 and memory collected.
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
        /// Returns an empty array instead of null, so callers can iterate the result without
        /// checking.
        /// </summary>
        public UserMessage[] GetMessages()
        {
            if (usermessages == null)
            {
                return new UserMessage[0];
            }
            return usermessages;
        }
        /// <summary>
        /// Stores the array reference itself in receivedMessages; it is not copied.
        /// </summary>
        public void SetMessages(UserMessage[] messages)
        {
            this.receivedMessages = messages;
        }
        #endregion
        /// <summary>
        /// Returns false and leaves the button binding unchanged when Main rejects the number. On
        /// success, a Human drawn user and m_Button are linked both ways; otherwise any previously
        /// linked human is unlinked from the button.
        /// </summary>
        public bool ChangeDrawnUserNumber(int value)
        {
            if(Main.ChangeDrawnUserNumber(value))
            {
                if(m_Users[Main.DrawnUserNumber] is DorsaNia.Game.User.Human)
                {
                    m_Button.human = (DorsaNia.Game.User.Human)m_Users[Main.DrawnUserNumber];
                    m_Button.human.btn = m_Button;
                }
                else if (m_Button.human != null)
                {
                    m_Button.human.btn = null;
                    m_Button.human = null;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Adds a pause menu driven by State: Playing, then Pause, then either SelectSurrender or
    /// SelectEscape, and Escaping after the title-screen choice is confirmed. Each Change method
    /// sets the state and shows, hides, enables or disables all six buttons, so that exactly the
    /// current state's buttons are active.
    /// </summary>
    class ScnGameVSOffline : ScnGameVS
    {
        private enum State
        {
            Playing,
            Pause,
            SelectSurrender,
            SelectEscape,
            Escaping,
        }
        /// <summary>
        /// Starts as Playing, the enum's first value.
        /// </summary>
        private State state;
        private ActTextButton surrenderBtn;
        private ActTextButton surrenderYesBtn;
        private ActTextButton surrenderNoBtn;
        private ActTextButton escapeBtn;
        private ActTextButton escapeYesBtn;
        private ActTextButton escapeNoBtn;
        /// <summary>
        /// Per-frame latch shared by every button handler and PushMenuButton, so only one menu
        /// action takes effect until OnUpdating clears it. It is not cleared while loading or after
        /// game over.
        /// </summary>
        private bool isPushed;

        /// <summary>
        /// All four entries are black at 0.7 alpha; the array is the colour argument of the
        /// full-screen dimming rectangle.
        /// </summary>
        private umw.Color[] colors = new umw.Color[4];
        /// <summary>
        /// All six buttons start hidden, not updated and disabled, and are added as actors up
        /// front. Only the Change methods make them visible.
        /// </summary>
        public ScnGameVSOffline(InitializeData data, int userNum)
            : base(data,userNum)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = new Color(0, 0, 0, 0.7f);
            }
            //一時停止ボタン
            {
                surrenderBtn = new ActTextButton();
                surrenderBtn.ColorOver = Color.Red;
                surrenderBtn.Font = CommonResource.BigFont;
                surrenderBtn.Text = "投了";
                surrenderBtn.IsShown = false;
                surrenderBtn.IsUpdated = false;
                surrenderBtn.Enabled = false;
                surrenderBtn.DrawingPriority = 1;
                surrenderBtn.MouseDown += delegate
                {
                    // Without the latch, the click that opens the confirmation could also trigger
                    // a button placed under the cursor in the same frame.
                    if (isPushed) return;
                    isPushed = true;
                    ChangeSelectSurrender();
                };
                surrenderYesBtn = new ActTextButton();
                surrenderYesBtn.ColorOver = Color.Red;
                surrenderYesBtn.Font = CommonResource.BigFont;
                surrenderYesBtn.Text = "はい";
                surrenderYesBtn.IsShown = false;
                surrenderYesBtn.IsUpdated = false;
                surrenderYesBtn.Enabled = false;
                surrenderYesBtn.DrawingPriority = 1;
                surrenderYesBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    // Only a Human drawn user can give up. Either way the menu then closes and
                    // Main resumes through ChangePlaying.
                    if (DrawnUser is Human)
                        ((Human)DrawnUser).GiveUp();
                    ChangePlaying();
                };
                surrenderNoBtn = new ActTextButton();
                surrenderNoBtn.ColorOver = Color.Red;
                surrenderNoBtn.Font = CommonResource.BigFont;
                surrenderNoBtn.Text = "いいえ";
                surrenderNoBtn.IsShown = false;
                surrenderNoBtn.IsUpdated = false;
                surrenderNoBtn.Enabled = false;
                surrenderNoBtn.DrawingPriority = 1;
                surrenderNoBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    ChangePause();
                };
                escapeBtn = new ActTextButton();
                escapeBtn.ColorOver = Color.Red;
                escapeBtn.Font = CommonResource.BigFont;
                escapeBtn.Text = "タイトル画面に戻る";
                escapeBtn.IsShown = false;
                escapeBtn.IsUpdated = false;
                escapeBtn.Enabled = false;
                escapeBtn.DrawingPriority = 1;
                escapeBtn.MouseDown += delegate
                {
                    if (isPushed) return;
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
                escapeYesBtn.DrawingPriority = 1;
                escapeYesBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    // GameOver is called before the state becomes Escaping, which keeps the
                    // overlay drawn but shows no buttons and ignores menu input.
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
                escapeNoBtn.DrawingPriority = 1;
                escapeNoBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    ChangePause();
                };
                AddActor(surrenderBtn);
                AddActor(surrenderYesBtn);
                AddActor(surrenderNoBtn);
                AddActor(escapeBtn);
                AddActor(escapeYesBtn);
                AddActor(escapeNoBtn);
            }
        }
        /// <summary>
        /// PushMenuButton is subscribed to the UI menu button here, after base setup, once per
        /// scene.
        /// </summary>
        public override void OnFirstSync()
        {
            base.OnFirstSync();
            this.Main.G.SceneUI.MenuButton.MouseDown += new Action(PushMenuButton);
        }
        /// <summary>
        /// Menu handling stops once the game is over, which also leaves isPushed as it was.
        /// Otherwise isPushed is cleared here each frame before input is read.
        /// </summary>
        public override void OnUpdating()
        {
            if (NowLoading == true) return;
            base.OnUpdating();
            if (this.Main.IsGameOver() == true)
            {
                return;
            }
            isPushed = false;
            switch (state)
            {
                case State.Playing:
                    // While playing, the menu shortcut opens the pause menu immediately.
                    if (User.ShortCut.Utl.IsPushed(SystemData.cdata.Menu))
                    {
                        ChangePause();
                        break;
                    }
                    break;
                case State.Pause:
                case State.SelectSurrender:
                case State.SelectEscape:
                    // In any menu state except Escaping, the menu key or the right mouse button's
                    // Up state closes the menu and resumes Main.
                    if (User.ShortCut.Utl.IsPushed(SystemData.cdata.Menu) || Mouse.RightState == MouseState.Up)
                    {
                        ChangePlaying();
                        break;
                    }
                    break;
                case State.Escaping:
                    break;
            }
        }
        /// <summary>
        /// Every non-playing state, Escaping included, draws the dimming rectangle over the full
        /// display and the right-click hint at 80% of width and height.
        /// </summary>
        public override void OnDraw()
        {
            base.OnDraw();
            if (NowLoading == true) return;
            switch (state)
            {
                case State.Playing:
                    break;
                case State.Pause:
                case State.SelectSurrender:
                case State.SelectEscape:
                case State.Escaping:
                    DrawRectangle(new Vector2D(0, 0), Vector2D.Zero, CenterPosition.LeftUp, 0, new Vector2D(1, 1),
                        new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y), null, colors, AlphaBlend.None, 0);
                    DrawText(new Vector2D(Core.DisplaySize.X * 0.8f, Core.DisplaySize.Y * 0.8f), Vector2D.Zero, CenterPosition.LeftUp, "右クリックでゲーム画面に戻ります。", CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont);
                    switch (state)
                    {
                        case State.Pause:
                            // Pause shows the SystemData.Pause image at its own size, 10% down the
                            // screen.
                            DrawRectangle(new Vector2D(0, Core.DisplaySize.Y * 0.1f), Vector2D.Zero, CenterPosition.LeftUp, 0, new Vector2D(1, 1),
                                new RectF(0, 0, SystemData.Pause.Size.X, SystemData.Pause.Size.Y), SystemData.Pause, Color.White, AlphaBlend.None, 0);
                            break;
                        case State.SelectSurrender:
                            // The x position scales 200 by width / 800, so an 800-wide display
                            // puts the question at x = 200.
                            DrawText(new Vector2D(200 * (Core.DisplaySize.X / 800), Core.DisplaySize.Y * 0.25f), Vector2D.Zero, CenterPosition.LeftUp,
                                "投了しますか？", CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont);
                            break;
                        case State.SelectEscape:
                            DrawText(new Vector2D(200 * (Core.DisplaySize.X / 800), Core.DisplaySize.Y * 0.25f), Vector2D.Zero, CenterPosition.LeftUp,
    "タイトル画面に戻りますか？", CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts only while Playing; the latch stops a second press in the same frame from
        /// queueing another event. The event's second callback runs ChangePause and returns false.
        /// </summary>
        void PushMenuButton()
        {
            if (state == State.Playing)
            {
                if (isPushed)
                {
                    return;
                }
                isPushed = true;
                AddEvent(s => Scene2DEventState.Vanish, s => { ChangePause(); return false; }); // このフレームの更新の後に止める (記録した入力を捨てない)
            }
        }
        /// <summary>
        /// Resumes Main, re-enables cursor messages and deactivates all six buttons, whichever menu
        /// state came before.
        /// </summary>
        void ChangePlaying()
        {
            state = State.Playing;
            Cursor.ShowMessage = true;
            Main.Resume();
            surrenderBtn.IsUpdated = false;
            surrenderBtn.IsShown = false;
            surrenderBtn.Enabled = false;
            surrenderYesBtn.IsUpdated = false;
            surrenderYesBtn.IsShown = false;
            surrenderYesBtn.Enabled = false;
            surrenderNoBtn.IsUpdated = false;
            surrenderNoBtn.IsShown = false;
            surrenderNoBtn.Enabled = false;
            escapeBtn.IsUpdated = false;
            escapeBtn.IsShown = false;
            escapeBtn.Enabled = false;
            escapeYesBtn.IsUpdated = false;
            escapeYesBtn.IsShown = false;
            escapeYesBtn.Enabled = false;
            escapeNoBtn.IsUpdated = false;
            escapeNoBtn.IsShown = false;
            escapeNoBtn.Enabled = false;
        }
        /// <summary>
        /// Pauses Main and shows the surrender and escape buttons centred horizontally at y 300 and
        /// 350; on an 800-wide display both sit at x = 400.
        /// </summary>
        void ChangePause()
        {
            state = State.Pause;
            Cursor.ShowMessage = false;
            Main.Pause();
            surrenderBtn.Position.X = Core.DisplaySize.X / 2;
            surrenderBtn.Position.Y = 300;
            surrenderBtn.IsUpdated = true;
            surrenderBtn.IsShown = true;
            surrenderBtn.Enabled = true;
            surrenderYesBtn.IsUpdated = false;
            surrenderYesBtn.IsShown = false;
            surrenderYesBtn.Enabled = false;
            surrenderNoBtn.IsUpdated = false;
            surrenderNoBtn.IsShown = false;
            surrenderNoBtn.Enabled = false;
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
        }
        /// <summary>
        /// Main stays paused because this is only entered from Pause. Yes and No sit 150 pixels
        /// either side of centre, for example at x 250 and 550 on an 800-wide display.
        /// </summary>
        void ChangeSelectSurrender()
        {
            state = State.SelectSurrender;
            surrenderBtn.IsUpdated = false;
            surrenderBtn.IsShown = false;
            surrenderBtn.Enabled = false;
            surrenderYesBtn.Position.X = Core.DisplaySize.X / 2 - 150;
            surrenderYesBtn.Position.Y = 300;
            surrenderYesBtn.IsUpdated = true;
            surrenderYesBtn.IsShown = true;
            surrenderYesBtn.Enabled = true;
            surrenderNoBtn.Position.X = Core.DisplaySize.X / 2 + 150;
            surrenderNoBtn.Position.Y = 300;
            surrenderNoBtn.IsUpdated = true;
            surrenderNoBtn.IsShown = true;
            surrenderNoBtn.Enabled = true;
            escapeBtn.IsUpdated = false;
            escapeBtn.IsShown = false;
            escapeBtn.Enabled = false;
            escapeYesBtn.IsUpdated = false;
            escapeYesBtn.IsShown = false;
            escapeYesBtn.Enabled = false;
            escapeNoBtn.IsUpdated = false;
            escapeNoBtn.IsShown = false;
            escapeNoBtn.Enabled = false;
        }
        /// <summary>
        /// Same layout as the surrender confirmation, but on the escape row at y 350.
        /// </summary>
        void ChangeSelectEscape()
        {
            state = State.SelectEscape;
            surrenderBtn.IsUpdated = false;
            surrenderBtn.IsShown = false;
            surrenderBtn.Enabled = false;
            surrenderYesBtn.IsUpdated = false;
            surrenderYesBtn.IsShown = false;
            surrenderYesBtn.Enabled = false;
            surrenderNoBtn.IsUpdated = false;
            surrenderNoBtn.IsShown = false;
            surrenderNoBtn.Enabled = false;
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
        }
        /// <summary>
        /// Deactivates all six buttons. With no button and no handled input left in Escaping, the
        /// scene stays in this state.
        /// </summary>
        void ChangeEscape()
        {
            state = State.Escaping;
            surrenderBtn.IsUpdated = false;
            surrenderBtn.IsShown = false;
            surrenderBtn.Enabled = false;
            surrenderYesBtn.IsUpdated = false;
            surrenderYesBtn.IsShown = false;
            surrenderYesBtn.Enabled = false;
            surrenderNoBtn.IsUpdated = false;
            surrenderNoBtn.IsShown = false;
            surrenderNoBtn.Enabled = false;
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
        }
    }

    /// <summary>
    /// Online variant with only the surrender menu. It never pauses or resumes Main, so the game
    /// keeps running behind the overlay.
    /// </summary>
    class ScnGameVSOnline : ScnGameVS
    {
        private enum State
        {
            Playing,
            Pause,
            SelectSurrender
        }
        private State state;
        private ActTextButton surrenderBtn;
        private ActTextButton surrenderYesBtn;
        private ActTextButton surrenderNoBtn;

        private bool isPushed;
        /// <summary>
        /// Set before reportMatch is called, so a throwing report is not retried on later frames.
        /// </summary>
        private bool isReported;

        private umw.Color[] colors = new umw.Color[4];
        public ScnGameVSOnline(InitializeData data, int userNum)
            : base(data, userNum)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = new Color(0, 0, 0, 0.7f);
            }
            //一時停止ボタン
            {
                surrenderBtn = new ActTextButton();
                surrenderBtn.ColorOver = Color.Red;
                surrenderBtn.Font = CommonResource.BigFont;
                surrenderBtn.Text = "投了";
                surrenderBtn.IsShown = false;
                surrenderBtn.IsUpdated = false;
                surrenderBtn.Enabled = false;
                surrenderBtn.DrawingPriority = 1;
                surrenderBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    ChangeSelectSurrender();
                };
                surrenderYesBtn = new ActTextButton();
                surrenderYesBtn.ColorOver = Color.Red;
                surrenderYesBtn.Font = CommonResource.BigFont;
                surrenderYesBtn.Text = "はい";
                surrenderYesBtn.IsShown = false;
                surrenderYesBtn.IsUpdated = false;
                surrenderYesBtn.Enabled = false;
                surrenderYesBtn.DrawingPriority = 1;
                surrenderYesBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    if (DrawnUser is Human)
                        ((Human)DrawnUser).GiveUp();
                    ChangePlaying();
                };
                surrenderNoBtn = new ActTextButton();
                surrenderNoBtn.ColorOver = Color.Red;
                surrenderNoBtn.Font = CommonResource.BigFont;
                surrenderNoBtn.Text = "いいえ";
                surrenderNoBtn.IsShown = false;
                surrenderNoBtn.IsUpdated = false;
                surrenderNoBtn.Enabled = false;
                surrenderNoBtn.DrawingPriority = 1;
                surrenderNoBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    ChangePause();
                };
                AddActor(surrenderBtn);
                AddActor(surrenderYesBtn);
                AddActor(surrenderNoBtn);
            }
        }
        public override void OnFirstSync()
        {
            base.OnFirstSync();
            this.Main.G.SceneUI.MenuButton.MouseDown += new Action(PushMenuButton);
        }
        public override void OnUpdating()
        {
            if (NowLoading == true) return;
            base.OnUpdating();
            if (this.Main.IsGameOver() == true)
            {
                // Only the server side reports the finished match, and any exception from the
                // report is discarded.
                if (P2P.IsServer == true && isReported == false)
                {
                    try
                    {
                        isReported = true;
                        Match.Instance.reportMatch();
                    }
                    catch { }
                }
                return;
            }
            isPushed = false;
            switch (state)
            {
                case State.Playing:
                    if (User.ShortCut.Utl.IsPushed(SystemData.cdata.Menu))
                    {
                        ChangePause();
                        break;
                    }
                    break;
                // The menu key or the right mouse button's Up state closes either menu state.
                case State.Pause:
                case State.SelectSurrender:
                    if (User.ShortCut.Utl.IsPushed(SystemData.cdata.Menu) || Mouse.RightState == MouseState.Up)
                    {
                        ChangePlaying();
                        break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Pause draws no image, unlike offline. The surrender question is placed at 25% of the
        /// display width instead of the scaled 200.
        /// </summary>
        public override void OnDraw()
        {
            base.OnDraw();
            if (NowLoading == true) return;
            switch (state)
            {
                case State.Playing:
                    break;
                case State.Pause:
                case State.SelectSurrender:
                    DrawRectangle(new Vector2D(0, 0), Vector2D.Zero, CenterPosition.LeftUp, 0, new Vector2D(1, 1),
                        new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y), null, colors, AlphaBlend.None, 0);
                    DrawText(new Vector2D(Core.DisplaySize.X * 0.8f, Core.DisplaySize.Y * 0.8f), Vector2D.Zero,
                            CenterPosition.LeftUp, "右クリックでゲーム画面に戻ります。", CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont);
                    switch (state)
                    {
                        case State.Pause:
                            break;
                        case State.SelectSurrender:
                            DrawText(new Vector2D(Core.DisplaySize.X * 0.25f, Core.DisplaySize.Y * 0.25f), Vector2D.Zero,
                                CenterPosition.LeftUp, "投了しますか？", CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Switches to Pause at once, with no deferred event, since Main is not paused here.
        /// </summary>
        void PushMenuButton()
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
        /// <summary>
        /// Only restores cursor messages and hides the three buttons; there is no Main.Resume
        /// because the game was never paused.
        /// </summary>
        void ChangePlaying()
        {
            state = State.Playing;
            Cursor.ShowMessage = true;
            surrenderBtn.IsUpdated = false;
            surrenderBtn.IsShown = false;
            surrenderBtn.Enabled = false;
            surrenderYesBtn.IsUpdated = false;
            surrenderYesBtn.IsShown = false;
            surrenderYesBtn.Enabled = false;
            surrenderNoBtn.IsUpdated = false;
            surrenderNoBtn.IsShown = false;
            surrenderNoBtn.Enabled = false;
        }
        /// <summary>
        /// Shows only the surrender button, centred at y 300; Main keeps running.
        /// </summary>
        void ChangePause()
        {
            state = State.Pause;
            Cursor.ShowMessage = false;
            surrenderBtn.Position.X = Core.DisplaySize.X / 2;
            surrenderBtn.Position.Y = 300;
            surrenderBtn.IsUpdated = true;
            surrenderBtn.IsShown = true;
            surrenderBtn.Enabled = true;
            surrenderYesBtn.IsUpdated = false;
            surrenderYesBtn.IsShown = false;
            surrenderYesBtn.Enabled = false;
            surrenderNoBtn.IsUpdated = false;
            surrenderNoBtn.IsShown = false;
            surrenderNoBtn.Enabled = false;
        }
        /// <summary>
        /// Yes and No are placed 150 pixels either side of centre at y 300, and the surrender
        /// button is hidden.
        /// </summary>
        void ChangeSelectSurrender()
        {
            state = State.SelectSurrender;
            surrenderBtn.IsUpdated = false;
            surrenderBtn.IsShown = false;
            surrenderBtn.Enabled = false;
            surrenderYesBtn.Position.X = Core.DisplaySize.X / 2 - 150;
            surrenderYesBtn.Position.Y = 300;
            surrenderYesBtn.IsUpdated = true;
            surrenderYesBtn.IsShown = true;
            surrenderYesBtn.Enabled = true;
            surrenderNoBtn.Position.X = Core.DisplaySize.X / 2 + 150;
            surrenderNoBtn.Position.Y = 300;
            surrenderNoBtn.IsUpdated = true;
            surrenderNoBtn.IsShown = true;
            surrenderNoBtn.Enabled = true;
        }
    }
}
