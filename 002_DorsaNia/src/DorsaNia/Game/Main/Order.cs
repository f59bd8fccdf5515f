/*
 * Holds the set of units that own a shared order, and the subset currently executing it. Update
 * prunes dead units from both sets. By default, IsValid holds while any owner remains. Subclasses
 * set OrderType and add their own validity conditions.
 */
using System;
using System.Collections.Generic;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// ユニットへの指示の基底。複数のユニットで共有される。
	/// </summary>
	abstract class Order
	{
		/// <summary>
		/// 指示の種類。
		/// </summary>
		public enum Type
		{
			None,
			Move,
			Attack,
			Build,
			Get,
			Station,
		}

		public Type OrderType { get; protected set; }

		/// <summary>
		/// この指示を持っている全ユニット。
		/// </summary>
		public HashSet<Unit> Units { get; private set; }

		/// <summary>
		/// この指示を実行中(指示の列の先頭に持つ)ユニット。
		/// </summary>
		private HashSet<Unit> engagingUnits = new HashSet<Unit>();

		protected IEnumerable<Unit> engaingUnits
		{
			get { return this.engagingUnits; }
		}

		protected Order()
		{
			this.OrderType = Type.None;
			this.Units = new HashSet<Unit>();
		}

		/// <summary>
		/// 指示を持つユニットがまだいるか。
		/// </summary>
		public virtual bool IsValid()
		{
			return this.Units.Count > 0;
		}

		public virtual bool IsValidFor(Unit unit)
		{
			return this.IsValid();
		}

		public virtual void Update()
		{
			// 死んだユニットを外す
			this.Units.RemoveWhere(unit => !unit.Alives());
			// engagingUnits is pruned together with Units, so it never keeps dead units after
			// Update.
			this.engagingUnits.RemoveWhere(unit => !unit.Alives());
		}

		public void AddEngagingUnit(Unit unit)
		{
			this.engagingUnits.Add(unit);
		}

		public void RemoveEngagingUnit(Unit unit)
		{
			this.engagingUnits.Remove(unit);
		}
	}
}
