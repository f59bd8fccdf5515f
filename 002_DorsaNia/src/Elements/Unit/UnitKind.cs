/*
 * Holds one unit type: its stats in v, experience values, spell, bullet, animation, shadow and
 * sounds. CreateFromData builds a kind by first recursing through each Inheritance parent into the
 * same object and then applying the unit's own XML through LoadUnitData. Later data therefore
 * overrides earlier data, while list fields such as BulletAngle and bonuses accumulate. SetScope
 * prepares the variables for a civilization's status code, and TStatusUpdate runs that code with
 * Range temporarily in tiles.
 */
using System;
using System.Collections.Generic;
using umw;
using System.Xml;
using umwFormat = umw.DXVersion.DX9;

namespace DorsaNia.Game.Main
{
    public class UnitKind
    {
        public int ID;
        public string Name = "";
        public string Load = "";
        public UnitKindValue v = new UnitKindValue();
        public string DeathEffect = "";
        public bool IsSpell;
        public List<float> BulletAngle = new List<float>();
        /// <summary>
        /// Mirrors v.HP as an int. LoadUnitData and UnitCategory.TCStatusUpdate resync it.
        /// </summary>
        public int bHP = 20;
        public UnitCategory category;
        /// <summary>
        /// These four experience values are set only from XML in LoadUnitData.
        /// </summary>
        public int MakeExp
        {
            get;
            private set;
        }
        public int SuicideExp
        {
            get;
            private set;
        }
        public int BreakExp
        {
            get;
            private set;
        }
        public int BrokenExp
        {
            get;
            private set;
        }
        public float StationATK
        {
            get;
            set;
        }
        public bool AutoSpell;
        public AnimationGroup Animation;
        public Texture ShadowTexture;
        public string ShadowTextureName = string.Empty;
        public int ShadowOffsetX;
        public int ShadowOffsetY;
        public StaticSoundContainer SEContainer;

        internal Scope TScope;

        public List<string> Description = new List<string>();

        public string bulletname;
        public BulletCategory bullet;
        public Ability spell;

        public int Movecount = 1;

        /// <summary>
        /// Exposes Tec, obj (the stats), Pattern and make to the script. A missing category falls
        /// back to the first entry of c.UnitCategories. If that dictionary is empty,
        /// category.Pattern throws. Only the category's first kind receives the category's own
        /// MakeValue. All other kinds share the static MakeValue.mv, which is reset to Speed 5 and
        /// each Cost 100 on every call.
        /// </summary>
        public void SetScope(Civilization c)
        {
            TScope = Scope.Create();
            TScope.SetVariable("Tec", c.NowTec);
            TScope.SetVariable("obj", v);
            if (category == null)
            {
                //カテゴリが無い場合は最初のカテゴリを使う
                foreach (var item in c.UnitCategories)
                {
                    category = item.Value;
                    break;
                }
            }
            TScope.SetVariable("Pattern", category.Pattern);
            if(category.Kinds[0] == this)
            {
                TScope.SetVariable("make", category.mv);
            }
            else
            {
                TScope.SetVariable("make", MakeValue.mv);
                MakeValue.mv.Speed = 5;
                for (int i = 0; i < MakeValue.mv.Cost.Length; i++)
                {
                    MakeValue.mv.Cost[i] = 100;
                }
            }
        }

        /// <summary>
        /// Range is held in pixels but the script sees tiles. 96 becomes 3, and if the script sets
        /// 4, the result is 128. A value of 13 or less becomes 0 and comes back as 13. SightReal is
        /// then recomputed from Sight, so Sight 5 gives 224.
        /// </summary>
        public void TStatusUpdate(Civilization c)
        {
            if (v.Range <= 13)
                v.Range = 0;
            else
                v.Range /= 32;
            c.TCode.Execute(TScope);
            if (v.Range == 0)
                v.Range = 13;
            else
                v.Range *= 32;
            v.SightReal = (v.Sight + 2) * 32;
        }

