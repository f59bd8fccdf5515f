/*
 * Groups per-player initialization entries, sized by player count, with one GameData.
 */
namespace DorsaNia.Game
{
    class InitializeData
    {
        public DorsaNia.Game.User.InitializeData[] UsersData;
        public GameData MainData = new GameData();

        public InitializeData(int playerMax)
        {
            UsersData = new DorsaNia.Game.User.InitializeData[playerMax];
        }
    }
}
