/*
 * Holds a player's starting setup, a user type and a name, which default to Com and an empty name.
 */
using System;
using System.Xml.Serialization;

namespace DorsaNia.Game.User
{
    class InitializeData
    {
        public UserType Type = UserType.Com;
        public string PlayerName = string.Empty;

        public InitializeData() { }

        public InitializeData(int type, string playerName)
        {
            // The int is cast without a range check.
            Type = (UserType)type;
            PlayerName = playerName;
        }
    }
}
