/*
 * Replays a recorded match by running the GameVS loop with recorded input in place of network
 * traffic. OnStartInitialize restores the match settings from the replay's select data into
 * ParamaterForInitializeGame. After that, each SendAndReceiveBuffer call feeds the next recorded
 * frame into received_data, and frame_count advances only when a frame is used. OnUpdating adds
 * the replay controls: hold Ctrl for a faster frame rate, press the number keys to change the
 * viewed player, and press F1 to toggle a free camera. OnDestruct puts the frame rate back to 30.
 */
using System;
using umw;

namespace DorsaNia.Scene {
    //対戦をリプレイ

    class GameVSReplay : GameVS {
        /// <summary>
        /// Index of the next recorded frame to feed. It starts at 0 and this class only ever
        /// increments it.
        /// </summary>
        private int frame_count;
        private int userNumber;
        /// <summary>
        /// Toggled by F1. While true, the view follows the mouse even for a human player.
        /// </summary>
        private bool isFreeFocusMode;

        public GameVSReplay(int userNumber) {
            this.userNumber = userNumber;
        }

        protected override void OnStartInitialize() {
            //設定を復元するだけ
            GameSelectModel.Reset(GameMode.Offline);
            GameSelectModel.Deselialize(Game.ReplayData.GetSelectData(), true);
            ParamaterForInitializeGame.Civ_DirectoryName.Clear();
            ParamaterForInitializeGame.PlayerTeamList.Clear();
            ParamaterForInitializeGame.PlayerNameList.Clear();
            // Rebuilds the three per-player lists in player order, so index i in each list is the
            // same player. Teams are stored one higher than in GameSelectModel: team 0 becomes 1.
            for (int i = 0; i < GameSelectModel.PlayerMax; i++) {
                ParamaterForInitializeGame.Civ_DirectoryName.Add(SystemData.Civ_DirectoryBase[GameSelectModel.PlayerCiv[i]]);
                ParamaterForInitializeGame.PlayerNameList.Add(GameSelectModel.PlayerNames[i]);
                ParamaterForInitializeGame.PlayerTeamList.Add(GameSelectModel.PlayerTeam[i] + 1);
            }
            ParamaterForInitializeGame.MapType = GameSelectModel.Map;
            ParamaterForInitializeGame.MapSize = GameSelectModel.MapSize;
            ParamaterForInitializeGame.GameLevel = (AILevel)GameSelectModel.Level;
            ParamaterForInitializeGame.Rule = GameSelectModel.Rule;
            ParamaterForInitializeGame.LimitTime = GameSelectModel.LimitTime;
            ParamaterForInitializeGame.RandomSeed = GameSelectModel.RandomSeed;
            ParamaterForInitializeGame.MapRandomSeed = GameSelectModel.MapRandomSeed;
        }

