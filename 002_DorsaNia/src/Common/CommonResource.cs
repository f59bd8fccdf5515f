/*
 * Loads shared game assets from XML index files under Common/ into static tables keyed by name,
 * and hands them out through lookup methods. Initialize runs its stages in a fixed order: plain
 * textures, fire animations, fire patterns that refer to those fire animations by name, general
 * animations, sound effects, and then unit, building and bullet kinds, each read from its own
 * folder. In every stage a later entry with the same name replaces an earlier one. Lookups return
 * null for unknown keys, and Release empties only the texture, fire and animation tables.
 */
using System.Collections.Generic;
using System.Xml;
using umw;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.IO;

namespace DorsaNia
{
    class CommonResource
    {
        public static StaticSoundContainer StaticSounds { get; private set; }

        /// <summary>
        /// The getters return null for every key until this method has filled the tables.
        /// </summary>
        public static void Initialize()
        {
            // Each File entry gives a Name, used as the key, and a Path relative to
            // Common/Texture/; for example, Name "grass" with Path "grass.png" loads
            // Common/Texture/grass.png under the key "grass".
            XmlDocument fileData = Utl.CreateXmlDocument("Common/Texture/Files.xml");
            XmlElement[] parsedData = fileData["Files"].GetElements("File");
            foreach (XmlElement e in parsedData)
            {
                string name = e["Name"].GetText();
                string path = "Common/Texture/" + e["Path"].GetText();
                Texture t = GraphicsManager.CreateTexture(path);
                // A texture that comes back null is skipped, so its name is never added and
                // GetTexture returns null for it.
                if (t != null)
                {
                    // Dictionary.Remove on a missing key only returns false, so Remove followed by
                    // Add inserts new names and lets a repeated Name overwrite the earlier entry,
                    // where a bare Add would throw.
                    m_Textures.Remove(name);
                    m_Textures.Add(name, t);
                }
            }
            fileData = null;
            parsedData = null;

            fileData = Utl.CreateXmlDocument("Common/Fire/Files.xml");
            parsedData = fileData["Files"].GetElements("File");
            foreach (XmlElement e in parsedData)
            {
                string name = e["Name"].GetText();
                string path = "Common/Fire/" + e["Path"].GetText();
                // Each fire entry pairs a texture (Path) with an animation description file
                // (Anime), both relative to Common/Fire/. The entry is stored only when both load,
                // with the texture attached to the parsed AnimationGroup through Tex.
                string path2 = "Common/Fire/" + e["Anime"].GetText();
                Texture t = GraphicsManager.CreateTexture(path);
                if (t != null)
                {
                    XmlDocument ani = Utl.CreateXmlDocument(path2);
                    if (ani != null)
                    {
                        DorsaNia.Game.Main.AnimationGroup ag = DorsaNia.Game.Main.AnimationGroup.CreateFromXMLElement(ani.DocumentElement);
                        ag.Tex = t;
                        m_Fireanime.Remove(name);
                        m_Fireanime.Add(name, ag);
                    }
                }
            }

            // This stage must come after the fire animation loop, because each Fire in a pattern
            // is resolved by Name against m_Fireanime.
            fileData = Utl.CreateXmlDocument("Common/Fire/Pattern.xml");
            parsedData = fileData["Patterns"].GetElements("Pattern");
            foreach (XmlElement fire in parsedData)
            {
                XmlElement[] fires = fire.GetElements("Fire");
                string firePatternName = fire["Name"].GetText();
                FirePattern firePattern = new FirePattern();
                foreach (XmlElement f in fires)
                {
                    FirePattern.Fire fr = new FirePattern.Fire();
                    string name = f["Name"].GetText();
                    fr.x = f["X"].GetTextAsFloat();
                    fr.y = f["Y"].GetTextAsFloat();
                    fr.HP = f["HP"].GetTextAsFloat();
                    // A Fire whose Name has no loaded fire animation is dropped without notice, so
                    // a pattern can hold fewer fires than the XML lists, or none at all, and is
                    // still stored.
                    if (m_Fireanime.ContainsKey(name))
                    {
                        fr.anime = m_Fireanime[name];
                        firePattern.m_Fire.Add(fr);
                    }
                }
                // When pattern names repeat, the last pattern in the file wins.
                if (m_FirePattern.ContainsKey(firePatternName))
                {
                    m_FirePattern.Remove(firePatternName);
                }
                m_FirePattern.Add(firePatternName, firePattern);
            }

            fileData = null;
            parsedData = null;
            fileData = Utl.CreateXmlDocument("Common/Anime/Files.xml");
            parsedData = fileData["Files"].GetElements("File");
            foreach (XmlElement e in parsedData)
            {
                string name = e["Name"].GetText();
                string path = "Common/Anime/" + e["Path"].GetText();
                string path2 = "Common/Anime/" + e["Anime"].GetText();
                Texture t = GraphicsManager.CreateTexture(path);
                if (t != null)
                {
                    // This follows the same flow as the fire loop, but for Common/Anime/ and with
                    // an extra true argument to CreateXmlDocument; the results go into m_Animes.
                    XmlDocument ani = Utl.CreateXmlDocument(path2, true);
                    if (ani != null)
                    {
                        DorsaNia.Game.Main.AnimationGroup ag = DorsaNia.Game.Main.AnimationGroup.CreateFromXMLElement(ani.DocumentElement);
                        ag.Tex = t;
                        m_Animes.Remove(name);
                        m_Animes.Add(name, ag);
                    }
                }
            }

            // StaticSounds is replaced with a new container on every Initialize call.
            StaticSounds = StaticSoundContainer.Create("Common/SE/SE.xml");

            XmlDocument unitDirectories = Utl.CreateXmlDocument("Common/Unit/Directories.xml");
            XmlElement[] ds = unitDirectories["Directories"].GetElements("Directory");
            foreach (XmlElement d in ds)
            {
                // The text of each Directory element is both the key and a folder name; for
                // example, "Archer" loads from Common/Unit/Archer/.
                string name = d.GetText();
                m_Units.Remove(name);
                // The created kind is added without a null check, so a null result is stored under
                // its name and GetUnit returns null for it.
                DorsaNia.Game.CivilizationData.UnitKindData unitKind
                    = DorsaNia.Game.CivilizationData.UnitKindData.CreateFromDirectory("Common/Unit/" + name + "/");
                m_Units.Add(name, unitKind);
            }

            XmlDocument buildingDirectories = Utl.CreateXmlDocument("Common/Building/Directories.xml");
            XmlElement[] bds = buildingDirectories["Directories"].GetElements("Directory");
            foreach (XmlElement d in bds)
            {
                string name = d.GetText();
                m_Buildings.Remove(name);
                DorsaNia.Game.CivilizationData.BuildingKindData buildingKind
                    = DorsaNia.Game.CivilizationData.BuildingKindData.Create("Common/Building/" + name + "/");
                m_Buildings.Add(name, buildingKind);
            }

            XmlDocument bulletDirectories = Utl.CreateXmlDocument("Common/Bullet/Directories.xml");
            XmlElement[] bblds = bulletDirectories["Directories"].GetElements("Directory");
            foreach (XmlElement d in bblds)
            {
                string name = d.GetText();
                // The ContainsKey guard gives the same last-one-wins replacement as the
                // Remove-then-Add used in the loops above.
                if (m_Bullets.ContainsKey(name))
                {
                    m_Bullets.Remove(name);
                }
                DorsaNia.Game.CivilizationData.BulletKindData bulletkind
                    = DorsaNia.Game.CivilizationData.BulletKindData.Create("Common/Bullet/" + name + "/");
                m_Bullets.Add(name, bulletkind);
            }
        }

