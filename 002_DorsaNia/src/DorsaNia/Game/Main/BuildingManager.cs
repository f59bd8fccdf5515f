/*
 * Keeps every Building in a list used as a pool with reusable slots. AddBuilding takes a slot
 * whose DeathTime is 1 or appends a new one, places the building on the map, and counts it in its
 * category. Die drives destruction each frame through DeathTime: 0 means alive, above 1 means
 * counting down after destruction, and 1 means a vacant slot. Copy applies a BuildingKind's stats
 * to a building, removing its old map sight before adding the new one so sight counts stay
 * balanced. Update runs building orders, then events, then Die.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Collision2D;
using umw;

namespace DorsaNia.Game.Main
{
    public class BuildingManager
    {
        private GameMain main;

        public List<Building> Buildings { get; private set; }

        internal BuildingManager(GameMain g)
        {
            this.main = g;
            this.Buildings = new List<Building>();
        }
        /// <summary>
        /// id is the list index, which equals GameID for every slot created here. Returns null for
        /// a dead building; an id out of range throws.
        /// </summary>
        public Building GetBuilding(int id)
        {
            if (this.Buildings[id].Alives()) { return this.Buildings[id]; }
            return null;
        }
        public Building AddBuilding(float x, float y, int pnum, string name, float percent)
        {
            // Looks up the category by Name among the owner's categories and returns null when
            // none matches.
            foreach (KeyValuePair<string, BuildingCategory> bc in this.main.Civilizations[pnum].BuildingCategories)
            {
                if (bc.Value.Name == name)
                {
                    return this.AddBuilding(x, y, pnum, bc.Value, percent);
                }
            }
            return null;
        }
        internal Building AddBuilding(float x, float y, int pnum, BuildingCategory category, float percent)
        {
            Building b = null;
            //建物が死んでいるなら再生、足りなければ追加
            for (int i = 0; i < this.Buildings.Count; i++)
            {
                if (this.Buildings[i].DeathTime == 1) { b = this.Buildings[i]; }
            }
            if (b == null)
            {
                // A new building's GameID is its index in the list.
                b = new Building(3, this.main, this.Buildings.Count);
                this.Buildings.Add(b);
            }
            //カテゴリ設定
            b.Category = category;
            //建築中かそれ以外
            b.madepercent = percent;
            b.DeathTime = 0;
            //データ更新
            b.pnum = pnum;
            // A station list is created only when the building object has none and the category is
            // not sukima. A sukima category instead shares the civilization's sukimalist once it
            // is finished.
            if (b.slist == null)
            {
                if (category.StationCount > 0 && !b.Category.sukima)
                {
                    b.slist = new List<Unit>(new Unit[category.StationCount]);
                }
            }
            b.PositionX = x;
            b.PositionY = y;
            b.SightonMap = 0;
            // Sets chipID to 1 on the footprint tiles plus a one-tile border, clipped to the map
            // and skipping tiles with obstacles.
            Utls.SetonMAP(ref b.MX, ref b.MY, b.PositionX - b.Category.LengthX, b.PositionY - b.Category.LengthY, this.main.MapSize);
            for (int i = b.MX - 1; i < b.MX + b.Category.Size + 1; i++)
            {
                for (int j = b.MY - 1; j < b.MY + b.Category.Size + 1; j++)
                {
                    if (i >= 0 && i < this.main.MapSize && j >= 0 && j < this.main.MapSize && !this.main.map[i, j].HasObstacle)
                    {
                        this.main.map[i, j].chipID = 1;
                    }
                }
            }
            //カテゴリのステータス反映
            if (category.rank >= 0) { this.Copy(b, category.Kinds[category.rank]); }
            else { this.Copy(b, category.Kinds[0]); }
            //建築済みフラグ
            if (percent >= 100f) { category.built = true; }
            //まだ見せれない技術なら隠す
            this.main.Civilizations[pnum].CheckTec(this.main);
            //建物表示
            b.Show();

            //各種データ初期化処理
            b.Enable = true;
            b.buttonorder = Building.ButtonOrder.None;
            b.action = Action.Type.None;
            b.time = 0;
            b.Targetb = null;
            b.Targetu = null;
            b.AFrame = 0;
            b.Direction = 0;
            b.IsHitEnable = true;//当たり判定あり
            b.makeamount = 0;//作成数
            b.unitpercent = 0;
            b.attaking = false;
            b.UnitSpace = (byte)(b.Category.Size);
            b.repairing = false;
            b.StopRepairTime = 0;
            for (int i = 0; i < 4; i++) { b.repairgauge[i] = 0; }
            b.Position.X = -10000f; b.Position.Y = -10000f;
            b.Gathero = null;
            b.GatherX = -1f;
            b.GatherY = -1f;
            b.GatherPoint = false;
            b.flag = 0;
            //数を更新
            b.Category.allcount++;
            b.Category.buildings.Add(b);
            //建築中
            if (percent < 100f)
            {
                // Any percent below 100 restarts construction at 0, whatever value was passed.
                b.madepercent = 0;
                b.HP = 1;//0だと消える
                //当たり判定発生用
                b.BeginCol(false);
                //建てている数を更新
                b.Category.making++;
            }
            else
            {
                //当たり判定発生
                b.BeginCol(true);
                //完成数を更新
                b.Category.count++;
                //人口更新
                this.main.Civilizations[pnum].PlusMaxPop(b.Category.mv.Support);
                Utls.DisableSearchedBuilding(b, b.main.map);
                // Sukima categories share the civilization's sukimalist as their station list.
                if (b.Category.sukima) { b.slist = b.main.Civilizations[pnum].sukimalist; }
            }
            return b;
        }
        /// <summary>
        /// Rebuilds a building's stats from bk. HP changes by the gap between bk's HP and the old
        /// kind's bHP, scaled by progress in integer arithmetic: (new - old) *
        /// floor(madepercent*50) / 5000. Example: old 400, new 500, madepercent 50 gives 100 * 2500
        /// / 5000 = 50 HP. At 100% the full 100 is added. With no previous kind, the old value
        /// counts as 0.
        /// </summary>
        public void Copy(Building b, BuildingKind bk)
        {
            int bHP = 0;
            bool flag = true;
            if (b.Kind == null) { flag = false; }
            if (flag) { bHP = b.Kind.bHP; }
            // For a living building with progress, sight is removed with the old SightonMap before
            // stats change. It is re-added with the new value at the end, so the map's sight
            // counts cancel.
            if (flag && b.DeathTime == 0 && b.madepercent > 0)
            {
                this.main.map.BuildingGetSight(-1, b.MX, b.MY, b.Category.Size, b.pnum, this.main.Civilizations[b.pnum].team,
                    b.SightonMap);
            }
            b.HP += (int)(Math.Round(bk.v.HP, MidpointRounding.ToEven) - bHP) * ((int)Math.Floor(b.madepercent * 50)) / 5000;

            b.Kind = bk;
            b.BATK = (int)Math.Round(bk.v.BATK, MidpointRounding.ToEven);
            b.ASPD = (int)Math.Round(bk.v.ASPD, MidpointRounding.ToEven);
            b.ADLY = (int)Math.Round(bk.v.ADLY, MidpointRounding.ToEven);
            b.BDEF = bk.v.BDEF;
            b.DEF = bk.v.DEF;
            b.Sight = bk.v.SightReal;
            //立っている場合、自スタート時に視界情報にデータを反映する
            if (b.madepercent == 100) { b.SightonMap = bk.v.Sight; }
            else { b.SightonMap = 0; }
            b.Range = bk.v.Range;
            b.Shot = bk.Shot;
            if (b.DeathTime == 0 && b.madepercent > 0) { this.main.map.BuildingGetSight(1, b.MX, b.MY, b.Category.Size, b.pnum, this.main.Civilizations[b.pnum].team, b.SightonMap); }
            if (b.Category != null) { b.LengthX = b.Category.LengthX; b.LengthY = b.Category.LengthY; }
        }
        public Building[] GetBuildings(Func<Building, bool> match)
        {
            // PLINQ without AsOrdered, so the result need not follow list order. Null slots are
            // skipped.
            return (from b in this.Buildings.AsParallel() where b != null ? b.Alives() && match(b) : false select b).ToArray();
        }
        internal void Update(GameMain g, Civilization[] c)
        {
            //AI等
            OrderManager.BuildingUpdate(g.m_UnitManager, g.m_BuildingManager, c);
            Event.BuildingUpdate(g);
            // Runs after orders and events, so buildings whose HP reached zero during them are
            // handled in the same frame.
            this.Die(c, g.map.MapSize);
        }
        internal void DrawMinimap()
        {
            for (int i = 0; i < this.Buildings.Count; i++)
            {
                this.Buildings[i].DrawMinimap();
            }
        }
        /// <summary>
        /// 死亡処理
        /// </summary>
        /// <param name="c"></param>
        private void Die(Civilization[] c, int mapsize)
        {
            // Each slot moves from alive (DeathTime 0) to full death handling with DeathTime 35
            // once HP is at most 0. It then counts down each frame. At 1, the slot is cleared and
            // replaced by a fresh Building with the same GameID, and AddBuilding can reuse it.
            for (int i = 0; i < this.Buildings.Count; i++)
            {
                Building b = this.Buildings[i];
                if (b.DeathTime != 1)
                {
                    if (b.DeathTime > 1)
                    {
                        b.DeathTime--;
                        //消滅時の処理
                        if (b.DeathTime == 1)
                        {
                            // Removes the sight of value 3 that death handling gave a finished
                            // building, using the same arguments so the counts cancel.
                            if (b.IsCompleted())
                            {
                                b.main.map.BuildingGetSight(-1, b.MX, b.MY, b.Category.Size, b.pnum, b.main.Civilizations[b.pnum].team, 3);
                            }
                            b.Kind = null;
                            b.Category = null;
                            c[b.pnum].Rule.CheckAlive();
                            b.pnum = -1;
                            for (int j = 0; j < c.Length; j++)
                            {
                                c[j].SelectedBuildings.RemoveAll(building => building == b);
                                if (c[j].TargetObj == b)
                                {
                                    c[j].TargetObj = null;
                                }
                            }
                            // The list gets a new object and the old one is vanished, so
                            // references to the old Building held elsewhere no longer match the
                            // list entry.
                            this.Buildings[i] = new Building(3, this.main, b.GameID);
                            b.BeVanished();
                        }
                        else if (b.DeathTime >= 55)
                        {
                            // A countdown still at 55 or more after decrementing becomes an
                            // immediate death: DeathTime 0 and HP 0 send it through the check
                            // below in this same pass.
                            b.DeathTime = 0;
                            b.HP = 0;
                        }
                    }
                    // Runs once per death, because DeathTime is set to 35 below.
                    if (b.DeathTime == 0 && b.HP <= 0)
                    {
                        #region Specified Member(gui only)
                        // A kill credits the killer with experience, break score and kill count,
                        // and gives the owner BrokenExp. A building with no killer counts as the
                        // owner's own loss: its creation score is removed and it yields
                        // SuicideExp.
                        if (b.KilledFrom >= 0)
                        {
                            //倒した側は倒した総経験値を得る
                            c[b.KilledFrom].RS[3] += b.Kind.BreakExp;
                            c[b.KilledFrom].AddBuildingBreakScore(b.Category.mv);
                            c[b.KilledFrom].KillBuildingsCount++;
                            //自分も壊れた経験値を得る
                            if (b.pnum >= 0) { c[b.pnum].RS[3] += b.Kind.BrokenExp; }
                        }
                        else if (b.pnum >= 0)
                        {
                            c[b.pnum].RemoveCreateScore(b.Category.mv);
                            c[b.pnum].RS[3] += b.Kind.SuicideExp;
                        }
                        #endregion
                        //データリセット
                        b.HP = 0;
                        b.KilledFrom = -1;
                        //崩壊までのカウント付与
                        b.DeathTime = 35;
                        b.Targetu = null;
                        b.Targetb = null;
                        b.Hide();
                        b.SetTexture(0, null);
                        b.SetTexture(1, null);
                        b.EndCol();
                        b.Reset();
                        b.Enable = false;

                        //消滅処理
                        Bullet bu = b.main.m_BulletManager.AddEffectBullet(b.PositionX, b.PositionY, b.pnum, "建物" + b.Category.Size + "消滅", null);
                        if (bu == null)
                        {
                            b.main.m_BulletManager.AddEffectBullet(b.PositionX, b.PositionY, b.pnum, "建物1消滅", null);
                        }
                        if (Utls.IsPointInPlayerScreenRough(b.PositionX, b.PositionY, b.main, b.main.DrawnUserNumber))
                        {
                            CommonResource.StaticSounds.GetSound("BreakBuilding").Play(false);
                        }
                        // The building's own cost is returned according to madepercent. Cancelled
                        // research and each queued unit are returned with 0, and the research
                        // progress is reset.
                        Utls.ReturnCost(c[b.pnum].RS, b.Category.mv.Cost, b.madepercent);

                        //研究キャンセルならコストの返却
                        if (b.buttonorder == Building.ButtonOrder.Studying && b.newID >= 0)
                        {
                            Utls.ReturnCost(c[b.pnum].RS, c[b.pnum].Technologys[b.newID].mv.Cost, 0);
                            c[b.pnum].Technologys[b.newID].percent = 0;
                        }
                        //作っているユニットのコストの返却
                        if (b.buttonorder == Building.ButtonOrder.Making)
                        {
                            for (int j = 0; j < b.makeamount; j++)
                            {
                                if (b.makeID[j] != string.Empty)
                                {
                                    Utls.ReturnCost(c[b.pnum].RS, c[b.pnum].UnitCategories[b.makeID[j]].mv.Cost, 0);
                                }
                            }
                        }
                        //人口を返じる
                        if (b.madepercent >= 100)
                        {
                            c[b.pnum].PlusMaxPop(-b.Category.mv.Support);
                            //上限超えた場合はNoticeを表示
                            if (b.Category.mv.Support > 0)
                            {
                                // Checked after Support is removed, so the notice appears when the
                                // lowered cap is at or below the current population.
                                if (c[b.pnum].pop >= c[b.pnum].maxpop)
                                {
                                    b.main.messageManager.Notice(b.pnum, "人口が上限に達しました。");
                                }
                            }
                        }
                        //数を更新
                        b.Category.allcount--;
                        // The category's penalty starts only when its last building, finished or
                        // not, is gone.
                        if (b.Category.allcount == 0 && b.Category.PenaltyFrameCountZero > 0)
                        {
                            b.Category.PenaltyFrame = Math.Max(b.Category.PenaltyFrame, b.Category.PenaltyFrameCountZero);
                        }
                        b.Category.buildings.RemoveAll(building => building == b);
                        // madepercent still shows construction progress, so this decrements the
                        // same counter that AddBuilding incremented.
                        if (b.madepercent < 100) { b.Category.making--; }
                        else { b.Category.count--; }
                        //グループから除去
                        for (int j = 0; j < b.GroupNum.Length; j++) { b.GroupNum[j] = 0; }
                        //視界除去
                        if (b.madepercent > 0)
                        {
                            // Removes the building's sight with the same SightonMap it was added
                            // with.
                            b.main.map.BuildingGetSight(-1, b.MX, b.MY, b.Category.Size, b.pnum, b.main.Civilizations[b.pnum].team, b.SightonMap);
                        }
                        //死なない視界開放
                        if (b.madepercent >= 100)
                        {
                            // A finished building leaves its owner a sight of value 3. The
                            // countdown branch removes it when the slot is vacated.
                            b.main.map.BuildingGetSight(1, b.MX, b.MY, b.Category.Size, b.pnum, b.main.Civilizations[b.pnum].team, 3);
                        }
                        //特殊能力を無効
                        Ability.Disable(b);

                        //ステータスを無効
                        for (int j = 0; j < b.Seffect.Length; j++)
                        {
                            StatusEffect.Disable(b.Seffect[j]);
                        }
                        b.IsEffected = false;
                        //停車ユニットを降ろす
                        if (b.slist != null)
                        {
                            // Each stationed unit is released at a free exit spot, or else at a
                            // spot found by GetExpelled. If neither is found, it is placed at the
                            // building's position with its sight restored and killed: HP 0 with a
                            // 60-frame countdown.
                            for (int j = b.slist.Count - 1; j >= 0; j--)
                            {
                                if (b.slist[j] != null && b.slist[j].StatingBuilding == b)
                                {
                                    float x = 0, y = 0;
                                    // Turns the 1-based team number into a bit flag; for example,
                                    // team 3 gives 2^2 = 4.
                                    Team team = (Team)Math.Pow(2, c[b.pnum].team - 1);
                                    if (Utls.GetUnitGetOutPosition(b, ref x, ref y, b.slist[j].Radius, b.UnitSpace, b.main.map, mapsize, team))
                                    {
                                        Event.StationRelease(b, j, x, y, c);
                                    }
                                    else if (Utls.GetExpelled(b, ref x, ref y, b.slist[j].Radius, mapsize))
                                    {
                                        Event.StationRelease(b, j, x, y, c);
                                    }
                                    else
                                    {
                                        b.slist[j].PositionX = b.PositionX;
                                        b.slist[j].PositionY = b.PositionY;
                                        Utls.SetonMAP(ref b.slist[j].MX, ref b.slist[j].MY, b.slist[j].PositionX, b.slist[j].PositionY, b.main.map.MapSize);
                                        b.main.map.GetSight(1, b.slist[j].MX, b.slist[j].MY, b.slist[j].pnum, b.slist[j].Team, b.slist[j].SightonMap);
                                        b.slist[j].DeathTime = 60;//消滅までに60フレーム
                                        b.slist[j].HP = 0;
                                        b.slist[j].StatingBuilding = null;
                                        b.slist[j] = null;
                                    }
                                }
                            }
                            // Dropping the list here means a reused slot builds a new one in
                            // AddBuilding.
                            b.slist = null;
                        }
                        // Every civilization deselects the building and drops it as a target.
                        for (int j = 0; j < c.Length; j++)
                        {
                            //一覧から除去
                            c[j].SelectedBuildings.RemoveAll(building => building == b);
                            if (c[j].TargetObj == b)
                            {
                                c[j].TargetObj = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
