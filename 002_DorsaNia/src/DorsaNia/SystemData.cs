/*
 * Holds the game's process-wide static state. Initialize reads the civilization list from XML,
 * loads the UI textures from the given directory, fixes the minimap and battle-panel pixel bounds,
 * and builds blank minimap textures and five solid-filled 40x40 panel textures. LoadGameConfig is
 * a separate step: it replaces the config, pushes its sound settings to SoundManager, and hands
 * serial and nickname to the matching client's Core singleton. GetHash fingerprints the running
 * executable with SHA-512. Until these methods run, the textures are null, the lists are empty and
 * the bounds are zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using umw;
using ConfigDLL;
using DorsaNia.Game.Main;
using System.Xml;

using System.Windows.Forms;
using NetMatchingClient;
using Core = NetMatchingClient.Core;
using System.Security.Cryptography;
using System.IO;
using System.Drawing.Imaging;
using System.Reflection;

namespace DorsaNia
{
    internal class SystemData
    {
        /// <summary>
        /// Lowercase hex SHA-512 digest of the entry assembly, written only by GetHash. It stays
        /// empty until GetHash runs, and Hash_Length stays 0 until then.
        /// </summary>
        public static string Hash_Data = string.Empty;
        public static int Hash_Length = 0;

        /// <summary>
        /// Replaced wholesale by LoadGameConfig. Until then it is a default ConfigData, and MyName
        /// stays empty.
        /// </summary>
        public static ConfigData cdata = new ConfigData();
        public static string MyName = string.Empty;

        #region 静的配列
        /// <summary>
        /// Parallel lists: entry i of Civ_NameList belongs with entry i of Civ_DirectoryBase,
        /// because SetCivDirectory appends both in the same loop step.
        /// </summary>
        public static List<string> Civ_NameList = new List<string>();
        public static List<string> Civ_DirectoryBase = new List<string>();
        #endregion

        #region SelectUIの定数
        /// <summary>
        /// Fixed pixel positions and spacing for the selection screen. Max_Players caps the player
        /// slots at 8.
        /// </summary>
        public const int Max_Players = 8;
        public const int Select_CivPosX = 200;
        public const int Select_CivPosYBase = 88;

        public const int Select_CivPosYAdd = 34;
        public const int Select_Mergin = 3;
        public const int Select_PDBtnMergin = 1;
        public const int Select_PlayerX = 60;
        public const int Select_PlayerYBase = 91;
        public const int Select_PlayerYAdd = 34;
        public const int Select_TeamX = 400;
        public const int Select_TeamYBase = 87;
        public const int Select_TeamYAdd = 34;
        public const int Select_MapSizeX = 550;
        public const int Select_MapSizeY = 100;
        public const int Select_ComsX = 550;
        public const int Select_ComsY = 170;
        #endregion SelectUIの定数
        #region UIユニット参照画像
        /// <summary>
        /// File names relative to the directory passed to Initialize. BlackBackground and Pause use
        /// inline literals instead of constants here.
        /// </summary>
        private const string BattleUIBasePath = "battle_background.png";
        private const string NotFoundButtonPath = "NotFoundButton.png";
        private const string NotFoundButtonClickedPath = "NotFoundButtonClicked.png";
        private const string BlackPath = "Black.png";
        private const string WhitePath = "White.png";
        private const string GreenPath = "Green.png";
        private const string RedPath = "Red.png";
        private const string WinnerPath = "Winner.png";
        private const string LoserPath = "Loser.png";
        private const string BattleUI_EasyPath = "battle_easy.png";
        private const string BattleUI_NormalPath = "battle_normal.png";
        private const string BattleUI_HardPath = "battle_hard.png";
        private const string BattleUI_LunaticPath = "battle_lunatic.png";
        private const string CheckBoxPath = "CheckButton.png";
        private const string CheckBoxClickedPath = "CheckButtonClicked.png";
        private const string CheckBoxCheckedPath = "CheckButtonChecked.png";
        private const string CheckBoxCheckedClickedPath = "CheckButtonCheckedClicked.png";
        private const string SelectFrame_C1Path = "SelectFrame_C1.png";
        private const string SelectFrame_C2Path = "SelectFrame_C2.png";
        private const string SelectFrame_S1Path = "SelectFrame_S1.png";
        private const string SelectFrame_S2Path = "SelectFrame_S2.png";
        private const string SelectFrame_S3Path = "SelectFrame_S3.png";
        private const string SelectFrame_S4Path = "SelectFrame_S4.png";

        #endregion
        #region 公開UIプロパティー
        /// <summary>
        /// Private setters mean only this class assigns these. Each stays null until Initialize has
        /// run.
        /// </summary>
        public static Texture BlackBackground { get; private set; }
        public static Texture BattleUIBase { get; private set; }
        public static Texture[] MiniMapObj { get; private set; }
        public static Texture CommandTex { get; private set; }
        public static Texture ChargeTex { get; private set; }
        public static Texture ChargebackTex { get; private set; }
        public static Texture StopTex { get; private set; }
        public static Texture StopbackTex { get; private set; }
        public static Texture NotFoundButton { get; private set; }
        public static Texture NotFoundButtonClicked { get; private set; }
        public static Texture Black { get; private set; }
        public static Texture White { get; private set; }
        public static Texture Green { get; private set; }
        public static Texture Red { get; private set; }
        public static Texture Winner { get; private set; }
        public static Texture Loser { get; private set; }
        public static Texture Battle_Easy { get; private set; }
        public static Texture Battle_Normal { get; private set; }
        public static Texture Battle_Hard { get; private set; }
        public static Texture Battle_Lunatic { get; private set; }
        public static Texture SelectFrame_C1 { get; private set; }
        public static Texture SelectFrame_C2 { get; private set; }
        public static Texture SelectFrame_S1 { get; private set; }
        public static Texture SelectFrame_S2 { get; private set; }
        public static Texture SelectFrame_S3 { get; private set; }
        public static Texture SelectFrame_S4 { get; private set; }
        public static Texture Pause { get; private set; }
        /// <summary>
        /// Plain public fields, unlike the properties around them: they start at 0, nothing in this
        /// class sets them, and other code may write them.
        /// </summary>
        public static int CBase_BackBtnX = 0;
        public static int CBase_BackBtnY = 0;
        public static int CBase_HintPanelX = 0;
        public static int CBase_HintPanelY = 0;
        /// <summary>
        /// Pixel bounds of the battle icon grid and the second icon box. LoadConfig assigns them.
        /// </summary>
        public static int BattleUI_IconBoxX { get; private set; }
        public static int BattleUI_IconBoxY { get; private set; }
        public static int BattleUI_IconBoxXR { get; private set; }
        public static int BattleUI_IconBoxYD { get; private set; }
        public static int BattleUI_IconBoxMarginX { get; private set; }
        public static int BattleUI_IconBoxMarginY { get; private set; }
        public static int BattleUI_MIconBoxX { get; private set; }
        public static int BattleUI_MIconBoxY { get; private set; }
        public static int BattleUI_MIconBoxXR { get; private set; }
        public static int BattleUI_MIconBoxYD { get; private set; }
        /// <summary>
        /// Minimap rectangle corners and centre, assigned at the start of Initialize.
        /// </summary>
        public static int MiniMap_X { get; private set; }
        public static int MiniMap_XR { get; private set; }
        public static int MiniMap_XM { get; private set; }
        public static int MiniMap_Y { get; private set; }
        public static int MiniMap_YD { get; private set; }
        public static int MiniMap_YM { get; private set; }
        #endregion
        /// <summary>
        /// Thin wrapper over GraphicsManager.CreateTexture; the result is returned without any
        /// check.
        /// </summary>
        private static umw.Texture LoadTexture(string path)
        {
            return GraphicsManager.CreateTexture(path);
        }
        /// <summary>
        /// Always returns true when it finishes. A missing civ list makes SetCivDirectory throw,
        /// which aborts this method before any texture is loaded. A "/" is appended to
        /// directoryName, so callers pass the directory without a trailing slash.
        /// </summary>
        internal static bool Initialize(String directoryName)
        {
            string uimg_basepath = directoryName + "/";
            
            MiniMap_X = 5;
            MiniMap_Y = 445;
            MiniMap_XR = 271;
            MiniMap_YD = 579;
            // Integer midpoints: (271 + 5) / 2 = 138 and (579 + 445) / 2 = 512.
            MiniMap_XM = (MiniMap_XR + MiniMap_X) / 2;
            MiniMap_YM = (MiniMap_YD + MiniMap_Y) / 2;
            
            #region FormData設定区画
            // This path is not prefixed with directoryName, so it resolves against the process
            // working directory rather than the UI image folder.
            SetCivDirectory("Civilization/CivList.xml");
            BlackBackground = LoadTexture(uimg_basepath + "BlackBackground.png");
            BattleUIBase = LoadTexture(uimg_basepath + BattleUIBasePath);
            NotFoundButton = LoadTexture(uimg_basepath + NotFoundButtonPath);
            NotFoundButtonClicked = LoadTexture(uimg_basepath + NotFoundButtonClickedPath);
            Black = LoadTexture(uimg_basepath + BlackPath);
            White = LoadTexture(uimg_basepath + WhitePath);
            Red = LoadTexture(uimg_basepath + RedPath);
            Green = LoadTexture(uimg_basepath + GreenPath);
            Winner = LoadTexture(uimg_basepath + WinnerPath);
            Loser = LoadTexture(uimg_basepath + LoserPath);
            Battle_Easy = LoadTexture(uimg_basepath + BattleUI_EasyPath);
            Battle_Normal = LoadTexture(uimg_basepath + BattleUI_NormalPath);
            Battle_Hard = LoadTexture(uimg_basepath + BattleUI_HardPath);
            Battle_Lunatic = LoadTexture(uimg_basepath + BattleUI_LunaticPath);
            SelectFrame_C1 = LoadTexture(uimg_basepath + SelectFrame_C1Path);
            SelectFrame_C2 = LoadTexture(uimg_basepath + SelectFrame_C2Path);
            SelectFrame_S1 = LoadTexture(uimg_basepath + SelectFrame_S1Path);
            SelectFrame_S2 = LoadTexture(uimg_basepath + SelectFrame_S2Path);
            SelectFrame_S3 = LoadTexture(uimg_basepath + SelectFrame_S3Path);
            SelectFrame_S4 = LoadTexture(uimg_basepath + SelectFrame_S4Path);
            Pause = LoadTexture(uimg_basepath + "battle_pause.png");
            #endregion FormData設定区画
            #region ConfigData設定区画
            // Only sets the battle icon box bounds; despite its name it reads no file.
            LoadConfig();
            #endregion ConfigData設定区画
            #region MinimapInit
            // Creates 13 blank 3x3 textures after MiniMap.LoadColor has read its colour file.
            // Nothing here fills them.
            MiniMapObj = new Texture[13];
            MiniMap.LoadColor("System/MiniMapColor.txt");//MiniMapColor読み込み
            for (int i = 0; i < MiniMapObj.Length; i++)
            {
                MiniMapObj[i] = GraphicsManager.CreateTexture(new Point2D(3, 3));
            }
            #endregion MinimapInit

            #region iArmyPanelTexture

            // One TextureLockInfo is reused for all five textures. This works because each Lock is
            // paired with Unlock before the next texture is locked. If Lock returns false, that
            // texture is left unfilled.
            TextureLockInfo txli = new TextureLockInfo();
            CommandTex = GraphicsManager.CreateTexture(new Point2D(40, 40));
            if (CommandTex.Lock(ref txli))
            {
                // Each fill covers the whole 40x40 surface, so the texture is a single flat
                // colour.
                txli.FillRectangle(new RectI(0, 0, 40, 40), new Color(0, 1f, 0.25f, 0.25f));
                CommandTex.Unlock();
            }
            ChargeTex = GraphicsManager.CreateTexture(new Point2D(40, 40));
            if (ChargeTex.Lock(ref txli))
            {
                txli.FillRectangle(new RectI(0, 0, 40, 40), new Color(0, 0f, 1,.4f));
                ChargeTex.Unlock();
            }
            // StopTex and StopbackTex get identical fills but stay two separate texture objects.
            StopTex = GraphicsManager.CreateTexture(new Point2D(40, 40));
            if (StopTex.Lock(ref txli))
            {
                txli.FillRectangle(new RectI(0, 0, 40, 40), new Color(0, 0f, 0, .7f));
                StopTex.Unlock();
            }
            ChargebackTex = GraphicsManager.CreateTexture(new Point2D(40, 40));
            if (ChargebackTex.Lock(ref txli))
            {
                txli.FillRectangle(new RectI(0, 0, 40, 40), new Color(0, 0f, 1, .25f));
                ChargebackTex.Unlock();
            }
            StopbackTex = GraphicsManager.CreateTexture(new Point2D(40, 40));
            if (StopbackTex.Lock(ref txli))
            {
                txli.FillRectangle(new RectI(0, 0, 40, 40), new Color(0, 0f, 0, .7f));
                StopbackTex.Unlock();
            }
            #endregion iArmyPanelTexture


            return true;
        }
        private static void LoadConfig()
        {
            BattleUI_IconBoxX = 580;
            BattleUI_IconBoxY = 420;

            BattleUI_IconBoxMarginX = 0;
            BattleUI_IconBoxMarginY = 0;
            // Right and bottom edges of a 5-column, 4-row grid of 40-pixel cells. With zero
            // margins: 40 * 5 + 580 = 780 and 40 * 4 + 420 = 580.
            BattleUI_IconBoxXR = ((40 + BattleUI_IconBoxMarginX) * 5) + BattleUI_IconBoxX;
            BattleUI_IconBoxYD = ((40 + BattleUI_IconBoxMarginY) * 4) + BattleUI_IconBoxY;

            // Fixed corner coordinates rather than values derived from a cell count like the grid
            // above.
            BattleUI_MIconBoxX = 273;
            BattleUI_MIconBoxY = 453;
            BattleUI_MIconBoxXR = 560;
            BattleUI_MIconBoxYD = 595;
        }
        /// <summary>
        /// Reads the root CivData element and keeps only child nodes named Civ, taking the text of
        /// their Name and Directory elements. Comments and other nodes are skipped. Results go into
        /// temporary lists and are published only after the loop, so a failure partway through
        /// leaves the previous lists in place.
        /// </summary>
        private static void SetCivDirectory(string path)
        {
            XmlDocument doc = Utl.CreateXmlDocument(path, true);
            if (doc == null)
            {
                // Shows the missing-file path to the user, then throws a bare Exception so the
                // caller stops initialising.
                MessageBox.Show("設定ファイル" + path + " が見つかりません。");
                throw new Exception();
            }

            List<String> tmplist = new List<string>();
            List<String> nametmplist = new List<string>();
            XmlNodeList list = doc["CivData"].ChildNodes;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Name == "Civ")
                {
                    XmlElement xe = list[i] as XmlElement;
                    nametmplist.Add(xe["Name"].GetText());
                    tmplist.Add(xe["Directory"].GetText());
                }
            }
            Civ_NameList = nametmplist;
            Civ_DirectoryBase = tmplist;
        }
        /// <summary>
        /// Applies a saved configuration. Sound flags map directly; volumes are rescaled from the
        /// stored integers.
        /// </summary>
        public static void LoadGameConfig(string path)
        {
            cdata = ConfigFunctions.Load(path);
            MyName = cdata.PlayerName;

            SoundManager.OutputStatic = cdata.PlaySE;
            SoundManager.OutputStream = cdata.PlayBGM;
            // Effect volume is SEVolume / 40; for example 40 gives 1.0 and 20 gives 0.5.
            SoundManager.StaticVolume = (float)cdata.SEVolume / ((float)40);
            // Music volume divides by 4000 instead, so BGMVolume 40 gives 0.01 and 20 gives 0.005.
            SoundManager.StreamVolume = (float)cdata.BGMVolume / ((float)40 * 100f);

            // The nickname is sent only when setSerial reports success. If the serial is rejected,
            // Core keeps whatever nickname it had.
            if (Core.Instance.setSerial(cdata.Serial))
            {
                Core.Instance.setNick(cdata.PlayerName);
            }
        }


        /// <summary>
        /// Overwrites the file with e.ToString(), which includes the stack trace and inner
        /// exceptions. Any I/O error here propagates to the caller.
        /// </summary>
        public static void WriteLog(string FileName, Exception e)
        {
            File.WriteAllText(FileName, e.ToString());
        }

        /// <summary>
        /// Hashes the file at the entry assembly's Location, so the digest covers the executable on
        /// disk. It does not cover loaded DLLs.
        /// </summary>
        public static void GetHash()
        {
            Assembly myAssm = Assembly.GetEntryAssembly();
            string path = myAssm.Location;
            //ファイルを開く
            FileStream fs = new FileStream(path, FileMode.Open,
                FileAccess.Read);
            //SHA512Managedオブジェクトを作成
            SHA512Managed sha512 = new SHA512Managed();
            //ハッシュを計算する
            byte[] bs = sha512.ComputeHash(fs);
            //ファイルを閉じる
            fs.Close();
            //結果を文字列にして表示する
            Hash_Data = BitConverter.ToString(bs).ToLower().Replace("-", "");
            // BitConverter yields pairs like "ab-cd"; removing the dashes leaves 64 bytes as 128
            // hex characters. At two bytes per UTF-16 character, Hash_Length is 256.
            Hash_Length = Encoding.Unicode.GetByteCount(Hash_Data);
            
            // Both values are also echoed to standard output.
            Console.WriteLine("SHA-512 Hash : " + Hash_Data);
            Console.WriteLine("Hash Length = " + Hash_Length);

        }
    }
}