        /// <summary>
        /// Units, buildings, bullets and StaticSounds keep what Initialize stored; calling
        /// Initialize again replaces them key by key.
        /// </summary>
        public static void Release()
        {
            m_Textures.Clear();
            m_Fireanime.Clear();
            m_FirePattern.Clear();
            m_Animes.Clear();
        }

        /// <summary>
        /// These public fields start out null, and nothing in this class reads or sets them.
        /// </summary>
        public static Font Font = null;
        public static Font BigFont = null;
        public static Font TalkingFont = null;

        // texture
        private static Dictionary<string, Texture> m_Textures
            = new Dictionary<string, Texture>();
        public static bool HasTexture(string key)
        {
            return m_Textures.ContainsKey(key);
        }
        /// <summary>
        /// A missing key gives null instead of throwing, so callers must check the result or call
        /// HasTexture first.
        /// </summary>
        public static Texture GetTexture(string key)
        {
            if (m_Textures.ContainsKey(key))
            {
                return m_Textures[key];
            }
            return null;
        }
        private static Dictionary<string, DorsaNia.Game.Main.AnimationGroup> m_Fireanime
            = new Dictionary<string, Game.Main.AnimationGroup>();
        /// <summary>
        /// A named set of fires, each placed at x, y with an HP value and an animation taken from
        /// m_Fireanime; GetFire hands out these instances.
        /// </summary>
        public class FirePattern
        {
            internal List<Fire> m_Fire = new List<Fire>();
            public class Fire
            {
                internal DorsaNia.Game.Main.AnimationGroup anime;
                internal float x;
                internal float y;
                internal float HP;
            }
        }
        private static Dictionary<string, FirePattern> m_FirePattern =
            new Dictionary<string, FirePattern>();
        /// <summary>
        /// Returns the stored instance, not a copy, so changes to its m_Fire list are seen by every
        /// later GetFire call for the same key.
        /// </summary>
        public static FirePattern GetFire(string key)
        {
            if (m_FirePattern.ContainsKey(key))
            {
                return m_FirePattern[key];
            }
            return null;
        }

