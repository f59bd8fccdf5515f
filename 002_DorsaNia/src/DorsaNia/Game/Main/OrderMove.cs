/*
 * Move order for a group of units. Each Update recomputes the engaged units' average position and
 * slowest speed, and sends each unit with an assigned offset to TargetPosition plus that offset.
 * GetSpeed uses those values, so it reflects the most recent Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 移動指示。
	/// </summary>
	class OrderMove : Order
	{
		private Dictionary<Unit, Vector2D> targetOffsets = new Dictionary<Unit, Vector2D>();

		public Vector2D TargetPosition { get; private set; }

		public uint GroupID { get; private set; }

		public float BaseSpeed { get; private set; }

		//タメ
		Vector2D center;
		int updateCount;

		public OrderMove(Vector2D target, uint groupID)
			: base()
		{
			this.OrderType = Type.Move;
			this.TargetPosition = target;
			this.GroupID = groupID;
		}

		public void AddTargetOffset(Unit unit, Vector2D targetOffset)
		{
			// Dictionary.Add throws if the unit already has an offset.
			this.targetOffsets.Add(unit, targetOffset);
		}

		public float GetSpeed(Unit unit)
		{
			float t = Vector2D.Distance(
				this.center,
				 new Vector2D(unit.PositionX, unit.PositionY));

			// Units more than five 32-pixel tiles from the center keep their own speed, and closer
			// ones are capped at the group's slowest, e.g. speed 4 with BaseSpeed 2 gives 2 at 100
			// pixels and 4 at 200.
			if ((t / 32f) > 5) return unit.Speed;

			return Math.Min(unit.Speed, this.BaseSpeed);

		}

		public override void Update()
		{
			base.Update();

			this.center = default(Vector2D);

			//最速設定
			this.BaseSpeed = 8.5070587e+37f;

			//全ユニットの中心を求める（主に速度調整の為に使う）
			foreach (Unit unit in this.engaingUnits)
			{
				this.center.X += unit.PositionX;
				this.center.Y += unit.PositionY;
				if (unit.Speed < this.BaseSpeed) this.BaseSpeed = unit.Speed;
			}
			this.center.X /= this.engaingUnits.Count();
			this.center.Y /= this.engaingUnits.Count();

			// 各ユニットの移動先を決める
			Vector2D targetOffset;
			foreach (Unit unit in this.engaingUnits)
			{
				// 割り当て済みのオフセット量があればそれを使う
				if (this.targetOffsets.TryGetValue(unit, out targetOffset))
				{
					unit.TargetX = this.TargetPosition.X + targetOffset.X;
					unit.TargetY = this.TargetPosition.Y + targetOffset.Y;
				}
			}

			this.updateCount++;
		}

	}
}
