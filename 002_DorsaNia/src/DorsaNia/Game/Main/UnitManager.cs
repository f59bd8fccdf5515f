/*
 * Keeps every unit in one reusable list and runs each unit's life from spawn to removal. AddUnit
 * reuses a slot whose DeathTime is 1, or appends a new one, then resets all per-unit state and
 * takes stats from a UnitKind through Copy. Copy can also be called on a living unit to change its
 * kind, moving its map sight and carrying damage over to the new HP. Each Update runs orders, then
 * events, then Die. Die starts a countdown for each unit whose HP reached 0, and at the end of
 * that countdown frees the slot for AddUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaNia.Game.Main;

namespace DorsaNia.Game.Main
{
	public class UnitManager
	{
		GameMain main;
		public List<Unit> Units { get; private set; }
		/// <summary>
		/// Next value CreateNewArrayID hands out; it starts at 1 and is only ever incremented.
		/// </summary>
		uint m_array_id = 1;

		internal UnitManager(ScnGame g)
		{
			this.main = g.Main;
			Units = new List<Unit>();
		}

		/// <summary>
		/// NextAIFrame用のID生成。
		/// いかなるユニットクラスのインスタンスも内部変数に保存してはならない。
		/// まして参照してはならない。
		/// ユニットのインスタンスが変われば、ＩＤも変わる。
		/// </summary>
		/// <remarks>略すると、ユニットのキャッシュ禁止、という…。</remarks>
		/// <returns>NextAIFrameに渡せる値</returns>
		public uint CreateNewArrayID()
		{
			// Returns the current counter and then advances it, so the first call gives 1 and the
			// second gives 2.
			var res = m_array_id;
			m_array_id++;
			return res;
		}

		public Unit AddUnit(float x, float y, int pnum, string name)
		{
			// Matches the civilization's categories by Name and returns on the first match in
			// enumeration order; with no match the method returns null. pnum indexes Civilizations
			// directly.
			var lst = main.Civilizations[pnum].UnitCategories.Select(a => a.Value).Where(a => a.Name == name);
			foreach (var c in lst)
			{
				return AddUnit(x, y, pnum, c);
			}
			return null;
		}

		public Unit AddUnit(float x, float y, int pnum, UnitCategory category)
		{
			Unit u = null;
			// A DeathTime of 1 marks a slot whose death countdown in Die has finished, so it is
			// reused; only when none exists is a new Unit created with index Units.Count.
			u = Units.FirstOrDefault(a => a.DeathTime == 1);
			if (u == null)
			{
				u = new Unit(4, main, Units.Count);
				Units.Add(u);
			}

			// Clearing Kind makes Copy treat the unit as new, so Copy neither withdraws old sight
			// nor subtracts an old base HP.
			u.Kind = null;
			u.Category = category;
			u.DeathTime = 0;

			u.pnum = pnum;
			u.PositionX = x;
			u.PositionY = y;
			u.PositionZ = 0;
			Utls.SetonMAP(ref u.MX, ref u.MY, u.PositionX, u.PositionY, u.main.map.MapSize);

			// A negative rank falls back to the category's first kind.
			if (category.rank >= 0)
			{
				Copy(u, category.Kinds[category.rank]);
			}
			else
			{
				Copy(u, category.Kinds[0]);
			}

			u.Reset();
			u.Show();
			u.Enable = true;
			u.action = DorsaNia.Game.Main.Action.Type.None;
			u.time = 0;

			u.AFrame = 0;
			u.Targetu = null; u.Targetb = null; u.Targetr = null;
			u.TargetrType = -1;
			u.IsHitEnable = true;
			u.Direction = 0;

			u.RFrame = 0;
			u.free = 0;
			u.Gettime = 0;
			u.EscapeTime = 0;
			u.Command = CommandType.Normal;
			for (var i = 0; i < u.StationFrame.Length; i++) u.StationFrame[i] = 0;
			u.ComIsWaitingUnit = false;

			u.AIReset();
			ComAI.SetComType(u, 0);

			u.Position.X = -10000;
			u.Position.Y = -10000;
			u.Radius = u.Category.Radius;
			u.flag = 0;
			u.StatingBuilding = null;

			// Population is counted up here; Die counts it down again with PlusPop(u, -1).
			u.main.Civilizations[pnum].PlusPop(u, +1);
			u.BeginCol();

			// Experience, creation score, spawn effect and sound apply only once the game has
			// started.
			if (main.IsStarted())
			{
				main.Civilizations[pnum].RS[3] += u.Kind.MakeExp;
				main.Civilizations[pnum].AddCreateScore(u.Category.mv);
				main.m_BulletManager.AddEffectBullet(u.PositionX, u.PositionY, u.pnum, "ユニット生成", null);

				if (main.DrawnUserNumber == u.pnum)
				{
					StaticSoundContainer.GetSound("CreatedUnit", new StaticSoundContainer[] { u.Kind.SEContainer, CommonResource.StaticSounds }).Play();
				}
			}
			return u; 
		}

		public void Copy(Unit u, UnitKind uk)
		{
			// b_hp is the base HP of the kind being replaced, or 0 when the unit has no Kind yet.
			var b_hp = 0;
			bool on_map = true;
			if (u.Kind == null) on_map = false;
			if (on_map) b_hp = u.Kind.bHP;

			// The old sight is withdrawn using the old SightonMap before that value is
			// overwritten, and the new sight is added below; both steps are skipped while
			// DeathTime is not 0.
			if (on_map && u.DeathTime == 0)
			{
				u.main.map.GetSight(-1, u.MX, u.MY, u.pnum, u.main.Civilizations[u.pnum].team, u.SightonMap);
			}

			// HP rises by the increase in base HP, so damage already taken is kept: with base 100,
			// HP 70 and a new base of 120, HP becomes 90. A lower base leaves HP alone, and the
			// next step caps it at the new maximum.
			if (Math.Round(uk.v.HP, MidpointRounding.ToEven) - b_hp >= 0) u.HP += (int)Math.Round(uk.v.HP, MidpointRounding.ToEven) - b_hp;
			u.Kind = uk;
			if (u.HP >= uk.v.HP) u.HP = uk.v.HP;

			// Rounding is to even, so 2.5 becomes 2 and 3.5 becomes 4.
			u.ATK = (int)Math.Round(uk.v.ATK, MidpointRounding.ToEven);
			u.BATK = (int)Math.Round(uk.v.BATK, MidpointRounding.ToEven);
			u.ASPD = (int)Math.Round(uk.v.ASPD, MidpointRounding.ToEven);
			u.ADLY = (int)Math.Round(uk.v.ADLY, MidpointRounding.ToEven);
			u.BDEF = uk.v.BDEF;
			u.DEF = uk.v.DEF;
			u.Sight = uk.v.SightReal;
			u.SightonMap = uk.v.Sight;
			u.Range = uk.v.Range;
			u.ShortestRange = uk.v.ShortestRange;
			u.Speed = uk.v.Speed;

			if (u.DeathTime == 0)
			{
				u.main.map.GetSight(+1, u.MX, u.MY, u.pnum, u.Team, u.SightonMap);
			}

			// Range is raised to at least the unit's Radius, truncated to an int.
			if (u.Range < u.Radius) u.Range = (int)u.Radius;
		}

		public Unit[] GetUnits(Func<Unit, bool> match)
		{
			// The filter runs in parallel, so match may run on several threads at once, and the
			// order of the result is not guaranteed to follow Units.
			return Units.AsParallel().Where(u => u != null && u.Alives() && match(u)).ToArray();
		}

		internal void Update(GameMain g)
		{
            // Die runs last, so units whose HP reached 0 during this frame's orders or events are
            // handled in the same update.
            g.orderManager.UnitUpdate(this, g.m_BuildingManager, g.resourceManager, g.Civilizations);
			DorsaNia.Game.Main.Event.UnitUpdate(g);

			Die(g.Civilizations);
		}

		internal void DrawMinimap()
		{
			for (int i = 0; i < Units.Count; i++) Units[i].DrawMinimap();
		}

		/// <summary>
		/// A fresh death sets DeathTime to 35. Each later update lowers it by one, so after 34
		/// updates it reaches 1; at that point the unit's kind, category and owner are cleared.
		/// </summary>
		private void Die(Civilization[] c)
		{
			// DeathTime 0:生存中 1:消滅 2-34 消滅待ち            
			Bullet bullet;
			int j;
            foreach(var u in Units)        
			{
                if (u.DeathTime == 1) continue; //死後

                if (u.DeathTime > 1) //死亡直後
                {
                    u.DeathTime--;
                    if (u.DeathTime == 1)//最初の消滅へ
                    {
                        // Removes the radius-3 sight added at the moment of death.
                        u.main.map.GetSight(-1, u.MX, u.MY, u.pnum, u.Team, 3);

                        u.Kind = null;
                        u.Category = null;
                        // The alive check runs while pnum still names the owner, before it is set
                        // to -1.
                        c[u.pnum].Rule.CheckAlive();
                        u.pnum = -1;

                        Utls.RemovefromSelect(c, u);
                    }
                    if (u.DeathTime >= 55)
                    {
                        u.DeathTime = 0; u.HP = 0;
                    }
                }
                if (u.DeathTime == 0 && u.HP <= 0) //死亡したてのユニット
                {
                    // A KilledFrom of 0 or more names the killing player. That player earns
                    // BreakExp, score and a kill count unless it owns the unit. The victim's owner
                    // earns BrokenExp.
                    if (u.KilledFrom >= 0) //誰かに殺された
                    {
                        if (u.pnum != u.KilledFrom) //味方殺し以外
                        {
                            //殺したやつにポインタ
                            c[u.KilledFrom].RS[3] += u.Kind.BreakExp;
                            c[u.KilledFrom].AddUnitBreakScore(u.Category.mv);
                            c[u.KilledFrom].KillUnitsCount++;
                        }

                        if (u.pnum >= 0)
                        {
                            //自分にポインタ
                            c[u.pnum].RS[3] += u.Kind.BrokenExp;
                        }
                    }
                    else if (u.pnum >= 0) //自殺
                    {
                        // With no killer, the creation score given at spawn is taken back.
                        c[u.pnum].RemoveCreateScore(u.Category.mv);
                        c[u.pnum].RS[3] += u.Kind.SuicideExp;
                    }

                    u.HP = 0;
                    u.KilledFrom = -1;
                    u.DeathTime = 35;

                    u.Geto = null;
                    u.Targetu = null; u.Targetb = null; u.Targetr = null;
                    u.TargetrType = -1;

                    u.TargetCollision = null;
                    u.ClearOrder();

                    u.EscapingFromBuildingTime = 0;
                    u.StatingBuilding = null;

                    u.Hide();
                    u.SetTexture(0, null);
                    u.SetTexture(1, null);
                    u.Enable = false;

                    // The death effect is tried in order: the kind's DeathEffect, then the
                    // category name with 消滅 appended, then the generic effect. Direction is copied
                    // only to an effect returned by the first two calls.
                    bullet = null;
                    if (u.Kind.DeathEffect != string.Empty)
                        bullet = u.main.m_BulletManager.AddEffectBullet(u.PositionX, u.PositionY, u.pnum, u.Kind.DeathEffect, null);
                    if (bullet == null) bullet = u.main.m_BulletManager.AddEffectBullet(u.PositionX, u.PositionY, u.pnum, u.Category.Name + "消滅", null);
                    if (bullet == null) u.main.m_BulletManager.AddEffectBullet(u.PositionX, u.PositionY, u.pnum, "ユニット消滅", null);
                    if (bullet != null && bullet.Category.UseDirection) bullet.Direction = u.Direction;

                    // The sound plays only if the unit is roughly within the drawn player's
                    // screen.
                    if (Utls.IsPointInPlayerScreenRough(u.PositionX, u.PositionY, u.main, u.main.DrawnUserNumber))
                    {
                        StaticSoundContainer.GetSound("BreakUnit", new StaticSoundContainer[] { u.Kind.SEContainer, CommonResource.StaticSounds }).Play();
                    }

                    u.SetColGroup(0);
                    u.EndCol();

                    for (var i = 0; i < u.GroupNum.Length; i++)
                    {
                        u.GroupNum[i] = 0;
                    }
                    c[u.pnum].PlusPop(u, -1);

                    Utls.SetonMAP(ref u.MX, ref u.MY, u.PositionX, u.PositionY, u.main.map.MapSize);
                    // The living sight is replaced by a fixed radius-3 sight at the place of
                    // death, which the countdown withdraws when it reaches 1.
                    u.main.map.GetSight(-1, u.MX, u.MY, u.pnum, u.Team, u.SightonMap);
                    u.main.map.GetSight(+1, u.MX, u.MY, u.pnum, u.Team, 3);

                    Ability.Disable(u);

                    for (j = 0; j < u.Seffect.Length; j++)
                        StatusEffect.Disable(u.Seffect[j]);
                    u.IsEffected = false;

                    u.AIReset();
                    ComAI.SetComType(u, 0);
                    u.ComTID = -1;

                    Utls.RemovefromSelect(c, u);
                }
			}
		}

	}
}
