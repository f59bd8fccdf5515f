/*
 * Holds story progress statically. Load reads FPS and then up to nine StageCleared elements in
 * document order, and Save writes FPS followed by one StageCleared element per stage.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DorsaNia
{
    /// <summary>
    /// セーブデータ（ストーリーの進行状況とストーリーの速度）。作業フォルダの SaveData.dat に XML で保存する
    /// </summary>
    static class SaveData
    {
        const string FileName = "SaveData.dat";

        /// <summary>ステージ1～9をクリアしたか</summary>
        public static bool[] StageCleared = new bool[9];
        /// <summary>ストーリーのゲーム速度</summary>
        public static byte FPS = 30;

        public static void Load()
        {
            if (!File.Exists(FileName))
            {
                return;
            }
            XElement root = XElement.Load(FileName);
            // A missing FPS element makes the int cast throw, and the stage flags are then left
            // untouched.
            FPS = (byte)(int)root.Element("FPS");
            int i = 0;
            // Take ignores elements beyond the nine stages. If there are fewer elements, the
            // remaining stages keep their current values.
            foreach (XElement e in root.Elements("StageCleared").Take(StageCleared.Length))
            {
                StageCleared[i++] = (bool)e;
            }
        }

        public static void Save()
        {
            new XElement("SaveData",
                new XElement("FPS", FPS),
                StageCleared.Select(c => new XElement("StageCleared", c))).Save(FileName);
        }
    }
}
