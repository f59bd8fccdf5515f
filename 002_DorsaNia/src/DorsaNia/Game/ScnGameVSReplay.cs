/*
 * Runs a versus match as a replay and adds a pause overlay with a two-step confirmation for
 * returning to the selection screen. A four-value state decides which of the three text buttons
 * are shown, updated and enabled, and each Change method sets that state and switches all three
 * buttons together. OnUpdating runs the base update first and rethrows any failure with both hash
 * values in the message, then reads the menu key and right click to move between playing and
 * paused. The isPushed flag is cleared on each update that gets past loading and game-over, and
 * button handlers set it, so a second press in the same cycle is ignored.
 */
using System;
using umw;
using DorsaNia.Actor;

namespace DorsaNia.Game
{
    using Utl = DorsaNia.Game.User.ShortCut.Utl;
    class ScnGameVSReplay : ScnGameVS
    {
        enum State
        {
            Playing,
            Pause,
            SelectEscape,
            Escaping
        }

        State state;

        ActTextButton escapeBtn;
        ActTextButton escapeYesBtn;
        ActTextButton escapeNoBtn;

        bool isPushed;

        /// <summary>
        /// Vertex colours for the full-screen dimming rectangle, filled with black at 0.7 alpha in
        /// the constructor.
        /// </summary>
        Color[] colors = new Color[4];

        /// <summary>
        /// The two hashes are only read when building the error message in OnUpdating.
        /// </summary>
        public int OriginalHash;
        public int GameHash;
        
        public ScnGameVSReplay(InitializeData data, int userNum)
            : base(data, userNum)
        {
            for (int i = 0; i < 4; i++)
            {
                colors[i] = new Color(0, 0, 0, 0.7f);
            }

            {
                //エスケープボタン設定

                escapeBtn = new ActTextButton();
                escapeBtn.ColorOver = Color.Red;
                escapeBtn.Font = CommonResource.BigFont;
                escapeBtn.Text = "選択画面に戻る";
                escapeBtn.IsShown = false;
                escapeBtn.IsUpdated = false;
                escapeBtn.Enabled = false;

                escapeBtn.DrawingPriority = int.MaxValue - 1;

                // Every button handler checks and sets isPushed first, so only one of them can act
                // before OnUpdating clears the flag.
                escapeBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;

                    ChangeSelectEscape();
                };
            }
            {
                //エスケープ確認ボタン設定

                escapeYesBtn = new ActTextButton();
                escapeYesBtn.ColorOver = Color.Red;
                escapeYesBtn.Font = CommonResource.BigFont;
                escapeYesBtn.Text = "はい";
                escapeYesBtn.IsShown = false;
                escapeYesBtn.IsUpdated = false;
                escapeYesBtn.Enabled = false;

                escapeYesBtn.DrawingPriority = int.MaxValue - 1;

                escapeYesBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    // GameOver runs before ChangeEscape, and once the state is Escaping,
                    // OnUpdating stops reading input.
                    GameOver();
                    ChangeEscape();
                };
            }
            {
                //エスケープ確認ボタン設定

                escapeNoBtn = new ActTextButton();
                escapeNoBtn.ColorOver = Color.Red;
                escapeNoBtn.Font = CommonResource.BigFont;
                escapeNoBtn.Text = "いいえ";
                escapeNoBtn.IsShown = false;
                escapeNoBtn.IsUpdated = false;
                escapeNoBtn.Enabled = false;

                escapeNoBtn.DrawingPriority = int.MaxValue - 1;

                escapeNoBtn.MouseDown += delegate
                {
                    if (isPushed) return;
                    isPushed = true;
                    ChangePause();
                };
            }

