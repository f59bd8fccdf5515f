/*
 * Loads one civilization's data from a folder under "Civilization/". A factory sets the folder
 * path and name, then runs a fixed sequence: Config.xml first, then unit, building and bullet
 * kinds, technology data, interface art, AI scripts and site textures. Config.xml supplies the
 * shared-file paths, the starting resource amounts and the text substitution pairs. Most lists,
 * XML documents and scripts read after that pass through Replace, so the config has to be loaded
 * first. Unit, building and bullet names are merged from a shared list and the civilization's own
 * list. Each name is then looked up in the civilization folder before CommonResource is tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using umw;
using System.Xml;
using System.IO;

namespace DorsaNia.Game
{
    /// <summary>
    /// Holds everything loaded for one civilization. CreateFromDirectoryName sets m_CivPath and
    /// LoadName before loading, so an instance built any other way has empty paths and no
    /// substitutions.
    /// </summary>
    class CivilizationData
    {
        /// <summary>
        /// Joined with the folder name and a trailing slash. For example, "Civilization/" + "Foo" +
        /// "/" gives the m_CivPath "Civilization/Foo/".
        /// </summary>
        private const string CivRootPath = "Civilization/";
        /// <summary>
        /// SetRule reads its script relative to this prefix: a name of "A.py" reads "Rule/A.py".
        /// </summary>
        private const string RuleRootPath = "Rule/";
        /// <summary>
        /// Relative to m_CivPath. If this file is missing, LoadConfig leaves every setting at its
        /// default.
        /// </summary>
        private const string ConfigPath = "Config.xml";

        /// <summary>
        /// The bare folder name passed to the factory, without the prefix or the trailing slash.
        /// </summary>
        public string LoadName { get; private set; }

        //ルールのセット
        public void SetRule(string name)
        {
            // Code page 932 (Shift-JIS) is used for every text file in this class. The rule script
            // is substituted and compiled into TRuleData. It uses the m_replace pairs from
            // LoadConfig, so it is only meaningful after the civilization has been loaded.
            string[] src = umw.FileManager.ReadAllLines(RuleRootPath + name, Encoding.GetEncoding(932));
            src = Replace(src);
            TRuleData = Code.CreateFromString(src);
        }

        #region static
        /// <summary>
        /// Builds and loads the civilization, picking its AI scripts by difficulty. Any exception
        /// is rethrown as a plain Exception whose message holds the folder name and the inner
        /// exception's text; the original is not attached as InnerException.
        /// </summary>
        public static CivilizationData CreateFromDirectoryName(string name, AILevel level)
        {
            try
            {
                CivilizationData data = new CivilizationData();
                data.m_CivPath = CivRootPath + name + "/";
                data.LoadName = name;
                if (data.Load(level))
                    return data;

                else
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception("CivilizationLoadError\nciv = " + name + "\nerror = " + e.ToString());
            }
        }
        /// <summary>
        /// Same as the difficulty overload, except that it compiles a single AI script from aiPath.
        /// The shared AI script is not read, so AICommon stays null.
        /// </summary>
        public static CivilizationData CreateFromDirectoryName(string name, string aiPath)
        {
            try
            {
                CivilizationData data = new CivilizationData();
                data.m_CivPath = CivRootPath + name + "/";
                data.LoadName = name;
                if (data.Load(aiPath))
                    return data;

                else
                    return null;
            }
            catch (Exception e)
            {
                throw new Exception("CivilizationLoadError\nciv = " + name + "\nerror = " + e.ToString());
            }
        }
        #endregion

        #region ReplaceText
        /// <summary>
        /// Applies each Find/ReplaceWith pair in dictionary enumeration order, each one to the
        /// output of the previous. A later pair can therefore rewrite text produced by an earlier
        /// one: with "A"→"B" enumerated before "B"→"C", the input "A" ends up as "C".
        /// </summary>
        public string Replace(string src)
        {
            StringBuilder _src = new StringBuilder(src);
            foreach (var pair in m_replace)
            {
                _src.Replace(pair.Key, pair.Value);
            }
            return _src.ToString();
        }
        /// <summary>
        /// Returns a new array of the same length and leaves the input array unchanged.
        /// </summary>
        public string[] Replace(string[] src)
        {
            string[] ret = new string[src.Length];
            for (int i = 0; i < src.Length; ++i)
            {
                ret[i] = Replace(src[i]);
            }
            return ret;
        }
        /// <summary>
        /// A null input returns null, which happens when Utl.CreateXmlDocument found no file.
        /// Otherwise the whole document is serialized, substituted as text and reparsed. If a
        /// substitution breaks the markup, LoadXml throws, and the factory wraps that exception.
        /// </summary>
        public XmlDocument Replace(XmlDocument src)
        {
            if (src == null) return src;
            string _src = src.OuterXml;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Replace(_src));
            return doc;
        }
        #endregion

        #region Private
        /// <summary>
        /// LoadConfig must run first because it fills the shared paths and m_replace that every
        /// later step reads. The steps' return values are ignored, so a missing Config.xml just
        /// leaves the defaults in place.
        /// </summary>
        private bool Load(AILevel level)
        {
            //ConfigData
            LoadConfig();
            //Load Constituent
            LoadUnitData();
            LoadBuildingData();
            LoadBulletData();
            LoadTecData();
            LoadCivliUIData();
            // Selects the per-difficulty scripts. This is the only step that differs from the path
            // overload.
            LoadAIData(level);
            LoadSiteData();
            return true;
        }
        private bool Load(string path)
        {
            //ConfigData
            LoadConfig();
            //Load Constituent
            LoadUnitData();
            LoadBuildingData();
            LoadBulletData();
            LoadTecData();
            LoadCivliUIData();
            // Compiles only the script at the given path into AIData.
            LoadAIData(path);
            LoadSiteData();
            return true;
        }
        /// <summary>
        /// Reads Config.xml, or returns false without changing anything when the file is absent.
        /// Each child element is optional and, when missing, keeps its field's default. If the file
        /// exists, its root element must be named Config, because every lookup indexes
        /// xml["Config"] directly.
        /// </summary>
        private bool LoadConfig()
        {
            string path = m_CivPath + ConfigPath;
            if (!umw.FileManager.Exists(path)) return false;
            XmlDocument xml = Utl.CreateXmlDocument(path, false);

            if (xml["Config"]["CommonUnitListPath"] != null)
            {
                m_common_UnitListPath = xml["Config"]["CommonUnitListPath"].GetText();
            }
            if (xml["Config"]["CommonUnitCategolyPath"] != null)
            {
                m_common_UnitCategolyPath = xml["Config"]["CommonUnitCategolyPath"].GetText();
            }
            if (xml["Config"]["CommonBuildingListPath"] != null)
            {
                m_common_BuildingListPath = xml["Config"]["CommonBuildingListPath"].GetText();
            }
            if (xml["Config"]["CommonBuildingCategolyPath"] != null)
            {
                m_common_BuildingCategolyPath = xml["Config"]["CommonBuildingCategolyPath"].GetText();
            }
            if (xml["Config"]["CommonBulletListPath"] != null)
            {
                m_common_BulletListPath = xml["Config"]["CommonBulletListPath"].GetText();
            }
            if (xml["Config"]["CommonBulletCategolyPath"] != null)
            {
                m_common_BulletCategolyPath = xml["Config"]["CommonBulletCategolyPath"].GetText();
            }
            if (xml["Config"]["CommonTechnologyPath"] != null)
            {
                m_common_TechnologyPath = xml["Config"]["CommonTechnologyPath"].GetText();
            }
            if (xml["Config"]["CommonAIPracticePath"] != null)
            {
                commonAIPracticePath = xml["Config"]["CommonAIPracticePath"].GetText();
            }
            if (xml["Config"]["CommonAIEasyPath"] != null)
            {
                commonAIEasyPath = xml["Config"]["CommonAIEasyPath"].GetText();
            }
            if (xml["Config"]["CommonAINormalPath"] != null)
            {
                commonAINormalPath = xml["Config"]["CommonAINormalPath"].GetText();
            }
            if (xml["Config"]["CommonAIHardPath"] != null)
            {
                commonAIHardPath = xml["Config"]["CommonAIHardPath"].GetText();
            }
            if (xml["Config"]["CommonAILunaticPath"] != null)
            {
                commonAILunaticPath = xml["Config"]["CommonAILunaticPath"].GetText();
            }
            if (xml["Config"]["CommonTechnologyScriptPath"] != null)
            {
                commonTechnologyScriptPath = xml["Config"]["CommonTechnologyScriptPath"].GetText();
            }

            // Parsed as integers. Any element that is absent keeps the field's initial value of
            // 200.
            if (xml["Config"]["ResourceMagic"] != null)
                ResourceMagic = xml["Config"]["ResourceMagic"].GetTextAsInt();
            if (xml["Config"]["ResourceAlc"] != null)
                ResourceAlc = xml["Config"]["ResourceAlc"].GetTextAsInt();
            if (xml["Config"]["ResourceFaith"] != null)
                ResourceFaith = xml["Config"]["ResourceFaith"].GetTextAsInt();            
            if (xml["Config"]["ResourcePoint"] != null)
                ResourcePoint = xml["Config"]["ResourcePoint"].GetTextAsInt();

            // Each Replace element adds one Find→ReplaceWith pair. Dictionary.Add throws on a
            // duplicate Find text, which aborts the whole load.
            XmlElement[] replaces = xml["Config"].GetElements("Replace");
            foreach (XmlElement replace in replaces)
            {
                string find = replace.GetText("Find");
                string replace_with = replace.GetText("ReplaceWith");
                m_replace.Add(find, replace_with);
            }

            return true;
        }
        private bool LoadUnitData()
        {
            // Used only as an ordered set of names; the int values are never read. Shared-list
            // entries are added first, then the civilization's own UnitList.txt.
            Dictionary<string, int> flg = new Dictionary<string, int>();

            string[] src_com = FileManager.ReadAllLines(m_common_UnitListPath, Encoding.GetEncoding(932));
            foreach (var file_nm in src_com)
            {
                // Substitution runs before the empty check. A line that becomes empty is skipped,
                // and a repeated name keeps only its first entry.
                string file_name = Replace(file_nm);
                if (file_name != string.Empty && !flg.ContainsKey(file_name))
                {
                    flg.Add(file_name, 0);
                }
            }

            string[] src = FileManager.ReadAllLines(m_CivPath + "UnitList.txt", Encoding.GetEncoding(932));
            foreach (var file_nm in src)
            {
                string file_name = Replace(file_nm);
                if (file_name != string.Empty && !flg.ContainsKey(file_name))
                {
                    flg.Add(file_name, 0);
                }
            }

            string[] datafiles = flg.Keys.ToArray();


            //UnitData
            string path_base = m_CivPath + "Unit/";
            UnitKindDatas = new Dictionary<string, UnitKindData>();
            for (int i = 0; i < datafiles.Length; ++i)
            {
                // Lookup order for a name such as "Foo": the folder
                // "Civilization/X/Unit/Foo/unit.xml", then the file "Civilization/X/Unit/Foo.xml",
                // then the shared unit from CommonResource. If all three fail, loading stops with
                // an exception naming the unit.
                UnitKindData data = UnitKindData.CreateFromDirectory(path_base + datafiles[i] + "/");
                if (data == null) data = UnitKindData.CreateFromXml(path_base + datafiles[i] + ".xml", m_CivPath, this);
                if (data == null) data = CommonResource.GetUnit(datafiles[i]);
                if (data == null) throw new Exception("Not found Unit : " + datafiles[i]);

                UnitKindDatas[datafiles[i]] = data;
            }
                //CategoryData
                UnitCategoryData = Utl.CreateXmlDocument(m_CivPath + "UnitCategory.xml", false);
                UnitCategoryData = Replace(UnitCategoryData);
                UnitCategoryDataCommon = Utl.CreateXmlDocument(m_common_UnitCategolyPath, true);
                UnitCategoryDataCommon = Replace(UnitCategoryDataCommon);
            return true;
        }
        private bool LoadBuildingData()
        {
            
            // Same merge as for units: shared BuildingList entries first, then the civilization's,
            // with empty lines and duplicates dropped.
            Dictionary<string, int> flg = new Dictionary<string, int>();

            string[] src_com = FileManager.ReadAllLines(m_common_BuildingListPath, Encoding.GetEncoding(932));
            foreach (var file_nm in src_com)
            {
                string file_name = Replace(file_nm);
                if (file_name != string.Empty && !flg.ContainsKey(file_name))
                {
                    flg.Add(file_name, 0);
                }
            }


            string[] src = FileManager.ReadAllLines(m_CivPath + "BuildingList.txt", Encoding.GetEncoding(932));
            foreach (var file_nm in src)
            {
                string file_name = Replace(file_nm);
                if (file_name != string.Empty && !flg.ContainsKey(file_name))
                {
                    flg.Add(file_name, 0);
                }
            }

            string[] datafiles = flg.Keys.ToArray();


            //BuildingData
            string path_base = m_CivPath + "Building/";
            BuildingKindDatas = new Dictionary<string, BuildingKindData>();
            for (int i = 0; i < datafiles.Length; ++i)
            {
                // Buildings have only the folder form. If it is absent, the shared building from
                // CommonResource is used, and if neither is found, an exception names the
                // building.
                BuildingKindData data = BuildingKindData.Create(path_base + datafiles[i] + "/");
                if (data == null) data = CommonResource.GetBuilding(datafiles[i]);
                if (data == null) throw new Exception("Not found Building : " + datafiles[i]);

                BuildingKindDatas[datafiles[i]] = data;
            }
            //CategoryData
            BuildingCategoryData = Utl.CreateXmlDocument(m_CivPath + "BuildingCategory.xml", false);
            BuildingCategoryData = Replace(BuildingCategoryData);
            BuildingCategoryDataCommon = Utl.CreateXmlDocument(m_common_BuildingCategolyPath, true);
            BuildingCategoryDataCommon = Replace(BuildingCategoryDataCommon);
            return true;
        }
        private bool LoadBulletData()
        {
            // Same merge as for units and buildings, this time for bullet names.
            Dictionary<string, int> flg = new Dictionary<string, int>();

            string[] src_com = FileManager.ReadAllLines(m_common_BulletListPath, Encoding.GetEncoding(932));
            foreach (var file_nm in src_com)
            {
                string file_name = Replace(file_nm);
                if (file_name != string.Empty && !flg.ContainsKey(file_name))
                {
                    flg.Add(file_name, 0);
                }
            }

            string[] src = FileManager.ReadAllLines(m_CivPath + "BulletList.txt", Encoding.GetEncoding(932));
            foreach (var file_nm in src)
            {
                string file_name = Replace(file_nm);
                if (file_name != string.Empty && !flg.ContainsKey(file_name))
                {
                    flg.Add(file_name, 0);
                }
            }

            string[] datafiles = flg.Keys.ToArray();


            //BulletData
            string path_base = m_CivPath + "Bullet/";
            BulletKindDatas = new Dictionary<string, BulletKindData>();
            for (int i = 0; i < datafiles.Length; ++i)
            {
                // Same two-step lookup as buildings: the civilization's Bullet/<name>/ folder,
                // then CommonResource, then an exception.
                BulletKindData data = BulletKindData.Create(path_base + datafiles[i] + "/");
                if (data == null) data = CommonResource.GetBullet(datafiles[i]);
                if (data == null) throw new Exception("Not found Bullet : " + datafiles[i]);

                BulletKindDatas[datafiles[i]] = data;
            }

            //CategoryData
            BulletCategoryData = Utl.CreateXmlDocument(m_CivPath + "BulletCategory.xml", false);
            BulletCategoryData = Replace(BulletCategoryData);
            BulletCategoryDataCommon = Utl.CreateXmlDocument(m_common_BulletCategolyPath, true);
            BulletCategoryDataCommon = Replace(BulletCategoryDataCommon);
            return true;
        }

        private bool LoadTecData()
        {
            // Technology.xml has no existence check here. Whatever Utl.CreateXmlDocument returns
            // is substituted, and a null result stays null.
            TecData = Utl.CreateXmlDocument(m_CivPath + "Technology.xml", false);
            TecData = Replace(TecData);
            TecDataCommon = Utl.CreateXmlDocument(m_common_TechnologyPath, true);
            TecDataCommon = Replace(TecDataCommon);

            //禁止テクノロジーの読み込み
            string forbidden = m_CivPath + "ForbiddenTechnology.txt";
            // The forbidden list is optional. Each non-empty line, after substitution, is added
            // once to ForbiddenTec.
            if(umw.FileManager.Exists(forbidden))
            {
                string[] src = FileManager.ReadAllLines(forbidden, Encoding.GetEncoding(932));
                src = Replace(src);

                foreach(var en in src)
                {
                    if (en != string.Empty) if(!ForbiddenTec.Contains(en))ForbiddenTec.Add(en);
                }
            }

            //Technology/Technology.py
            string[] dammy = new string[0];
            // The shared technology script is read only when its configured path is non-empty, and
            // its lines are placed before the civilization's Technology.py. The combined lines go
            // through one substitution pass and are compiled once into TStatusData.
            if (commonTechnologyScriptPath != string.Empty)
            {
                dammy = FileManager.ReadAllLines(commonTechnologyScriptPath, Encoding.GetEncoding(932));
            }
            string[] src1 = FileManager.ReadAllLines(m_CivPath + "Technology/Technology.py", Encoding.GetEncoding(932));
            string[] src2 = dammy.Concat(src1).ToArray();
            src2 = Replace(src2);
            TStatusData = Code.CreateFromString(src2);

            return true;
        }

        private bool LoadCivliUIData()
        {
            // Always exactly two entries. Index 0 is built from gather.png and gather.txt, index 1
            // from relay.png and relay.txt. The .txt files are parsed as XML, and neither is
            // substituted.
            CivilUIDatas = new CivilUIData[2];
            string path = m_CivPath + "Interface/";

            CivilUIDatas[0] = new CivilUIData();
            CivilUIDatas[0].Textures = new Dictionary<string, Texture>();
            CivilUIDatas[0].Textures["Main"] = GraphicsManager.CreateTexture(path + "gather.png");
            CivilUIDatas[0].CivilzationUIAnimation = Utl.CreateXmlDocument(path + "gather.txt", false);

            CivilUIDatas[1] = new CivilUIData();
            CivilUIDatas[1].Textures = new Dictionary<string, Texture>();
            CivilUIDatas[1].Textures["Main"] = GraphicsManager.CreateTexture(path + "relay.png");
            CivilUIDatas[1].CivilzationUIAnimation = Utl.CreateXmlDocument(path + "relay.txt", false);

            return true;
        }

        /// <summary>
        /// 文明技のAIを読み込む
        /// </summary>
        public bool LoadAIData(AILevel level)
        {
            // For each level, the civilization's AI<Level>.py is used only if it exists, and the
            // configured shared path only if that file exists. Either one may stay empty, in which
            // case its Code field keeps its previous value (null on a fresh instance). Any level
            // outside the five listed cases throws.
            string common = "", custom = "";
            switch (level)
            {
                case AILevel.Practice:
                    if (umw.FileManager.Exists(m_CivPath + "AIPractice.py"))
                    {
                        custom = m_CivPath + "AIPractice.py";
                    }
                    if (umw.FileManager.Exists(commonAIPracticePath))
                    {
                        common = commonAIPracticePath;
                    }
                    Console.WriteLine("GameLevel : Practice");
                    break;
                case AILevel.Easy:
                    if (umw.FileManager.Exists(m_CivPath + "AIEasy.py"))
                    {
                        custom = m_CivPath + "AIEasy.py";
                    }
                    if (umw.FileManager.Exists(commonAIEasyPath))
                    {
                        common = commonAIEasyPath;
                    }
                    Console.WriteLine("GameLevel : Easy");
                    break;
                case AILevel.Normal:
                    if (umw.FileManager.Exists(m_CivPath + "AINormal.py"))
                    {
                        custom = m_CivPath + "AINormal.py";
                    }
                    if (umw.FileManager.Exists(commonAINormalPath))
                    {
                        common = commonAINormalPath;
                    }
                    Console.WriteLine("GameLevel : Normal");
                    break;
                case AILevel.Hard:
                    if (umw.FileManager.Exists(m_CivPath + "AIHard.py"))
                    {
                        custom = m_CivPath + "AIHard.py";
                    }
                    if (umw.FileManager.Exists(commonAIHardPath))
                    {
                        common = commonAIHardPath;
                    }
                    Console.WriteLine("GameLevel : Hard");
                    break;
                case AILevel.Lunatic:
                    if (umw.FileManager.Exists(m_CivPath + "AILunatic.py"))
                    {
                        custom = m_CivPath + "AILunatic.py";
                    }
                    if (umw.FileManager.Exists(commonAILunaticPath))
                    {
                        common = commonAILunaticPath;
                    }
                    Console.WriteLine("GameLevel : Lunatic");
                    break;
                default:
                    throw new Exception("存在しないAI");
            }

            // The shared and civilization scripts are substituted and compiled separately, into
            // AICommon and AIData respectively.
            if (common != string.Empty)
            {
                string[] src1 = FileManager.ReadAllLines(common, Encoding.GetEncoding(932));
                src1 = Replace(src1);
                AICommon = Code.CreateFromString(src1);
            }

            if (custom != string.Empty)
            {
                string[] src = FileManager.ReadAllLines(custom, Encoding.GetEncoding(932));
                src = Replace(src);
                AIData = Code.CreateFromString(src);
            }

            return true;
        }

        public bool LoadAIData(string path)
        {
            string custom = path;

            // An empty path loads nothing and leaves AIData as it was. AICommon is never touched
            // here.
            if (custom != string.Empty)
            {
                string[] src = FileManager.ReadAllLines(custom, Encoding.GetEncoding(932));
                src = Replace(src);
                AIData = Code.CreateFromString(src);
            }

            return true;
        }

        public bool LoadSiteData()
        {
            // Index i holds Site(i+1).png, so Sites[0] comes from Site1.png and Sites[3] from
            // Site4.png.
            Sites = new Texture[4];
            for (int i = 0; i <= 3; ++i)
            {
                Sites[i] = GraphicsManager.CreateTexture(m_CivPath + "Site/Site" + (i + 1).ToString() + ".png");
            }
            return true;
        }


        #region Field
        /// <summary>
        /// Every path starts as an empty string, so an element missing from Config.xml leaves its
        /// path empty.
        /// </summary>
        string m_CivPath = string.Empty;
        string m_common_UnitListPath = string.Empty;
        string m_common_UnitCategolyPath = string.Empty;
        string m_common_BuildingListPath = string.Empty;
        string m_common_BuildingCategolyPath = string.Empty;
        string m_common_BulletListPath = string.Empty;
        string m_common_BulletCategolyPath = string.Empty;
        string m_common_TechnologyPath = string.Empty;
        string commonAIPracticePath = string.Empty;
        string commonAIEasyPath = string.Empty;
        string commonAINormalPath = string.Empty;
        string commonAIHardPath = string.Empty;
        string commonAILunaticPath = string.Empty;
        /// <summary>
        /// When this stays empty, no shared script is placed before Technology.py.
        /// </summary>
        string commonTechnologyScriptPath = string.Empty;

        /// <summary>
        /// Find→ReplaceWith pairs, filled only by LoadConfig and used by every Replace overload.
        /// </summary>
        Dictionary<string, string> m_replace = new Dictionary<string, string>();
        #endregion

        #endregion

        #region Filed
        /// <summary>
        /// Keyed by each list name after substitution. Values may be shared objects taken from
        /// CommonResource.
        /// </summary>
        public Dictionary<string, UnitKindData> UnitKindDatas;
        public XmlDocument UnitCategoryData;
        public XmlDocument UnitCategoryDataCommon;
        public Dictionary<string, BuildingKindData> BuildingKindDatas;
        public XmlDocument BuildingCategoryData;
        public XmlDocument BuildingCategoryDataCommon;
        public Dictionary<string,BulletKindData> BulletKindDatas;
        public XmlDocument BulletCategoryData;
        public XmlDocument BulletCategoryDataCommon;
        public CivilUIData[] CivilUIDatas;
        public Texture[] Sites;

        public XmlDocument TecData;
        public XmlDocument TecDataCommon;
        /// <summary>
        /// TStatusData holds the combined technology script. TRuleData stays null until SetRule is
        /// called.
        /// </summary>
        public Code TStatusData;
        public Code TRuleData;

        /// <summary>
        /// AICommon is set only by the difficulty overload. AIData is set by either overload when
        /// it finds a script.
        /// </summary>
        public Code AICommon;
        public Code AIData;

        /// <summary>
        /// Starting amounts of 200, which Config.xml can override.
        /// </summary>
        public int ResourceMagic = 200;
        public int ResourceAlc = 200;
        public int ResourceFaith = 200;
        public int ResourcePoint = 200;

        /// <summary>
        /// Starts at 1. Nothing in this class changes it.
        /// </summary>
        public int Age = 1;

        /// <summary>
        /// Names from ForbiddenTechnology.txt, after substitution.
        /// </summary>
        public HashSet<string> ForbiddenTec = new HashSet<string>();

        public DorsaNia.Game.Main.ButtonEventManager mBEM;

        #endregion

        #region class

        #region UnitData
        /// <summary>
        /// One unit kind, loaded either from a folder of files or from a single XML file.
        /// IsLoadedFromXml records which of the two was used.
        /// </summary>
        public class UnitKindData
        {
            public bool IsLoadedFromXml { get; private set; }

            public XmlDocument UnitData;
            public Dictionary<string, Texture> Textures;

            public XmlDocument UnitAnimation;
            public Code AbilityData;
            public StaticSoundContainer SEContainer;

            /// <summary>
            /// Returns null when unit.xml is missing, so the caller can try the next source.
            /// Animation, spell.py and SE.xml are optional. None of these files go through Replace.
            /// </summary>
            public static UnitKindData CreateFromDirectory(string absolute_directory_path)
            {
                XmlDocument doc = Utl.CreateXmlDocument(absolute_directory_path + "unit.xml",true);
                if (doc == null) return null;
                UnitKindData data = new UnitKindData();
                data.IsLoadedFromXml = false;
                data.UnitData = doc;

                data.Textures = new Dictionary<string, Texture>();
                string path1 = absolute_directory_path + "texture.txt";
                if (FileManager.Exists(path1))
                {
                    string[] src = FileManager.ReadAllLines(path1, Encoding.GetEncoding(932));
                    // texture.txt alternates name and file lines. The bound Length - 1 keeps i + 1
                    // in range: lines "Main", "a.png" map Textures["Main"] to the folder's a.png,
                    // and an unpaired fifth line is ignored.
                    for (int i = 0; i < src.Length - 1; i += 2)
                    {
                        data.Textures[src[i]] = GraphicsManager.CreateTexture(absolute_directory_path + src[i + 1]);
                    }
                }

                XmlDocument AnimationFile = Utl.CreateXmlDocument(absolute_directory_path + "animation.xml",true);
                if (AnimationFile != null)
                {
                    data.UnitAnimation = AnimationFile;
                }


                if (FileManager.Exists(absolute_directory_path + "spell.py"))
                {
                    data.AbilityData = Code.CreateFromString(FileManager.ReadAllLines(absolute_directory_path + "spell.py", Encoding.GetEncoding(932)));
                }

                data.SEContainer = StaticSoundContainer.Create(absolute_directory_path + "SE.xml");

                return data;
            }
            /// <summary>
            /// Returns null when the file is missing. Textures come from TextureFile elements,
            /// whose Name and Path are resolved under the civilization's UnitTexture/ folder. An
            /// empty AnimationFile text means no animation, and an animation file that fails to
            /// load leaves UnitAnimation null. The root element must be named Unit.
            /// </summary>
            public static UnitKindData CreateFromXml(string absolute_path, string civ_directory_path, CivilizationData civ_data)
            {
                XmlDocument doc = Utl.CreateXmlDocument(absolute_path,true);
                if (doc == null) return null;
                UnitKindData data = new UnitKindData();
                data.IsLoadedFromXml = true;
                data.UnitData = doc;

                data.Textures = new Dictionary<string, Texture>();
                XmlElement[] texture_files = data.UnitData["Unit"].GetElements("TextureFile");
                foreach (var tex in texture_files)
                {
                    data.Textures[tex.GetText("Name")] = GraphicsManager.CreateTexture(civ_directory_path + "UnitTexture/" + tex.GetText("Path"));
                }
                string animation_name = data.UnitData["Unit"].GetText("AnimationFile");
                if(animation_name != string.Empty)
                {
                    XmlDocument animation_file = Utl.CreateXmlDocument(civ_directory_path + "UnitAnimation/" + animation_name,true);
                    if (animation_file != null) data.UnitAnimation = animation_file;
                }

                return data;
            }
        }
        #endregion

        #region Building
        /// <summary>
        /// One building kind, always loaded from a folder.
        /// </summary>
        public class BuildingKindData
        {
            public XmlDocument BuildingData;
            public Dictionary<string, Texture> Textures;
            public XmlDocument BuildingAnimation;

            /// <summary>
            /// Returns null when building.xml is missing. texture.txt uses the same name/file line
            /// pairs as units, and animation.xml is optional.
            /// </summary>
            public static BuildingKindData Create(string absolute_directory_path)
            {
                XmlDocument doc = Utl.CreateXmlDocument(absolute_directory_path + "building.xml",true);
                if (doc == null) return null;
                BuildingKindData data = new BuildingKindData();
                data.BuildingData = doc;

                data.Textures = new Dictionary<string, Texture>();
                string path1 = absolute_directory_path + "texture.txt";
                if (FileManager.Exists(path1))
                {
                    string[] src = FileManager.ReadAllLines(path1, Encoding.GetEncoding(932));
                    for (int i = 0; i < src.Length - 1; i += 2)
                    {
                        data.Textures[src[i]] = GraphicsManager.CreateTexture(absolute_directory_path + src[i + 1]);
                    }
                }

                XmlDocument AnimationFile = Utl.CreateXmlDocument(absolute_directory_path + "animation.xml",true);
                if (AnimationFile != null)
                {
                    data.BuildingAnimation = AnimationFile;
                }

                return data;
            }
        }
        #endregion

        #region Bullet
        /// <summary>
        /// One bullet kind. It has the same folder layout as a building, plus an optional spell.py.
        /// </summary>
        public class BulletKindData
        {
            public XmlDocument BulletData;
            public Dictionary<string, Texture> Textures;
            public XmlDocument BulletAnimation;

            public Code AbilityData;

            /// <summary>
            /// Returns null when bullet.xml is missing. The texture pairs, animation and spell.py
            /// are handled as they are for folder-based units, without substitution.
            /// </summary>
            public static BulletKindData Create(string absolute_directory_path)
            {
                XmlDocument doc = Utl.CreateXmlDocument(absolute_directory_path + "bullet.xml",true);
                if (doc == null) return null;
                BulletKindData data = new BulletKindData();
                data.BulletData = doc;

                data.Textures = new Dictionary<string, Texture>();
                string path1 = absolute_directory_path + "texture.txt";
                if (FileManager.Exists(path1))
                {
                    string[] src = FileManager.ReadAllLines(path1, Encoding.GetEncoding(932));
                    for (int i = 0; i < src.Length - 1; i += 2)
                    {
                        data.Textures[src[i]] = GraphicsManager.CreateTexture(absolute_directory_path + src[i + 1]);
                    }
                }

                XmlDocument AnimationFile = Utl.CreateXmlDocument(absolute_directory_path + "animation.xml",true);
                if (AnimationFile != null)
                {
                    data.BulletAnimation = AnimationFile;
                }
                if (FileManager.Exists(absolute_directory_path + "spell.py"))
                {
                    data.AbilityData = Code.CreateFromString(FileManager.ReadAllLines(absolute_directory_path + "spell.py", Encoding.GetEncoding(932)));
                }
                return data;
            }
        }
        #endregion

        #region Civilzation Button UI
        /// <summary>
        /// A texture map and an animation document for one of the two civilization interface
        /// entries.
        /// </summary>
        public class CivilUIData
        {
            public Dictionary<string, Texture> Textures;
            public XmlDocument CivilzationUIAnimation;
        }
        #endregion


        #endregion
    }
}
