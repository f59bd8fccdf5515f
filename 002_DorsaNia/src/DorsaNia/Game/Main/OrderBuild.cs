/*
 * Build order that stays valid while the base order holds and the target building is alive.
 */
using System;
using umw;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 建造指示。
	/// </summary>
	class OrderBuild : Order
	{
		public Building TargetBuilding
		{
			get;
			private set;
		}


		public OrderBuild(Building target)
			: base()
		{
			this.OrderType = Type.Build;
			this.TargetBuilding = target;
		}

		/// <summary>
		/// いまだ生きているかを判定する
		/// </summary>
		public override bool IsValid()
		{
			if (!base.IsValid()) return false;

			if (!this.TargetBuilding.Alives()) return false;

			return true;
		}

		public override bool IsValidFor(Unit unit)
		{
			if (!this.IsValid()) return false;

			// Rejected once the building is complete, for a unit of the same owner whose
			// Category.Pattern[0] is set.
			if (this.TargetBuilding.IsCompleted() && unit.pnum == TargetBuilding.pnum && unit.Category.Pattern[0]) return false;

			return true;
		}
	}
}
