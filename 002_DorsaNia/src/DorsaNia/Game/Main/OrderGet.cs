/*
 * A gather order. The target's group and resource type are captured at construction. The order
 * stays valid while owners remain and the group is alive, even after the single Target has been
 * depleted.
 */
using System;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 資源採取指示。
	/// </summary>
	class OrderGet : Order
	{
		public Resource Target { get; private set; }

		/// <summary>
		/// 目標の資源と同じ種類で隣接する資源の群れ。
		/// </summary>
		public ResourceGroup TargetGroup { get; private set; }

		public int TargetType { get; private set; }

		public OrderGet(Resource target)
			: base()
		{
			this.OrderType = Type.Get;
			this.Target = target;
			this.TargetGroup = target.Group;
			this.TargetType = target.Kind.type;
		}

		public override bool IsValid()
		{
			if (!base.IsValid()) return false;

			// 資源群がまだ残っているかチェック
			if (!this.TargetGroup.Alives()) return false;

			return true;
		}
	}
}
