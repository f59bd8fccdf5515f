/*
 * Fills an array of command-button slots for the local player's current selection, using that
 * civilization's ButtonEvent table. getButton builds the normal command grid for a selected
 * building, or for the first selected unit when there is no building. getMakingButton,
 * getArrayButton and getStationButton list the production queue, the multi-selection and the
 * stationed units. Each of these clears the slots first, and the last three also count the filled
 * ones through a ref parameter. Put and Find map event kinds to fixed slots. A disabled button is
 * parked 20 slots higher, so the array needs at least 40 entries for getButton. DrawDescription
 * later renders a tooltip for the event kept in id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main
{
    //コマンドボタンの枠ひとつ（ButtonEventManager のイベントを選択中の物に合わせて並べたもの）
    class ButtonState
    {
        const int DelayMax = 10;// 押せなくなってから無効表示にするまでのフレーム数
        const int StopRepairTimeMax = 300;// 攻撃されてから修理できるまでの時間(Event.cs)

        // 5x4 の通常ボタンのうち固定ボタンの位置(2段目は CommandType の順、Bars.cs と同じ)
        const int SlotStance = 10;
        const int SlotStop = 15;
        const int SlotStation = 16;
        const int SlotUnStation = 17;
        const int SlotRepair = 18;
        const int SlotDelete = 19;

        internal int x;
        internal int y;
        internal int Number = -1;// 押せるボタンのイベント番号(押せない・無いときは -1)
        internal int GameID = -1;// 配列ボタンのユニット
        internal string Name = string.Empty;
        internal string Category = string.Empty;
        internal string HotKeyName = string.Empty;
        internal Texture Texture;
        internal Texture Texture_rv;
        internal float life;// HPの棒の長さ(0～40)
        internal float percent;// 通常ボタンは 0～1、作成ボタンは 0～100
        internal int DelayCount { get; private set; }

        int id;// 表示するイベント番号(説明用)

        internal void ResetDelayCount()
        {
            DelayCount = DelayMax;
        }

        internal void DecrementDelayCount()
        {
            DelayCount--;
        }

        void Clear()
        {
            id = 0;
            Number = -1;
            GameID = -1;
            Name = string.Empty;
            Category = string.Empty;
            HotKeyName = string.Empty;
            Texture = null;
            Texture_rv = null;
            life = 0;
            percent = 0;
        }

        /// <summary>
        /// A disabled button still keeps its id, so its name, icon and description can be shown,
        /// but Number becomes -1, so it cannot be pressed.
        /// </summary>
        void Set(ButtonEvent[] events, int id, bool enabled, string hotKeyName)
        {
            this.id = id;
            Number = enabled ? id : -1;
            Name = events[id].Name;
            Category = events[id].Category;
            HotKeyName = hotKeyName;
            Texture = events[id].Texture;
            Texture_rv = events[id].Texture_rv;
        }

        /// <summary>通常ボタンを置く。押せないものは slot + 20 に置き、押せるものがあればそちらを表示する</summary>
        static ButtonState Put(ButtonState[] bs, int slot, bool enabled, ButtonEvent[] events, int id, string hotKeyName)
        {
            if (slot < 0 || slot >= 20 || id <= 0 || bs[slot].id > 0)
            {
                return null;
            }
            if (!enabled)
            {
                slot += 20;
                if (bs[slot].id > 0)
                {
                    return null;
                }
            }
            bs[slot].Set(events, id, enabled, hotKeyName);
            return bs[slot];
        }

        /// <summary>固定ボタン(削除、停止など)のイベント番号</summary>
        static int Find(ButtonEvent[] events, int kind)
        {
            // Index 0 is skipped, and the scan stops at the first null entry. A result of 0 means
            // that no event of this kind exists.
            for (int i = 1; i < events.Length && events[i] != null; i++)
            {
                if (events[i].kind == kind)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>ショートカットの名前(ShortcutMsg の "RedArmy.Create" など)</summary>
        static string HotKey(string owner, string suffix)
        {
            return owner == string.Empty ? string.Empty : owner + suffix;
        }

        //選択中の建物(sb が null なら選択中の物)の通常ボタン
        internal static void getButton(ButtonState[] bs, int n, GameMain g, Building sb)
        {
            Civilization c = g.Civilizations[n];
            ButtonEvent[] events = c.mBEM.ButtonEvents;
            foreach (ButtonState b in bs)
            {
                b.Clear();
            }

            if (sb == null)
            {
                sb = c.SBuilding;
            }
            // A selected live building takes precedence, so unit buttons only appear when there is
            // no such building.
            if (sb != null && sb.Alives())
            {
                // When another player's building is selected, the slots stay cleared and no
                // commands are offered.
                if (sb.pnum != n)
                {
                    return;
                }
                // Delete is placed before the completion check, so an unfinished building can
                // still be removed, but it gets nothing else.
                Put(bs, SlotDelete, true, events, Find(events, 10), "Delete");
                if (!sb.IsCompleted())
                {
                    return;
                }
                BuildingCategory bc = sb.Category;
                if (bc.StationCount > 0)
                {
                    Put(bs, SlotUnStation, true, events, Find(events, 13), "UnStation");
                }
                if (sb.repairing)
                {
                    Put(bs, SlotRepair, true, events, Find(events, 31), "StopRepair");
                }
                else
                {
                    ButtonState repair = Put(bs, SlotRepair, true, events, Find(events, 30), "Repair");
                    if (repair != null)
                    {
                        // The repair button shows how far the post-attack wait has run; for
                        // example, StopRepairTime 150 gives 150/300 = 0.5.
                        repair.percent = (float)sb.StopRepairTime / StopRepairTimeMax;
                    }
                }
                //研究(前提の技術と時代が足りないものは押せない)
                foreach (int t in bc.tblist)
                {
                    Technology tec = c.Technologys[t];
                    if (tec.IsBasic || tec.IsFinished)
                    {
                        continue;
                    }
                    // A technology is pressable only when its age is at most the civilization's
                    // age and its prerequisite, if one is named, is finished. Basic and finished
                    // technologies get no button at all.
                    bool ready = tec.Age <= c.Age && (tec.Pre == string.Empty || c.Technologys.Any(p => p.Name == tec.Pre && p.IsFinished));
                    Put(bs, tec.Button, ready, events, tec.ID, tec.HotKeyName == string.Empty ? string.Empty : HotKey(bc.HotKeyName, ".Tech." + tec.HotKeyName));
                }
                //ユニットの作成(研究前のものは押せない)
                foreach (UnitCategory uc in bc.ublist)
                {
                    // A unit category with a negative rank is shown but disabled.
                    Put(bs, uc.Button, uc.rank >= 0, events, uc.GetKind().ID, HotKey(uc.HotKeyName, ".Create"));
                }
            }
            else if (c.SUnit[0] != null && c.SUnit[0].Alives())
            {
                Unit u = c.SUnit[0];
                if (u.pnum != n)
                {
                    return;
                }
                Put(bs, SlotStop, true, events, Find(events, 11), "Stop");
                Put(bs, SlotStation, true, events, Find(events, 12), "Station");
                Put(bs, SlotDelete, true, events, Find(events, 10), "Delete");
                // The four stance buttons appear if any live selected unit's category has
                // Pattern[1] set, not only the first unit's.
                if (c.SUnit.Any(a => a != null && a.Alives() && a.Category.Pattern[1]))
                {
                    Put(bs, SlotStance + (int)CommandType.Normal, true, events, Find(events, 21), "MoveState");
                    Put(bs, SlotStance + (int)CommandType.Attack, true, events, Find(events, 22), "AttackState");
                    Put(bs, SlotStance + (int)CommandType.PositionFire, true, events, Find(events, 23), "HoldPositionState");
                    Put(bs, SlotStance + (int)CommandType.OrderOnly, true, events, Find(events, 25), "HoldFireState");
                }
                //スペルカード(チャージ中は進み具合を表示)
                Ability spell = u.Kind.spell;
                if (spell != null && spell.enable)
                {
                    ButtonState s = Put(bs, spell.Button, true, events, spell.ID, HotKey(u.Category.HotKeyName, ".Spell"));
                    if (s != null && spell.ChargeTime > 0 && spell.ChargeTimeMAX > 0)
                    {
                        // This is the fraction charged so far: ChargeTime 30 of ChargeTimeMAX 120
                        // gives 1 - 0.25 = 0.75. It is set only while charging is in progress.
                        s.percent = 1 - (float)spell.ChargeTime / spell.ChargeTimeMAX;
                    }
                }
                //建設(研究前のものは押せない)
                foreach (BuildingCategory bc in u.Category.bblist)
                {
                    Put(bs, bc.Button, bc.rank >= 0, events, bc.GetKind().ID, HotKey(bc.HotKeyName, ".Create"));
                }
            }
        }

        //選択中の自分の建物で建造中・研究中・作成中のもの
        internal static void getMakingButton(ButtonState[] bs, int n, GameMain g, ref int count)
        {
            foreach (ButtonState b in bs)
            {
                b.Clear();
            }
            Civilization c = g.Civilizations[n];
            Building sb = c.SBuilding;
            if (sb == null || !sb.Alives() || sb.pnum != n)
            {
                return;
            }
            ButtonEvent[] events = c.mBEM.ButtonEvents;
            // Only one case applies. An unfinished building shows itself, a building that is
            // studying shows the technology, and a building that is making units shows its queue.
            // Only bs[0] gets a progress value.
            if (!sb.IsCompleted())
            {
                bs[0].Set(events, sb.Kind.ID, true, string.Empty);
                bs[0].percent = sb.madepercent;
                count = 1;
            }
            else if (sb.buttonorder == Building.ButtonOrder.Studying && sb.newID >= 0)
            {
                Technology tec = c.Technologys[sb.newID];
                bs[0].Set(events, tec.ID, true, string.Empty);
                bs[0].percent = tec.percent;
                count = 1;
            }
            else if (sb.buttonorder == Building.ButtonOrder.Making)
            {
                // count is incremented rather than assigned here, so the result depends on the
                // value the caller passed in.
                for (int i = 0; i < sb.makeamount && i < bs.Length; i++)
                {
                    bs[i].Set(events, c.UnitCategories[sb.makeID[i]].GetKind().ID, true, string.Empty);
                    count++;
                }
                bs[0].percent = sb.unitpercent;
            }
        }

        //複数選択しているユニット
        internal static void getArrayButton(ButtonState[] bs, int n, GameMain g, ref int count)
        {
            foreach (ButtonState b in bs)
            {
                b.Clear();
            }
            Civilization c = g.Civilizations[n];
            // Fewer than two selected units produce no buttons. The loop also stops at the first
            // null selection entry.
            if (c.SUnitCount < 2)
            {
                return;
            }
            // count serves as both the next slot index and the result, so dead units are skipped
            // without leaving gaps.
            for (int i = 0; i < c.SUnit.Length && c.SUnit[i] != null && count < bs.Length; i++)
            {
                Unit u = c.SUnit[i];
                if (!u.Alives())
                {
                    continue;
                }
                bs[count].Set(g.Civilizations[u.pnum].mBEM.ButtonEvents, u.Kind.ID, true, string.Empty);
                bs[count].GameID = u.GameID;
                // The health bar is scaled to 40 units, so a unit at 50 HP of 100 gets a bar of
                // 20.
                bs[count].life = 40 * u.HP / u.Kind.v.HP;
                count++;
            }
        }

        //選択中の自分の建物に駐留しているユニット(番号は slist と同じ)
        internal static void getStationButton(ButtonState[] bs, int n, GameMain g, ref int count)
        {
            foreach (ButtonState b in bs)
            {
                b.Clear();
            }
            Building sb = g.Civilizations[n].SBuilding;
            if (sb == null || !sb.Alives() || sb.pnum != n || sb.slist == null)
            {
                return;
            }
            // The slot index equals the slist index, so a dead or null stationed unit leaves an
            // empty slot, and count only counts the filled slots.
            for (int s = 0; s < sb.slist.Count && s < bs.Length; s++)
            {
                Unit u = sb.slist[s];
                if (u != null && u.Alives())
                {
                    bs[s].Set(g.Civilizations[u.pnum].mBEM.ButtonEvents, u.Kind.ID, true, string.Empty);
                    bs[s].GameID = u.GameID;
                    bs[s].life = 40 * u.HP / u.Kind.v.HP;
                    count++;
                }
            }
        }

        //暇な農民を探すボタン
        internal static void getFreeButton(ButtonState[] bs, int n, GameMain g)
        {
            ButtonEvent[] events = g.Civilizations[n].mBEM.ButtonEvents;
            // Only slot 0 is cleared and set, and every other slot keeps its earlier contents.
            bs[0].Clear();
            bs[0].Set(events, Find(events, 50), true, "Neet");
        }

        //ボタンの説明(名前とショートカット、コスト、説明文)
        internal void DrawDescription(ButtonEvent[] events, Civilization c, ScnUI ui)
        {
            if (id <= 0 || !c.CanDrawButtonDescription())
            {
                return;
            }
            ButtonEvent e = events[id];
            float[] cost = null;
            List<string> description = null;
            // The cost and description are looked up by kind: 0 for a technology by name, 1 for a
            // building category, 2 for a unit category, and 3 for a unit kind's spell. If several
            // entries match, the last one wins, and an unknown kind leaves both values null.
            switch (e.kind)
            {
                case 0:
                    foreach (Technology t in c.Technologys.Where(a => a.Name == e.Name))
                    {
                        cost = t.mv.Cost;
                        description = t.Description;
                    }
                    break;
                case 1:
                    foreach (BuildingCategory bc in c.BuildingCategories.Values.Where(a => a.Name == e.Category))
                    {
                        cost = bc.mv.Cost;
                        description = bc.Kinds.Where(a => a.Name == e.Name).Select(a => a.Description).FirstOrDefault();
                    }
                    break;
                case 2:
                    foreach (UnitCategory uc in c.UnitCategories.Values.Where(a => a.Name == e.Category))
                    {
                        cost = uc.mv.Cost;
                        description = uc.Kinds.Where(a => a.Name == e.Name).Select(a => a.Description).FirstOrDefault();
                    }
                    break;
                case 3:
                    foreach (UnitKind k in c.UnitKinds.Where(a => a.Name == e.Category))
                    {
                        cost = k.spell.Cost;
                        description = k.spell.Description;
                    }
                    break;
            }

            List<string> lines = new List<string>();
            string key = DorsaNia.Game.User.ShortCut.ShortcutMsg.Instance.GetShortcutString(HotKeyName);
            lines.Add(key == string.Empty ? e.Name : e.Name + " [" + key + "]");
            // The cost line lists only non-zero entries from the first four values; for example,
            // {50, 0, 20, 0} becomes "魔力:50 信仰:20".
            if (cost != null && cost.Any(a => a != 0))
            {
                string[] resources = { "魔力", "酒", "信仰", "得点" };
                lines.Add(string.Join(" ", Enumerable.Range(0, 4).Where(i => cost[i] != 0).Select(i => resources[i] + ":" + cost[i])));
            }
            if (description != null)
            {
                lines.AddRange(description);
            }

            //コマンドボタンの上に右寄せで表示
            int margin = 2;
            int lineHeight = CommonResource.Font.FontSize + margin;
            int width = lines.Max(a => CommonResource.Font.GetTextLength(a));
            // The box is right-aligned to IconBoxXR and sits above IconBoxY. Its height grows
            // upward with the number of lines, and its width is set by the longest line.
            int left = SystemData.BattleUI_IconBoxXR - width - margin;
            int top = SystemData.BattleUI_IconBoxY - lineHeight * lines.Count - margin * 2;
            // The translucent background is drawn at priority 19, below the text, which _DrawText
            // draws at 20.
            ui.DrawRectangle(new Vector2D(left - margin, top - margin), Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1, 1),
                new RectF(0, 0, width + margin * 2, lineHeight * lines.Count + margin), null, new Color(0, 0, 0, 0.7f), AlphaBlend.Normal, 19);
            for (int i = 0; i < lines.Count; i++)
            {
                ui._DrawText(left, top + lineHeight * i, lines[i], 1, 1, 1);
            }
        }
    }
}