        /// <summary>
        /// kind accumulates across the recursion, and every parent writes into the same object.
        /// Inheritance names are resolved first in the civilization's units (unless the name is the
        /// unit itself) and then in the common dictionary. An unknown name throws only if nothing
        /// has been built yet.
        /// </summary>
        internal static UnitKind CreateFromData(UnitKind kind, Dictionary<string, CivilizationData.UnitKindData> units, string name, CivilizationData civ_data)
        {
            var unit = units[name];
            var doc = unit.UnitData;
            if (!unit.IsLoadedFromXml)
            {
                doc = civ_data.Replace(unit.UnitData);
            }
            var Inheritance = doc.DocumentElement.GetElements("Inheritance");
            foreach (var elm in Inheritance)
            {
                string inherit = elm.GetText();
                if (inherit != name && units.ContainsKey(inherit))
                {
                    kind = UnitKind.CreateFromData(kind, units, inherit, civ_data);
                }
                else if(CommonResource.GetUnitDictionary().ContainsKey(inherit))
                {
                    kind = UnitKind.CreateFromData(kind, CommonResource.GetUnitDictionary(), inherit, civ_data);
                }
                if (kind == null)
                {
                    throw new Exception("Not found UnitKind.Inheritance : "+ inherit);
                }
            }
            if (kind == null)
            {
                kind = new UnitKind();
            }

            // A unit with its own AbilityData gets a fresh spell. Otherwise the inherited spell
            // object is kept.
            if (kind.spell != null && unit.AbilityData != null)
            {
                kind.spell = null;
            }
            //直前の継承元にAbilityがあれば流用する
            if(kind.spell == null)
            {
                kind.spell = Ability.CreateFromInitialize(unit.AbilityData);
            }

            // Runs after spell is set, because LoadUnitData writes spell fields.
            kind.LoadUnitData(doc.DocumentElement);
            // The unit's own animation replaces the inherited one. Otherwise the inherited
            // animation is switched to this unit's textures.
            if (unit.UnitAnimation != null)
            {
                kind.Animation = null;
                var eleme = unit.UnitAnimation.DocumentElement;
                kind.Animation = AnimationGroup.CreateFromXMLElement(eleme, unit.Textures);
            }
            else
            {
                if (kind.Animation != null)
                {
                    kind.Animation.SwapTexture(unit.Textures);
                }
            }
            // Looks up the shadow in the unit's textures first and then in the common ones. If
            // neither has it, the inherited ShadowTexture stays.
            if (kind.ShadowTextureName != string.Empty)
            {
                if (unit.Textures.ContainsKey(kind.ShadowTextureName))
                {
                    kind.ShadowTexture = unit.Textures[kind.ShadowTextureName];
                }
                else if (CommonResource.HasTexture(kind.ShadowTextureName))
                {
                    kind.ShadowTexture = CommonResource.GetTexture(kind.ShadowTextureName);
                }
            }

            // Replaced on every level of the recursion, even with null.
            kind.SEContainer = unit.SEContainer;
            return kind;
        }

