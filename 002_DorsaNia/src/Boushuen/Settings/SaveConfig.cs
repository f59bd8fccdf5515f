/*
 * Holds the last match and connection settings as static properties. The static constructor sets
 * defaults, Load overwrites every property from the XML file when it exists, and Save writes every
 * property as a child element. Stored values are visible only after Load has run.
 */
using System.IO;
using System.Xml.Linq;

namespace DorsaNia
{
    /// <summary>
    /// 前回の対戦設定と通信先。作業フォルダの SaveConfig.dat に XML で保存する
    /// </summary>
    static class SaveConfig
    {
        const string FileName = "SaveConfig.dat";

        public static int Map { get; set; }
        public static int MapSize { get; set; }
        public static int Level { get; set; }
        public static int GameSpeed { get; set; }
        public static int Rule { get; set; }
        public static int LimitTime { get; set; }
        public static int Cheat { get; set; }
        public static bool SaveReplay { get; set; }
        /// <summary>サーバーを立てるときのポートと遅延</summary>
        public static int Port { get; set; }
        public static int Delay { get; set; }
        /// <summary>最後に接続したサーバー</summary>
        public static string ServerAddress { get; set; }
        public static int ServerPort { get; set; }

        static SaveConfig()
        {
            // Properties not set here start at 0, false or null until Load replaces them.
            GameSpeed = 2; // 普通
            Port = 10800;
            Delay = 3;
            ServerAddress = "127.0.0.1";
            ServerPort = 10800;
        }

        public static void Load()
        {
            // Without a file, the constructor defaults stay in place.
            if (!File.Exists(FileName))
            {
                return;
            }
            XElement root = XElement.Load(FileName);
            // The explicit XElement casts to int and bool throw when an element is missing or
            // cannot be parsed. Properties assigned before that point keep their new values, and
            // the rest keep their old ones. The string cast for ServerAddress gives null instead
            // of throwing.
            Map = (int)root.Element("Map");
            MapSize = (int)root.Element("MapSize");
            Level = (int)root.Element("Level");
            GameSpeed = (int)root.Element("GameSpeed");
            Rule = (int)root.Element("Rule");
            LimitTime = (int)root.Element("LimitTime");
            Cheat = (int)root.Element("Cheat");
            SaveReplay = (bool)root.Element("SaveReplay");
            Port = (int)root.Element("Port");
            Delay = (int)root.Element("Delay");
            ServerAddress = (string)root.Element("ServerAddress");
            ServerPort = (int)root.Element("ServerPort");
        }

        public static void Save()
        {
            // Element names must match those read in Load. Booleans are written as "true" or
            // "false", which the bool cast reads back.
            new XElement("SaveConfig",
                new XElement("Map", Map),
                new XElement("MapSize", MapSize),
                new XElement("Level", Level),
                new XElement("GameSpeed", GameSpeed),
                new XElement("Rule", Rule),
                new XElement("LimitTime", LimitTime),
                new XElement("Cheat", Cheat),
                new XElement("SaveReplay", SaveReplay),
                new XElement("Port", Port),
                new XElement("Delay", Delay),
                new XElement("ServerAddress", ServerAddress),
                new XElement("ServerPort", ServerPort)).Save(FileName);
        }
    }
}
