/*
 * Attack order that stays valid while the base order is valid and the target is alive; it is
 * rejected for units on the target's team.
 */
using System;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 攻撃指示。
	/// </summary>
	class OrderAttack : Order
	{

		public WorkObj Target { get; private set; }

		public OrderAttack(WorkObj target)
			: base()
		{
			this.OrderType = Type.Attack;
			this.Target = target;
		}

		public override bool IsValid()
		{
			if (!base.IsValid()) return false;

			// ターゲットがまだ生きているかチェック
			if (!this.Target.Alives()) return false;

			return true;
		}

		public override bool IsValidFor(Unit unit)
		{
			if (!this.IsValid()) return false;

			//味方への攻撃指示は無効
			if (Utls.SameTeam(this.Target.pnum, unit.pnum, unit.main.Civilizations)) return false;

			return true;
		}
	}
}