        public override void OnUpdating() {
            // Nothing runs until loading finishes, including the speed and view controls.
            if (game.NowLoading) return;
            base.OnUpdating();

            // While either Ctrl key is held, the default rate is 360 instead of 30 (12 times as
            // high). It drops back as soon as the key is released.
            if(Keyborad.GetState(KeyCode.LEFT_CONTROL) == KeyState.PRESSED || Keyborad.GetState(KeyCode.RIGHT_CONTROL) == KeyState.PRESSED) {
                Program.DefaultFPS = 360;
            } else {
                Program.DefaultFPS = 30;
            }

            //プレイヤー番号表示切り替え
            if (Keyborad.GetState(KeyCode.KEY_1) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(0);
            }
            if (Keyborad.GetState(KeyCode.KEY_2) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(1);
            }
            if (Keyborad.GetState(KeyCode.KEY_3) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(2);
            }
            if (Keyborad.GetState(KeyCode.KEY_4) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(3);
            }
            if (Keyborad.GetState(KeyCode.KEY_5) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(4);
            }
            if (Keyborad.GetState(KeyCode.KEY_6) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(5);
            }
            if (Keyborad.GetState(KeyCode.KEY_7) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(6);
            }
            if (Keyborad.GetState(KeyCode.KEY_8) == KeyState.DOWN) {
                game.ChangeDrawnUserNumber(7);
            }

            if (Keyborad.GetState(KeyCode.F1) == KeyState.DOWN) {
                isFreeFocusMode = !isFreeFocusMode;
            }


            //画面スクロール
            if (isFreeFocusMode || !GameSelectModel.PlayerIsHuman[game.Main.DrawnUserNumber]) { // COM の視点は記録されない
                int mouseX = Mouse.Position.X;
                int mouseY = Mouse.Position.Y;
                game.DrawnUser.ScrollWindow(game.Main.DrawnUserNumber, game.Main, mouseX, mouseY);
                if (Mouse.LeftState == MouseState.PRESSED) {
                    game.DrawnUser.ScrollWindowUsingMinimap(game.Main.DrawnUserNumber, game.Main, game, mouseX, mouseY);
                }
            } else {
                game.DrawnUser.AllScreenX = game.Main.XinAllScreenForReplay[game.Main.DrawnUserNumber];
                game.DrawnUser.AllScreenY = game.Main.YinAllScreenForReplay[game.Main.DrawnUserNumber];
            }
        }
        public override void OnDestruct()
        {
            base.OnDestruct();
            // Resets both frame-rate settings, so a Ctrl still held when the scene ends does not
            // leave later scenes at 360.
            Core.TargetFPS = 30; 
            Program.DefaultFPS= 30; 
        }
        protected override bool SendAndReceiveBuffer(byte[][] send_data, byte[][] received_data, int hash) {
            // While paused, reports success without touching received_data or frame_count, so
            // playback resumes on the same frame.
            if (game.Main.IsPaused()) return true;

            //レプレイでは、送るデータはない
            for (int i = 0; i < received_data.Length; i++) {
                if (GameSelectModel.PlayerIsHuman[i]) {
                    received_data[i] = null;
                } else {
                    received_data[i] = send_data[i];
                }
            }

            // Frame layout: a 4-byte hash, then zero or more records, each a 4-byte user number, a
            // 4-byte length and that many payload bytes. For example, 4 + (4 + 4 + 3) = 15 bytes
            // holds the hash and one 3-byte record. BitConverter reads the integers in the
            // machine's byte order.
            if (frame_count < Game.ReplayData.GetFrameCount()) {
                byte[] data = Game.ReplayData.GetFrame(frame_count);
                // Returning false here leaves frame_count unchanged.
                if (data == null || data.Length < sizeof(int)) return false;
                int index = 0;
                int originalHash = BitConverter.ToInt32(data, index);
                index += sizeof(int);
                (game as Game.ScnGameVSReplay).OriginalHash = originalHash;
                (game as Game.ScnGameVSReplay).GameHash = hash;

                while (index < data.Length) {
                    // Each check returns false before any read past the end of data or any write
                    // outside received_data.
                    if (data.Length - index < sizeof(int) * 2) return false;
                    int userNum = BitConverter.ToInt32(data, index);
                    index += sizeof(int);
                    int length = BitConverter.ToInt32(data, index);
                    index += sizeof(int);
                    if (userNum < 0 || userNum >= received_data.Length) return false;
                    if (length < 0 || length > data.Length - index) return false;
                    // A zero-length record still gives its user a non-null empty array. A human
                    // user with no record in this frame stays null.
                    received_data[userNum] = new byte[length];
                    if (length > 0) {
                        Array.Copy(data, index, received_data[userNum], 0, length);
                    }
                    index += length;
                }
            } else {
                // Past the last recorded frame, every call returns false.
                return false;
            }

            // Advances only after the whole frame has parsed, so the next call reads the following
            // frame.
            frame_count++;
            return true;
        }
        /// <summary>
        /// There is no network, so the connection is always reported as up.
        /// </summary>
        protected override bool IsConnected() {
            return true;
        }
        protected override Game.ScnGameVS CreateScnVS(Game.InitializeData data, int userNum) {
            return new Game.ScnGameVSReplay(data, userNum);
        }

        /// <summary>
        /// The player number chosen on the replay selection screen.
        /// </summary>
        protected override int GetUserNumber() {
            return userNumber;
        }
    }
}
