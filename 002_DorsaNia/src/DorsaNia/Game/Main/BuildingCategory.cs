/*
 * Holds one building type for one civilization: settings loaded from XML, its upgrade Kinds,
 * counters of placed buildings, and the checks behind the build cursor. CreateFromXMLDocument
 * creates new categories or merges into existing ones. Placement snaps the mouse position with
 * MapPostoTipPos into BX, BY, and NewBuild then checks that spot. For walls, NewWallSet first
 * fixes an anchor in WX, WY, and NewWallBuild moves BX, BY to each segment of an L-shaped line
 * before checking it. BX, BY, WX, WY and GetSpace are scratch state shared by these calls and
 * NewBuildDraw, so whichever call ran last decides what they hold. TStatusUpdate reapplies
 * recomputed kind stats to every building of the category that a civilization owns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Collision2D;
using umw;
using System.Xml;

namespace DorsaNia.Game.Main
{
    public class BuildingCategory
    {
        //建物の名前
        public string Name = string.Empty;
        public bool built;
        //通行させるか
        public byte pass;
        /// <summary>
        /// Index into Kinds of the current kind. Any negative value, including the initial -1,
        /// makes GetKind and BuildingManager.AddBuilding use Kinds[0].
        /// </summary>
        public int rank = -1;
        public string HotKeyName { get; private set; }
        public List<int> tblist = new List<int>();
        /// <summary>
        /// Half the footprint in pixels. The XML Size element sets both to Size*16, so the default
        /// Size of 2 matches the default 32.
        /// </summary>
        public int LengthX = 32;
        public int LengthY = 32;
        //設置済み建物群
        public List<Building> buildings = new List<Building>();
        //ペナルティーフレーム
        public int PenaltyFrame { get; set; }
        /// <summary>
        /// Loaded from XML. When a building of this category is destroyed and allcount drops to
        /// zero, BuildingManager raises PenaltyFrame to at least this value, and Update then counts
        /// it down.
        /// </summary>
        public int PenaltyFrameCountZero { get; private set; }
        public int Size = 2;
        /// <summary>
        /// count is the number of finished buildings, allcount is finished plus under construction,
        /// and making is under construction only. BuildingManager keeps all three in step with
        /// buildings.
        /// </summary>
        public int count;
        public int allcount;
        public byte making;
        //対空攻撃を行う
        public byte AttackZ;
        public int Button;
        public MakeValue mv = new MakeValue();
        public List<UnitCategory> ublist = new List<UnitCategory>();

        public List<string> Kindname = new List<string>();
        public List<BuildingKind> Kinds = new List<BuildingKind>();
        public List<string> unit = new List<string>();
        public string Tag = "";
        /// <summary>
        /// BX, BY is the snapped centre of the building being placed, and WX, WY is the snapped
        /// wall anchor. Both are pixel coordinates that the placement methods overwrite.
        /// </summary>
        public float BX;
        public float BY;
        public float WX;
        public float WY;
        //置けるスペースがあるかを判定する
        public bool GetSpace;
        public bool Station;
        /// <summary>
        /// Capped at 40 when loaded from XML.
        /// </summary>
        public byte StationCount;
        internal bool sukima;
        public string bulletname;
        public BulletCategory bullet;
        public BuildingType type;
        public string FireName = string.Empty;
        internal CommonResource.FirePattern Fire;
        public string ShadowTextureName = string.Empty;
        public Texture ShadowTexture;
        public int ShadowOffsetX;
        public int ShadowOffsetY;

        public BuildingCategory()
        {
            this.PenaltyFrame = 0;
            this.PenaltyFrameCountZero = 0;
        }
        public BuildingKind GetKind()
        {
            if (this.rank < 0)
            {
                return this.Kinds[0];
            }
            return this.Kinds[this.rank];
        }
        /// <summary>
        /// フレーム当たりの処理
        /// </summary>
        public void Update()
        {
            // Counts the penalty down by the game speed factor once per frame and stops at zero.
            PenaltyFrame -= GameSetting.WorkSpeed;
            PenaltyFrame = Math.Max(PenaltyFrame, 0);
        }
        /// <summary>
        /// 対象国の建物ステータスをアップデート
        /// </summary>
        /// <param name="c">国家</param>
        internal void TStatusUpdate(GameMain g, Civilization c)
        {
            //DEBUGのときは例外処理をしない
            if (Debugger.IsAttached) { ExecTStatusUpdate(g, c); return; }
            // Rethrows with the civilization and category names prepended. The original exception
            // survives only as text in the message, not as InnerException.
            try { ExecTStatusUpdate(g, c); }
            catch (Exception ex)
            {
                string message = string.Empty;

                message += "TStatusUpdateError\n";
                message += "BuildingCategory : " + c.Name + "." + Name + "\n";
                message += "error : " + ex.ToString();

                throw new Exception(message);
            }
        }
        /// <summary>
        /// The order of steps matters. First, the Support of finished buildings is taken out of the
        /// population cap. Next, each kind's bHP is set to its current HP before the kind
        /// recomputes. BuildingManager.Copy then uses the gap between the new HP and bHP to raise
        /// each building's HP. Support, which may have changed, is added back. Finally, bHP is
        /// refreshed so the next update measures from the new HP.
        /// </summary>
        private void ExecTStatusUpdate(GameMain g, Civilization c)
        {
            //建築済みの建物の人口を一旦戻す
            foreach (Building b in g.m_BuildingManager.Buildings)
            {
                if (c.pnum == b.pnum && b.Category == this && b.madepercent >= 100)
                {
                    c.PlusMaxPop(-b.Category.mv.Support);
                }
            }
            //ステータス更新
            foreach (BuildingKind k in this.Kinds)
            {
                k.bHP = (int)k.v.HP;
                k.TStatusUpdate(c);
            }
            foreach (Building b in g.m_BuildingManager.Buildings)
            {
                if (c.pnum == b.pnum && b.Category == this)
                {
                    // Copy also runs on buildings under construction; only the population change
                    // is limited to finished ones.
                    g.m_BuildingManager.Copy(b, b.Kind);
                    if (b.madepercent >= 100)
                    {
                        c.PlusMaxPop(b.Category.mv.Support);
                    }
                }
            }
            foreach (BuildingKind k in this.Kinds)
            {
                k.bHP = (int)k.v.HP;
            }
        }
        /// <summary>
        /// 建設時の判定
        /// </summary>
        /// <param name="x">マウスの位置</param>
        /// <param name="y">マウスの位置</param>
        /// <param name="mapsize">マップ大きさ</param>
        /// <param name="m">マップ情報</param>
        /// <param name="pnum">建物所持者番号</param>
        internal void NewBuild(float x, float y, int mapsize, Map m, int pnum, bool wall)
        {
            //建設位置をマップに表した場合の位置
            if (!wall) BuildingCategory.MapPostoTipPos(this, x, y, ref BX, ref BY, mapsize);
            //置ける
            GetSpace = true;
            //他の物体との判定
            CollisionObject[] g = null;
            int gn = 0;
            // Collects every collision object overlapping a rectangle of the full footprint size
            // at BX, BY. gn receives the number of valid entries in g.
            ScnGame.Collision2DManager.GetHitRectangle(BX, BY, (float)(LengthX * 2), (float)(LengthY * 2), ref GameObj.SiteAllMaskAttribute, ref g, ref gn);
            for (int i = 0; i < gn; i++)
            {
                //他の物体に対する判定
                if (g[i].UserData is Resource) { GetSpace = false; break; }
                //ユーザーごとの判定
                if (g[i].UserData is Building)
                {
                    Building b = (Building)g[i].UserData;
                    // A building on the builder's team, as SameTeam decides, always blocks. Any
                    // other building blocks only once its construction has begun, so a foundation
                    // at 0% does not block.
                    if (b.madepercent != 0 || Utls.SameTeam(pnum, b.pnum, b.main.Civilizations))
                    {
                        GetSpace = false; break;
                    }
                }
                if (g[i].UserData is Unit)
                {
                    // The builder's own units never block. Another player's unit blocks unless
                    // pass is non-zero and that unit is on the builder's team.
                    Unit u = (Unit)g[i].UserData;
                    //自ユニットは重ねて置くことが出来る
                    if (u.pnum != pnum) { if (this.pass == 0 || !Utls.SameTeam(pnum, u.pnum, u.main.Civilizations)) { GetSpace = false; break; } }
                }
            }
            //マップ情報の位置に配置
            int bx = 0, by = 0;
            if (GetSpace && m != null)
            {
                // Converts the footprint's top-left corner to tile indices. Any obstacle among the
                // Size×Size tiles fails placement at once.
                Utls.SetonMAP(ref bx, ref by, this.BX - LengthX, this.BY - LengthY, mapsize);
                for (int x2 = 0; x2 < this.Size; x2++)
                {
                    for (int y2 = 0; y2 < this.Size; y2++)
                    {
                        if (m[bx + x2, by + y2].HasObstacle) { GetSpace = false; return; }
                    }
                }
            }
            // Walls placed by a computer player (ComBase) skip the outpost and enemy-home checks
            // below.
            if (wall && m.g.user[pnum] is DorsaNia.Game.User.ComBase) return;
            if (GetSpace && m != null)
            {
                // Every footprint tile must carry the outpost flag of at least one civilization on
                // the builder's team, or placement fails.
                Utls.SetonMAP(ref bx, ref by, this.BX - LengthX, this.BY - LengthY, mapsize);
                for (int x2 = 0; x2 < this.Size; x2++)
                {
                    for (int y2 = 0; y2 < this.Size; y2++)
                    {
                        bool outpost = false;
                        for (int i = 0; i < m.g.Civilizations.Length; i++)
                        {
                            if (Utls.SameTeam(i, pnum, m.g.Civilizations) && m[bx + x2, by + y2].outpost[i]) { outpost = true; break; }
                        }
                        if (!outpost)
                        {
                            GetSpace = false; return;
                        }
                    }
                }
            }
            //相手の家の近くには建てられない
            if (GetSpace && m != null)
            {
                // 32 * 20 is 640 pixels. Building within that distance of a living FirstHomeCenter
                // of a non-team civilization fails, and the builder's isInEnemysHome is set; this
                // method never clears it.
                for (int i = 0; i < m.g.Civilizations.Length; i++)
                {
                    Civilization c = m.g.Civilizations[i];
                    if (c.FirstHomeCenter != null && c.FirstHomeCenter.Alives())
                    {
                        if (!Utls.SameTeam(pnum, c.pnum, m.g.Civilizations) && Vector2D.Distance(new Vector2D(BX, BY), new Vector2D(c.FirstHomeCenter.PositionX, c.FirstHomeCenter.PositionY)) < 32 * 20)
                        {
                            GetSpace = false;
                            m.g.Civilizations[pnum].isInEnemysHome = true;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves BX, BY to wall segment number on a path from the anchor WX, WY toward the cursor,
        /// then checks that spot with NewBuild. The path is diagonal when both offsets are equal;
        /// otherwise it runs along the longer axis first, then the shorter. When draw is set, the
        /// caller must already have put the cursor position in BX, BY. Example: anchor (0,0),
        /// cursor (96,64): segment 2 is (64,0), segment 4 is (96,32), segment 5 is (96,64).
        /// </summary>
        internal bool NewWallBuild(float x, float y, int mapsize, Map m, int pnum, int number, bool draw)
        {
            if (!draw) { BuildingCategory.MapPostoTipPos(this, x, y, ref BX, ref BY, mapsize); }
            float bmx = BX - WX;
            float bmy = BY - WY;
            int xa = (int)Math.Abs(BX - WX);
            int ya = (int)Math.Abs(BY - WY);
            int xora;
            if (ya > xa) { xora = ya; }
            else { xora = xa; }
            // Converts the segment index to pixels, one 32-pixel tile per segment.
            number *= 32;
            BX = WX;
            BY = WY;
            // Diagonal case: both axes advance by the same distance toward the cursor.
            if (ya == xa)
            {
                if (bmx >= 0) { BX = WX + number; }
                else { BX = WX - number; }
                if (bmy >= 0) { BY = WY + number; }
                else { BY = WY - number; }
            }
            else if (number <= xora)
            {
                if (xora == xa)
                {
                    if (bmx >= 0) { BX = WX + number; }
                    else { BX = WX - number; }
                }
                else
                {
                    if (bmy >= 0) { BY = WY + number; }
                    else { BY = WY - number; }
                }
            }
            else
            {
                // Past the end of the longer axis, that axis stays at its full offset and the
                // remainder, number - xora, goes along the shorter axis.
                if (xora == xa)
                {
                    if (bmx >= 0) { BX = WX + xora; if (bmy >= 0) { BY = WY + (number - xora); } else { BY = WY - (number - xora); } }
                    else { BX = WX - xora; if (bmy >= 0) { BY = WY + (number - xora); } else { BY = WY - (number - xora); } }
                }
                else
                {
                    if (bmy >= 0) { BY = WY + xora; if (bmx >= 0) { BX = WX + (number - xora); } else { BX = WX - (number - xora); } }
                    else { BY = WY - xora; if (bmx >= 0) { BX = WX + (number - xora); } else { BX = WX - (number - xora); } }
                }
            }
            NewBuild(x, y, mapsize, m, pnum, true);
            return GetSpace;
        }
        /// <summary>
        /// Counts segments from anchor to cursor inclusive, matching NewWallBuild's path. A
        /// diagonal has one per tile of either offset; otherwise both offsets are added. Anchor
        /// (0,0) to (96,64) gives 1 + 160/32 = 6.
        /// </summary>
        internal int NewWallCount()
        {
            if (Math.Abs(BX - WX) == Math.Abs(BY - WY)) { return 1 + (int)(Math.Abs(BX - WX) / 32); }
            return 1 + ((int)Math.Abs(BX - WX) + (int)Math.Abs(BY - WY)) / 32;
        }
        public void NewWallSet(float x, float y, int mapsize, Civilization c)
        {
            // Snaps the click into the wall anchor. Setting c.wall switches NewBuildDraw into
            // multi-segment drawing.
            BuildingCategory.MapPostoTipPos(this, x, y, ref WX, ref WY, mapsize);
            c.wall = true;
        }
        /// <summary>
        /// Even sizes snap to the nearest multiple of 32, a tile corner, because the footprint
        /// covers whole tiles on each side. Odd sizes snap to the centre of the tile containing the
        /// point. Example: x = 70 gives 64 for Size 2 and 80 for Size 1 or 3; x = 90 gives 96 for
        /// Size 2.
        /// </summary>
        public static void MapPostoTipPos(BuildingCategory b, float x, float y, ref float BX, ref float BY, int mapsize)
        {
            float i = 0;
            //マップをなめらかにする為の処理
            if (b.Size % 2 == 0)
            {
                if ((i = x % 32) < 16)
                {
                    BX = x - i;
                }
                else
                {
                    BX = x + (32 - i);
                }
                if ((i = y % 32) < 16)
                {
                    BY = y - i;
                }
                else
                {
                    BY = y + (32 - i);
                }
            }
            else
            {
                if ((i = x % 32) < 16)
                {
                    BX = x + 16 - i;
                }
                else
                {
                    BX = x - i + 16;
                }
                if ((i = y % 32) < 16)
                {
                    BY = y + 16 - i;
                }
                else
                {
                    BY = y - i + 16;
                }
            }
            // Clamps the centre so the footprint stays inside 0..32*mapsize pixels on each axis.
            if (BX - b.LengthX < 0) { BX = b.LengthX; }
            if (BY - b.LengthY < 0) { BY = b.LengthY; }
            if (BX + b.LengthX > 32 * mapsize) { BX = 32 * mapsize - b.LengthX; }
            if (BY + b.LengthY > 32 * mapsize) { BY = 32 * mapsize - b.LengthY; }
        }
        #region Specified Member(gui only)
        /// <summary>
        /// Draws the placement ghost at the screen position of BX, BY minus x, y. With a wall
        /// anchor set, it restores the saved cursor position before each segment so NewWallBuild
        /// can compute that segment from it; afterwards BX, BY hold the last segment. When GetSpace
        /// is false, the ghost is drawn only when time % 3 is 0 or 1, so it drops out every third
        /// frame.
        /// </summary>
        internal void NewBuildDraw(int x, int y, int time, int pnum, GameMain g)
        {
            int wallnum = 1;
            float bx = this.BX;
            float by = this.BY;
            if (this.type == BuildingType.Wall && g.Civilizations[pnum].wall) { wallnum = NewWallCount(); }
            for (int i = 0; i < wallnum; i++)
            {
                if (this.type == BuildingType.Wall && g.Civilizations[pnum].wall)
                {
                    this.BX = bx;
                    this.BY = by;
                    //マップ状態更新
                    NewWallBuild(x, y, g.map.MapSize, g.map, pnum, i, true);
                }
                if (GetSpace || time % 3 <= 1)
                {
                    int draww, drawy;
                    Utls.MapPostoScreenPos(out draww, out drawy, this.BX, this.BY);
                    int forward = Utls.GetFieldDrawingPriority(g, g.DrawnUserNumber, this.BX, this.BY);
                    GetKind().Draw(draww - x, drawy - y, 0, 0, 0, g.G.SceneField, forward);
                }
            }
        }
        #endregion
        /// <summary>
        /// XmlDocumentより建物カテゴリのDictionaryを返す
        /// </summary>
        /// <param name="doc">規定を遵守したドキュメント</param>
        /// <returns></returns>
        public static Dictionary<string, BuildingCategory> CreateFromXMLDocument(XmlDocument doc, Dictionary<string, BuildingCategory> categories = null)
        {
            // A passed dictionary is filled in place and returned. A null doc returns it
            // unchanged.
            if (categories == null) categories = new Dictionary<string, BuildingCategory>();
            if (doc == null) { return categories; }
            XmlElement root = doc.DocumentElement;
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                XmlNode category = root.ChildNodes[i];
                // Any root child that is not a Category makes the method return null. Categories
                // processed before it remain in a passed dictionary.
                if (category.LocalName != "Category") { return null; }
                string name = category.GetText("Name");
                BuildingCategory bCategory = null;
                // Redefining an existing name merges into it. The Building and Maker lists are
                // replaced only when the new entry has some. Shadow, penalty and fire settings are
                // read only when a category is first created.
                if (categories.ContainsKey(name))
                {
                    bCategory = categories[name];
                    if (category.GetElements("Building").Length > 0) { bCategory.Kindname.Clear(); }
                    if (category.GetElements("Maker").Length > 0) { bCategory.unit.Clear(); }
                }
                else
                {
                    bCategory = new BuildingCategory();

                    bCategory.HotKeyName = string.Empty;
                    //建物の影描画
                    bCategory.ShadowTextureName = category.GetText("ShadowTextureName");
                    bCategory.ShadowOffsetX = category.GetTextAsInt("ShadowOffsetX");
                    bCategory.ShadowOffsetY = category.GetTextAsInt("ShadowOffsetY");
                    if (bCategory.ShadowTextureName != string.Empty)
                    {
                        bCategory.ShadowTexture = CommonResource.GetTexture(bCategory.ShadowTextureName);
                    }
                    bCategory.PenaltyFrameCountZero = category.GetTextAsInt("PenaltyFrameCountZero");
                    //壊れた際の追加エフェクト
                    bCategory.FireName = category.GetText("FireName");
                    if (bCategory.FireName != string.Empty)
                    {
                        bCategory.Fire = CommonResource.GetFire(bCategory.FireName);
                    }
                }
                for (int j = 0; j < category.ChildNodes.Count; j++)
                {
                    XmlNode ele = category.ChildNodes[j];
                    // Each child element must hold exactly one node, its text; otherwise the whole
                    // load returns null.
                    if (ele.ChildNodes.Count != 1) { return null; }
                    string n = ele.LocalName;
                    string v = ele.ChildNodes.Item(0).Value;
                    if (n == "Name") { bCategory.Name = v; bCategory.mv.Name = v; }
                    else if (n == "HotKeyName") { bCategory.HotKeyName = v; }
                    else if (n == "Button") { bCategory.Button = int.Parse(v); }
                    else if (n == "Building") { bCategory.Kindname.Add(v); }
                    else if (n == "Maker") { bCategory.unit.Add(v); }
                    else if (n == "Bullet") { bCategory.bulletname = v; }
                    else if (n == "AttackZ") { bCategory.AttackZ = byte.Parse(v); }
                    else if (n == "Tag") { bCategory.Tag = v; }
                    else if (n == "Type") { bCategory.type = (BuildingType)(byte.Parse(v)); }
                    else if (n == "Size") { bCategory.Size = int.Parse(v); bCategory.LengthX = (int)((int.Parse(v) * 32f) / 2f); bCategory.LengthY = (int)((int.Parse(v) * 32f) / 2f); }
                    else if (n == "Station")
                    {
                        if (int.Parse(v) == 0) { bCategory.Station = false; }
                        else { bCategory.Station = true; }
                    }
                    else if (n == "Sukima")
                    {
                        if (int.Parse(v) == 0) { bCategory.sukima = false; }
                        else { bCategory.sukima = true; }
                    }
                    else if (n == "StationCount") { bCategory.StationCount = byte.Parse(v); if (bCategory.StationCount > 40) { bCategory.StationCount = 40; } }
                    else if (n == "Support") { bCategory.mv.Support = int.Parse(v); }
                    else if (n == "Pass") { bCategory.pass = byte.Parse(v); }
                    else if (n == "MadeTime") { var madetime = ele.GetTextAsFloat(); bCategory.mv.SetMakingTime(madetime); }
                    else { for (int k = 0; k < 4; k++) { if (n == "Cost" + k) { bCategory.mv.Cost[k] = int.Parse(v); } } }
                }
                // Keyed by the parsed Name. A merged category is already present and is not added
                // again.
                if (!categories.ContainsKey(bCategory.Name)) categories.Add(bCategory.Name, bCategory);
            }
            return categories;
        }
    }
}