            // All three buttons start hidden, not updated and disabled, so nothing is clickable
            // until ChangePause runs.
            AddActor(escapeBtn);
            AddActor(escapeYesBtn);
            AddActor(escapeNoBtn);
        }


        public override void OnFirstSync()
        {
            base.OnFirstSync();
            // Subscribed here rather than in the constructor, so the scene UI menu button is
            // hooked only once the scene has first synced.
            Main.G.SceneUI.MenuButton.MouseDown += new Action(PushMenuButton);
        }

        public override void OnUpdating()
        {
            // While loading, neither the base update nor any pause handling runs.
            if (NowLoading) return;
            try
            {
                base.OnUpdating();
            }
            catch (Exception e)
            {
                // The inner exception is kept through e.ToString(), so its stack trace stays in
                // the new message.
                throw new Exception("ReplayError"
                    + "\nOriginalHash = " + OriginalHash.ToString()
                    + "\nReplayHash = " + GameHash.ToString()
                    + "\nerror = " + e.ToString());
            }

            // After game over this returns before isPushed is reset, so any button handler that
            // already fired stays blocked.
            if (Main.IsGameOver()) return;

            isPushed = false;

            if (state == State.Playing)
            {
                // While playing, only the menu key pauses; the right mouse button is not checked
                // here.
                if (Utl.IsPushed(SystemData.cdata.Menu))
                {
                    ChangePause();
                }
                return;
            }

            if (state == State.Escaping) return;

            // From either Pause or SelectEscape, the menu key or a right-button release resumes
            // play directly, skipping the confirmation step.
            if (Utl.IsPushed(SystemData.cdata.Menu) || Mouse.RightState == MouseState.Up)
            {
                ChangePlaying();
            }
        }

        public override void OnDraw()
        {
            base.OnDraw();
            if (NowLoading) return;

            // The dimming overlay and hint text are drawn in every non-playing state, including
            // Escaping.
            if (state != State.Playing)
            {
                DrawRectangle(new Vector2D(0, 0), Vector2D.Zero, CenterPosition.UpperLeft,
                    0, new Vector2D(1, 1), new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y),
                    null,
                    colors,
                    AlphaBlend.Alpha,
                    Actor2D.DEAD_DRAWING_PRIORITY - 1);

                DrawText(new Vector2D(580, 580), Vector2D.Zero, CenterPosition.Center, "右クリックでゲーム画面に戻ります。",
                    CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont, Actor2D.DEAD_DRAWING_PRIORITY);
            }


            if (state == State.Pause)
            {
                // The pause image is drawn at its own texture size, offset 100 pixels down from
                // the top-left corner.
                DrawRectangle(
                    new Vector2D(0, 100), Vector2D.Zero, CenterPosition.UpperLeft,
                    0, new Vector2D(1, 1), new RectF(0, 0, SystemData.Pause.Size.X, SystemData.Pause.Size.Y),
                    SystemData.Pause, new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Alpha, Actor2D.DEAD_DRAWING_PRIORITY);
            }

            if (state == State.SelectEscape)
            {
                DrawText(new Vector2D(400, 200), Vector2D.Zero, CenterPosition.Center, "選択画面に戻りますか？",
                    CommonResource.BigFont.FontSize, Color.White, CommonResource.BigFont, Actor2D.DEAD_DRAWING_PRIORITY);
            }
        }

        void PushMenuButton()
        {
            if (state == State.Playing)
            {
                // The pause is queued with AddEvent instead of called directly, and isPushed is
                // set at once so a repeat click in the same cycle queues nothing more.
                if (isPushed) return;
                isPushed = true;
                AddEvent(s => Scene2DEventState.Vanish, s => { ChangePause(); return false; }); // このフレームの更新の後に止める (再生した入力を捨てない)
            }
        }

        void ChangePlaying()
        {
            state = State.Playing;

            // Undoes what ChangePause did: cursor messages come back, the main game resumes, and
            // all three buttons are turned off.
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
        }

        void ChangePause()
        {
            state = State.Pause;

            Cursor.ShowMessage = false;
            Main.Pause();

            // The escape button is centred horizontally at y = 350; on an 800-pixel-wide display
            // it lands at x = 400.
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

        void ChangeSelectEscape()
        {
            state = State.SelectEscape;

            escapeBtn.IsUpdated = false;
            escapeBtn.IsShown = false;
            escapeBtn.Enabled = false;

            // Yes and no sit 150 pixels either side of centre; on an 800-pixel-wide display that
            // is x = 250 and x = 550.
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


        void ChangeEscape()
        {
            state = State.Escaping;

            escapeBtn.IsUpdated = false;
            escapeBtn.IsShown = false;
            escapeBtn.Enabled = false;

            // Every button is turned off so nothing can be clicked while escaping.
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
}
