/*
 * Holds one bullet category read from XML (name, tag, pattern, collision mode, display flags and
 * the names of its bullet kinds) and picks the active BulletKind by rank. CreateFromXMLDocument
 * builds one category per Category element under the root, but fills only Kindname, never Kinds.
 * GetKind and TStatusUpdate both work on Kinds, so that list has to hold entries before they are
 * called. BulletKindValue is a plain set of numbers for one bullet kind.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// 弾の存在事象を処理する
    /// </summary>
    public class BulletCategory
    {
        #region PublicData

        public string Name = string.Empty;
        /// <summary>
        /// Text of each Bullet element, in document order; duplicates are kept.
        /// </summary>
        public List<string> Kindname = new List<string>();
        public List<BulletKind> Kinds = new List<BulletKind>();
        public string Tag = string.Empty;
        /// <summary>
        /// Index into Kinds used by GetKind; any negative value selects the first kind.
        /// </summary>
        public int rank;
        public int Pattern;
        /// <summary>
        /// 衝突回避状態、0は当たる、1は反射、2はデバフ
        /// </summary>
        public int Collision;
        /// <summary>
        /// 射出角と弾丸の動きは向く
        /// </summary>
        public bool UseDirection;
        public bool UseRot;
        public bool AlwaysVisible;
        #endregion

        /// <summary>
        /// Returns Kinds[rank], or Kinds[0] when rank is negative; with rank 2 and three kinds it
        /// returns the third. A rank at or past Kinds.Count, or an empty Kinds, throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public BulletKind GetKind()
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

        internal void TStatusUpdate(GameMain g, Civilization c)
        {
            // With a debugger attached the exception surfaces where it was thrown; otherwise it is
            // rethrown wrapped with the civilization and category names, so the message identifies
            // which category failed.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                this.ExecTStatusUpdate(g, c);
            }
            else
            {
                try
                {
                    this.ExecTStatusUpdate(g, c);
                }
                catch (Exception ee)
                {
                    string tips = string.Empty;
                    tips += "TStatusUpdateError\n";
                    tips += "BulletCategory : " + c.Name + "." + this.Name + "\n";
                    tips += "error : " + ee.ToString();
                    throw new Exception(tips);
                }
            }
        }

        private void ExecTStatusUpdate(GameMain g, Civilization c)
        {
            foreach (BulletKind kind in this.Kinds)
            {
                kind.TStatusUpdate(c);
            }
        }

        /// <summary>
        /// A null document yields an empty array. Any root child that is not a Category element, or
        /// any Category child without exactly one child node, makes the whole call return null
        /// instead, so callers get either result.
        /// </summary>
        public static BulletCategory[] CreateFromXMLDocument(XmlDocument doc)
        {
            if (doc == null)
            {
                return new BulletCategory[0];
            }
            XmlElement data = doc.DocumentElement;

            XmlNodeList catNodes = data.SelectNodes("*");
            BulletCategory[] categories = new BulletCategory[catNodes.Count];
            for (int i = 0; i < categories.Length; i++)
            {
                XmlNode cat = catNodes[i];
                if (cat.LocalName != "Category")
                {
                    return null;
                }

                BulletCategory category = new BulletCategory();

                for (int j = 0; j < cat.ChildNodes.Count; j++)
                {
                    XmlNode node = cat.ChildNodes[j];
                    if (node.ChildNodes.Count != 1)
                    {
                        return null; //１つしか子ノードがない
                    }
                    string name = node.LocalName;
                    // Value of the single child, i.e. the text of an element such as a Pattern
                    // holding 3; element names not matched below are skipped without error.
                    string data2 = node.ChildNodes.Item(0).Value;

                    if (name == "Name")
                    {
                        category.Name = data2;
                    }
                    else if (name == "Bullet")
                    {
                        category.Kindname.Add(data2);
                    }
                    else if (name == "Tag")
                    {
                        category.Tag = data2;
                    }
                    else if (name == "Pattern")
                    {
                        // int.Parse throws FormatException on non-numeric text, which aborts the
                        // whole load.
                        category.Pattern = int.Parse(data2);
                    }
                    else if (name == "Collision")
                    {
                        category.Collision = int.Parse(data2);
                    }
                    else if (name == "UseDirection")
                    {
                        // Any nonzero number sets the flag, so 2 or -1 give true as well as 1;
                        // UseRot and AlwaysVisible follow the same rule.
                        int usedir = int.Parse(data2);
                        if (usedir == 0)
                        {
                            category.UseDirection = false;
                        }
                        else
                        {
                            category.UseDirection = true;
                        }
                    }
                    else if (name == "UseRot")
                    {
                        int userot = int.Parse(data2);
                        if (userot == 0)
                        {
                            category.UseRot = false;
                        }
                        else
                        {
                            category.UseRot = true;
                        }
                    }
                    else if (name == "AlwaysVisible")
                    {
                        int alwaysVi = int.Parse(data2);
                        if (alwaysVi == 0)
                        {
                            category.AlwaysVisible = false;
                        }
                        else
                        {
                            category.AlwaysVisible = true;
                        }
                    }
                } //jのループ
                categories[i] = category;
            }

            return categories;
        }        
    }

    /// <summary>
    /// Numbers for one bullet kind; g starts at 1.5, AreaDamage and StatusEffectTime at 1, and
    /// bonus at a new Bonus.
    /// </summary>
    public class BulletKindValue
    {
        public float BATK;
        public float Speed;
        public int LastingTime;
        /// <summary>
        /// 0は物理、1は火炎、2は氷結、3は煙幕、4は電撃、5は無差別爆撃、6は回復、7は強化（攻撃力）、8は強化（レベルアップ）、9はUI効果、10は初撃効果、
        /// 11はスタン、12はフィールド展開、13はキャラ効果系、14はキャラ変更系、15は再生効果、16はスタック効果、17は吸血効果、18は和らげる
        /// </summary>
        public int Type;
        public float g = 1.5f;
        public float AreaRadius;
        public float AreaDamage = 1;
        public int StatusEffectTime = 1;
        public Bonus bonus = new Bonus();
    }
}
