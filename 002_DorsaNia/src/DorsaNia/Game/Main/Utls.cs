/*
 * Static helpers for the game logic; the only state they keep is four scale factors. Points move
 * between screen pixels, map coordinates (one tile spans 32 units), tile indices and minimap
 * pixels through the paired transforms here, and the tile and bounds helpers work on those map
 * coordinates. Team and sight checks read the Civilization array and the map's per-tile visibility
 * data. The cost, damage and area-attack helpers change resource arrays and object HP in place.
 * The placement searches around buildings combine map bounds, tile obstacles and circle queries on
 * ScnGame.Collision2DManager.
 */
using System;
using System.Windows.Forms;
using Collision2D;
namespace DorsaNia.Game.Main
{
    internal class Utls
    {
        /// <summary>
        /// Factors for the screen-to-map transform. They invert the map-to-screen pair below only
        /// while each one equals 1/(2·partner), as 0.5 = 1/(2·1) and 1 = 1/(2·0.5) do, so changing
        /// one pair means changing the other.
        /// </summary>
        internal static float MapTipInMapdividedSizeX = 0.5f;
        internal static float MapTipInMapdividedSizeY = 1f;
        /// <summary>
        /// Factors for the map-to-screen transform: screen x is the difference of the map axes, and
        /// screen y is half their negated sum.
        /// </summary>
        internal static float MapTipHalfSizeXdividedInMap = 1;
        internal static float MapTipHalfSizeYdividedInMap = 0.5f;


