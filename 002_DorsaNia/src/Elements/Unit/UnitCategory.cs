/*
 * Holds one unit category: its name, hotkey, production values in mv, bullet name, pattern flags,
 * uniqueness, radius, shadow, and the ordered UnitKind ranks. CreateFromXMLDocument reads Category
 * elements into a dictionary keyed by Name. When a name already exists, it updates that entry in
 * place, so a later document can override fields of an earlier one. TCStatusUpdate reruns the
 * civilization's status code on each kind and reapplies the results to that player's units.
 * GetKind picks the kind that matches the current rank.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Windows.Forms;

using umw;
using umwFormat = umw.DXVersion.DX9;

namespace DorsaNia.Game.Main
{
    public class UnitCategory
    {
        public string Name = "";
        public string HotKeyName { get; private set; }
        /// <summary>
        /// The default of −1 makes GetKind return the first kind.
        /// </summary>
        public int rank = -1;

        internal List<BuildingCategory> bblist = new List<BuildingCategory>();

        public int Button;
        public int count;
        public bool Unique;
        public int Uniquenum;

        /// <summary>
        /// Names taken from Unit elements. Kinds is not filled by CreateFromXMLDocument.
        /// </summary>
        public List<string> Kindname = new List<string>();
        public List<UnitKind> Kinds = new List<UnitKind>();
        public string bulletname;
        public BulletCategory bullet;

        /// <summary>
        /// Indexed 0 to 4 by Pattern elements. Values of 5 or more are ignored, and a negative
        /// value throws IndexOutOfRangeException.
        /// </summary>
        public bool[] Pattern = new bool[5];
        public float Radius = 7;
        public bool UseDirection = true;
        public MakeValue mv = new MakeValue();
        public List<string> building = new List<string>();
        public String Tag = "";

        /// <summary>
        /// A negative rank returns Kinds[0], and rank 2 returns Kinds[2]. An empty Kinds list
        /// throws.
        /// </summary>
        public UnitKind GetKind()
        {
            if (this.rank < 0)
            {
                return this.Kinds[0];
            }
            else
            {
                return this.Kinds[this.rank];
            }
        }
        public Texture ShadowTexture;
        public int ShadowOffsetX;
        public int ShadowOffsetY;
        public String ShadowTextureName = "";
        /// <summary>
        /// bHP is set from HP before each kind's TStatusUpdate. Each unit of this civilization that
        /// has no positive SpellTime then gets Ability.Disable. Only the units of this category are
        /// re-copied from their kind. Units with a positive DeathTime get their pre-copy HP
        /// restored. Afterwards bHP is synced again to the possibly changed HP.
        /// </summary>
        internal void TCStatusUpdate(GameMain g, Civilization c)
        {
            foreach (UnitKind k in Kinds)
            {
                k.bHP = (int)k.v.HP;
                k.TStatusUpdate(c);
            }

            float save;
            foreach (Unit u in g.m_UnitManager.Units)
            {
                if (c.pnum == u.pnum && u.SpellTime <= 0)
                {
                    Ability.Disable(u);
                    save = u.HP;
                    if (u.Category == this)
                    {
                        g.m_UnitManager.Copy(u, u.Kind);
                    }
                    if (u.DeathTime > 0)
                    {
                        u.HP = save;
                    }
                }
            }

            foreach (UnitKind k in Kinds)
            {
                k.bHP = (int)k.v.HP;
            }
        }

        /// <summary>
        /// Returns null when a root child is not a Category or a category child does not hold
        /// exactly one node. Changes already made to existing entries before that point remain in
        /// the dictionary. Passing an existing dictionary merges into it.
        /// </summary>
        public static Dictionary<string, UnitCategory> CreateFromXMLDocument(XmlDocument doc, Dictionary<string, UnitCategory> categories = null)
        {
            if (categories == null) categories = new Dictionary<string, UnitCategory>();
            XmlElement root = doc.DocumentElement; //ルート<UnitCategory>
            //カテゴリのノードをすべて読む
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                XmlNode node = root.ChildNodes[i];
                if (node.LocalName != "Category")
                {
                    return null;
                }
                string category_name = node.GetText("Name");
                UnitCategory tc = null;
                if (categories.ContainsKey(category_name))
                {
                    tc = categories[category_name];
                    if (node.GetElements("Unit").Length > 0)
                    {
                        // The kind list is replaced only when this document supplies Unit
                        // elements. Otherwise the earlier list is kept.
                        tc.Kindname.Clear();
                    }
                }
                else
                {
                    // Shadow settings are read only for a category that is new here, so they
                    // cannot be overridden later.
                    tc = new UnitCategory();
                    tc.HotKeyName = string.Empty;

                    for (int j = 0; j < tc.Pattern.Length; j++)
                    {
                        tc.Pattern[j] = false;
                    }
                    tc.ShadowTextureName = node.GetText("ShadowTextureName");
                    tc.ShadowOffsetX = node.GetTextAsInt("ShadowOffsetX");
                    tc.ShadowOffsetY = node.GetTextAsInt("ShadowOffsetY");
                    if (tc.ShadowTextureName != string.Empty)
                    {
                        tc.ShadowTexture = CommonResource.GetTexture(tc.ShadowTextureName);
                    }
                }
                //カテゴリのそれぞれの子ノードを読む
                for (int j = 0; j < node.ChildNodes.Count; j++)
                {
                    XmlNode childnode = node.ChildNodes[j];
                    // An empty element or one with nested markup ends the whole read with null.
                    if (childnode.ChildNodes.Count != 1)
                    {
                        return null;
                    }
                    string name = childnode.LocalName;
                    string value = childnode.ChildNodes.Item(0).Value;

                    if (name == "Name")
                    {
                        tc.Name = value;
                        tc.mv.Name = value;
                    }
                    else if (name == "HotKeyName")
                    {
                        tc.HotKeyName = value;
                    }
                    else if (name == "Unit")
                    {
                        tc.Kindname.Add(value);
                    }
                    else if (name == "Button")
                    {
                        tc.Button = int.Parse(value);
                    }
                    else if (name == "Maker")
                    {
                        tc.building.Add(value);
                    }
                    else if (name == "Bullet")
                    {
                        tc.bulletname = value;
                    }
                    else if (name == "Pattern")
                    {
                        if (int.Parse(value) < 5)
                        {
                            tc.Pattern[int.Parse(value)] = true;
                        }
                    }
                    else if (name == "Unique")
                    {
                        // 0 means not unique. Any other number is stored as Uniquenum.
                        if (int.Parse(value) == 0)
                        {
                            tc.Unique = false;
                        }
                        else
                        {
                            tc.Uniquenum = int.Parse(value);
                            tc.Unique = true;
                        }
                    }
                    else if (name == "UseDirection")
                    {
                        if (int.Parse(value) == 0)
                        {
                            tc.UseDirection = false;
                        }
                        else
                        {
                            tc.UseDirection = true;
                        }
                    }
                    else if (name == "Radius")
                    {
                        // Parsed with GameSetting.nfi as the format provider, while the int.Parse
                        // calls here use the current culture.
                        tc.Radius = float.Parse(value, GameSetting.nfi);
                    }
                    else if (name == "Tag")
                    {
                        tc.Tag = value;
                    }
                    else if (name == "MadeTime")
                    {
                        float f = childnode.GetTextAsFloat();
                        tc.mv.SetMakingTime(f);
                    }
                    else
                    {
                        // Reads Cost0 through Cost3 into mv.Cost. Any other unknown element name
                        // is silently ignored.
                        for (int k = 0; k < 4; k++)
                        {
                            if (name == "Cost" + k)
                            {
                                tc.mv.Cost[k] = int.Parse(value);
                            }
                        }
                    }
                }

                // A new category is added under its Name, which is "" if no Name element was
                // present. An existing one was already changed in place.
                if (!categories.ContainsKey(tc.Name))
                {
                    categories.Add(tc.Name, tc);
                }
            }

            return categories;
        }
    }
}