        // animation
        internal static Dictionary<string, DorsaNia.Game.Main.AnimationGroup> m_Animes
            = new Dictionary<string, Game.Main.AnimationGroup>();

        // data
        private static Dictionary<string, DorsaNia.Game.CivilizationData.UnitKindData> m_Units
            = new Dictionary<string, Game.CivilizationData.UnitKindData>();
        public static DorsaNia.Game.CivilizationData.UnitKindData GetUnit(string key)
        {
            if (m_Units.ContainsKey(key))
            {
                return m_Units[key];
            }
            return null;
        }
        /// <summary>
        /// Returns the live table, so anything a caller adds or removes changes what GetUnit
        /// returns afterwards.
        /// </summary>
        public static Dictionary<string, DorsaNia.Game.CivilizationData.UnitKindData> GetUnitDictionary()
        {
            return m_Units;
        }
        private static Dictionary<string, DorsaNia.Game.CivilizationData.BuildingKindData> m_Buildings
            = new Dictionary<string, Game.CivilizationData.BuildingKindData>();
        public static DorsaNia.Game.CivilizationData.BuildingKindData GetBuilding(string key)
        {
            if (m_Buildings.ContainsKey(key))
            {
                return m_Buildings[key];
            }
            return null;
        }
        /// <summary>
        /// Like GetUnitDictionary, this hands out the live building table.
        /// </summary>
        public static Dictionary<string, DorsaNia.Game.CivilizationData.BuildingKindData> GetBuildingDictionary()
        {
            return m_Buildings;
        }
        private static Dictionary<string, DorsaNia.Game.CivilizationData.BulletKindData> m_Bullets
            = new Dictionary<string, Game.CivilizationData.BulletKindData>();
        public static DorsaNia.Game.CivilizationData.BulletKindData GetBullet(string key)
        {
            if (m_Bullets.ContainsKey(key))
            {
                return m_Bullets[key];
            }
            return null;
        }
        /// <summary>
        /// Like the other dictionary getters, this hands out the live bullet table, so edits made
        /// through it reach GetBullet.
        /// </summary>
        public static Dictionary<string, DorsaNia.Game.CivilizationData.BulletKindData> GetBulletDictionary()
        {
            return m_Bullets;
        }
    }
}