        /// <summary>
        /// Inverse of MapPostoScreenPos up to rounding. Screen (100, 20) gives mx = 50 - 20 = 30
        /// and my = -50 - 20 = -70. Mapping (30, -70) back gives sx = 30 + 70 = 100 and sy = (-30 +
        /// 70) × 0.5 = 20.
        /// </summary>
        static public void ScreenPostoMapPos(int sx, int sy, out float mx, out float my)
        {
            mx = sx * MapTipInMapdividedSizeX - sy * MapTipInMapdividedSizeY;
            my = -sx * MapTipInMapdividedSizeX - sy * MapTipInMapdividedSizeY;
        }
        static public void MapPostoScreenPos(out int sx, out int sy, float mx, float my)
        {
            // Banker's rounding sends an exact .5 to the even neighbour, so 2.5 becomes 2 and 3.5
            // becomes 4.
            sx = (int)(Math.Round((mx - my) * MapTipHalfSizeXdividedInMap, MidpointRounding.ToEven));
            sy = (int)(Math.Round((-mx - my) * MapTipHalfSizeYdividedInMap, MidpointRounding.ToEven));
        }
        /// <summary>
        /// Same transform without rounding. The int cast truncates toward zero, so 2.9 becomes 2
        /// and -2.9 becomes -2, which is precise enough for the coarse on-screen test below.
        /// </summary>
        static public void MapPostoScreenPosRough(ref int sx, ref int sy, float mx, float my)
        {
            sx = (int)((mx - my) * MapTipHalfSizeXdividedInMap);
            sy = (int)((-mx - my) * MapTipHalfSizeYdividedInMap);
        }
        /// <summary>
        /// マップ番号をタイルの中心座標に変換する
        /// </summary>
        /// <param name="mx"></param>
        /// <param name="my"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        static public void MapTipNumbertoTipCenterPosition(int mx, int my, ref float cx, ref float cy)
        {
            // Tiles are 32 units wide, so tile index n maps to its centre at n × 32 + 16; tile 0
            // gives 16 and tile 2 gives 80.
            cx = (mx + 1) * 32.0f - 16.0f;
            cy = (my + 1) * 32.0f - 16.0f;
        }
        static public void MapPostoMiniMapPos(ref int sx, ref int sy, float mx, float my, float cx, float cy)
        {
            sx = (int)(Math.Round((mx - my) * cx, MidpointRounding.ToEven));
            sy = (int)(Math.Round((-mx - my) * cy, MidpointRounding.ToEven));
        }
        /// <summary>
        /// Same shape as ScreenPostoMapPos. It undoes MapPostoMiniMapPos only when the cx and cy
        /// passed here are 1/(2·cx) and 1/(2·cy) of the ones passed there.
        /// </summary>
        static public void MiniMapPostoMapPos(int sx, int sy, ref float mx, ref float my, float cx, float cy)
        {
            mx = sx * cx - sy * cy;
            my = -sx * cx - sy * cy;
        }
        /// <summary>
        /// Tests a map point against a 1000 × 800 pixel window that starts 100 pixels above and
        /// left of the user's XinAllScreen and YinAllScreen values; points exactly on an edge count
        /// as outside.
        /// </summary>
        static public bool IsPointInPlayerScreenRough(float x, float y, GameMain gameMain, int userNumber)
        {
            int sx = 0;    //< スクリーン座標x
            int sy = 0;    //< スクリーン座標y
            MapPostoScreenPosRough(ref sx, ref sy, x, y);
            int left = gameMain.XinAllScreen[userNumber] - 100;
            int top = gameMain.YinAllScreen[userNumber] - 100;
            int right = left + 1000;
            int bottom = top + 800;
            if (left < sx && sx < right && top < sy && sy < bottom)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 建物描画優先度の計算（ワールド座標用）
        /// </summary>
        /// <returns></returns>
        static public int GetFieldDrawingPriority(GameMain main, int userNumber, float fieldPosX, float fieldPosY)
        {
            // Objects further along x + y, measured from the drawn user's XYinAllMap value, get a
            // lower number. A difference of 80 gives 262 - 10 = 252, and the int cast truncates
            // toward zero.
            return 240 - (int)((fieldPosX + fieldPosY - main.XYinAllMap[main.DrawnUserNumber]) / 8) + 22;
        }
        //ラジアンを3ビットのcharにして返す
        static public byte GetDir(float x, float y)
        {
            // Math.Atan2 gives an angle in [-π, π]. Adding 2π below moves it into [-5π/8, 11π/8),
            // so each of the eight 45° sectors becomes one unbroken interval.
            double shaft = Math.Atan2(y, x);

            if (shaft < -Math.PI * 5 / 8) shaft += Math.PI * 2;

            // Sector n covers [(9 - 2n)π/8, (11 - 2n)π/8], so n grows as the angle falls. (1, 0)
            // at angle 0 gives 5, (0, 1) at π/2 gives 3, and (-1, 0) at π gives 1. On a shared
            // boundary the smaller n wins.
            for (byte n = 0; n < 8; n++)
            {
                if (shaft >= Math.PI / 8 * (9 - 2 * n) && shaft <= Math.PI / 8 * (11 - 2 * n))
                {
                    return n;
                }
            }
            // Fallback when no sector matched.
            return 7;
        }
        /// <summary>
        /// Converts a map-space angle to the matching screen angle by projecting a 100-unit vector
        /// through MapPostoScreenPos. The screen vector is then tens of pixels long, so rounding it
        /// to whole pixels moves the angle only slightly.
        /// </summary>
        static public float GetRadian(float rot)
        {
            int sx2, sy2;
            float mx2 = 100 * (float)Math.Cos(rot);
            float my2 = 100 * (float)Math.Sin(rot);
            MapPostoScreenPos(out sx2, out sy2, mx2, my2);
            return (float)Math.Atan2(sy2, sx2);
        }
        /// <summary>
        /// ラジアンを2ビットのcharにして返す
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        static public byte GetDir4(float x, float y)
        {
            double shaft = Math.Atan2(y, x);
            // The angle now lies in [0, 2π).
            if (shaft < 0) shaft += Math.PI * 2;

            // Sector n is centred on nπ/2 with half-width π/4. n = 4 covers the wrap past 7π/4,
            // and % 4 folds it onto 0. So (1, 0) gives 0, (0, 1) gives 1, (-1, 0) gives 2 and (0,
            // -1) gives 3.
            for (byte n = 0; n < 5; n++)
            {
                if (shaft >= Math.PI / 4 * (2 * n - 1) && shaft <= Math.PI / 4 * (2 * n + 1))
                {
                    return (byte)(n % 4);
                }
            }
            return 0;
        }
        /// <summary>
        /// A player is always on its own team. p1 indexes c unchecked, so it must be a valid player
        /// number; only p2 may be negative.
        /// </summary>
        static public bool SameTeam(int p1, int p2, Civilization[] c)
        {
            if (p1 == p2) return true;
            //野生人に対する処理
            if (p2 < 0) return false;
            if (c[p1].team == c[p2].team) return true;
            return false;
        }
        /// <summary>
        /// Decides whether player p1 sees what p2 sees. SightLV 1 shares sight only inside the
        /// team, 0 shares it with nobody else, and any other value shares it with every player. As
        /// in SameTeam, only p2 may be negative.
        /// </summary>
        static public bool SeeTeam(int p1, int p2, Civilization[] c)
        {
            if (p1 == p2) return true;
            //野生人に対する処理
            if (p2 < 0) return false;
            if (c[p1].SightLV == 1)
            {
                if (c[p1].team == c[p2].team) return true;
                else return false;
            }
            else if (c[p1].SightLV == 0) return false;
            return true;
        }
        /// <summary>
        /// Checks the first four resource counts against the costs rounded half to even, so a cost
        /// of 2.5 needs 2 and 3.5 needs 4. PayCost subtracts exactly these rounded amounts, so
        /// after a true result none of the four counts goes negative.
        /// </summary>
        static public bool isCostEnough(int[] r, float[] c)
        {
            for (int k = 0; k < 4; k++)
                if (r[k] < (int)Math.Round(c[k], MidpointRounding.ToEven))
                    return false;
            return true;
        }
        static public void PayCost(int[] r, float[] c)
        {
            for (int k = 0; k < 4; k++)
                r[k] -= (int)Math.Round(c[k], MidpointRounding.ToEven);
        }
        /// <summary>
        /// Refunds (100 - percent)% of each cost. With percent 25 and a cost of 150, 150 × 75 / 100
        /// = 112.5 rounds to even, giving back 112.
        /// </summary>
        static public void ReturnCost(int[] r, float[] c, float percent)
        {
            for (int k = 0; k < 4; k++)
                r[k] += (int)Math.Round(c[k] * (100.0f - percent) / 100.0f, MidpointRounding.ToEven);
        }
        /// <summary>
        /// Squared distance with no square root, so callers compare it with squared radii; (0, 0)
        /// and (3, 4) give 25.
        /// </summary>
        static public float Getr(float x1, float y1, float x2, float y2)
        {
            float r = (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
            return r;
        }
        /// <summary>
        /// Removes u from every civilization's 40-slot selection and clears any TargetObj pointing
        /// at it. Each selection is expected to be packed at the front, with SUnitCount live
        /// entries.
        /// </summary>
        static public void RemovefromSelect(Civilization[] c, Unit u)
        {
            for (int i = 0; i < c.Length; i++)
            {
                for (int j = 0; j < 40; j++)
                {
                    if (u == c[i].SUnit[j])
                    {
                        c[i].SUnit[j] = null;
                        c[i].SUnitCount--;
                        // Shifts each later non-null slot down by one. For [A, B, C] with B
                        // removed, the count becomes 2 and slot 1 takes C. Slot 2 keeps C because
                        // slot 3 is null, and the line after the loop clears slot 2, leaving [A,
                        // C].
                        for (int j2 = j; j2 < 39; j2++)
                        {
                            if (c[i].SUnit[j2 + 1] != null)
                            {
                                c[i].SUnit[j2] = c[i].SUnit[j2 + 1];
                            }
                        }
                        c[i].SUnit[c[i].SUnitCount] = null;
                    }
                }
                if (c[i].TargetObj == u) c[i].TargetObj = null;
            }
            // If the owner's selection is now empty, SelectAction is reset to -1.
            if (u.pnum >= 0 && u.pnum < 40)
            if (c[u.pnum].SUnitCount == 0) c[u.pnum].SelectAction = -1;
        }
        /// <summary>
        /// Rotates the point about the origin by angle degrees, counterclockwise when y points up;
        /// 90 turns (1, 0) into about (0, 1).
        /// </summary>
        static public void Rotate(ref float x, ref float y, float angle)
        {
            float xx = x;
            float yy = y;
            float cos = (float)Math.Cos(2 * Math.PI * angle / 360.0);
            float sin = (float)Math.Sin(2 * Math.PI * angle / 360.0);
            x = xx * cos - yy * sin;
            y = xx * sin + yy * cos;
        }
        /// <summary>
        /// 乱数かな
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="t"></param>
        /// <param name="seed"></param>
        /// <returns></returns>
        static public int Random(int min, int max, int t, int seed)
        {
            // Stateless: the result depends only on t modulo 50 and on seed, so equal inputs
            // always give equal values. A seed of 0 skips the mixing and returns the midpoint, so
            // (0, 10) gives 5.
            if (seed == 0) return (min + max) / 2;
            // With t = 0 and seed 1: i = 738, squared is 544644, and mod 10000 leaves 4644. 0.187
            // × 4644 ≈ 868.43, and its fractional part 0.43 scales the span 0..10 to 4. The
            // fraction lies in [0, 1), so for max > min the result never reaches max.
            float i = (t % 50) * seed + 738;
            i *= i;
            i %= 10000.0f;
            int j = (int)((max - min) * (0.187f * i - Math.Floor(0.187f * i)));
            return j + min;
        }
        static public bool outMap(float x, float y, int mapsize)
        {
            // A point counts as inside only between the centre of the first tile, 16, and the
            // centre of the last, (mapsize - 0.5) × 32. For mapsize 64 that is 16 to 2032
            // inclusive.
            if (x < 16) return true;
            if (y < 16) return true;
            if (x > (mapsize - 0.5f) * 32) return true;
            if (y > (mapsize - 0.5f) * 32) return true;
            return false;
        }
        static public bool outTile(int x, int y, int mapsize)
        {
            if (x < 0) return true;
            if (y < 0) return true;
            if (x >= mapsize) return true;
            if (y >= mapsize) return true;
            return false;
        }
        /// <summary>
        /// ダメージの計算
        /// </summary>
        static public float DamageCal(float ATK, float DEF, Bonus bo, string tag, string hotkeyname)
        {
            float D = 0;
            float TDamage = 0;

            // A non-positive attack deals nothing, before any bonus is looked at.
            if (ATK <= 0) return 0;

            //ダメージバランス計算
            for (int i = 0; i < bo.name.Count; i++)
                if (bo.name[i] == tag || bo.name[i] == hotkeyname)
                {
                    // An entry counts once even when its name equals both tag and hotkeyname, and
                    // the amounts of all matching entries add up.
                    TDamage += bo.damage[i];
                }

            // DEF acts as the fraction taken off. ATK 10, DEF 0.2 and a bonus of 0.5 give 10 × 0.8
            // × 1.5 = 12.
            D = ATK * (1 - DEF) * (1 + TDamage);

            // Any hit on a target whose DEF is below 1 deals at least 1, even when negative
            // bonuses pushed D below zero. With DEF at 1 or above this is skipped, and the next
            // line turns any negative result into 0.
            if (D < 1 && 1 - DEF > 0) D = 1;
            if (D < 0) D = 0;
            return D;
        }
        static public void ApplyDamage(WorkObj target, int attacking_player_number, float ATK, float DEF, Bonus bo, string tag, string hotkeyname)
        {
            // Calling this on an object whose Alives() is false throws.
            if (!target.Alives())
            {
                throw new Exception("ApplyDamage to DeadObject.");
            }
            if (target.HP <= 0) return; // すでにやられ済みのユニットは何もしない。

            target.HP -= DamageCal(ATK, DEF, bo, tag, hotkeyname);

            // The hit that takes HP to zero or below clamps it to 0 and records the attacker.
            // Later calls return early above, so KilledFrom keeps the first killer.
            if (target.HP <= 0)
            {
                target.HP = 0;
                target.KilledFrom = attacking_player_number;
            }
        }
        /// <summary>
        /// unitの周辺の敵を攻撃するメゾット
        /// </summary>
        /// <param name="u">攻撃ユニット</param>
        /// <param name="tx">攻撃中心x</param>
        /// <param name="ty">攻撃中心y</param>
        /// <param name="wo">元々のターゲット</param>
        static public void AreaAttack(Unit u, float tx, float ty, WorkObj wo, Civilization[] c)
        {
            int hitCount = 0;
            CollisionObject[] hitObjects = null;

            // Collects the collision objects within the unit kind's AreaRadius of (tx, ty) under
            // the attack mask; the manager fills hitObjects and hitCount.
            ScnGame.Collision2DManager.GetHitCircle(tx, ty, u.Kind.v.AreaRadius, ref GameObj.AttackMaskAttribute, ref hitObjects, ref hitCount);
            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    if (hitObjects[i].UserData is WorkObj)
                    {
                        WorkObj g = (WorkObj)hitObjects[i].UserData;
                        // The attacker itself, the original target wo and objects no longer alive
                        // are skipped, so wo takes no splash damage here.
                        if (g != u && g != wo && g.Alives())
                        {
                            if (!SameTeam(u.pnum, g.pnum, c))
                            {
                                if (g is Building)
                                {
                                    // Splash damage is the attacker's ATK scaled by AreaDamage,
                                    // using the victim's own DEF and the attacker's bonus table
                                    // keyed by the victim's category. The cover event runs only
                                    // for victims owned by a player, so victims with a negative
                                    // pnum only lose HP.
                                    ApplyDamage(g, u.pnum, u.ATK * u.Kind.v.AreaDamage, g.DEF, u.Kind.v.bonus, ((Building)g).Category.Tag, ((Building)g).Category.HotKeyName);
                                    if (g.pnum >= 0) Event.BuildingCover((Building)g, u, c[g.pnum]);
                                }
                                if (g is Unit)
                                {
                                    ApplyDamage(g, u.pnum, u.ATK * u.Kind.v.AreaDamage, g.DEF, u.Kind.v.bonus, ((Unit)g).Category.Tag, ((Unit)g).Category.HotKeyName);
                                    if (g.pnum >= 0) Event.Cover((Unit)g, u, c[g.pnum]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches outward from building b for a free spot where a unit of this radius can stand,
        /// trying up to 10 rings of perimeter slots, each ring 32 units further out. On success it
        /// returns true with the spot in x and y. On failure it returns false, and x and y keep the
        /// last candidate tried.
        /// </summary>
        static public bool GetUnitGetOutPosition(Building b, ref float x, ref float y, float radius, int space, Map map, int mapsize, Collision2D.Team team = Collision2D.Team.TeamExclusive)
        {
            Collision2D.ObjectAttribute atr = new Collision2D.ObjectAttribute(Collision2D.Mask.Terrain);
            atr.Team = team;
            atr.TeamMask = Collision2D.Team.TeamExclusive;
            for (int l = 0; l < 10; l++)
            {
                float lx = b.LengthX + 32 * l;
                float ly = b.LengthY + 32 * l;
                // Slots are spaced one unit diameter plus 2 apart, and r2 offsets each slot centre
                // by half of that spacing.
                float r = (radius + 1) * 2;
                float r2 = r / 2;
                // The perimeter has four sides of sum = 2 × Size + 1 slots each, so sum4 = 4 ×
                // sum; Size 1 gives 3 slots per side and 12 in all.
                int sum4 = 4 + b.Category.Size * 8;
                int sum = 1 + b.Category.Size * 2;
                int n = 0;
                for (int j = 0; j < sum4; j++)
                {
                    // Slots are tried alternately on each side of the start slot space, wrapping
                    // around the perimeter. For Size 1 and space 5 the order is 5, 6, 4, 7, 3, 8,
                    // 2, and so on.
                    if (j % 2 == 1)
                        n = space + (j + 1) / 2;
                    else
                        n = space - (j + 1) / 2;
                    if (n >= sum4) n -= sum4;
                    if (n < 0) n += sum4;
                    // The four ranges of n are the four sides, walked in one direction around the
                    // building. First x is fixed left of the building with y rising, then y is
                    // fixed past its far y edge with x rising. Next x is fixed past its far x edge
                    // with y falling, and last y is fixed before its near y edge with x falling.
                    if (n >= 0 && n < sum)
                    {
                        x = b.PositionX - lx - r2;
                        y = b.PositionY - r2 - (b.Category.Size - n) * r;
                    }
                    else if (n >= sum && n < sum * 2)
                    {
                        x = b.PositionX - r2 - (b.Category.Size - n + sum) * r;
                        y = b.PositionY + ly + r2;
                    }
                    else if (n >= sum * 2 && n < sum * 3)
                    {
                        x = b.PositionX + lx + r2;
                        y = b.PositionY + r2 + (b.Category.Size - n + sum * 2) * r;
                    }
                    else if (n >= sum * 3 && n < sum * 4)
                    {
                        x = b.PositionX + r2 + (b.Category.Size - n + sum * 3) * r;
                        y = b.PositionY - ly - r2;
                    }
                    int mx = 0, my = 0;
                    // SetonMAP clamps to valid tile indices, so the obstacle lookup stays in range
                    // even for a candidate outside the map; outMap rejects such candidates first.
                    SetonMAP(ref mx, ref my, x, y, mapsize);
                    //配置できる場所か判定
                    if (!outMap(x, y, mapsize) && !map[mx, my].HasObstacle)
                        if (!ScnGame.Collision2DManager.IsHitCircle(x, y, radius, ref atr))
                            return true;
                    //ここまで
                }//end for(int j = 0; j < sum4; j++)
            }//end for(int l = 0; l < 10; l++)
            return false;
        }
        /// <summary>
        /// Returns the first point that clears every collision mask and lies in the map, on a (2 ×
        /// Size) × (2 × Size) grid centred on the building. The grid spacing is (radius + 1) × 2,
        /// with offsets running from -Size × r1 + r2 to Size × r1 - r2. On failure x and y keep the
        /// last point tried, and a Size of 0 tries nothing and leaves them unchanged.
        /// </summary>
        static public bool GetExpelled(Building b, ref float x, ref float y, float radius, int mapsize)
        {
            float r1 = (radius + 1) * 2;
            float r2 = r1 / 2;
            int sum = b.Category.Size * 2;
            for (int l = 0; l < sum; l++)
            {
                for (int i = 0; i < sum; i++)
                {
                    x = b.PositionX + r2 - (b.Category.Size - l) * r1;
                    y = b.PositionY + r2 - (b.Category.Size - i) * r1;
                    if (!ScnGame.Collision2DManager.IsHitCircle(x, y, radius, ref GameObj.AllMaskAttribute))
                        if (!outMap(x, y, mapsize))
                            return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Stores in b.UnitSpace the perimeter slot whose centre is nearest (tx, ty). The slots are
        /// those of GetUnitGetOutPosition's innermost ring, with the same numbering.
        /// </summary>
        static public void GetUnitSpaceNum(Building b, float tx, float ty, float radius)
        {
            float r1 = (radius + 1) * 2;
            float r2 = r1 / 2;
            int sum4 = 4 + b.Category.Size * 8;
            int sum = 1 + b.Category.Size * 2;
            int spacenum = 0;
            float tx2 = 0.0f, ty2 = 0.0f, r3 = 0.0f, r4 = 0.0f;
            for (int j = 0; j < sum4; j++)
            {
                if (j >= 0 && j < sum)
                {
                    tx2 = b.PositionX - b.LengthX - r2;
                    ty2 = b.PositionY - r2 - (b.Category.Size - j) * r1;
                }
                else if (j >= sum && j < sum * 2)
                {
                    tx2 = b.PositionX - r2 - (b.Category.Size - j + sum) * r1;
                    ty2 = b.PositionY + b.LengthY + r2;
                }
                else if (j >= sum * 2 && j < sum * 3)
                {
                    tx2 = b.PositionX + b.LengthX + r2;
                    ty2 = b.PositionY + r2 + (b.Category.Size - j + sum * 2) * r1;
                }
                else if (j >= sum * 3 && j < sum * 4)
                {
                    tx2 = b.PositionX + r2 + (b.Category.Size - j + sum * 3) * r1;
                    ty2 = b.PositionY - b.LengthY - r2;
                }
                r3 = Getr(tx2, ty2, tx, ty);
                // An r4 of 0 marks that no slot has been measured yet; the strict comparison keeps
                // the earlier slot on a tie.
                if (r4 == 0 || r3 < r4)
                {
                    r4 = r3;
                    spacenum = j;
                }
            }
            b.UnitSpace = (byte)spacenum;
        }
        /// <summary>
        /// Converts map coordinates to tile indices by truncation and clamps each to [0, max - 1];
        /// with max 64, 100 gives 3 and 5000 gives 63.
        /// </summary>
        static public void SetonMAP(ref int x, ref int y, float fx, float fy, int max)
        {
            x = (int)(fx / 32.0f);
            y = (int)(fy / 32.0f);
            if (x < 0) x = 0;
            if (y < 0) y = 0;
            if (x >= max) x = max - 1;
            if (y >= max) y = max - 1;
        }
        static public bool SeeBuilding(Building b, int pnum, Map m)
        {
            if (b.pnum == pnum) return true;
            // The owner, and a player whose OpensSight flag is set, always see the building.
            if (m.OpensSight[pnum]) return true;
            // Otherwise the building is seen if any player whose sight is shared, per SeeTeam, has
            // a visibility count above 0 on any tile of the Size × Size footprint starting at (MX,
            // MY). Tiles is stored row by row, MapSize tiles per row.
            for (int j = 0; j < b.main.Civilizations.Length; j++)
                if (SeeTeam(pnum, j, b.main.Civilizations))
                    for (int k = 0; k < b.Category.Size; k++)
                        for (int l = 0; l < b.Category.Size; l++)
                            if (m.Tiles[m.MapSize * (b.MY + l) + b.MX + k].visible[j] > 0) return true;
            return false;
        }
        static public bool SeeObj(int x, int y, int pnum, Map m)
        {
            // Without OpensSight the team counter decides, indexed by team - 1, so team must be at
            // least 1.
            if (!m.OpensSight[pnum])
                return m.Tiles[m.MapSize * y + x].VisibleFromTeam[m.g.Civilizations[pnum].team - 1] > 0;
            return true;
        }
        static public bool VisibleObj(int pnum, Unit u)
        {
            return true;
        }
        /// <summary>
        /// True when the player's OpensSight flag is set or the tile is marked for the player's
        /// team in OutpostFromTeam.
        /// </summary>
        static public bool SearchedObj(int x, int y, int pnum, Map m)
        {
            return m.OpensSight[pnum] ||
            m.Tiles[m.MapSize * y + x].OutpostFromTeam[m.g.Civilizations[pnum].team - 1];
        }
        /// <summary>
        /// Same footprint walk as SeeBuilding, but it reads the seeobj flags and has no owner or
        /// OpensSight shortcut.
        /// </summary>
        static public bool SearchedBuilding(Building b, int pnum, Map m)
        {
            for (int j = 0; j < m.g.Civilizations.Length; j++)
                if (SeeTeam(pnum, j, m.g.Civilizations))
                    for (int k = 0; k < b.Category.Size; k++)
                        for (int l = 0; l < b.Category.Size; l++)
                            if (m[b.MX + k, b.MY + l].seeobj[j]) return true;
            return false;
        }
        static public void DisableSearchedBuilding(Building b, Map m)
        {
            // Clears seeobj for each of 8 indices, and SeeObjFromTeam the same way, only on
            // footprint tiles whose matching visibility count is 0; tiles still in sight keep
            // their flags.
            for (int i = 0; i < 8; i++)
                for (int k = 0; k < b.Category.Size; k++)
                    for (int l = 0; l < b.Category.Size; l++)
                    {
                        if (m[b.MX + k, b.MY + l].visible[i] == 0) m[b.MX + k, b.MY + l].seeobj[i] = false;
                        if (m[b.MX + k, b.MY + l].VisibleFromTeam[i] == 0) m[b.MX + k, b.MY + l].SeeObjFromTeam[i] = false;
                    }
        }
    }
}
