using System;
using System.Xml.Serialization;

namespace DorsaNia.Game.User
{
    class InitializeData
    {
        public int Type = 1;
        public string PlayerName = string.Empty;

        public InitializeData() { }

        public InitializeData(int type, string playerName)
        {
            Type = type;
            PlayerName = playerName;
        }
    }
}
