/*
 * Holds match settings: map size and type, per-player civilization and team arrays, rule, time
 * limit, action cap and random seeds. SetPlayerMax must run before Civilizations or PlayerTeam are
 * used, because both stay null until then.
 */
namespace DorsaNia.Game
{
    class GameData
    {
        public GameSetting.MapSize MapSize { get; private set; }
        public GameSetting.MapType MapType { get; set; }
        public CivilizationData[] Civilizations { get; private set; }
        public int[] PlayerTeam { get; private set; }
        public Rule Rule;

        public LimitTime Time;
        public int ActionMax = 10;

        public int MapRandomSeed;
        public int RandomSeed;

        public GameData()
        {
            MapSize = GameSetting.MapSize.Least;
        }

        /// <summary>
        /// Allocates fresh arrays each time it is called, discarding any entries set earlier.
        /// </summary>
        public void SetPlayerMax(int count)
        {
            Civilizations = new CivilizationData[count];
            PlayerTeam = new int[count];
        }

        /// <summary>
        /// Indexes 0 to 4 map to Least, Less, Normal, Bigger and Biggest in turn. Any other index
        /// leaves the size unchanged.
        /// </summary>
        public void SetMapSize(int index)
        {
            if (index == 0)
            {
                MapSize = GameSetting.MapSize.Least;
            }
            if (index == 1)
            {
                MapSize = GameSetting.MapSize.Less;
            }
            if (index == 2)
            {
                MapSize = GameSetting.MapSize.Normal;
            }
            if (index == 3)
            {
                MapSize = GameSetting.MapSize.Bigger;
            }
            if (index == 4)
            {
                MapSize = GameSetting.MapSize.Biggest;
            }
        }
    }
}
