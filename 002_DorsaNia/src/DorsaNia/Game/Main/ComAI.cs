/*
 * Runs a computer player by queuing the same UserMessage commands a human's input would produce.
 * Every 30 frames Update clears the 30-slot queue ums. It then assigns villagers to resources and
 * breweries, runs the compiled script AICode in AIScope, and adds march-stop, rescue,
 * second-attack and idle/obstacle orders. AIScope has this object bound to "civ", so the script
 * can use the public members here to append orders. On every frame Update copies at most one
 * queued message into the caller's message, so a tick's batch plays out over the following frames.
 * SetUP must bind us, bs and rs and record the home centre before Update does any planning, and
 * per-unit state between ticks lives in each Unit's ComType, ComTID, ComTX/ComTY and
 * ComAttackX/ComAttackY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaNia.Game.User;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// Holds per-player AI state that lasts between ticks: the message queue, the attack and rescue
    /// countdowns, and the villager share targets.
    /// </summary>
    public class ComAI
    {
        /// <summary>
        /// Attack and StoryAttack send a charging group to a point this far from the target, on the
        /// line back toward the group's average position.
        /// </summary>
        const float CloseRange = 180.0f;
        /// <summary>
        /// Attack stages a group at BeforeCenterRange + BeforeRangePlus * j from the target, with j
        /// from 9 down to 0, that is from 1800 down to 540; BeforeRange is the radius probed around
        /// each such point for the target owner's buildings and units.
        /// </summary>
        const float BeforeCenterRange = 540.0f;
        const float BeforeRange = 320.0f;
        const float BeforeRangePlus = 140.0f;
        /// <summary>
        /// When the group's average position is closer than this to the target (a true distance,
        /// taken after Math.Sqrt), Attack charges at once instead of staging.
        /// </summary>
        const float AttackRange = 900.0f;
        /// <summary>
        /// Compared against Utls.Getr as StopRange * StopRange, because Getr values are used as
        /// squared distances throughout this class and pass through Math.Sqrt before being used as
        /// lengths.
        /// </summary>
        const float StopRange = 1800.0f;
        /// <summary>
        /// Rescue answers only requests within this distance of GatherX[0], and only sends units
        /// already within it.
        /// </summary>
        const float DefenceRange = 850.0f;
        /// <summary>
        /// Distance from the rescue point at which the rescue group is told to stop, on the side
        /// facing the group.
        /// </summary>
        const float RescueRange = 96.00f;
        /// <summary>
        /// Frame length of the lock after a rescue request: NeedRescue accepts a point only at 0,
        /// Rescue lowers it from this value to start the countdown, and Update then lowers it by
        /// one per frame.
        /// </summary>
        const int RESCUETIME = 165;
        private Civilization c;//COM自身
        private GameMain g;//Gameのメインクラス
        /// <summary>
        /// Bound by SetUP to the unit manager's list; several grouping methods put indices into
        /// this list in message IDs and read the units back through the same index.
        /// </summary>
        private List<Unit> us;
        private List<Building> bs;
        /// <summary>
        /// Resource array bound by SetUP; FindResource sends the chosen resource's index in this
        /// array as the target ID.
        /// </summary>
        private Resource[] rs;
        private Scope AIScope;//COMのスクリプトで使う変数
        internal Code AICode;//COMスクリプトのコンパイル済みのコード
        /// <summary>
        /// Position of the first own finished HomeCenter found by SetUP; Build centres its site
        /// search here, and the value stays 0 if no such centre is found.
        /// </summary>
        private float CenterX;
        private float CenterY;
        private float CenterXodd;
        private float CenterYodd;
        public bool NeverGiveup;
        /// <summary>
        /// Scratch count of IDs written into the message being built; each order method resets it
        /// before use, so it carries nothing from one method to the next.
        /// </summary>
        private int Groupnum;
        /// <summary>
        /// Count of eligible units that ignores the 40-ID cap, so a group's size can be taken as a
        /// fraction of all candidates.
        /// </summary>
        private int Groupnumunlimited;
        /// <summary>
        /// Only index 0 is set, by SetUP, to a point left of the home centre by its LengthX plus
        /// 64; Rescue uses it as the defence anchor.
        /// </summary>
        private float[] GatherX = new float[9];
        private float[] GatherY = new float[9];
        internal int GroupRange = 3000;//駐留範囲
        /// <summary>
        /// Half-width in 32-pixel tiles of the random square that Build searches for houses; other
        /// non-wall buildings use 16. TryBuild is the number of random sites tried per call.
        /// </summary>
        internal int HouseRange = 13;
        internal int TryBuild = 10;
        /// <summary>
        /// Staging countdown in 30-frame ticks. Attack sets it when it parks a group at a staging
        /// point, and Update lowers it each tick. Once it is in 1..30, the next Attack charges with
        /// the staged BABA_10 units, and a charge resets it to 0.
        /// </summary>
        private int before;
        /// <summary>
        /// -1 when idle. Direct sets 6 when it switches units to BABA_14, and Update lowers it once
        /// per tick after AttackSecond has run. AttackSecond therefore sees 0 on the sixth tick
        /// afterwards, 180 frames later, and the next decrement returns it to -1.
        /// </summary>
        private int AttackAgain = -1;
        /// <summary>
        /// True only from a charge order given by Attack or StoryAttack during this tick's script
        /// run until the end of that frame; Direct reads it so that freshly charging BABA_12 units
        /// are not switched to BABA_13.
        /// </summary>
        private bool nowattack;
        /// <summary>
        /// Raised by each Attack and StoryAttack call and reset only by a charge of four or more
        /// units; from 10 on, Attack scans the unit list from the end when it is outside the
        /// staging window.
        /// </summary>
        private int DontAttack;
        /// <summary>
        /// Set by EAttack; Direct then stops pressing button 6 for unique units.
        /// </summary>
        private bool AllAttack;
        /// <summary>
        /// A request point is held in rescuex/rescuey while rescuetime is nonzero.
        /// </summary>
        internal int rescuetime;
        internal float rescuex;
        internal float rescuey;
        /// <summary>
        /// Keeps the first request of a cycle: any call made while rescuetime is nonzero is dropped
        /// until the countdown runs out.
        /// </summary>
        internal void NeedRescue(float x, float y)
        {
            if (rescuetime == 0)
            {
                rescuex = x;
                rescuey = y;
                rescuetime = RESCUETIME;
            }
        }
        /// <summary>
        /// Villagers per resource kind, indexed by the resource's Kind.type (three kinds) and
        /// rebuilt by VillagerAction every tick; GetRUnitAll is their sum and Stationing counts
        /// stationed villagers.
        /// </summary>
        private float[] GetRUnit = new float[3];
        private float GetRUnitAll;
        private int Stationing;
        /// <summary>
        /// Target shares in percent for the three kinds, set by SetResourcePercent; by default
        /// every gatherer is wanted on kind 1.
        /// </summary>
        private float[] GetPercent = { 0, 100f, 0 };
        /// <summary>
        /// Index in us of the last idle villager found this tick, or -1 if there is none.
        /// </summary>
        private int freeID = -1;
        private UserMessage um;
        /// <summary>
        /// Orders built during a tick: umnum is the next slot to write and umplay the next slot to
        /// send. Each method checks umnum first so that it leaves room for the messages it adds.
        /// </summary>
        private UserMessage[] ums = new UserMessage[30];
        private int umnum;
        /// <summary>
        /// Starts at 10 and is set to 0 at every tick, so queued messages play from slot 0.
        /// </summary>
        private byte umplay = 10;
        //AI目標行動リスト
        public byte[] flag = new byte[100];

        /// <summary>
        /// Allocates and resets all 30 queue slots once; the slots are reused for the object's
        /// whole lifetime. The script scope is created here with this object bound to "civ".
        /// </summary>
        internal ComAI(Civilization cc, GameMain gg)//初期化
        {
            c = cc;
            g = gg;
            for (int a = 0; a < ums.Length; a++)
            {
                ums[a] = new UserMessage();
                ums[a].Reset();
            }
            AIScope = Scope.Create();
            AIScope.SetVariable("civ", this);
        }

        /// <summary>
        /// codeCommon runs once, right away, against AIScope, while code is only stored and is
        /// executed by Update on every tick, so both run in the same scope. AICode must be set
        /// before the first tick.
        /// </summary>
        internal void SetScript(Code codeCommon, Code code)
        {
            if (codeCommon != null)
            {
                codeCommon.Execute(AIScope);
            }
            AICode = code;
        }

        /// <summary>
        /// Every ComType change in this class goes through this setter.
        /// </summary>
        internal static void SetComType(Unit u, byte i)
        {
            u.ComType = i;
        }

        /// <summary>
        /// Called every frame with the message the caller will send for this player.
        /// </summary>
        internal void Update(UserMessage m)
        {
            // m is reset every frame, so the caller sends nothing unless a queued message or a
            // give-up is copied into it below.
            um = m;
            um.Reset();
            // Paused games, finished games and non-Normal players send nothing and leave the queue
            // and every countdown untouched.
            if (g.IsPaused())
            {
                return;
            }
            if (g.IsGameOver())
            {
                return;
            }
            if (c.State != Rule.State.Normal)
            {
                return;
            }
            // Planning happens once per 30 frames: the queue is cleared and then filled in a fixed
            // order. Villager jobs come first, then the script, which can append through the
            // public methods, then the built-in reactions, each of which stops when the queue
            // lacks room.
            if (g.Time % 30 == 0)
            {
                umplay = 0;
                Groupnum = 0;
                Groupnumunlimited = 0;
                um.Reset();
                umnum = 0;
                VillagerAction();
                AICode.Execute(AIScope);
                MarchStop();
                Rescue();
                // Direct runs after the script because it reads nowattack, which Attack and
                // StoryAttack set during the script run.
                AttackSecond();
                Direct();
                // Both countdowns move once per tick, after AttackSecond has looked at
                // AttackAgain.
                if (before > 0)
                {
                    before--;
                }
                if (AttackAgain > -1)
                {
                    AttackAgain--;
                }
                // This sits inside the 30-frame block, so ReCal runs only on frames that are
                // multiples of both 30 and 60*FPS.
                if (g.Time % (60*GameSetting.FPS) == 0)
                {
                    ReCal();
                }
                // The give-up check returns before the playback step, so on that frame only the
                // GiveUp message is sent.
                if (!NeverGiveup && DoGiveUp())
                {
                    m.Type = UserMessage.MessageType.GiveUp;
                    return;
                }
            }
            // Cleared every frame, so it lasts only from the script run to Direct within the same
            // tick.
            nowattack = false;
            // The countdown runs only after Rescue has taken the value below RESCUETIME; at
            // exactly RESCUETIME it waits for Rescue. Example: Rescue sets 164, and the value
            // reaches 0 about 164 frames later.
            if (rescuetime > 0 && rescuetime < RESCUETIME)
            {
                rescuetime--;
            }
            // Sends one queued message per frame and clears its slot; playback stops at the first
            // empty slot or after slot 29. A tick that queued five messages sends them on that
            // frame and the next four.
            if (umplay < 30 && ums[umplay].Type != UserMessage.MessageType.None)
            {
                m.PartCopy(ums[umplay]);
                ums[umplay].Reset();
                umplay++;
            }
        }
        #region 共通処理

        /// <summary>
        /// The scan ends at the first finished HomeCenter owned by this player, or at the first
        /// building whose GameID is not below the manager's count. Without such a centre, the
        /// centre and gather point stay 0.
        /// </summary>
        internal void SetUP()//最初の1度だけその時の状態でセット
        {
            us = g.m_UnitManager.Units;
            bs = g.m_BuildingManager.Buildings;
            rs = g.resourceManager.Resources;

            foreach (Building b in bs)
            {
                if (b.GameID >= g.m_BuildingManager.Buildings.Count)
                {
                    return;
                }
                if (b.DeathTime == 0 && b.pnum == c.pnum && b.madepercent == 100 && b.Category.type == BuildingType.HomeCenter)
                {
                    CenterX = b.PositionX;
                    CenterY = b.PositionY;
                    CenterXodd = b.PositionX + 16;
                    CenterYodd = b.PositionY + 16;

                    // The gather point sits LengthX plus 64 to the left of the centre, at the same
                    // height.
                    GatherX[0] = b.PositionX - b.LengthX - 64;
                    GatherY[0] = b.PositionY;
                    break;
                }
            }

        }

        /// <summary>
        /// Counts villagers per resource kind, fills one brewery station slot, then moves at most
        /// one villager. An idle villager goes to the most needed kind; failing that, one worker
        /// moves from another kind if the move lowers the total shortfall. Villagers here are own
        /// living units with Pattern[0] set that are not Unique and not under a Build order.
        /// </summary>
        private void VillagerAction()//村人の仕事の割り振り
        {
            int a;
            for (a = 0; a < GetRUnit.Length; a++)
            {
                GetRUnit[a] = 0;
            }
            GetRUnitAll = 0;
            Stationing = 0;
            int b;
            freeID = -1;
            for (b = 0; b < us.Count; b++)
            {
                if(us[b].DeathTime == 0&&us[b].pnum==c.pnum && us[b].Category.Pattern[0] && !us[b].Category.Unique && us[b].UserOrder!=Order.Type.Build)
                {
                    // Stationed villagers are only counted here, never re-tasked.
                    if (us[b].UserOrder == Order.Type.Station)
                    {
                        Stationing++;
                        continue;
                    }
                    if (us[b].Targetr != null)
                    {
                        // Gatherers are counted by the kind of resource they target; GetRUnit has
                        // three entries, one per kind.
                        GetRUnit[(int) us[b].Targetr.Kind.type]++;
                        GetRUnitAll++;
                    } else if (us[b].action == Action.Type.None)
                    {
                        // An idle villager counts as free only while its ComType is at most BABA_9
                        // or its free value is over 1000; the last such villager in the list wins.
                        if (us[b].ComType <= Unit.BABA_9 || us[b].free > 1000)
                        {
                            freeID = b;
                        }
                    }
                }
            }
            //株主は生産所を見つけしだい、駐留させる
            int d, e, f;
            for (d = 0; d < bs.Count; d++)
            {
                // Ends the brewery scan at the first building whose GameID is not below the
                // manager's count.
                if (bs[d].GameID >= g.m_BuildingManager.Buildings.Count)
                {
                    break;
                }
                if (bs[d].DeathTime == 0 && bs[d].pnum == c.pnum && bs[d].Category.type == BuildingType.Brewery && bs[d].Category.StationCount > 0 && bs[d].madepercent == 100)
                {
                    // Occupied slots are the non-null entries of slist; every stationed villager
                    // of this player is added on top, not just those at this brewery.
                    e = 0;
                    for (f = 0; f < bs[d].slist.Count; f++)
                    {
                        if (bs[d].slist[f] != null)
                        {
                            e++;
                        }
                    }
                    e += Stationing;
                    Unit nu = null;
                    if (e < bs[d].Category.StationCount)
                    {
                        // With min starting at 0, the first eligible villager in us is chosen and
                        // the loop ends there.
                        float min = 0;
                        int m;//あんまりしたくないが・・・
                        for (m = 0; m < us.Count; m++)
                        {
                            if (us[m].DeathTime == 0&&us[m].pnum==c.pnum && us[m].Category.Pattern[0] && !us[m].Category.Unique && us[m].UserOrder != Order.Type.Build && us[m].UserOrder!=Order.Type.Station)
                            {
                                float min2 = Utls.Getr(us[m].PositionX, us[m].PositionY, bs[d].PositionX, bs[d].PositionY);
                                if (min == 0 || min2 < min)
                                {
                                    min = min2;
                                    nu = us[m];
                                    break;
                                }
                            }
                        }
                    }
                    // Selects the villager, presses button 3 and targets the brewery, using three
                    // queue slots; only one brewery is served per tick.
                    if (nu != null)
                    {
                        ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                        ums[umnum].ID[0] = nu.GameID;
                        umnum++;
                        ums[umnum].Type = UserMessage.MessageType.PushButton;
                        ums[umnum].ButtonID = 3;
                        umnum++;
                        ums[umnum].Type = UserMessage.MessageType.SelectTargetBuilding;
                        ums[umnum].ID[0] = bs[d].GameID;
                        umnum++;
                        break;
                    }
                }
            }

            int type;
            float r;//必要度
            // type is the kind that JobAllocate ranks as most needed, and r is the summed absolute
            // shortfall across all kinds.
            JobAllocate(GetRUnit, GetPercent, GetRUnitAll, out type, out r);//いま作りたいと思ってる奴は何なのか
            // An idle villager always takes priority and ends the method.
            if (freeID >= 0)
            {
                FindResource(us[freeID], type);
                return;
            }
            else
            {
                // With no idle villager, each other kind j is tried: one worker is moved from j to
                // type on the counts, the result is scored, and the change is undone. The first j
                // that lowers the shortfall gets one of its workers reassigned. Example: shares
                // {0,100,0} with counts {2,1,0} give r 4 and type 1; moving one worker from kind 0
                // gives {1,2,0} and r2 2, so a kind-0 gatherer is sent to kind 1.
                for (int j = 0; j < GetRUnit.Length; j++)
                {
                    // Skipped when every gatherer already works on type or when kind j has nobody
                    // to give.
                    if (type != j && GetRUnit[type] != GetRUnitAll && GetRUnit[j] != 0)
                    {
                        GetRUnit[type]++;
                        GetRUnit[j]--;
                        float r2 = 0;
                        int type2;
                        JobAllocate(GetRUnit, GetPercent, GetRUnitAll, out type2, out r2);
                        GetRUnit[type]--;
                        GetRUnit[j]++;
                        if (Math.Abs(r) > Math.Abs(r2))
                        {
                            int k;
                            for (k = 0; k < us.Count; k++)
                            {
                                if (us[k].DeathTime == 0&&us[k].pnum==c.pnum && us[k].Category.Pattern[0] && !us[k].Category.Unique)
                                {
                                    // Only villagers that pass the same free test as idle ones can
                                    // be reassigned.
                                    if (us[k].ComType <= Unit.BABA_9 || us[k].free > 1000)
                                    {
                                        if (us[k].UserOrder != Order.Type.Build && us[k].UserOrder != Order.Type.Station)
                                        {
                                            if (us[k].Targetr != null && us[k].Targetr.Kind.type == j)
                                            {
                                                FindResource(us[k], type);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            // Ends after the first improving j, even when no villager of kind j
                            // qualified.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// need[a] is the shortfall against the share: all*percent/100 minus the current count, or
        /// the raw percent when nobody gathers. lackamount sums the absolute values, so 0 means the
        /// split matches the shares exactly.
        /// </summary>
        private void JobAllocate(float[] getrunit, float[] percent, float all, out int type, out float lackamount)
        {
            var need = new float[3];
            lackamount = 0;
            for (int a = 0; a < need.Length; a++)//何がどのくらい必要かを探す
            {
                need[a] = (all * percent[a]) / 100 - getrunit[a];
                if (all == 0)
                {
                    need[a] = percent[a];
                }
                lackamount += Math.Abs(need[a]);
            }
            // type moves to a+1 when need[a+1] is positive and larger than its left neighbour;
            // otherwise, if the kind at type has a share of 0, type steps forward by one.
            // Neighbours are compared with each other, not with the best so far. Example: need
            // {-2,2,0} gives 1, since 2 beats -2 and 0 does not beat 2.
            type = 0;
            for (int a = 0; a < need.Length - 1; a++)
            {
                if (need[a + 1] > need[a] && need[a + 1] > 0)
                {
                    type = a + 1;
                }
                else if (percent[type] == 0)//0割り防止
                {
                    type++;
                }
            }
        }

        /// <summary>
        /// Picks the alive resource of kind type nearest to u, falling back to the nearest alive
        /// resource of any kind. It then queues a select and a target order carrying the resource's
        /// index in rs; nothing is queued when no resource is alive.
        /// </summary>
        private void FindResource(Unit u, int type)
        {
            int a = -1;
            float r = 0;
            for (int c = 0; c < rs.Length; c++)
            {
                if (rs[c].Alives && rs[c].Kind.type == type)
                {
                    var r2 = Utls.Getr(u.PositionX, u.PositionY, rs[c].PositionX, rs[c].PositionY);
                    // An r of 0 stands for nothing chosen yet.
                    if (r == 0 || r2 < r)
                    {
                        a = c;
                        r = r2;
                    }
                }
            }
            if (a == -1)
            {
                for (int c = 0; c < rs.Length; c++)
                {
                    if (rs[c].Alives)
                    {
                        var r2 = Utls.Getr(u.PositionX, u.PositionY, rs[c].PositionX, rs[c].PositionY);
                        if (r == 0 || r2 < r)
                        {
                            a = c;
                            r = r2;
                        }
                    }
                }
            }

            if (a != -1)
            {
                ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                ums[umnum].ID[0] = u.GameID;
                umnum++;
                ums[umnum].Type = UserMessage.MessageType.SelectTargetResource;
                ums[umnum].ID[0] = a;
                umnum++;
            }
        }

        /// <summary>
        /// Only c.attacker is refreshed here, and Update calls this once per 60*FPS frames, so
        /// UnitAttackerCount can lag by up to that long.
        /// </summary>
        void ReCal()
        {
            //ここでは自軍の攻撃者の総数を数える。//
            c.attacker = 0;
            for (int a = 0; a < us.Count; a++)
            {
                if (us[a].DeathTime <= 0 && us[a].pnum == c.pnum && us[a].Category.Pattern[1] && !us[a].ComIsWaitingUnit)
                {
                    c.attacker++;
                }
            }

        }
        void MarchStop()//移動中の敵発見したら、味方に伝える。
        {
            // Needs two free slots: at umnum 28 it writes slots 28 and 29.
            if (umnum >= 29)
            {
                return;
            }
            for (int a = 0; a < us.Count; a++)
            {
                // Looks for the first own attack unit (Pattern[1]) that is moving, has ComType
                // BABA_9 to BABA_12 and a Gettime over 60, and is within StopRange of its move
                // target. Only that one group is handled per tick.
                if (us[a].Alives() && us[a].pnum == c.pnum && us[a].Category.Pattern[1] && us[a].UserOrder == Order.Type.Move)
                {
                    if (us[a].ComType == Unit.BABA_9 || us[a].ComType == Unit.BABA_10 || us[a].ComType == Unit.BABA_11 || us[a].ComType == Unit.BABA_12)
                    {
                        if (us[a].Gettime > 60)
                        {
                            if (Utls.Getr(us[a].TargetX, us[a].TargetY, us[a].PositionX, us[a].PositionY) < StopRange * StopRange)
                            {

                                Groupnum = 0;
                                ums[umnum].ID[Groupnum] = a;
                                ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                                Groupnum++;

                                Collision2D.CollisionObject[] colSRes = null;
                                int resCount = 0;
                                // The search radius around the leader is 20 when it has no target
                                // unit and 120 when it has one.
                                if (us[a].Targetu == null)
                                {
                                    ScnGame.Collision2DManager.GetHitCircle(us[a].PositionX, us[a].PositionY, 20, ref GameObj.AllMaskAttribute,
                                        ref colSRes,
                                        ref resCount);
                                }
                                else
                                {
                                    ScnGame.Collision2DManager.GetHitCircle(us[a].PositionX, us[a].PositionY, 120, ref GameObj.AllMaskAttribute,
                                        ref colSRes,
                                        ref resCount);
                                }
                                // Adds own moving attack units from the hit list, up to 40 IDs in
                                // all.
                                for (int c = 0; c < resCount; c++)
                                {
                                    if (colSRes[c].UserData is Unit)
                                    {
                                        var u3 = (Unit)colSRes[c].UserData;
                                        if (us[a].pnum == u3.pnum && u3.Category.Pattern[1] && u3.UserOrder==Order.Type.Move)
                                        {
                                            ums[umnum].ID[Groupnum] = u3.GameID;
                                            Groupnum++;
                                            if (Groupnum >= 40)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                }
                                umnum++;
                                Console.WriteLine(Groupnum);
                                // Without a target unit the group presses button 2; with one, the
                                // group targets that unit.
                                if (us[a].Targetu == null)
                                {
                                    ums[umnum].Type = UserMessage.MessageType.PushButton;
                                    ums[umnum].ButtonID = 2;
                                }
                                else
                                {
                                    ums[umnum].Type = UserMessage.MessageType.SelectTargetUnit;
                                    ums[umnum].ID[0] = us[a].Targetu.GameID;
                                }
                                umnum++;
                                return;
                            }


                        }
                    }
                }
            }
        }

        void AttackSecond()//待機させていたユニットに最後の攻撃指示をする。
        {
            // Needs two free slots.
            if (umnum >= 28)
            {
                return;
            }
            // Runs only on the tick when AttackAgain reaches 0. Each own living BABA_14 unit
            // becomes BABA_12 with blockedtime cleared, and those that are idle or facing a wall
            // are selected, until 40 are selected.
            if (AttackAgain == 0)
            {
                Groupnum = 0;
                for (int a = 0; a < us.Count; a++)
                {
                    if (us[a].DeathTime == 0 && us[a].pnum == c.pnum && us[a].ComType==Unit.BABA_14)
                    {

                        SetComType(us[a],Unit.BABA_12);
                        us[a].blockedtime = 0;
                        if (us[a].UserOrder == Order.Type.None || (us[a].Targetb != null && us[a].Targetb.Category.type == BuildingType.Wall))
                        {

                            ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                            ums[umnum].ID[Groupnum] = us[a].GameID;
                            Groupnum++;
                        }
                        if (Groupnum >= 40)
                        {
                            break;
                        }

                    }
                }
                umnum++;

                if (Groupnum >= 1)
                {
                    ums[umnum].Type = UserMessage.MessageType.SelectTargetPosition;
                    // The destination lies 90 from the first selected unit's ComTX/ComTY toward
                    // its ComAttackX/ComAttackY. Example: ComT (0,0) and ComAttack (300,400) give
                    // r 500 and the point (54,72).
                    float r = (float)Math.Sqrt(Utls.Getr(us[ums[umnum - 1].ID[0]].ComAttackX, us[ums[umnum - 1].ID[0]].ComAttackY, us[ums[umnum - 1].ID[0]].ComTX,us[ums[umnum - 1].ID[0]].ComTY));
                    ums[umnum].PositionX = us[ums[umnum - 1].ID[0]].ComTX + (us[ums[umnum - 1].ID[0]].ComAttackX - us[ums[umnum - 1].ID[0]].ComTX) * 90 / r;
                    ums[umnum].PositionY = us[ums[umnum - 1].ID[0]].ComTY + (us[ums[umnum - 1].ID[0]].ComAttackY - us[ums[umnum - 1].ID[0]].ComTY) * 90 / r;
                    umnum++;
                }
            }
        }

        void Direct()//待機状態を指示
        {
            if (umnum >= 29)
            {
                return;
            }
            // First pass: per-unit mode upkeep for every own living unit, including unique units
            // and their spells.
            for (int a = 0; a < us.Count; a++)
            {
                if (us[a].DeathTime == 0 && us[a].pnum == c.pnum)
                {
                    // A BABA_12 unit that has stopped moving becomes BABA_13, unless a charge was
                    // ordered this tick or AttackSecond is due.
                    if (us[a].ComType == Unit.BABA_12 && us[a].UserOrder != Order.Type.Move && !nowattack && AttackAgain != 0)
                    {
                        SetComType(us[a], Unit.BABA_13);
                    }
                    if (us[a].Category.Unique)//分身か自分用スペルを配置する。
                    {
                        // Unique units of rank 0 whose spell is unusable or still charging press
                        // button 6 while in Normal command, below BABA_10 and before EAttack.
                        // Other unique units in PositionFire, or at BABA_10 and above, press
                        // button 5.
                        if (us[a].Category.rank == 0 && (!us[a].Kind.spell.enable || us[a].Kind.spell.ChargeTime != 0))
                        {
                            if (us[a].Command == CommandType.Normal && us[a].ComType < Unit.BABA_10 && !AllAttack)
                            {
                                if (umnum >= 29)
                                {
                                    return;
                                }
                                ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                                ums[umnum].ID[0] = us[a].GameID;
                                umnum++;
                                ums[umnum].Type = UserMessage.MessageType.PushButton;
                                ums[umnum].ButtonID = 6;
                                umnum++;
                            }
                        }
                        else if (us[a].Command == CommandType.PositionFire || us[a].ComType >= Unit.BABA_10)
                        {
                            if (umnum >= 29)
                            {
                                return;
                            }
                            ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                            ums[umnum].ID[0] = us[a].GameID;
                            umnum++;
                            ums[umnum].Type = UserMessage.MessageType.PushButton;
                            ums[umnum].ButtonID = 5;
                            umnum++;
                        }
                        // A ready spell is cast at the position of the unit's target when that
                        // target is a living non-allied unit within 160; this needs three free
                        // slots.
                        if (us[a].Kind.spell.enable && us[a].Kind.spell.ChargeTime == 0)
                        {
                            if (us[a].Targetu != null && us[a].Targetu.DeathTime == 0 && !Utls.SameTeam(us[a].pnum, us[a].Targetu.pnum, g.Civilizations) && Utls.Getr(us[a].PositionX, us[a].PositionY, us[a].Targetu.PositionX, us[a].Targetu.PositionY) < 160 * 160)//発動状態が滅茶苦茶だから適当
                            {
                                if (umnum >= 28)
                                {
                                    return;
                                }
                                ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                                ums[umnum].ID[0] = us[a].GameID;
                                umnum++;
                                ums[umnum].Type = UserMessage.MessageType.PushButton;
                                ums[umnum].ButtonID = us[a].Kind.spell.ID;
                                umnum++;

                                ums[umnum].Type = UserMessage.MessageType.SelectNewPosition;
                                ums[umnum].PositionX = us[a].Targetu.PositionX;
                                ums[umnum].PositionY = us[a].Targetu.PositionY;
                                umnum++;

                            }

                        }
                    }
                }
            }

            //障害物に対する対応

            for (int a = 0; a < us.Count; a++)
            {
                // Second pass: a unit stuck on its move for more than 130 blocked time, with no
                // ComTID and ComType at most BABA_13, attacks a non-allied wall, house or brewery
                // touching it (radius 10). Non-attack units do this only within 200 of their
                // destination.
                if (us[a].DeathTime == 0 && us[a].pnum == c.pnum)
                {
                    bool ComTypeSetOnce = false;
                    if (us[a].UserOrder == Order.Type.Move && us[a].blockedtime > 130 && us[a].ComTID == -1
                        && us[a].ComType <= Unit.BABA_13)
                    {
                        if (us[a].Category.Pattern[1] || Utls.Getr(us[a].PositionX, us[a].PositionY, us[a].TargetX, us[a].TargetY) < 200 * 200)
                        {
                            if (umnum >= 28)
                            {
                                return;
                            }
                            Collision2D.CollisionObject[] colSRes = null;
                            int resCount = 0;
                            ScnGame.Collision2DManager.GetHitCircle(us[a].PositionX, us[a].PositionY, 10, ref GameObj.AllMaskAttribute,
                                ref colSRes,
                                ref resCount);
                            for (int k = 0; k < resCount; k++)
                            {
                                if (colSRes[k].UserData is Building)
                                {
                                    var b = (Building)colSRes[k].UserData;
                                    if (b.Category.type == BuildingType.Wall || b.Category.type == BuildingType.House || b.Category.type == BuildingType.Brewery)
                                    {
                                        if (!Utls.SameTeam(c.pnum, b.pnum, g.Civilizations))
                                        {

                                            ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                                            ums[umnum].ID[0] = us[a].GameID;
                                            umnum++;
                                            ums[umnum].Type = UserMessage.MessageType.SelectTargetBuilding;
                                            ums[umnum].ID[0] = b.GameID;
                                            // While ComTID is set, the ComTID == -1 test above
                                            // skips this unit.
                                            us[a].ComTID = b.GameID;
                                            umnum++;
                                            // Only a wall hit by a BABA_10 to BABA_12 unit
                                            // escalates: the unit becomes BABA_11, with the wall's
                                            // position in ComAttackX/ComAttackY.
                                            if (us[a].ComType < Unit.BABA_10 || us[a].ComType > Unit.BABA_12 || b.Category.type != BuildingType.Wall)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                // ComTypeSetOnce is true only when the unit has just
                                                // become BABA_11, which defers the group call below
                                                // to a later tick.
                                                if (us[a].ComType != Unit.BABA_11)
                                                {
                                                    ComTypeSetOnce = true;
                                                }


                                                SetComType(us[a], Unit.BABA_11);
                                                us[a].ComAttackX = b.PositionX;
                                                us[a].ComAttackY = b.PositionY;

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A BABA_11 unit pulls in nearby own attack units at BABA_10 to BABA_12. While
                    // its wall target is still current, units within 80 switch to BABA_11 and
                    // attack that building. Once the wall is gone, units within 560 become
                    // BABA_14, AttackAgain is set to 6, and they move to the wall's position. Only
                    // one group is handled per tick.
                    if (us[a].ComType == Unit.BABA_11 && !ComTypeSetOnce)
                    {
                        if (umnum >= 28)
                        {
                            return;
                        }
                        // ComTID is dropped once the unit no longer targets that building.
                        if (us[a].Targetb == null || us[a].ComTID != us[a].Targetb.GameID)
                        {
                            us[a].ComTID = -1;
                        }
                        Groupnum = 0;
                        Collision2D.CollisionObject[] colSRes = null;
                        int resCount = 0;
                        if (us[a].ComTID != -1)
                        {
                            ScnGame.Collision2DManager.GetHitCircle(us[a].PositionX, us[a].PositionY, 80, ref GameObj.AllMaskAttribute,
                                ref colSRes,
                                ref resCount);
                        }
                        else
                        {
                            ScnGame.Collision2DManager.GetHitCircle(us[a].PositionX, us[a].PositionY, 560, ref GameObj.AllMaskAttribute,
                                ref colSRes,
                                ref resCount);
                        }

                        for (int c = 0; c < resCount; c++)
                        {
                            if (colSRes[c].UserData is Unit)
                            {
                                var u3 = (Unit)colSRes[c].UserData;
                                if (us[a].pnum == u3.pnum && u3.Category.Pattern[1] && u3.ComType >= Unit.BABA_10 && u3.ComType <= Unit.BABA_12)
                                {
                                    ums[umnum].ID[Groupnum] = u3.GameID;
                                    u3.ComTID = us[a].ComTID;
                                    Groupnum++;
                                    if (us[a].ComTID >= 0)
                                    {
                                        SetComType(u3, Unit.BABA_11);
                                        u3.ComAttackX = us[a].ComAttackX;
                                        u3.ComAttackY = us[a].ComAttackY;
                                    }
                                    else
                                    {
                                        SetComType(u3, Unit.BABA_14);
                                        AttackAgain = 6;
                                    }
                                    if (Groupnum >= 40)
                                    {
                                        break;
                                    }
                                }
                            }

                        }
                        // With nobody gathered, the whole second pass ends for this tick.
                        if (Groupnum <= 0)
                        {
                            break;
                        }
                        ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;

                        umnum++;
                        if (us[a].ComTID >= 0)
                        {
                            ums[umnum].Type = UserMessage.MessageType.SelectTargetBuilding;
                            ums[umnum].ID[0] = us[a].Targetb.GameID;
                        }
                        else
                        {
                            ums[umnum].Type = UserMessage.MessageType.SelectTargetPosition;
                            ums[umnum].PositionX = us[a].ComAttackX;
                            ums[umnum].PositionY = us[a].ComAttackY;
                        }
                        umnum++;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a pending rescue request into one group order and leaves the rest of the cycle to
        /// the countdown.
        /// </summary>
        void Rescue()
        {
            // Runs only on the first tick after NeedRescue and only with two free slots. Lowering
            // rescuetime here starts the per-frame countdown in Update, even when the range check
            // below then drops the request.
            if (umnum < 29 && rescuetime == RESCUETIME)
            {
                rescuetime--;
            }
            else
            {
                return;
            }
            // Requests farther than DefenceRange from GatherX[0] are ignored.
            if (Utls.Getr(rescuex, rescuey, GatherX[0], GatherY[0]) > DefenceRange * DefenceRange)
            {
                return;
            }

            Groupnum = 0;
            Groupnumunlimited = 0;
            for (int a = 0; a < us.Count; a++)
            {
                // Candidates are own idle attack units of rank above 0 within DefenceRange of the
                // gather point. Each must be below BABA_10 or have a free value over 1000.
                if (us[a].DeathTime == 0 && us[a].pnum == c.pnum && us[a].action == Action.Type.None && us[a].Category.Pattern[1] && us[a].Category.rank > 0 && Utls.Getr(us[a].PositionX, us[a].PositionY, GatherX[0], GatherY[0]) < DefenceRange * DefenceRange)
                {
                    if (us[a].ComType < Unit.BABA_10 || us[a].free > 1000)
                    {
                        if (Groupnum < 40)
                        {
                            ums[umnum].ID[Groupnum] = a;
                            Groupnum++;
                        }
                        Groupnumunlimited++;
                    }
                }
            }
            // Sends three fifths of the candidates, at most 15, and nobody when that number is
            // under 5. Examples: 12 candidates give 7, 30 give 15, and 8 give 4, so no rescue is
            // sent.
            Groupnum = Groupnumunlimited * 3 / 5;
            if (Groupnum > 15)
            {
                Groupnum = 15;
            }
            if (Groupnum < 5)
            {
                Groupnum = 0;
            }
            // IDs from the group size up to 39 are set to -1, keeping the first Groupnum indices,
            // which are the units averaged below.
            for (int b = 39; b >= Groupnum; b--)
            {
                ums[umnum].ID[b] = -1;
            }
            if (Groupnum > 0)
            {
                ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;

            }
            else
            {
                return;
            }
            float x = 0;
            float y = 0;
            for (int a = 0; a < Groupnum; a++)
            {
                x += us[ums[umnum].ID[a]].PositionX;
                y += us[ums[umnum].ID[a]].PositionY;
            }
            x /= Groupnum;
            y /= Groupnum;
            umnum++;
            ums[umnum].Type = UserMessage.MessageType.SelectTargetPosition;

            // The stop point lies RescueRange from the rescue point, on the line toward the
            // group's average position. An r of 0 is replaced by 1 to avoid dividing by zero,
            // which puts the point on the rescue point itself.
            float r = (float)Math.Sqrt(Utls.Getr(rescuex, rescuey, x, y));
            if (r == 0)
            {
                r = 1;
            }
            ums[umnum].PositionX = rescuex + (x - rescuex) * RescueRange / r;
            ums[umnum].PositionY = rescuey + (y - rescuey) * RescueRange / r;
            for (int a = 0; a < Groupnum; a++)
            {
                // Units that are sent become BABA_9.
                SetComType(us[ums[umnum - 1].ID[a]], Unit.BABA_9);
            }
            umnum++;

        }
        #endregion
        #region ユーザーに提供するメソッド
        /// <summary>
        /// Game time in seconds: the frame count divided by FPS.
        /// </summary>
        public float time
        {
            get { return (float)g.Time / GameSetting.FPS; }
        }
        public int Age
        {
            get { return c.Age; }
        }
        /// <summary>
        /// Power, Beer, Faith and Score read RS slots 0 to 3 in that order; CheatResource adds to
        /// the same slots.
        /// </summary>
        public int Power
        {
            get { return c.RS[0]; }
        }
        public int Beer
        {
            get { return c.RS[1]; }
        }
        public int Faith
        {
            get { return c.RS[2]; }
        }
        public int Score
        {
            get { return c.RS[3]; }
        }
        /// <summary>
        /// Returns the value from the last ReCal, so it can be up to 60*FPS frames old.
        /// </summary>
        public int UnitAttackerCount()
        {
            return c.attacker;
        }

        /// <summary>
        /// 技術の有無
        /// &・・使いません
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool TecPushed(string name)//技術の有無を取得
        {
            // True when the first technology with this name has a percent above 0; false when no
            // name matches.
            foreach (Technology t in c.Technologys)
            {
                if (t.Name == name)
                {
                    return t.percent > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// ユニットの持っている数
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int UnitTypeCount(string name)//ユニットタイプの持つ数
        {
            // Returns the count of the first unit category whose Name matches, or 0.
            foreach (KeyValuePair<string, UnitCategory> uc in c.UnitCategories)
            {
                if (uc.Value.Name == name)
                {
                    return uc.Value.count;
                }
            }
            return 0;
        }

        /// <summary>
        /// 建物の持つ数
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int BuildingTypeCount(string name)//建物タイプの持つ数
        {
            // Returns the count of the first building category whose Name matches, or 0.
            foreach (KeyValuePair<string, BuildingCategory> bc in c.BuildingCategories)
            {
                if (bc.Value.Name == name)
                {
                    return bc.Value.count;
                }
            }
            return 0;
        }

        public int PopulationRoom()
        {
            // Free population: maxpopondata minus pop.
            return c.maxpopondata - c.pop;
        }

        #region 行動関連
        /// <summary>
        /// JobAllocate reads the three values as percent shares of all gatherers: (20,50,30) with
        /// 10 gatherers aims for 2, 5 and 3.
        /// </summary>
        public void SetResourcePercent(float a, float b, float c, float d)//資源の配分を変更する (dは単位)
        {
            GetPercent[0] = a;
            GetPercent[1] = b;
            GetPercent[2] = c;
        }

        /// <summary>
        /// Queues at most one production order. The unit is looked up in the first existing
        /// building category whose list names it. The order goes to the first idle, finished
        /// building of that category that is not already the first ID of a queued message.
        /// </summary>
        public void MakeUnit(string name)
        {
            // Needs two free slots.
            if (umnum >= 29)
            {
                return;
            }
            BuildingCategory bc2 = null;
            UnitCategory uc2 = null;
            bool uo = false;

            foreach (KeyValuePair<string, BuildingCategory> bc in c.BuildingCategories)
            {
                if (bc.Value.count != 0)
                {
                    foreach (UnitCategory uc in bc.Value.ublist)
                    {
                        if (uc.Name == name)
                        {
                            uo = true;
                            // The unit must be available (rank above -1) and affordable; a Unique
                            // unit that is already owned ends the call.
                            if (uc.rank > -1 && Utls.isCostEnough(c.RS, uc.mv.Cost))
                            {
                                bc2 = bc.Value;
                                uc2 = uc;
                                if (uc2.Unique && uc2.count >= 1)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    // The category search ends at the first category naming the unit, even if the
                    // unit was not affordable there.
                    if (uo)
                    {
                        break;
                    }
                }
            }
            if (bc2 == null)
            {
                return;
            }
            for (int a = 0; a < bs.Count; a++)
            {
                if (bs[a].GameID >= g.m_BuildingManager.Buildings.Count)
                {
                    return;
                }
                if (bs[a].Category == bc2 && bs[a].DeathTime == 0 && bs[a].pnum == c.pnum && bs[a].buttonorder == Building.ButtonOrder.None && bs[a].madepercent == 100)
                {

                    var candidate = false;
                    // Skips a building whose index is already the first ID of any slot, so that
                    // two orders are not queued to the same building.
                    foreach (var tmp in ums
                        )
                    {
                        if (tmp.ID[0] == a)
                        {
                            candidate = true;
                            break;
                        }
                    }

                    if (!candidate)
                    {
                        // The building is selected by its index in bs, then the unit kind's button
                        // is pressed.
                        ums[umnum].Type = UserMessage.MessageType.SelectNewBuilding;
                        ums[umnum].ID[0] = a;
                        umnum++;
                        ums[umnum].Type = UserMessage.MessageType.PushButton;
                        ums[umnum].ButtonID = uc2.GetKind().ID;
                        umnum++;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Queues one research order for the named technology in the first existing building
        /// category that lists it. The technology must be unfinished, not started, allowed at the
        /// current Age and affordable, and its Pre must be empty or name a finished technology.
        /// </summary>
        public void Study(string name)
        {
            if (umnum >= 29)
            {
                return;
            }
            BuildingCategory bc2 = null;
            Technology t = null;
            bool uo = false;

            foreach (KeyValuePair<string, BuildingCategory> bc in c.BuildingCategories)
            {
                if (bc.Value.count != 0)
                {
                    foreach (int a in bc.Value.tblist)
                    {
                        if (c.Technologys[a].Name == name)
                        {
                            uo = true;
                            if (!c.Technologys[a].IsFinished && c.Technologys[a].percent == 0 && c.Technologys[a].Age <= c.Age && Utls.isCostEnough(c.RS, c.Technologys[a].mv.Cost))
                            {
                                // The prerequisite is met when Pre is empty or some technology
                                // with that name is finished; the first match fixes the category.
                                foreach (Technology tt in c.Technologys)
                                {
                                    if (c.Technologys[a].Pre != string.Empty && (c.Technologys[a].Pre != tt.Name || !tt.IsFinished))
                                    {
                                        continue;
                                    }
                                    bc2 = bc.Value;
                                    t = c.Technologys[a];
                                    break;
                                }
                            }
                            // The search ends at the first matching name, whether the technology
                            // is researchable or not.
                            if (uo)
                            {
                                break;
                            }
                        }
                    }
                    if (uo)
                    {
                        break;
                    }
                }
            }
            if (bc2 == null)
            {
                return;
            }
            // Sends the order to the first idle, finished own building of that category.
            for (int a = 0; a < bs.Count; a++)
            {
                if (bs[a].GameID >= g.m_BuildingManager.Buildings.Count)
                {
                    return;
                }
                if (bs[a].Category == bc2 && bs[a].DeathTime == 0 && bs[a].pnum == c.pnum && bs[a].buttonorder == Building.ButtonOrder.None && bs[a].madepercent == 100)
                {
                    ums[umnum].Type = UserMessage.MessageType.SelectNewBuilding;
                    ums[umnum].ID[0] = a;
                    umnum++;
                    ums[umnum].Type = UserMessage.MessageType.PushButton;
                    ums[umnum].ButtonID = t.ID;
                    umnum++;
                    return;
                }
            }
        }


        /// <summary>
        /// Queues a construction order for the named building: either a new site near
        /// CenterX/CenterY or, when one is already being made, a villager sent to finish it.
        /// wallrange[0], when given, sets the wall ring's half-width in tiles.
        /// </summary>
        public void Build(string name, params int[] wallrange)
        {
            // Needs three free slots.
            if (umnum >= 28)
            {
                return;
            }
            if (c.villager < 1)
            {
                return;
            }
            bool mi = false;
            BuildingCategory bd = null;
            foreach (KeyValuePair<string, BuildingCategory> bc in c.BuildingCategories)
            {
                if (bc.Value.Name == name)
                {
                    // A rank of -1, or an unaffordable new building, ends the call.
                    if (bc.Value.rank > -1)
                    {
                        // making below 1 means nothing of this kind is under way, so a new site is
                        // searched for. Otherwise, if a villager is already building it, the only
                        // action is pressing button 1 on a building still at 0 percent with time
                        // over 1000. If no villager is building it, mi marks that one should be
                        // sent to the unfinished building.
                        if (bc.Value.making < 1)
                        {
                            if (Utls.isCostEnough(c.RS, bc.Value.mv.Cost))
                            {
                                bd = bc.Value;
                                break;
                            }
                            return;
                        }
                        else
                        {
                            for (int x = 0; x < us.Count; x++)
                            {
                                if (us[x].Targetb != null && us[x].Targetb.Category == bc.Value && us[x].UserOrder == Order.Type.Build && us[x].DeathTime == 0 && us[x].pnum == c.pnum && us[x].Category.Pattern[0])
                                {
                                    if (us[x].Targetb.madepercent == 0 && us[x].Targetb.time > 1000)
                                    {
                                        ums[umnum].Type = UserMessage.MessageType.SelectNewBuilding;
                                        ums[umnum].ID[0] = us[x].Targetb.GameID;
                                        umnum++;
                                        ums[umnum].Type = UserMessage.MessageType.PushButton;
                                        ums[umnum].ButtonID = 1;
                                        umnum++;
                                    }
                                    return;
                                }
                            }
                            mi = true;
                            bd = bc.Value;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            if (bd == null)
            {
                return;
            }

            float x2 = 0;
            float y = 0;
            Building b = null;
            float r;
            if (!mi)
            {
                // Search half-width in tiles: 16, or HouseRange for houses, plus 4 from Age 3 and
                // 5 more from Age 4. Example: a house at Age 4 uses 13+4+5 = 22.
                int range = 16;
                bool found = false;
                if (bd.type == BuildingType.House)
                {
                    range = HouseRange;
                }
                if (Age >= 3)
                {
                    range += 4;
                }
                if (Age >= 4)
                {
                    range += 5;
                }
                bool wall = false;
                // Walls are placed on a square ring instead, with half-width wallrange[0] or 20.
                if (bd.type == BuildingType.Wall)
                {
                    if (wallrange.Length >= 1)
                    {
                        range = wallrange[0];
                    }
                    else
                    {
                        range = 20;
                    }
                    wall = true;
                }
                if (!wall)
                {
                    // Tries up to TryBuild random sites around the centre, each coordinate a
                    // random tile offset times 32. x and y use different stream indices, a and
                    // a+20, with the same seed g.Time + g.Seed.
                    for (int a = 1; a < TryBuild + 1; a++)
                    {
                        x2 = CenterX + Utls.Random(-range, range + 1, g.Time + g.Seed, a) * 32;
                        y = CenterY + Utls.Random(-range, range + 1, g.Time + g.Seed, a + 20) * 32;
                        // Buildings of odd size are shifted by half a tile (16) on both axes.
                        if (bd.Size % 2 == 1)
                        {
                            x2 += 16;
                            y += 16;
                        }
                        if (g.Calculator.outMap(x2, y))
                        {
                            continue;
                        }
                        Collision2D.CollisionObject[] colSRes = null;
                        int resCount = 0;
                        // The site is checked with a footprint one tile larger on every side; it
                        // passes when the hit list is empty or holds only units of this player.
                        ScnGame.Collision2DManager.GetHitRectangle(x2, y, 32 * (bd.Size + 2), 32 * (bd.Size + 2), ref GameObj.AllMaskAttribute,
                            ref colSRes,
                            ref resCount);
                        // found becomes true only when the scan reaches the last hit without
                        // breaking on a building, a resource or a foreign unit.
                        for (int i = 0; i < resCount; i++)
                        {
                            if (colSRes[i].UserData is Building || colSRes[i].UserData is Resource)
                            {
                                break;//わかりにく・・
                            }
                            if (colSRes[i].UserData is Unit)
                            {
                                var u2 = (Unit)colSRes[i].UserData;
                                if (u2.pnum != c.pnum)
                                {
                                    break;
                                }
                            }
                            if (i == resCount - 1)
                            {
                                found = true;
                            }
                        }
                        if (resCount == 0)
                        {
                            found = true;
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                    if (!found)
                    {
                        return;
                    }
                }
                else
                {
                    // Walks the 8*range tiles of the ring one side at a time: y = +range with x
                    // rising, x = +range with y falling, y = -range with x falling, then x =
                    // -range with y rising. Example with range 20: step 0 is (-20,20) tiles from
                    // the centre, step 40 is (20,20), step 80 is (20,-20) and step 120 is
                    // (-20,-20).
                    for (int a = 0; a < range * 8; a++)
                    {
                        if (a >= 0 && a < range * 2)
                        {
                            x2 = CenterX + (a - range) * 32;
                            y = CenterY + (range) * 32;
                        }
                        if (a >= range * 2 && a < range * 4)
                        {
                            x2 = CenterX + (range) * 32;
                            y = CenterY + (-a + 3 * range) * 32;
                        }
                        if (a >= range * 4 && a < range * 6)
                        {
                            x2 = CenterX + (-a + 5 * range) * 32;
                            y = CenterY - (range) * 32;
                        }
                        if (a >= range * 6 && a < range * 8)
                        {
                            x2 = CenterX - (range) * 32;
                            y = CenterY + (a - 7 * range) * 32;
                        }
                        if (bd.Size % 2 == 1)
                        {
                            x2 += 16;
                            y += 16;
                        }

                        if (g.Calculator.outMap(x2, y))
                        {
                            continue;
                        }
                        Collision2D.CollisionObject[] colSRes = null;
                        int resCount = 0;
                        // Wall tiles are checked at their exact footprint, with no margin.
                        ScnGame.Collision2DManager.GetHitRectangle(x2, y, 32 * bd.Size, 32 * bd.Size, ref GameObj.AllMaskAttribute,
                            ref colSRes,
                            ref resCount);
                        for (int i = 0; i < resCount; i++)
                        {
                            if (colSRes[i].UserData is Building || colSRes[i].UserData is Resource)
                            {
                                break;//わかりにく・・
                            }
                            if (colSRes[i].UserData is Unit)
                            {
                                var u2 = (Unit)colSRes[i].UserData;
                                if (u2.pnum != c.pnum)
                                {
                                    break;
                                }
                            }
                            if (i == resCount - 1)
                            {
                                found = true;
                            }
                        }
                        if (resCount == 0)
                        {
                            found = true;
                        }
                        if (found)
                        {
                            //すぐ近くに対宅地がいた時だけ最終判定
                            ScnGame.Collision2DManager.GetHitCircle(x2, y, 288, ref GameObj.AllMaskAttribute,//9マス分くらいいだろう
                                 ref colSRes,
                                 ref resCount);
                            // A free wall tile is rejected when a non-allied building with Shot
                            // set, or a non-allied attack unit of rank above 0, is within 288; the
                            // first accepted tile is stored in bd.WX/bd.WY.
                            for (int i = 0; i < resCount; i++)
                            {
                                if (colSRes[i].UserData is Building)
                                {
                                    var u2 = (Building)colSRes[i].UserData;
                                    if (u2.Shot)
                                    {
                                        if (!Utls.SameTeam(c.pnum, u2.pnum, g.Civilizations))
                                        {
                                            found = false;
                                            break;
                                        }
                                    }
                                }
                                if (colSRes[i].UserData is Unit)
                                {
                                    var u2 = (Unit)colSRes[i].UserData;
                                    if (u2.Category.Pattern[1] && u2.Category.rank > 0)
                                    {
                                        if (!Utls.SameTeam(c.pnum, u2.pnum, g.Civilizations))
                                        {
                                            found = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (resCount == 0)
                            {
                                found = true;
                            }
                            if (found)
                            {
                                bd.WX = x2;
                                bd.WY = y;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        return;
                    }
                }
            }
            else
            {
                // Takes the last unfinished own building of this category in bs as the one to
                // finish.
                for (int a = 0; a < bs.Count; a++)
                {
                    if (bs[a].GameID >= g.m_BuildingManager.Buildings.Count)
                    {
                        break;
                    }
                    if (bs[a].Category == bd && bs[a].DeathTime == 0 && bs[a].madepercent < 100 && bs[a].pnum == c.pnum)
                    {
                        b = bs[a];
                        x2 = bs[a].PositionX;
                        y = bs[a].PositionY;
                    }
                }
                if (b == null)
                {
                    Console.WriteLine("バグ");
                    return;
                }
            }
            // The builder is the nearest own villager that is not already building or escaping and
            // whose bblist contains this category.
            Unit u = null;
            float min = 0;
            for (int a = 0; a < us.Count; a++)
            {
                if (us[a].DeathTime == 0 && us[a].pnum == c.pnum && us[a].Category.Pattern[0] && us[a].UserOrder != Order.Type.Build && !us[a].IsEscaping())
                {
                    foreach (BuildingCategory a2 in us[a].Category.bblist)
                    {
                        if (a2 == bd)
                        {
                            r = Utls.Getr(us[a].PositionX, us[a].PositionY, x2, y);
                            if (min == 0 || r < min)
                            {
                                min = r;
                                u = us[a];
                            }
                            break;
                        }
                    }
                }
            }
            if (bd.GetKind().Name == "魔方陣・緑")
            {
                Console.WriteLine("a");
            }
            if (u != null)
            {
                // For a new site: select the villager, press the building's button carrying the
                // site position, then give the same position again, using three slots.
                if (!mi)
                {
                    ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                    ums[umnum].ID[0] = u.GameID;
                    umnum++;
                    ums[umnum].Type = UserMessage.MessageType.PushButton;
                    ums[umnum].ButtonID = bd.GetKind().ID;
                    ums[umnum].PositionX = x2;
                    ums[umnum].PositionY = y;
                    umnum++;

                    ums[umnum].Type = UserMessage.MessageType.SelectNewPosition;
                    ums[umnum].PositionX = x2;
                    ums[umnum].PositionY = y;
                    umnum++;
                    return;
                }

                // For an unfinished building: select the villager and target the building.
                ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                ums[umnum].ID[0] = u.GameID;
                umnum++;
                ums[umnum].Type = UserMessage.MessageType.SelectTargetBuilding;
                ums[umnum].ID[0] = b.GameID;
                umnum++;

            }
        }


        public void StoryAttack()//建物に限らず攻撃させる
        {
            if (umnum >= 29)
            {
                return;
            }

            // Selects up to 40 own attack units that are idle, not waiting and below BABA_10 (or
            // with free over 1000), in list order, and sends them straight at the nearest enemy
            // target without staging.
            Groupnum = 0;
            Groupnumunlimited = 0;
            DontAttack++;
            int i = 0;
            int add = 1;
            int a = i; while (a < us.Count && a >= 0)
            {
                if (us[a].DeathTime == 0 && us[a].pnum == c.pnum && us[a].Category.Pattern[1] && !us[a].ComIsWaitingUnit)
                {
                    if (us[a].ComType < Unit.BABA_10 || us[a].free > 1000)
                    {
                        if (us[a].action == Action.Type.None)
                        {
                            if (Groupnum < 40)
                            {
                                ums[umnum].ID[Groupnum] = a;
                                Groupnum++;
                            }
                        }
                    }
                }
                if(Groupnum>0)
                {
                    ums[umnum].Type = UserMessage.MessageType.SelectNewUnit;
                }
                a += add;
            }
            if(Groupnum==0)
            {return;}
            // At most 39 IDs are kept; slots from Groupnum up to 39 are set to -1.
            if(Groupnum>=40)
            {
                Groupnum=39;
            }
            if(Groupnum<1)
            {
                Groupnum=1;
            }
            for (int b = 39; b >= Groupnum; b--)
            {
                ums[umnum].ID[b] = -1;
            }

            float x = 0;
            float y = 0;
            for (int k = 0; k < Groupnum; k++)
            {
                x += us[ums[umnum].ID[k]].PositionX;
                y += us[ums[umnum].ID[k]].PositionY;
            }
            x /= Groupnum;
            y /= Groupnum;

            umnum++;
            float ax = 0;
            float ay = 0;
            float at = -1;
            float r = 0;

            // Target choice: the nearest live non-allied building that is not a wall and has
            // started construction. Once a HomeCenter is seen, only HomeCenters compete, and the
            // first one seen replaces any earlier pick by resetting r. With no such building, the
            // nearest live non-allied unit is used, and at stays -1 when there is none.
            bool centergot = false;
            foreach (Building b in bs)
            {
                if (b.DeathTime == 0 && b.madepercent > 0 && b.Category.type != BuildingType.Wall && !Utls.SameTeam(b.pnum, c.pnum, g.Civilizations))
                {
                    if (b.Category.type == BuildingType.HomeCenter)
                    {
                        if (centergot == false)
                        {
                            centergot = true;
                            r = 0;
                        }

                    }
                    else
                    {
                        if (centergot)
                        {
                            continue;
                        }
                    }
                    if (r == 0 || Utls.Getr(x, y, b.PositionX, b.PositionY) < r)
                    {
                        ax = b.PositionX;
                        ay = b.PositionY;
                        at = b.pnum;
                        r = Utls.Getr(x, y, b.PositionX, b.PositionY);
                    }
                }
            }
            if (at == -1)
            {
                foreach (Unit u in us)
                {
                    if (u.DeathTime == 0 && !Utls.SameTeam(u.pnum, c.pnum, g.Civilizations))
                    {
                        if (r == 0 || Utls.Getr(x, y, u.PositionX, u.PositionY) < r)
                        {
                            ax = u.PositionX;
                            ay = u.PositionY;
                            at = u.pnum;
                            r = Utls.Getr(x, y, u.PositionX, u.PositionY);
                        }
                    }
                }
            }
            // ComTX/ComTY keep the target on every group member; AttackSecond later aims from
            // these values.
            for (int c = 0; c < Groupnum; c++)
            {
                us[ums[umnum - 1].ID[c]].ComTX = ax;
                us[ums[umnum - 1].ID[c]].ComTY = ay;
            }
            if (at != -1)
            {
                ums[umnum].Type = UserMessage.MessageType.SelectTargetPosition;
                // The stop point lies CloseRange short of the target, toward the group's average
                // position. Example: target (1000,0) and average (0,0) give r2 1000 and the point
                // (820,0).
                float r2 = (float)Math.Sqrt(Utls.Getr(ax, ay, x, y));
                ums[umnum].PositionX = ax + (x - ax) * CloseRange / r2;
                ums[umnum].PositionY = ay + (y - ay) * CloseRange / r2;
                for (int j = 0; j < Groupnum; j++)
                {
                    SetComType(us[ums[umnum - 1].ID[j]], Unit.BABA_12);
                }
                before = 0;
                nowattack = true;
                umnum++;
            }

        }

        /// <summary>
        /// Assembles an attack group and either charges the nearest enemy target or parks the group
        /// at a staging point. It charges later with the staged BABA_10 units once before has
        /// counted down to 30 or the group is within AttackRange.
        /// </summary>
        public void Attack()
        {
             if (umnum >= 29)
            {
                return;
            }
            Groupnum = 0;
            Groupnumunlimited = 0;
            DontAttack++;
            
            int i = 0;
            int add = 1;
            // After 10 calls without a charge of four or more units, and outside the staging
            // window, units are taken from the end of us instead of the start.
            if (DontAttack >= 10)
            {
                if (before <= 0 || before > 30)
                {
                    i = us.Count - 1;
                    add = -1;
                }

            }
            int a = i; while (a < us.Count && a >= 0)
            {
                if (us[a].DeathTime == 0 && us[a].pnum == c.pnum && us[a].Category.Pattern[1] && !us[a].ComIsWaitingUnit)
                {
                    // Outside staging, fresh units are collected: idle, not waiting, and below
                    // BABA_10 or with free over 1000. During staging, only units already at
                    // BABA_10 are taken again, up to 40.
                    if (before <= 0)
                    {
                        if (us[a].ComType < Unit.BABA_10 || us[a].free > 1000)
                        {
                            if (us[a].action == Action.Type.None)
                            {
                                if (Groupnum < 40)
                                {
                                    ums[umnum].ID[Groupnum] = a;
                                    Groupnum++;
                                }
                                Groupnumunlimited++;
                            }
                        }
                    }
                    else if (us[a].ComType == Unit.BABA_10 && Groupnum < 40)
                    {
                        ums[umnum].ID[Groupnum] = a;
                        Groupnum++;
                    }
                   
                }
                if(Groupnum>0)
                {
                    ums[umnum].Type=UserMessage.MessageType.SelectNewUnit;
                }
                a += add;
            }
            if (Groupnum == 0)
            {
                return;
            }
            // A fresh group uses two thirds of all eligible units, clamped to 1..39. Example: 9
            // eligible units give 6, and 1 eligible unit gives 0, which is raised to 1.
            if (before <= 0)
            {
                Groupnum = Groupnumunlimited * 2 / 3;
                if (Groupnum >= 40)
                {
                    Groupnum = 39;
                }
                if (Groupnum < 1)
                {
                    Groupnum = 1;
                }
                for (int b = 39; b >= Groupnum; b--)
                {
                    ums[umnum].ID[b] = -1;
                }
            }
            float x = 0;
            float y = 0;
            for (int k = 0; k < Groupnum; k++)
            {
                x += us[ums[umnum].ID[k]].PositionX;
                y += us[ums[umnum].ID[k]].PositionY;
            }
            // The group average is taken over the kept IDs; Groupnum is at least 1 at this point.
            x /= Groupnum;
            y /= Groupnum;

            umnum++;
            float ax = 0;
            float ay = 0;
            float at = -1;
            float r = 0;

            bool centergot = false;
            foreach (Building b in bs)
            {
                if (b.DeathTime == 0 && b.madepercent > 0 && b.Category.type != BuildingType.Wall && !Utls.SameTeam(b.pnum, c.pnum, g.Civilizations))
                {
                    if (b.Category.type == BuildingType.HomeCenter)
                    {
                        if (centergot == false)
                        {
                            centergot = true;
                            r = 0;
                        }

                    }
                    else
                    {
                        if (centergot)
                        {
                            continue;
                        }
                    }
                    if (r == 0 || Utls.Getr(x, y, b.PositionX, b.PositionY) < r)
                    {
                        ax = b.PositionX;
                        ay = b.PositionY;
                        at = b.pnum;
                        r = Utls.Getr(x, y, b.PositionX, b.PositionY);
                    }
                }
            }
            // Uses the same target rule as StoryAttack: HomeCenters first, then other non-wall
            // buildings, then the nearest non-allied unit.
            if (at == -1)
            {
                foreach (Unit u in us)
                {
                    if (u.DeathTime == 0 && !Utls.SameTeam(u.pnum, c.pnum, g.Civilizations))
                    {
                        if (r == 0 || Utls.Getr(x, y, u.PositionX, u.PositionY) < r)
                        {
                            ax = u.PositionX;
                            ay = u.PositionY;
                            at = u.pnum;
                            r = Utls.Getr(x, y, u.PositionX, u.PositionY);
                        }
                    }
                }
            }
            // ComTX/ComTY hold the target on each member; AttackSecond later aims from them.
            for (int a2 = 0; a2 < Groupnum; a2++)
            {
                us[ums[umnum - 1].ID[a2]].ComTX = ax;
                us[ums[umnum - 1].ID[a2]].ComTY = ay;
            }
            if (at != -1)
            {
                ums[umnum].Type = UserMessage.MessageType.SelectTargetPosition;
                float r2 = (float)Math.Sqrt(Utls.Getr(ax, ay, x, y));
                // Charges when the group is within AttackRange of the target or the staging
                // countdown is in 1..30. A charge of 4 or more units resets DontAttack.
                if (r2 < AttackRange|| (before > 0 && before <= 30))//突撃命令
                {
                    ums[umnum].PositionX = ax + (x - ax) * CloseRange / r2;
                    ums[umnum].PositionY = ay + (y - ay) * CloseRange / r2;
                    for (int j = 0; j < Groupnum; j++)
                    {
                        SetComType(us[ums[umnum - 1].ID[j]], Unit.BABA_12);
                    }
                    before = 0;
                    nowattack = true;
                    if (Groupnum>= 4)
                    {
                        DontAttack = 0;
                    }
                }
                else
                {

                    for (int j = 9; j >= 0; j--)//そこで攻撃始めるなどの行動をしても、うようよユニット参集できるように補正。
                    {
                        // befoa starts at j+1 and drops by 2 for each unit of the target's owner
                        // inside the BeforeRange circle. It also drops by 2 for each of that
                        // owner's buildings once 6 have been seen, or when the building has units
                        // to produce. At the first point where befoa reaches 0 or less, j steps
                        // back one place, farther out, and the search stops; otherwise the last
                        // point tried, 540 from the target, is kept. Example: j 9 tries 1800 with
                        // befoa 10, and if that point is already dense the group stops at 1940.
                        short befoa = (short)(j + 1);
                        ums[umnum].PositionX = ax + (x - ax) * (BeforeCenterRange + BeforeRangePlus * j) / r2;
                        ums[umnum].PositionY = ay + (y - ay) * (BeforeCenterRange + BeforeRangePlus * j) / r2;

                        Collision2D.CollisionObject[] colSRes = null;
                        int resCount = 0;
                        int s = 0;
                        ScnGame.Collision2DManager.GetHitCircle(ums[umnum].PositionX, ums[umnum].PositionY, BeforeRange, ref GameObj.AllMaskAttribute,
                        ref colSRes,
                        ref resCount);
                        for (int n = 0; n < resCount; n++)
                        {
                            if (colSRes[n].UserData is Building)
                            {
                                var b = (Building)colSRes[n].UserData;
                                if (b.pnum == at)
                                {
                                    s++;
                                    if (s >= 6 || (b.Category.ublist != null && b.Category.ublist.Count > 0))
                                    {
                                        befoa -= 2;
                                    }
                                }

                            }
                            if (colSRes[n].UserData is Unit)
                            {
                                var u2 = (Unit)colSRes[n].UserData;
                                if (u2.pnum == at)
                                {
                                    befoa -= 2;
                                }
                            }
                        }
                        if (befoa <= 0)
                        {
                            j++;
                            ums[umnum].PositionX = ax + (x - ax) * (BeforeCenterRange + BeforeRangePlus * j) / r2;
                            ums[umnum].PositionY = ay + (y - ay) * (BeforeCenterRange + BeforeRangePlus * j) / r2;
                            break;
                        }
                    }
                    // Staged units become BABA_10 so that later calls find them again.
                    for (int j = 0; j < Groupnum; j++)
                    {
                        SetComType(us[ums[umnum - 1].ID[j]], Unit.BABA_10);
                    }
                    // The countdown starts only when it is not already running. Example: a MapSize
                    // of 160 gives 120 ticks, and a charge becomes possible when 30 remain, 90
                    // ticks later.
                    if (before == 0)
                    {
                        before += g.map.MapSize * 3 / 4;
                    }
                }
                umnum++;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Adds the given amounts straight to RS slots 0 to 3, with no checks.
        /// </summary>
        public void CheatResource(int aa, int bb, int cc, int dd)
        {
            c.RS[0] += aa;
            c.RS[1] += bb;
            c.RS[2] += cc;
            c.RS[3] += dd;
        }


        #region 特別仕様
        /// <summary>
        /// AllAttack stays set; nothing in this class clears it.
        /// </summary>
        public void EAttack()
        {
            AllAttack = true;
        }

        /// <summary>
        /// Never gives up while any civilization has won. When no civilization whose user is not a
        /// ComBase is still Normal, the team score sums of Normal civilizations are compared, and a
        /// lower own sum means giving up. In every other case it gives up only when it has no
        /// living HomeCenter and pop is below 10.
        /// </summary>
        bool DoGiveUp()
        {
            foreach (var a in g.Civilizations)
            {
                if (a.State == Rule.State.Win)
                {
                    return false;
                }
            }
            {
                bool b = false;
                foreach (var a in g.Civilizations)
                {
                    if (!(g.user[a.pnum] is ComBase) && a.State == Rule.State.Normal)
                    {
                        b = true;
                        break;
                    }
                }
                if (!b)
                {
                    // Teams are numbered from 1 and stored at index team-1 of eight slots.
                    // Example: own team 1 at 500 and team 2 at 800 means giving up.
                    int[] scores = new int[8];
                    foreach (var a in g.Civilizations)
                    {
                        if (a.State == Rule.State.Normal)
                        {
                            scores[a.team - 1] += a.Score;
                        }
                    }
                    foreach (var a in scores)
                    {
                        if (a > scores[c.team - 1])
                        {
                            return true;
                        }
                    }
                }
            }
            // Any living own HomeCenter anywhere in the building list keeps the player in the
            // game.
            var centerAlive = g.m_BuildingManager.Buildings.FirstOrDefault(b => b.Alives() && b.pnum == c.pnum && b.Category.type == BuildingType.HomeCenter);
            if (centerAlive != null)
            {
                return false;
            }
            if (c.pop >= 10)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
