/*
 * Holds the match-setup state for a lobby as static fields: global settings and eight player slots
 * stored in parallel arrays. It also moves that state between peers as byte messages. Each
 * CreateCommand_ method writes a message into a caller-supplied buffer, starting with a four-byte
 * CommandType code. ApplyCommand reads that code through GetCommandType and dispatches to one of
 * several branches: cycle a setting within its range, edit one slot, claim a slot for a joining
 * player, log chat, attach account data, or raise GoToBattle. Selialize and Deselialize copy the
 * whole state in one fixed field order. SetRandomValues turns the random map, civ and team choices
 * into concrete values. Reset allocates fresh slot arrays and clears the log. AssignCom and
 * AssignTeam re-derive slot contents after the player count or roster changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DorsaNia.Scene
{
    partial class GameSelectModel
    {
        /// <summary>
        /// Player数最小
        /// </summary>
        public const int PlayerMax_Min = 2;
        /// <summary>
        /// Player数最大
        /// </summary>
        public const int PlayerMax_Max = 8;

        /// <summary>
        /// Team数最小
        /// </summary>
        public const int TeamMax_Min = 2;
        /// <summary>
        /// Team数最大
        /// </summary>
        public const int TeamMax_Max = 8;
        /// <summary>
        /// Team指定：ランダム
        /// </summary>
        public const int TeamRandom = 8;
        /// <summary>
        /// Team指定：レートで編成
        /// </summary>
        public const int TeamRate = 9;
        /// <summary>
        /// Team指定：未定義
        /// </summary>
        public const int TeamUnknown = int.MinValue;

        /// <summary>
        /// Team色
        /// </summary>
        public static Dictionary<int, umw.Color> TeamColors;
        /// <summary>
        /// Civ数
        /// </summary>
        public const int CivMax = 11;
        /// <summary>
        /// Civ指定：ランダム
        /// </summary>
        public const int CivRandom = 11;
        /// <summary>
        /// マップ数
        /// </summary>
        public const int MapMax = 6;
        /// <summary>
        /// マップ：ランダム
        /// </summary>
        public const int MapRandom = 6;
        /// <summary>
        /// ゲームスピード数
        /// </summary>
        public const int GameSpeedMax = 4;
        /// <summary>
        /// ルール数
        /// </summary>
        public const int RuleMax = 1;
        /// <summary>
        /// 制限時間数
        /// </summary>
        public const int LimitTimeMax = 6;
        /// <summary>
        /// チート
        /// </summary>
        public static int Cheat { get; set; }
        /// <summary>
        /// リプレイを保存する
        /// </summary>
        public static bool SaveReplay { get; set; }

        /// <summary>
        /// Chat history as (name, message) pairs. Only the AddMessageCommand branch of ApplyCommand
        /// appends to it, and Reset clears it.
        /// </summary>
        public static List<Tuple<string, string>> MessageLog;

        /// <summary>
        /// 自動マッチング模試
        /// </summary>
        public static bool IsAutoMatching { get; set; }
        /// <summary>
        /// オンライン
        /// </summary>
        public static bool IsOnline { get; set; }

        /// <summary>
        /// バトル画面に移るか
        /// </summary>
        public static bool GoToBattle { get; private set; }

        #region 試合設定
        /// <summary>
        /// Version識別子
        /// </summary>
        public static int VersionID { get; private set; }
        /// <summary>
        /// マップ
        /// </summary>
        public static int Map { get; private set; }
        /// <summary>
        /// マップサイズ
        /// </summary>
        public static int MapSize { get; private set; }
        /// <summary>
        /// コンピュータレベル
        /// </summary>
        public static int Level { get; private set; }
        /// <summary>
        /// プレイヤー数
        /// </summary>
        public static int PlayerMax { get; private set; }
        /// <summary>
        /// チーム数
        /// </summary>
        public static int TeamMax { get; private set; }
        /// <summary>
        /// 乱数シード値
        /// </summary>
        public static int RandomSeed { get; private set; }
        /// <summary>
        /// マップ乱数シード値
        /// </summary>
        public static int MapRandomSeed { get; private set; }
        /// <summary>
        /// プレイヤーID(Matchingから返却)
        /// </summary>
        public static int[] PlayerID { get; private set; }
        /// <summary>
        /// プレイヤー名
        /// </summary>
        public static string[] PlayerNames { get; private set; }
        /// <summary>
        /// プレイヤー設定
        /// </summary>
        public static bool[] PlayerUsed { get; private set; }
        /// <summary>
        /// プレイヤー準備完了
        /// </summary>
        public static bool[] PlayerReady { get; private set; }
        /// <summary>
        /// プレイヤー人間
        /// </summary>
        public static bool[] PlayerIsHuman { get; private set; }
        /// <summary>
        /// プレイヤー文明
        /// </summary>
        public static int[] PlayerCiv { get; private set; }
        /// <summary>
        /// プレイヤーチーム
        /// </summary>
        public static int[] PlayerTeam { get; private set; }
        /// <summary>
        /// プレイヤータイプ
        /// </summary>
        public static int[] PlayerType { get; private set; }
        /// <summary>
        /// プレイヤーレート
        /// </summary>
        public static double[] PlayerRate { get; private set; }
        /// <summary>
        /// プレイヤーゲーム数
        /// </summary>
        public static int[] PlayerNoG { get; private set; }
        /// <summary>
        /// プレイヤー自動マッチ済みのゲーム数
        /// </summary>
        public static int[] PlayerNoAG { get; private set; }
        /// <summary>
        /// （ユーザｰ→サーバ間の）プレイヤーRound Trip Time
        /// </summary>
        public static short[] PlayerRTT { get; private set; }
        /// <summary>
        /// ゲームスピード
        /// </summary>
        public static int GameSpeed { get; private set; }

        /// <summary>
        /// ゲーム開始のRule
        /// </summary>
        public static int Rule { get; private set; }
        /// <summary>
        /// 制限時間
        /// </summary>
        public static int LimitTime { get; private set; }
        #endregion

        #region 定数
        /// <summary>
        /// コマンドの種類
        /// </summary>
        internal enum CommandType
        {
            /// <summary>
            /// Each value is sent as a four-byte integer, so member order is the wire code.
            /// Reordering changes what peers decode. Unknown is 0; GetCommandType returns it for an
            /// empty buffer, and ApplyCommand has no branch for it.
            /// </summary>
            Unknown,
            /// <summary>
            /// 全体に対する値の変更
            /// </summary>
            IntValueCommand,
            /// <summary>
            /// プレイヤー固有値の変更
            /// </summary>
            PlayerIntValueCommand,
            /// <summary>
            /// プレイヤーの追加
            /// </summary>
            AddPlayerCommand,
            /// <summary>
            /// ゲーム開始
            /// </summary>
            GotoBattleCommand,
            /// <summary>
            /// プレイヤーからのメッセージを追加
            /// </summary>
            AddMessageCommand,
            /// <summary>
            /// プレイヤーのUID追加
            /// </summary>
            AddPlayerUidCommand,
            /// <summary>
            /// プレイヤーのアカウント情報
            /// </summary>
            AddPlayerAccInfoCommand,
        }

        /// <summary>
        /// 整数値の種類
        /// </summary>
        public enum IntValueType
        {
            /// <summary>
            /// Sent as an int32 inside commands, so the declaration order is the wire value and
            /// must match on every peer.
            /// </summary>
            PlayerMax,
            TeamMax,
            MapType,
            MapSize,
            Level,
            /// <summary>
            /// PlayerTeam, PlayerCiv and PlayerReady are handled only in the PlayerIntValueCommand
            /// branch, which carries a slot index. The global values are handled in the
            /// IntValueCommand branch.
            /// </summary>
            PlayerTeam,
            PlayerCiv,
            GameSpeed,
            Rule,
            LimitTime,
            Cheat,
            SaveReplay,
            PlayerReady,
        }

        /// <summary>
        /// ApplyCommand maps Inc to a step of +1 and Dec to -1; any other decoded number gives a
        /// step of 0.
        /// </summary>
        public enum IntValueCommand
        {
            Inc,
            Dec,
        }
        #endregion

        #region スレッド用
        /// <summary>
        /// All state is static, so an instance carries no data of its own.
        /// </summary>
        public GameSelectModel() { }

        /// <summary>
        /// Guards the scan-and-claim of a free slot in AddPlayerCommand, so two concurrent joins
        /// cannot both take the same non-human slot.
        /// </summary>
        static object addPlayerLock;

        /// <summary>
        /// Runs once before first use of the class, creating the shared dictionary, log list and
        /// lock that Reset and ApplyCommand rely on.
        /// </summary>
        static GameSelectModel()
        {
            TeamColors = new Dictionary<int, umw.Color>();
            MessageLog = new List<Tuple<string, string>>();
            addPlayerLock = new object();

            // Keys 0 to 7 cover every possible team index (TeamMax is at most 8). Keys 8 and 9
            // match TeamRandom and TeamRate, so a slot still holding a sentinel also has a color;
            // both sentinel entries hold the same value.
            TeamColors.Add(0, new umw.Color(0.654902f, 0.34117648f, 0.65882355f, 1f));
            TeamColors.Add(1, new umw.Color(1f, 1f, 1f, 1f));
            TeamColors.Add(2, new umw.Color(0f, 0f, 1f, 1f));
            TeamColors.Add(3, new umw.Color(0f, 1f, 0f, 1f));
            TeamColors.Add(4, new umw.Color(1f, 0.7176471f, 0.29803923f, 1f));
            TeamColors.Add(5, new umw.Color(1f, 1f, 0f, 1f));
            TeamColors.Add(6, new umw.Color(1f, 0f, 0f, 1f));
            TeamColors.Add(7, new umw.Color(0.23529412f, 0.23529412f, 0.23529412f, 1f));
            TeamColors.Add(8, new umw.Color(0.5019608f, 0.5019608f, 0.5019608f, 1f));
            TeamColors.Add(9, new umw.Color(0.5019608f, 0.5019608f, 0.5019608f, 1f));
        }

        /// <summary>
        /// 設定値を初期値に戻す。
        /// </summary>
        public static void Reset(GameMode mode)
        {
            // Only OnlineAutoMaching turns auto-matching on, while every mode except Offline
            // counts as online.
            IsAutoMatching = (mode == GameMode.OnlineAutoMaching);
            IsOnline = (mode != GameMode.Offline);
            // A fixed constant; Selialize writes it as the first field, so peers receive it with
            // every full state copy.
            VersionID = 2031;
            // Match options resume from the persisted SaveConfig values, while player and team
            // counts below always restart at their minimum of 2.
            Map = SaveConfig.Map;
            MapSize = SaveConfig.MapSize;
            Level = SaveConfig.Level;
            GameSpeed = SaveConfig.GameSpeed;
            Rule = SaveConfig.Rule;
            LimitTime = SaveConfig.LimitTime;
            Cheat = SaveConfig.Cheat;
            SaveReplay = SaveConfig.SaveReplay;


            PlayerMax = 2;
            TeamMax = 2;

            // Seeds stay 0 until SetRandomValues draws real values just before battle.
            RandomSeed = 0;
            MapRandomSeed = 0;

            // Fresh arrays replace any earlier ones, always eight slots regardless of PlayerMax,
            // so indices 0 to 7 are always valid.
            PlayerID = new int[8];
            PlayerNames = new string[8];
            PlayerUsed = new bool[8];
            PlayerReady = new bool[8];
            PlayerIsHuman = new bool[8];
            PlayerCiv = new int[8];
            PlayerTeam = new int[8];
            PlayerType = new int[8];
            PlayerRate = new double[8];
            PlayerNoG = new int[8];
            PlayerNoAG = new int[8];
            PlayerRTT = new short[8];

            for (int i = 0; i < 8; i++)
            {
                // -1 marks a slot with no network player; AssignCom uses the same value for
                // non-human slots.
                PlayerID[i] = -1;
                PlayerNames[i] = string.Empty;
                PlayerUsed[i] = false;
                PlayerReady[i] = false;
                PlayerIsHuman[i] = false;
                PlayerCiv[i] = 0;
                // Same default as AddPlayerCommand: auto-matched games start on TeamRate so
                // SetRandomValues balances them by rating, other modes on TeamRandom.
                if (IsAutoMatching)
                {
                    PlayerTeam[i] = TeamRate;
                }
                else
                {
                    PlayerTeam[i] = TeamRandom;
                }
                PlayerType[i] = 0;
                // Default rating 1000 stays until AddPlayerAccInfoCommand supplies the real value.
                PlayerRate[i] = 1000d;
                PlayerNoG[i] = 0;
                PlayerNoAG[i] = 0;
                // Starts at the largest short value.
                PlayerRTT[i] = short.MaxValue;
            }

            GoToBattle = false;

            // Clearing here keeps chat from a previous lobby out of the new one.
            MessageLog.Clear();

            // Also resets the auto-matching and match singletons, so matching state starts fresh
            // together with the lobby state.
            NetMatchingClient.AutoMatching.Instance.reset();
            NetMatchingClient.Match.Instance.reset();
        }

        /// <summary>
        /// 処理：「Playerを一人排除」処理場
        /// </summary>
        /// <param name="id">プレイヤーID</param>
        public static void RemoveHuman(int id)
        {
            // Finds the first slot whose PlayerID equals id.
            int idx = -1;
            for (int i = 0; i < 8; i++)
            {
                if (PlayerID[i] == id)
                {
                    idx = i;
                    break;
                }
            }
            // An id not present in any slot leaves everything unchanged.
            if (idx < 0)
            {
                return;
            }
            // Shifts the later active slots left by one to keep order. Example: PlayerMax 4,
            // removing slot 1 moves slots 2 and 3 into 1 and 2, and slot 3 is then cleared below.
            for (int i = idx; i < PlayerMax - 1; i++)
            {
                PlayerID[i] = PlayerID[i + 1];
                PlayerNames[i] = PlayerNames[i + 1];
                PlayerUsed[i] = PlayerUsed[i + 1];
                PlayerReady[i] = PlayerReady[i + 1];
                PlayerIsHuman[i] = PlayerIsHuman[i + 1];
                PlayerCiv[i] = PlayerCiv[i + 1];
                PlayerTeam[i] = PlayerTeam[i + 1];
                PlayerRate[i] = PlayerRate[i + 1];
                PlayerType[i] = PlayerType[i + 1];
                PlayerNoG[i] = PlayerNoG[i + 1];
                PlayerNoAG[i] = PlayerNoAG[i + 1];
            }
            // The last active slot is emptied and marked non-human, so the AssignCom call below
            // refills it as a computer slot. PlayerMax itself does not change.
            PlayerID[PlayerMax - 1] = -1;
            PlayerNames[PlayerMax - 1] = string.Empty;
            PlayerReady[PlayerMax - 1] = false;
            PlayerIsHuman[PlayerMax - 1] = false;
            PlayerRate[PlayerMax - 1] = 1000d;
            PlayerType[PlayerMax - 1] = 0;
            PlayerNoG[PlayerMax - 1] = 0;
            PlayerNoAG[PlayerMax - 1] = 0;

            // Renumbers the Com names, since the shift can change the order of non-human slots.
            AssignCom();
        }

        /// <summary>
        /// PlayerUsed/Readyの値を割り当てる。
        /// </summary>
        private static void AssignCom()
        {
            // Non-human slots inside PlayerMax are switched on and named Com1, Com2 and so on in
            // slot order. Example: PlayerMax 4 with humans in slots 0 and 2 gives slot 1 "Com1"
            // and slot 3 "Com2".
            int numCom = 1;
            for (int i = 0; i < PlayerMax; ++i)
            {
                if (PlayerIsHuman[i] == false)
                {
                    PlayerUsed[i] = true;
                    PlayerReady[i] = false;
                    PlayerID[i] = -1;
                    PlayerNames[i] = "Com" + numCom;

                    numCom += 1;
                }
            }
            // Non-human slots at or past PlayerMax are switched off and blanked. Human slots there
            // are left untouched.
            for (int i = PlayerMax; i < 8; ++i)
            {
                if (PlayerIsHuman[i] == false)
                {
                    PlayerUsed[i] = false;
                    PlayerReady[i] = false;
                    PlayerID[i] = -1;
                    PlayerNames[i] = string.Empty;
                }
            }
        }
        #endregion

        /// <summary>
        /// バイト配列からどのコマンドタイプか取得
        /// </summary>
        /// <param name="data">バイト列</param>
        /// <param name="size">バイト数</param>
        /// <returns>コマンドの種類</returns>
        internal static CommandType GetCommandType(byte[] data, int size)
        {
            // An empty buffer yields Unknown. Otherwise the first four bytes are read as the code,
            // so a buffer shorter than four bytes makes BitConverter throw.
            if (size == 0) return CommandType.Unknown;
            int pos = 0;
            CommandType cmdType = (CommandType)BitConverter.ToInt32(data, pos);
            return cmdType;
        }

        /// <summary>
        /// バイト配列からメッセージ情報を取得
        /// </summary>
        /// <param name="data">バイト列</param>
        /// <param name="name">プレイヤー名</param>
        /// <param name="message">メッセージ</param>
        internal static void GetPlayerMessage(byte[] data, out string name, out string message)
        {
            // Skips the four-byte command code, then reads two length-prefixed UTF-16 strings.
            // This is the same layout CreateCommand_AddMessage writes; each length is a byte
            // count, not a character count.
            int pos = 4;
            int len = BitConverter.ToInt32(data, pos);
            pos += 4;
            name = System.Text.Encoding.Unicode.GetString(data, pos, len);
            pos += len;
            len = BitConverter.ToInt32(data, pos);
            pos += 4;
            message = System.Text.Encoding.Unicode.GetString(data, pos, len);
        }

        /// <summary>
        /// （コマンドの内容に）従って設定値を変更する。
        /// </summary>
        /// <param name="data">バイト配列</param>
        /// <param name="size">バイト数</param>
        public static void ApplyCommand(byte[] data, int size)
        {
            // An empty buffer is ignored, which matches GetCommandType returning Unknown.
            if (size == 0) return;
            int pos = 0;
            CommandType cmdType = GetCommandType(data, size);
            // Every branch below starts reading just after the four-byte command code.
            pos += 4;

            // Layout is code, IntValueType and IntValueCommand, four bytes each (12 in total), as
            // written by CreateCommand.
            if (cmdType == CommandType.IntValueCommand)
            {
                IntValueType intValType = (IntValueType)BitConverter.ToInt32(data, pos);
                pos += 4;
                IntValueCommand cmd = (IntValueCommand)BitConverter.ToInt32(data, pos);
                pos += 4;

                int add = 0;
                if (cmd == IntValueCommand.Inc) add = 1;
                if (cmd == IntValueCommand.Dec) add = -1;

                // Wraps within 2 to 8. Inc at 8 gives 9 and wraps to 2; Dec at 2 gives 1 and wraps
                // to 8.
                if (intValType == IntValueType.PlayerMax)
                {
                    PlayerMax += add;
                    if (PlayerMax < PlayerMax_Min) PlayerMax = PlayerMax_Max;
                    if (PlayerMax > PlayerMax_Max) PlayerMax = PlayerMax_Min;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());

                    // A new player count changes which slots are active, so computer slots are
                    // reassigned before teams are re-derived.
                    AssignCom();
                    AssignTeam();
                    return;
                }
                if (intValType == IntValueType.TeamMax)
                {
                    TeamMax += add;
                    if (TeamMax < TeamMax_Min) TeamMax = TeamMax_Max;
                    if (TeamMax > TeamMax_Max) TeamMax = TeamMax_Min;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());

                    // Only team assignment depends on the team count, so AssignCom is not needed
                    // here.
                    AssignTeam();
                    return;
                }
                // Cycles 0 to MapMax inclusive. The top value equals MapRandom, so one step past
                // the last real map selects a random map.
                if (intValType == IntValueType.MapType)
                {
                    Map += add;
                    if (Map < 0) Map = MapMax;
                    if (Map > MapMax) Map = 0;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
                // Map size and level each cycle over 0 to 4 inclusive; Dec at 0 gives 4.
                if (intValType == IntValueType.MapSize)
                {
                    MapSize += add;
                    if (MapSize < 0) MapSize = 4;
                    if (MapSize > 4) MapSize = 0;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
                if (intValType == IntValueType.Level)
                {
                    Level += add;
                    if (Level < 0) Level = 4;
                    if (Level > 4) Level = 0;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
                // GameSpeedMax is itself a valid setting: speed cycles 0 to 4, and Inc at 4 wraps
                // to 0.
                if (intValType == IntValueType.GameSpeed)
                {
                    GameSpeed += add;
                    if (GameSpeed < 0) GameSpeed = GameSpeedMax;
                    if (GameSpeed > GameSpeedMax) GameSpeed = 0;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }

                // With RuleMax 1, Inc and Dec both just flip Rule between 0 and 1.
                if (intValType == IntValueType.Rule)
                {
                    Rule += add;
                    if (Rule < 0) Rule = RuleMax;
                    if (Rule > RuleMax) Rule = 0;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
                // Cycles 0 to LimitTimeMax inclusive, so there are seven positions.
                if (intValType == IntValueType.LimitTime)
                {
                    LimitTime += add;
                    if (LimitTime < 0) LimitTime = LimitTimeMax;
                    if (LimitTime > LimitTimeMax) LimitTime = 0;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
                // Flips between 0 and 1 whatever the Inc or Dec value, since the step is not used.
                if (intValType == IntValueType.Cheat)
                {
                    Cheat = (Cheat + 1) % 2;
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
            }
            // Layout is code, slot index, IntValueType and IntValueCommand, four bytes each (16 in
            // total). An index outside 0 to 7 is rejected before the rest is read; it is not
            // checked against PlayerMax.
            if (cmdType == CommandType.PlayerIntValueCommand)
            {
                int target = BitConverter.ToInt32(data, pos);
                pos += 4;

                if (target < 0) return;
                if (target >= 8) return;

                IntValueType intValType = (IntValueType)BitConverter.ToInt32(data, pos);
                pos += 4;
                IntValueCommand cmd = (IntValueCommand)BitConverter.ToInt32(data, pos);
                pos += 4;

                int add = 0;
                if (cmd == IntValueCommand.Inc) add = 1;
                if (cmd == IntValueCommand.Dec) add = -1;

                // Team cycle. Offline: 0, 1, up to TeamMax-1, then TeamRandom, then back to 0.
                // Online inserts TeamRate after TeamRandom. Example online with TeamMax 3: Inc
                // from 2 gives 8, then 9, then 0; Dec walks the same ring backwards.
                if (intValType == IntValueType.PlayerTeam)
                {
                    // The TeamMax-1 check comes first, so the last real team steps up into
                    // TeamRandom instead of past it. TeamMax is at least 2, so this never collides
                    // with the team-0 case.
                    if (PlayerTeam[target] == TeamMax - 1)
                    {
                        if (cmd == IntValueCommand.Inc) PlayerTeam[target] = TeamRandom;
                        if (cmd == IntValueCommand.Dec) PlayerTeam[target] += add;
                    }
                    else if (PlayerTeam[target] == TeamRandom)
                    {
                        if (IsOnline)
                        {
                            if (cmd == IntValueCommand.Inc) PlayerTeam[target] = TeamRate;
                        }
                        else
                        {
                            if (cmd == IntValueCommand.Inc) PlayerTeam[target] = 0;
                        }
                        // Dec from TeamRandom goes back to the highest real team in both modes.
                        if (cmd == IntValueCommand.Dec) PlayerTeam[target] = TeamMax - 1;
                    }
                    else if (PlayerTeam[target] == TeamRate)
                    {
                        // TeamRate is reachable only online, and steps to 0 or back to TeamRandom.
                        if (cmd == IntValueCommand.Inc) PlayerTeam[target] = 0;
                        if (cmd == IntValueCommand.Dec) PlayerTeam[target] = TeamRandom;
                    }
                    else if (PlayerTeam[target] == 0)
                    {
                        if (cmd == IntValueCommand.Inc) PlayerTeam[target] += add;
                        if (IsOnline)
                        {
                            // Online, Dec from team 0 wraps to TeamRate; offline it wraps to
                            // TeamRandom.
                            if (cmd == IntValueCommand.Dec) PlayerTeam[target] = TeamRate;
                        }
                        else
                        {
                            if (cmd == IntValueCommand.Dec) PlayerTeam[target] = TeamRandom;
                        }
                    }
                    else
                    {
                        // Teams strictly between 0 and TeamMax-1 just move by one.
                        PlayerTeam[target] += add;
                    }
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    AssignTeam();
                    return;
                }
                // Cycles 0 to CivMax inclusive. CivMax equals CivRandom, so the top position means
                // a random civ, which SetRandomValues resolves.
                if (intValType == IntValueType.PlayerCiv)
                {
                    PlayerCiv[target] += add;
                    if (PlayerCiv[target] < 0) PlayerCiv[target] = CivMax;
                    if (PlayerCiv[target] > CivMax) PlayerCiv[target] = 0;

                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
                if (intValType == IntValueType.PlayerReady)
                {
                    // Toggles readiness whatever the Inc or Dec value.
                    PlayerReady[target] = !PlayerReady[target];
                    System.Diagnostics.Debug.Print("Changed" + intValType.ToString());
                    return;
                }
            }
            if (cmdType == CommandType.AddPlayerCommand)
            {
                // Layout is code, id, byte length, then the UTF-16 name. The lock keeps the slot
                // search and claim below atomic.
                lock (addPlayerLock)
                {
                    int id = BitConverter.ToInt32(data, pos);
                    pos += 4;

                    int len = BitConverter.ToInt32(data, pos);
                    pos += 4;
                    string name = System.Text.Encoding.Unicode.GetString(data, pos, len);

                    // Claims the first non-human slot from index 0, replacing a computer slot if
                    // one is inside PlayerMax. If all eight slots are human, nobody is added.
                    for (int i = 0; i < 8; ++i)
                    {
                        if (PlayerIsHuman[i] == false)
                        {
                            PlayerUsed[i] = true;
                            PlayerIsHuman[i] = true;
                            PlayerID[i] = id;
                            PlayerNames[i] = name;
                            PlayerCiv[i] = 0;
                            // Defaults match Reset, so a joined player looks the same as a freshly
                            // reset slot until account info arrives.
                            if (IsAutoMatching)
                            {
                                PlayerTeam[i] = TeamRate;
                            }
                            else
                            {
                                PlayerTeam[i] = TeamRandom;
                            }
                            PlayerRate[i] = 1000d;
                            PlayerType[i] = 0;
                            PlayerNoG[i] = 0;
                            PlayerNoAG[i] = 0;

                            System.Diagnostics.Debug.Print("MatchPlayer" + id + "を追加しました。");
                            break;
                        }
                    }
                    // Renumbers the remaining computer names and re-derives teams after the roster
                    // change.
                    AssignCom();
                    AssignTeam();
                }
                return;
            }
            if(cmdType == CommandType.AddMessageCommand)
            {
                // Layout is two length-prefixed UTF-16 strings, name then message. Lengths are
                // byte counts, as written by CreateCommand_AddMessage.
                int len = BitConverter.ToInt32(data, pos);
                pos += 4;
                string name = System.Text.Encoding.Unicode.GetString(data, pos, len);
                pos += len;

                len = BitConverter.ToInt32(data, pos);
                pos += 4;
                string message = System.Text.Encoding.Unicode.GetString(data, pos, len);
                MessageLog.Add(new Tuple<string,string>(name,message));

                return;
            }
            if (cmdType == CommandType.AddPlayerUidCommand)
            {
                // Layout is code, id, byte length, then raw bytes. The bytes are turned back into
                // the Base64 text that CreateCommand_AddPlayerUid decoded, then passed to the
                // match client with the slot index.
                int id = BitConverter.ToInt32(data, pos);
                pos += 4;
                for (int i = 0; i < 8; ++i)
                {
                    if (PlayerID[i] == id)
                    {
                        int len = BitConverter.ToInt32(data, pos);
                        pos += 4;
                        string uid = Convert.ToBase64String(data, pos, len);

                        NetMatchingClient.Match.Instance.addPlayer(i, uid);
                        System.Diagnostics.Debug.Print("uid:" + uid + "を追加しました。");
                    }
                }
                return;
            }
            if (cmdType == CommandType.AddPlayerAccInfoCommand)
            {
                // Layout is code, id, type int32, rate double (8 bytes), NoG int32 and NoAG int32:
                // 28 bytes in total. Only the first slot whose PlayerID matches is updated, then
                // the method returns.
                int id = BitConverter.ToInt32(data, pos);
                pos += 4;

                for (int i = 0; i < 8; ++i)
                {
                    if (PlayerID[i] == id)
                    {
                        int type = BitConverter.ToInt32(data, pos);
                        pos += 4;
                        PlayerType[i] = type;
                        System.Diagnostics.Debug.Print("type:" + type + "を追加しました。");

                        double rate = BitConverter.ToDouble(data,pos);
                        pos += 8;
                        PlayerRate[i] = rate;
                        System.Diagnostics.Debug.Print("rate:" + rate + "を追加しました。");

                        int numOfGame = BitConverter.ToInt32(data,pos);
                        pos += 4;
                        PlayerNoG[i] = numOfGame;
                        System.Diagnostics.Debug.Print("NoG:" + numOfGame + "を追加しました。");

                        int numOfAutoGame = BitConverter.ToInt32(data,pos);
                        pos += 4;
                        PlayerNoAG[i] = numOfAutoGame;
                        System.Diagnostics.Debug.Print("NoAG:" + numOfAutoGame + "を追加しました。");

                        return;
                    }
                }
                return;
            }
            if ( cmdType == CommandType.GotoBattleCommand)
            {
                // Only sets the flag; ApplyCommand itself starts nothing else.
                GoToBattle = true;
                
            }
        }

        /// <summary>
        /// The buffer must hold at least 12 bytes. size is reset to 0 and ends as the number of
        /// bytes written, which callers pass on as the message length.
        /// </summary>
        public static void CreateCommand(IntValueType type, IntValueCommand command, byte[] data, ref int size)
        {
            size = 0;
            BitConverter.GetBytes((int)CommandType.IntValueCommand).CopyTo(data, size);
            size += 4;
            BitConverter.GetBytes((int)type).CopyTo(data, size);
            size += 4;
            BitConverter.GetBytes((int)command).CopyTo(data, size);
            size += 4;
        }

        /// <summary>
        /// Writes 16 bytes. The slot number goes in before the value type, matching the
        /// PlayerIntValueCommand read order.
        /// </summary>
        public static void CreateCommand_Player(int player_number, IntValueType type, IntValueCommand command, byte[] data, ref int size)
        {
            size = 0;
            BitConverter.GetBytes((int)CommandType.PlayerIntValueCommand).CopyTo(data, size);
            size += 4;
            BitConverter.GetBytes(player_number).CopyTo(data, size);
            size += 4;
            BitConverter.GetBytes((int)type).CopyTo(data, size);
            size += 4;
            BitConverter.GetBytes((int)command).CopyTo(data, size);
            size += 4;
        }

        /// <summary>
        /// Size is 12 plus two bytes per UTF-16 code unit of the name. Example: "abc" encodes to 6
        /// bytes, so size ends at 18.
        /// </summary>
        public static void CreateCommand_AddPlayer(string username, int p2p_id, byte[] data, ref int size)
        {
            size = 0;
            BitConverter.GetBytes((int)CommandType.AddPlayerCommand).CopyTo(data, size);
            size += 4;

            BitConverter.GetBytes(p2p_id).CopyTo(data, size);
            size += 4;

            byte[] buf = System.Text.Encoding.Unicode.GetBytes(username);
            BitConverter.GetBytes(buf.Length).CopyTo(data, size);
            size += 4;

            buf.CopyTo(data, size);
            size += buf.Length;
        }

        /// <summary>
        /// The name is written uncut, but the message text is cut below to at most 32 UTF-16 code
        /// units, so its encoded part never exceeds 64 bytes. The buffer needs 12 bytes plus the
        /// name bytes plus up to 64.
        /// </summary>
        public static void CreateCommand_AddMessage(string username, string text, byte[] data, ref int size)
        {
            size = 0;
            BitConverter.GetBytes((int)CommandType.AddMessageCommand).CopyTo(data, size);
            size += 4;

            byte[] buf = System.Text.Encoding.Unicode.GetBytes(username);
            BitConverter.GetBytes(buf.Length).CopyTo(data, size);
            size += 4;
            buf.CopyTo(data, size);
            size += buf.Length;

            //メッセージは32文字以内に制限。
            string message = text;
            // Substring counts UTF-16 code units, so a surrogate pair can be split at the cut.
            if(message.Length > 32){
                message = message.Substring(0, 32); 
            }
            buf = System.Text.Encoding.Unicode.GetBytes(message);
            BitConverter.GetBytes(buf.Length).CopyTo(data, size);
            size += 4;
            buf.CopyTo(data, size);
            size += buf.Length;
        }

        /// <summary>
        /// The whole command is the four-byte code.
        /// </summary>
        public static void CreateCommand_GotoBattle(byte[] data, ref int size)
        {
            size = 0;
            BitConverter.GetBytes((int)CommandType.GotoBattleCommand).CopyTo(data, size);
            size += 4;
        }

        public static void CreateCommand_AddPlayerUid(string uid, int p2p_id, byte[] data, ref int size)
        {
            size = 0;
            BitConverter.GetBytes((int)CommandType.AddPlayerUidCommand).CopyTo(data, size);
            size += 4;

            BitConverter.GetBytes(p2p_id).CopyTo(data, size);
            size += 4;

            // uid must be valid Base64, otherwise Convert.FromBase64String throws a
            // FormatException. The decoded bytes, not the text, are sent.
            byte[] buf = Convert.FromBase64String(uid);
            BitConverter.GetBytes(buf.Length).CopyTo(data, size);
            size += 4;

            buf.CopyTo(data, size);
            size += buf.Length;
        }

        /// <summary>
        /// Always writes 28 bytes, in the order the AddPlayerAccInfoCommand branch reads them.
        /// </summary>
        public static void CreateCommand_AddPlayerAccountInfo(int type, double rate, int numOfGame, int numOfAutoGame, int p2p_id, byte[] data, ref int size)
        {
            size = 0;
            BitConverter.GetBytes((int)CommandType.AddPlayerAccInfoCommand).CopyTo(data, size);
            size += 4;

            BitConverter.GetBytes(p2p_id).CopyTo(data, size);
            size += 4;

            BitConverter.GetBytes((int)type).CopyTo(data, size);
            size += 4;

            BitConverter.GetBytes((double)rate).CopyTo(data, size);
            size += 8;

            BitConverter.GetBytes(numOfGame).CopyTo(data, size);
            size += 4;

            BitConverter.GetBytes(numOfAutoGame).CopyTo(data, size);
            size += 4;
        }

        /// <summary>
        /// オブジェクトのシリアライズ
        /// </summary>
        /// <returns>バイト列</returns>
        public static byte[] Selialize(bool exceptBattleValues = false)
        {
            // Builds a list of byte fragments and joins them with CreateArray. The order here must
            // match Deselialize field for field, because nothing in the output marks field
            // boundaries.
            List<byte[]> dataList = new List<byte[]>();

            dataList.Add(BitConverter.GetBytes(VersionID));
            dataList.Add(BitConverter.GetBytes(Map));
            dataList.Add(BitConverter.GetBytes(MapSize));
            dataList.Add(BitConverter.GetBytes(Level));
            dataList.Add(BitConverter.GetBytes(PlayerMax));
            dataList.Add(BitConverter.GetBytes(TeamMax));
            dataList.Add(BitConverter.GetBytes(Rule));
            dataList.Add(BitConverter.GetBytes(LimitTime));
            dataList.Add(BitConverter.GetBytes(RandomSeed));
            dataList.Add(BitConverter.GetBytes(MapRandomSeed));
            // All eight slots are written regardless of PlayerMax. Each bool takes one byte and
            // each name carries a byte-length prefix.
            for (int i = 0; i < 8; i++)
            {
                dataList.Add(BitConverter.GetBytes(PlayerID[i]));

                byte[] buf = System.Text.Encoding.Unicode.GetBytes(PlayerNames[i]);
                dataList.Add(BitConverter.GetBytes(buf.Length));
                dataList.Add(buf);

                dataList.Add(BitConverter.GetBytes(PlayerUsed[i]));
                // exceptBattleValues leaves out each slot's ready flag and the trailing IsOnline
                // and IsAutoMatching flags, so the reader must pass the same flag. Example with
                // empty names: 40 bytes of header, 39 per slot and 10 at the end give 362 bytes.
                // With the flag set: 40 + 8×38 + 8 = 352.
                if (!exceptBattleValues)
                    dataList.Add(BitConverter.GetBytes(PlayerReady[i]));
                dataList.Add(BitConverter.GetBytes(PlayerIsHuman[i]));
                dataList.Add(BitConverter.GetBytes(PlayerCiv[i]));
                dataList.Add(BitConverter.GetBytes(PlayerTeam[i]));
                dataList.Add(BitConverter.GetBytes(PlayerType[i]));
                dataList.Add(BitConverter.GetBytes(PlayerRate[i]));
                dataList.Add(BitConverter.GetBytes(PlayerNoG[i]));
                dataList.Add(BitConverter.GetBytes(PlayerNoAG[i]));
            }

            dataList.Add(BitConverter.GetBytes(Cheat));
            dataList.Add(BitConverter.GetBytes(GameSpeed));

            if (!exceptBattleValues)
            {
                dataList.Add(BitConverter.GetBytes(IsOnline));
                dataList.Add(BitConverter.GetBytes(IsAutoMatching));
            }

            // The List overload of CreateArray concatenates the fragments in order.
            return CreateArray(dataList);
        }

        /// <summary>
        /// オブジェクトのデシリアライズ
        /// </summary>
        /// <param name="data">バイト列</param>
        public static void Deselialize(byte[] data, bool exceptBattleValues = false)
        {
            // Reads in exactly the order Selialize writes. Values go into the existing slot arrays
            // rather than new ones, so those arrays must already exist (Reset allocates them).
            int pos = 0;
            VersionID = BitConverter.ToInt32(data, pos);
            pos += 4;
            Map = BitConverter.ToInt32(data, pos);
            pos += 4;
            MapSize = BitConverter.ToInt32(data, pos);
            pos += 4;
            Level = BitConverter.ToInt32(data, pos);
            pos += 4;
            PlayerMax = BitConverter.ToInt32(data, pos);
            pos += 4;
            TeamMax = BitConverter.ToInt32(data, pos);
            pos += 4;
            Rule = BitConverter.ToInt32(data, pos);
            pos += 4;
            LimitTime = BitConverter.ToInt32(data, pos);
            pos += 4;
            RandomSeed = BitConverter.ToInt32(data, pos);
            pos += 4;
            MapRandomSeed = BitConverter.ToInt32(data, pos);
            pos += 4;
            for (int i = 0; i < 8; i++)
            {
                PlayerID[i] = BitConverter.ToInt32(data, pos);
                pos += 4;

                int len = BitConverter.ToInt32(data, pos);
                pos += 4;
                PlayerNames[i] = System.Text.Encoding.Unicode.GetString(data, pos, len);
                pos += len;

                PlayerUsed[i] = BitConverter.ToBoolean(data, pos);
                pos++;
                // When ready flags were left off the wire, every slot is marked ready.
                if (exceptBattleValues)
                {
                    PlayerReady[i] = true;
                }
                else
                {
                    PlayerReady[i] = BitConverter.ToBoolean(data, pos);
                    pos++;
                }
                PlayerIsHuman[i] = BitConverter.ToBoolean(data, pos);
                pos++;
                PlayerCiv[i] = BitConverter.ToInt32(data, pos);
                pos += 4;
                PlayerTeam[i] = BitConverter.ToInt32(data, pos);
                pos += 4;
                PlayerType[i] = BitConverter.ToInt32(data, pos);
                pos += 4;
                PlayerRate[i] = BitConverter.ToDouble(data, pos);
                pos += 8;
                PlayerNoG[i] = BitConverter.ToInt32(data, pos);
                pos += 4;
                PlayerNoAG[i] = BitConverter.ToInt32(data, pos);
                pos += 4;
            }

            Cheat = BitConverter.ToInt32(data, pos);
            pos += 4;
            GameSpeed = BitConverter.ToInt32(data, pos);
            pos += 4;

            // In the reduced form the connection flags are not on the wire, so the local IsOnline
            // and IsAutoMatching values are kept.
            if (exceptBattleValues) return;

            IsOnline = BitConverter.ToBoolean(data, pos);
            pos++;
            IsAutoMatching = BitConverter.ToBoolean(data, pos);
            pos++;
        }

        /// <summary>
        /// ランダム要素を適用する。
        /// </summary>
        /// <returns>適用OK/NG</returns>
        public static bool SetRandomValues()
        {
            // 全プレイヤーが同じチームならエラー
            if (AreAllPlayerTeamSame()) return false;

            // ランダムデータの生成
            Random rand = new Random();
            // Both seeds come from a new Random, and are then shared with peers through Selialize.
            RandomSeed = rand.Next();
            MapRandomSeed = rand.Next();

            // rand.Next(MapRandom) returns 0 to MapRandom-1, so the random sentinel itself can
            // never be chosen.
            if (Map == MapRandom)
                Map = rand.Next(MapRandom);

            // Only active slots are resolved. Next(CivRandom) gives a real civ from 0 to 10.
            for (int i = 0; i < PlayerMax; i++)
            {
                if (PlayerCiv[i] == CivRandom)
                    PlayerCiv[i] = rand.Next(CivRandom);
            }

            // チームのランダム編成(Team = RateはAuto Matchng後)
            int[] numTeam = new int[TeamMax];
            // restTeam counts the open seats each team holds for players still on TeamRandom or
            // TeamRate. teamScore sums the integer-truncated ratings per team.
            int[] restTeam = new int[TeamMax];
            int[] teamScore = new int[TeamMax];
            int[] tmpRestTeam = new int[TeamMax];
            int[] restTeamScore = new int[TeamMax];

            // Starts at int.MaxValue so the first trial below always becomes the best one.
            int bestScoreDif = int.MaxValue;
            int[] prevTeam = new int[8];
            int[] bestTeams = new int[8];

            // チーム変更前を記録
            for (int i = 0; i < 8; i++)
            {
                // Snapshot of all eight slots before any team changes.
                prevTeam[i] = PlayerTeam[i];
            }

            // player数の初期化
            for (int team = 0; team < TeamMax; team++)
            {
                numTeam[team] = 0;
                restTeam[team] = 0;
                teamScore[team] = 0;
                restTeamScore[team] = 0;
            }

            // チームが決定済みのプレイヤーを振り分け
            for (int player = 0; player < PlayerMax; player++)
            {
                // A slot still on TeamUnknown stops the whole process with an exception, after
                // seeds, map and civs have already been set.
                if (PlayerTeam[player] == TeamUnknown) throw new Exception("Team is unknown.");
                // Players with a fixed team are counted and their ratings added before any seats
                // are handed out.
                if (PlayerTeam[player] == TeamRandom || PlayerTeam[player] == TeamRate) continue;
                numTeam[PlayerTeam[player]]++;
                teamScore[PlayerTeam[player]] += (int)PlayerRate[player];
            }
            // チーム未定のプレイヤー数（人数）をチームに割り振り
            for (int player = 0; player < PlayerMax; player++)
            {
                // Each undecided player adds a seat to the currently smallest team; ties go to the
                // lowest index because of the strict less-than. Example: TeamMax 2, one fixed
                // player on team 0 and three undecided: seats go to team 1, team 0, team 1, giving
                // restTeam [1, 2].
                if (PlayerTeam[player] == TeamRandom || PlayerTeam[player] == TeamRate)
                {
                    // PlayerMax is larger than any team count, so at least one team is always
                    // picked.
                    int minTeamNum = PlayerMax;
                    int minTeam = 0;
                    for (int team = 0; team < TeamMax; team++)
                    {
                        if (numTeam[team] < minTeamNum)
                        {
                            minTeam = team;
                            minTeamNum = numTeam[team];
                        }
                    }
                    numTeam[minTeam]++;
                    restTeam[minTeam]++;
                }
            }

            // 仕方なくチーム振り分け
            for (int player = 0; player < PlayerMax; player++)
            {
                // TeamRandom players take a random team that still has a seat. The loop always
                // ends, because the seats exactly match the number of undecided players.
                if (PlayerTeam[player] == TeamRandom)
                {
                    int team = 0;
                    do
                    {
                        team = rand.Next(TeamMax);
                    } while (restTeam[team] == 0);
                    teamScore[team] += (int)PlayerRate[player];
                    PlayerTeam[player] = team;
                    restTeam[team]--;
                }
            }

            // Thirty random trials seat the TeamRate players, and the trial with the smallest gap
            // between the highest and lowest team rating sum is kept. On equal gaps the earlier
            // trial wins.
            for (int r = 0; r < 30; r++)
            {
                for (int team = 0; team < TeamMax; team++)
                {
                    // Scores and seat counts are copied for each trial so that trials do not
                    // affect each other.
                    restTeamScore[team] = teamScore[team];
                    tmpRestTeam[team] = restTeam[team];
                }
                for (int player = 0; player < PlayerMax; player++)
                {
                    // prevTeam now serves as the candidate assignment for this trial, starting
                    // from the teams already settled above.
                    prevTeam[player] = PlayerTeam[player];
                }

                for (int player = 0; player < PlayerMax; player++)
                {
                    if (PlayerTeam[player] == TeamRate)
                    {
                        int team = 0;
                        do
                        {
                            team = rand.Next(TeamMax);
                        } while (tmpRestTeam[team] == 0);
                        restTeamScore[team] += (int)PlayerRate[player];
                        prevTeam[player] = team;
                        tmpRestTeam[team]--;
                    }
                }
                // With no TeamRate players every trial gives the same gap, so bestTeams is simply
                // the settled assignment.
                int dif = restTeamScore.Max() - restTeamScore.Min();

                if (dif < bestScoreDif)
                {
                    bestScoreDif = dif;
                    prevTeam.CopyTo(bestTeams, 0);
                }
            }

            // Only active slots receive the chosen teams; slots past PlayerMax keep their values.
            for (int i = 0; i < PlayerMax; i++)
            {
                PlayerTeam[i] = bestTeams[i];
            }

            return true;
        }

        public static bool IsNvN()
        {
            // True only while the matching client reports auto-matching and its game type is one
            // of the four automatch sizes. In every other state, such as a plain online or offline
            // lobby, it returns false.
            if (NetMatchingClient.AutoMatching.Instance.isAutoMatching == true &&
                (NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_1V1 ||
                NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_2V2 ||
                NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_3V3 ||
                NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_4V4))
                 return true;

            return false;
        }

        public static bool IsOneVOne()
        {
            // Same test as IsNvN but for the single 1v1 automatch type.
            if (NetMatchingClient.AutoMatching.Instance.isAutoMatching == true &&
                (NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_1V1)) return true;

            return false;
        }

        public static bool IsTwoVTwo()
        {
            // Same test, limited to the 2v2 automatch type.
            if (NetMatchingClient.AutoMatching.Instance.isAutoMatching == true &&
                (NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_2V2)) return true;

            return false;
        }

        public static bool IsThreeVThree()
        {
            // Same test, limited to the 3v3 automatch type.
            if (NetMatchingClient.AutoMatching.Instance.isAutoMatching == true &&
                (NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_3V3)) return true;

            return false;
        }


        public static bool IsFourVFour()
        {
            // Same test, limited to the 4v4 automatch type.
            if (NetMatchingClient.AutoMatching.Instance.isAutoMatching == true &&
                (NetMatchingClient.Match.Instance.gameType == NetMatchingClient.Match.GameType.AUTOMATCH_4V4)) return true;

            return false;
        }

        /// <summary>
        /// Works in two passes. The first sums the lengths so the result is allocated once; the
        /// second copies elements in order. An empty outer array gives an empty result, and a null
        /// inner array throws.
        /// </summary>
        public static T[] CreateArray<T>(T[][] ArrayArray)
        {
            int length = 0;
            T[] ret = null;
            foreach (T[] array in ArrayArray)
            {
                length += array.Length;
            }
            ret = new T[length];
            int pos = 0;
            foreach (T[] array in ArrayArray)
            {
                foreach (T element in array)
                {
                    ret[pos] = element;
                    ++pos;
                }
            }
            return ret;
        }

        public static T[] CreateArray<T>(List<T[]> ArrayList)
        {
            // Copies the list into an array and uses the same two-pass concatenation.
            return CreateArray<T>(ArrayList.ToArray());
        }
    }
}