        private void LoadUnitData(XmlElement element)
        {
            // Elements that are not Unit are ignored entirely.
            if (element.LocalName != "Unit") return;
            // Own Description lines replace the inherited ones as a whole. Without them, the
            // inherited lines are kept.
            if (element["Description"] != null)
            {
                Description.Clear();
            }
            element.TryGet("ShadowTextureName", ref this.ShadowTextureName);
            element.TryGet("ShadowOffsetX", ref this.ShadowOffsetX);
            element.TryGet("ShadowOffsetY", ref this.ShadowOffsetY);
            for (int i = 0; i < element.ChildNodes.Count; i++)
            {
                XmlNode node = element.ChildNodes[i];
                string name = node.LocalName;
                // Empty elements are skipped, so they leave the inherited value in place.
                if (!node.HasChildNodes) continue;
                string value = node.ChildNodes.Item(0).Value;
                if (name == "Name")
                {
                    Name = value;
                }
                else if (name == "Load")
                {
                    Load = value;
                }
                else if (name == "DeathEffect")
                {
                    DeathEffect = value;
                }
                else if (name == "HP")
                {
                    v.HP = float.Parse(value, GameSetting.nfi);
                    bHP = (int)v.HP;
                }
                else if (name == "ATK")
                {
                    v.ATK = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "BATK")
                {
                    v.BATK = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "StationATK")
                {
                    StationATK = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "DEF")
                {
                    v.DEF = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "BDEF")
                {
                    v.BDEF = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "ASPD")
                {
                    // Scaled by 30, so 1.5 becomes 45. ADLY and RSPD use the same scaling.
                    v.ASPD = float.Parse(value, GameSetting.nfi) * 30f;
                }
                else if (name == "ADLY")
                {
                    v.ADLY = float.Parse(value, GameSetting.nfi) * 30f;
                }
                else if (name == "Range")
                {
                    // 0 is stored as 13, which TStatusUpdate maps back to 0 tiles. Any other value
                    // is in tiles, so 3 becomes 96.
                    if (int.Parse(value) == 0)
                        v.Range = 13;
                    else
                        v.Range = int.Parse(value) * 32;
                }
                else if (name == "ShortestRange")
                {
                    v.ShortestRange = int.Parse(value) * 32;
                }
                else if (name == "Sight")
                {
                    v.Sight = int.Parse(value);
                    // Sight 5 gives (5 + 2) × 32 = 224.
                    v.SightReal = (int.Parse(value) + 2) * 32;
                }
                else if (name == "Speed")
                {
                    // Multiplied by 16/15, so 3 becomes 3.2.
                    v.Speed = float.Parse(value, GameSetting.nfi) * (1 + 1 / 15f);
                }
                else if (name == "Shot")
                {
                    if (int.Parse(value) == 0)
                    {
                        v.Shot = false;
                    }
                    else
                    {
                        v.Shot = true;
                    }
                }
                else if (name == "Through")
                {
                    v.Through = int.Parse(value);
                }
                else if (name == "BulletAngle")
                {
                    // Appended, so angles from parents and from this unit add up.
                    BulletAngle.Add(float.Parse(value, GameSetting.nfi));
                }
                else if (name == "BonusName")
                {
                    // Adds a name with damage 0 and relies on the next BonusDamage to fill it in.
                    // A BonusDamage that comes before any BonusName indexes −1 and throws.
                    v.bonus.name.Add(value);
                    v.bonus.damage.Add(0);
                }
                else if (name == "BonusDamage")
                {
                    v.bonus.damage[(v.bonus.name.Count - 1)] = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "Description")
                {
                    Description.Add(value);
                }
                else if (name == "Spell")
                {
                    if (int.Parse(value) == 0)
                    {
                        IsSpell = false;
                    }
                    else
                    {
                        IsSpell = true;
                    }
                }
                else if (name == "SpellName")
                {
                    spell.name = value;
                }
                else if (name == "SpellLoad")
                {
                    spell.Load = value;
                }
                else if (name == "SpellType")
                {
                    spell.type = int.Parse(value);
                }
                else if (name == "SpellDescription")
                {
                    spell.Description.Add(value);
                }
                else if (name == "AutoSpell")
                {
                    if (int.Parse(value) == 0)
                    {
                        AutoSpell = false;
                    }
                    else
                    {
                        AutoSpell = true;
                    }
                }
                else if (name == "Bullet")
                {
                    bulletname = value;
                }
                else if (name == "ChargeSeconds")
                {
                    // Converted from seconds to frames by multiplying by GameSetting.FPS.
                    this.spell.ChargeTimeMAX = int.Parse(value) * GameSetting.FPS;
                }
                else if (name == "AreaRadius")
                {
                    v.AreaRadius = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "AreaDamage")
                {
                    v.AreaDamage = float.Parse(value, GameSetting.nfi);
                }
                else if (name == "Movecount")
                {
                    Movecount = int.Parse(value);
                }
                else if (name == "MakeExp")
                {
                    MakeExp = int.Parse(value, GameSetting.nfi);
                }
                else if (name == "SuicideExp")
                {
                    SuicideExp = int.Parse(value, GameSetting.nfi);
                }
                else if (name == "BreakExp")
                {
                    BreakExp = int.Parse(value, GameSetting.nfi);
                }
                else if (name == "BrokenExp")
                {
                    BrokenExp = int.Parse(value, GameSetting.nfi);
                }
                else if (name == "AttackBuilding")
                {
                    if (int.Parse(value) == 0)
                    {
                        v.AttackBuilding = false;
                    }
                    else
                    {
                        v.AttackBuilding = true;
                    }
                }
                else if (name == "Inheritance")
                {
                    // Besides driving the recursion in CreateFromData, Inheritance "Unique" caps
                    // Max at 1. A later Max element overrides it.
                    if (value == "Unique")
                    {
                        v.Max = 1;
                    }
                }
                else if (name == "Max")
                {
                    v.Max = int.Parse(value, GameSetting.nfi);
                }
                else
                {
                    // Handles the suffixed names RSPD0–3 and SpellCost0–3. Any other name is
                    // ignored.
                    for (int j = 0; j < 4; j++)
                    {
                        if (name == "RSPD" + j)
                        {
                            v.RSPD[j] = float.Parse(value, GameSetting.nfi) * 30f;
                        }
                        if (name == "SpellCost" + j)
                        {
                            spell.Cost[j] = int.Parse(value);
                        }
                    }
                }
            }
        }
    }
}
