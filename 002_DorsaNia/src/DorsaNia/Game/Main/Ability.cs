/*
 * Abstract base for scripted spell-card abilities. Script code builds the concrete instance
 * through CreateFromInitialize, and AbilityInit must then be called so the manager and game fields
 * are set before any other member uses them. Each static driver first calls StatusSet to point the
 * ability at its current unit, building or bullet and that owner's civilization, and then calls a
 * hook: Update each frame, PreUpdate, Init for bullets, or StatusEffect for lingering effects.
 * Timed effects live in the fixed-length Seffect slot array of a WorkObj. StartAbility and
 * EndAbility switch the unit's kind and reset the charge.
 */
using System.IO;
using System.Collections.Generic;
using Microsoft.Scripting.Hosting;
using IronPython;
using IronPython.Hosting;
using IronPython.Runtime;

namespace DorsaNia.Game.Main
{
	internal class StatusEffect
	{
		internal int time;
		internal Ability spell;

		/// <summary>
		/// Empties a slot: a null spell is what AddEffect and UsedAbility look for when placing a
		/// new effect.
		/// </summary>
		public static void Disable(StatusEffect s)
		{
			s.time = 0;
			s.spell = null;
		}
	}

    internal abstract class None
    {
        public None(byte priority) { }
    }

	public abstract class Ability
{
		public bool enable;
		public string name = "スペルカード";
		public string Load = string.Empty;
		public int time = 60;
		public int Button;
		public int AbilityTime;
		public int ID;
        public int type;
        public int ChargeTimeMAX;
        public int CoolTime;
        public int ChargeTime;
        public List<string> Description = new List<string>();
        public float TargetX;
        public float TargetY;
        public float[] Cost = new float[4];
        internal UnitKind uk;
        public Unit u;
        public Building b;
        public Bullet bullet;
        public Civilization civ;
		public Civilization[] civilizations;
		public BulletManager MBullet;
		public UnitManager MUnit;
		public BuildingManager MBuilding;
		internal GameMain gm;
		/// <summary>
		/// Holds the script scope only while CreateFromInitialize runs and is set back to null
		/// afterwards.
		/// </summary>
		internal static Scope scope;
        public abstract void Update();
        public abstract void PreUpdate();
        public abstract void StatusEffect();
        public int pnum { get; private set; }


        internal void AbilityInit(GameMain g)
		{
            MBullet = g.m_BulletManager;
            MUnit = g.m_UnitManager;
            MBuilding = g.m_BuildingManager;
			gm = g;
			civilizations = gm.Civilizations;
		}

        public void StatusSet(WorkObj oo, Civilization cc)
		{
            // Both fields are cleared first, so a building target does not keep the unit from an
            // earlier call. If oo is neither type, both stay null.
            u = null;
            b = null;
            if(oo is Unit){
                u = (Unit)oo;
            }
            if(oo is Building){
                b = (Building)oo;
            }
			civ = cc;
		}

        public void StatusSet(Bullet b, Civilization cc)
        {
            this.bullet = b;
            civ = cc;
        }
        
		/// <summary>
		/// Needs u to be set by StatusSet first. Setting ChargeTime to ChargeTimeMAX makes
		/// isCostEnough and PayCost charge the cost again until ChargeTime reaches zero. A non-null
		/// uk turns the unit into that kind while the spell lasts.
		/// </summary>
		public void StartAbility()
		{
			pnum = u.pnum;
			AbilityTime = 0;
            u.spell = this;
            if (!u.Kind.AutoSpell)
            {
                gm.messageManager.AddMessage(u.pnum, civ.PlayerNameAndTeam + "は" + u.spell.name + "を使用しました!", 1, false, null);
            }
            ChargeTime = ChargeTimeMAX;
            if (uk != null)
            {
                MUnit.Copy(u, uk);
            }
		}

		/// <summary>
		/// Copies the category's kind back onto the unit and frees it through Disable. Then it
		/// calls StatusEffect again, in its own context, for each effect slot with time above zero.
		/// </summary>
		public void EndAbility(Civilization c)
		{
            MUnit.Copy(u, u.Category.GetKind());
			Disable(u);
            u.spell = null;
			if (u.IsEffected) {
				for (int i = 0; i < u.Seffect.Length; i++) {
					if (u.Seffect[i].time > 0) {
                        u.Seffect[i].spell.StatusSet(u, c);
						u.Seffect[i].spell.StatusEffect();
					}
				}
			}
		}

