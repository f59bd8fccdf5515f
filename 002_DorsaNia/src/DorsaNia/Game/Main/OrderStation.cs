/*
 * Station order that stays valid while the base order is valid and the target building is still
 * alive.
 */
using System;
using umw;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 駐留指示
	/// </summary>
	class OrderStation : Order
	{
		public Building TargetBuilding
		{
			get;
			private set;
		}

		public OrderStation(Building target)
			: base()
		{
			this.OrderType = Type.Station;
			this.TargetBuilding = target;
		}

		public override bool IsValid()
		{
			if (!base.IsValid()) return false;

			if (!this.TargetBuilding.Alives()) return false;

			return true;
		}
	}
}
