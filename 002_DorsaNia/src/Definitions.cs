/*
 * Shared enumerations for game settings, selection, buildings, commands, map messages, rules and
 * the scene's connection mode. Most values count up from zero in declaration order, but
 * BuildingType, CommandType and Rule pin some numbers explicitly.
 */
namespace DorsaNia
{
    namespace Game
    {
        /// <summary>
        /// 制限時間の設定を表します。
        /// </summary>
        public enum LimitTime
        {
            Nonlimit,
            Time30,
            Time45,
            Time60,
            Time90,
            Time120,
            Time180,
        }

        /// <summary>
        /// 選択中の対象の種類を表します。
        /// </summary>
        public enum SelectedObjectType
        {
            None,
            Unit,
            Building,
            Resource,
        }

        /// <summary>
        /// Stored in a single byte; HomeCenter is pinned to 5, so no member has the value 4.
        /// </summary>
        public enum BuildingType : byte
        {
            Normal,
            Wall,
            House,
            Brewery,
            HomeCenter = 5,
        }

        public enum CommandType
        {
            Normal,
            Attack,
            PositionFire,
            /// <summary>
            /// Pinned to 4, so no member has the value 3.
            /// </summary>
            OrderOnly = 4
        }

        /// <summary>
        /// ポイントメッセージの種類を表します。
        /// </summary>
        public enum PointMessageType
        {
            Warning,
            Research,
            Move,
            Flare,
        }

        /// <summary>
        /// Both values are explicit, so reordering the members does not change their numbers.
        /// </summary>
        public enum Rule
        {
            Normal = 0,
            DefenceHomeCenter = 1,
        }
    }

    namespace Scene
    {
        enum GameMode
        {
            Offline,
            Online,
            OnlineAutoMaching,
            OnlineLounge
        }
    }
}