		/// <summary>
		/// The first pass only refreshes the duration of a slot this ability already holds, so
		/// effects never stack. The second pass takes the first empty slot. For example, slots [A,
		/// empty, B] with A adding 30 give A a time of 30, while a new ability C lands in slot 1.
		/// If every slot is full, the effect is not added.
		/// </summary>
		public void AddEffect(WorkObj o, int EffectTime)
		{
			for (int i = 0; i < o.Seffect.Length; i++) {
				if (o.Seffect[i].spell != null && o.Seffect[i].spell == this ) {
					o.Seffect[i].time = EffectTime;
					return;
				}
			}
			for (int i = 0; i < o.Seffect.Length; i++) {
				if (o.Seffect[i].spell == null){
					o.Seffect[i].spell = this;
					o.Seffect[i].time = EffectTime;
					o.IsEffected = true;
					return;
				}
			}
		}


		/// <summary>
		/// Runs once per frame while a unit casts. With SpellTime 3, Update runs three times and
		/// EndAbility runs on the third call, when SpellTime drops to exactly 0.
		/// </summary>
		internal static void UseAbility(Unit u, Civilization[] c, Ability s)
		{
			s.StatusSet(u, c[u.pnum]);
			s.Update();
			s.AbilityTime++;
			u.SpellTime--;
			if (u.SpellTime == 0) {
				s.EndAbility(c[u.pnum]);
			}
		}

        internal static void BulletInitAbility(Bullet b, Civilization[] c, Ability s){
            s.pnum = b.pnum;
            s.AbilityTime = 0;
            s.StatusSet(b, c[b.pnum]);
            s.Init();
        }

        internal static void BulletUpdateAbility(Bullet b, Civilization[] c, Ability s)
        {
            s.StatusSet(b, c[b.pnum]);
            s.Update();
            s.AbilityTime++;
        }

		internal static void PreEffect(Unit u, Civilization[] c, Ability s)
		{
			s.StatusSet(u, c[u.pnum]);
			s.PreUpdate();
		}

		/// <summary>
		/// Uses the same refresh-or-fill slot rule as AddEffect, but the duration comes from the
		/// bullet kind's StatusEffectTime.
		/// </summary>
		internal static void UsedAbility(Bullet b, WorkObj o, Civilization[] c, Ability s) {
			for (int i = 0; i < o.Seffect.Length; i++) {
				if (o.Seffect[i].spell != null && o.Seffect[i].spell == s) {
					o.Seffect[i].time = b.Kind.v.StatusEffectTime;
					return;
				}
			}
			for (int i = 0; i < o.Seffect.Length; i++) {
				if (o.Seffect[i].spell == null){
					o.Seffect[i].spell = s;
					o.Seffect[i].time = b.Kind.v.StatusEffectTime;
					o.IsEffected = true;
					return;
				}
			}
		}

		/// <summary>
		/// Once ChargeTime is zero or below, the ability is free. Otherwise the resources r must
		/// cover the cost c.
		/// </summary>
		public static bool isCostEnough(Ability s, int[] r, float[] c)
		{
			if (s.ChargeTime <= 0){
				return true;
			}
			if (Utls.isCostEnough(r,c)){
				return true;
			}
			return false;
		}

		public static void PayCost(Ability s, int[] r, float[] c)
		{
			if (s.ChargeTime > 0) {
				Utls.PayCost(r,c);
			}
		}
		
		public void SetSound(int level, int etime)
		{
			gm.SetSound(level, etime);
		}

		/// <summary>
		/// Hands control back, ends the cast time and resets the spell's charge to its maximum
		/// before detaching it.
		/// </summary>
		internal static void Disable(Unit u)
		{
            u.IsControl = true;
			u.SpellTime = 0;
			if (u.spell != null) {
				u.spell.ChargeTime = u.spell.ChargeTimeMAX;
			}
			u.spell = null;
		}

		internal static void Disable(Building b)
		{
			b.SpellTime = 0;
			if (b.spell != null) {
				b.spell.ChargeTime = b.spell.ChargeTimeMAX;
			}
			b.spell = null;
		}
		internal static void Disable(Bullet b)
		{
			if (b != null) {
				b.spell = null;
			}
		}

		public virtual void Init()
		{
		}

		/// <summary>
		/// Runs the script in a new scope, fetches its SpellCard variable and calls it to build the
		/// instance. A null code gives a NoneAbility, which keeps enable false.
		/// </summary>
		internal static Ability CreateFromInitialize(Code code)
		{
			Ability tmp = null;
			if (code != null) {
				scope = Scope.Create();
				code.Execute(scope);
				object creator;
				scope.TryGetVariable("SpellCard", out creator);
				tmp = IronPython.Runtime.Operations.PythonCalls.Call(creator) as Ability;
				scope = null;
				tmp.enable = true;
			} else {
				tmp = new NoneAbility();
			}
			return tmp;
		}

	}

	/// <summary>
	/// Fallback whose hooks do nothing, used when no script code is supplied.
	/// </summary>
	public class NoneAbility : Ability
	{
		public override void Init()
		{
		}
		public override void Update()
		{
		}
		public override void PreUpdate()
		{
		}
        public override void StatusEffect()
        {
			
        }
	}

}
