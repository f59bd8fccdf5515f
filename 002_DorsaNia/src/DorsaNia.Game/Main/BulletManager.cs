/*
 * Keeps every bullet in one list and reuses dead entries: indices of finished bullets are queued
 * and taken first by AddBullet. AddBullet copies the category's kind onto the bullet, resets its
 * motion, owner and target, and sets which civilizations it can hit. Update moves live bullets
 * each tick and checks their hits. Bullets that fell below ground, passed their range or ran out
 * of time are marked with DeathTime 2 and recycled in a second pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main
{
	public class BulletManager
	{
		public List<Bullet> Bullets { get; private set; }
		/// <summary>
		/// Indices in Bullets that are free to reuse; filled at the end of Update and emptied by
		/// AddBullet.
		/// </summary>
		Queue<int> emptyInd = new Queue<int>();
		GameMain main;

		internal BulletManager(ScnGame gg)
		{
			main = gg.Main;
			Bullets = new List<Bullet>();
		}

		/// <summary>
		/// name of bulletcategory get from CommonResource.GetCommonBulletDictionary().
		/// </summary>
		public Bullet AddEffectBullet(float x, float y, int pnum, string name, WorkObj o = null)
		{
			try
			{
				if (main.Civilizations[pnum].BulletCategories.ContainsKey(name))
				{
					var bulletca = main.Civilizations[pnum].BulletCategories[name];
					var b = AddBullet(x, y, 0, 0, 0, pnum, null, null, bulletca);
					b.o = o;
					
					return b;
				}
			}
			catch (Exception e)
			{ // unreachable for developping error.
				throw new Exception(
					"Error in AddEffectBullet.\r\n" +
					"TeamName = " + main.Civilizations[pnum].Name + "\r\n" +
					"BulletCategoryName = " + name + "\r\n\r\n" + e.ToString());
			}

			return null;
		}

		/// <summary>
		/// Returns null when the civilization has no category by that name. Other errors are thrown
		/// again with the team and category name added.
		/// </summary>
		public Bullet AddBullet(float x, float y, float z, int ATK, float Range, int pnum, GameObj o, WorkObj targeto, string name)
		{
			try
			{
				if (main.Civilizations[pnum].BulletCategories.ContainsKey(name))
				{
					var bulletca = main.Civilizations[pnum].BulletCategories[name];

					return AddBullet(x, y, z, ATK, Range, pnum, o, targeto, bulletca);
				}
			}
			catch (Exception e)
			{ // unreachable for developping error.
				throw new Exception(
					"Error in AddBullet.\r\n" +
					"TeamName = " + main.Civilizations[pnum].Name + "\r\n" +
					"BulletCategoryName = " + name + "\r\n\r\n" + e.ToString());
			}

			return null;
		}

		public Bullet AddBullet(float x, float y, float z, int ATK, float Range, int pnum, GameObj o, WorkObj targeto, BulletCategory category)
		{
			Bullet b = null;
			if (this.emptyInd.Count > 0)
			{
				var ind = this.emptyInd.Dequeue();
				b = this.Bullets[ind];
			}
			if (b == null)
			{
				// The index given is Count before Add, so it matches the bullet's place in the
				// list that emptyInd later queues.
				b = new Bullet(1, this.main.G, this.Bullets.Count);
				this.Bullets.Add(b);
			}
			b.Category = category;
			// A negative rank falls back to the first kind; rank 2 uses Kinds[2].
			if (category.rank >= 0)
				Copy(b, category.Kinds[category.rank]);
			else
				Copy(b, category.Kinds[0]);
			b.pnum = pnum;
			// Civilizations on the shooter's team can be hit only if the kind has Toally; all
			// others only if it has Toenemy.
			for (int i = 0; i < main.Civilizations.Length; i++)
			{
				if (Utls.SameTeam(pnum, i, main.Civilizations))
				{
					if (b.Kind.Toally)
						b.isHit[i] = true;
					else
						b.isHit[i] = false;
				}
				else if (b.Kind.Toenemy)
					b.isHit[i] = true;
				else
					b.isHit[i] = false;
			}
			b.Show();
			b.Enable = true;
			b.IsVisible = true;
			b.DeathTime = 0;
			b.time = 0;
			b.MoveLength = 0;
			b.Targetb = null;
			b.Targetu = null;
			b.Direction = 0;
			b.PositionX = x;
			b.PositionY = y;
			b.PositionZ = z;
			b.VectorX = 0;
			b.VectorY = 0;
			b.VectorZ = 0;
			b.Speed = b.Kind.v.Speed;
			b.Rotation = 0;
			b.PlusRot= 0;
			Utls.SetonMAP(ref b.MX, ref b.MY, b.PositionX, b.PositionY, main.map.MapSize);

			// Pattern 1 stores range divided by speed, e.g. range 300 at speed 10 gives 30.
			if (category.Pattern == 1)
				b.AT = Range / b.Kind.v.Speed;
			else
				b.AT = 0;

			if (b.Kind.spell.enable)
				b.spell = b.Kind.spell;

			b.RotateCenterX = b.Kind.Animation.CenterX;
			// Replaces the ATK set in Copy: the caller's ATK plus the kind's BATK rounded half to
			// even.
			b.ATK = ATK + (int)Math.Round((double)b.Kind.v.BATK, MidpointRounding.ToEven);
			b.Range = Range;
			b.o = null;
			// A unit or building shooter becomes the owner. A bullet fired from a bullet takes
			// that bullet's owner instead. Either one supplies the bonus only when the kind gave
			// none.
			if (o is WorkObj)
			{
				b.o = (WorkObj)o;
				if (b.bonus == null)
				{
					if (o is Unit)
						b.bonus = ((Unit)o).Kind.v.bonus;
					if (o is Building)
						b.bonus = ((Building)o).Kind.v.bonus;
				}
			}
			if (o is Bullet)
			{
				b.o = ((Bullet)o).o;
				if (b.bonus == null)
				{
					b.bonus = ((Bullet)o).bonus;
				}
			}
			
			if (targeto is Unit)
				b.Targetu = (Unit)targeto;
			if (targeto is Building)
				b.Targetb = (Building)targeto;

			// Angle in radians from the bullet to the target.
			if (b.Category.UseRot && targeto != null)
				b.Rotation = (float)Math.Atan2(targeto.PositionY - b.PositionY, targeto.PositionX - b.PositionX);

			for (int i = 0; i < b.ScriptStatus.Length; i++)
				b.ScriptStatus[i] = 0;
			
			if (b.spell != null)
			{
				Ability.BulletInitAbility(b, main.Civilizations, b.spell);
			}
			
			return b;
		}

		/// <summary>
		/// set BulletKind to Bullet
		/// </summary>
		public void Copy(Bullet bu, BulletKind bk)
		{
			bu.Kind = bk;

			bu.ATK = (int)Math.Round((double)bk.v.BATK, MidpointRounding.ToEven);
			if (bk.v.bonus.damage.Count > 0)
				bu.bonus = bk.v.bonus;
			bu.Radius = bk.Radius;
			bu.LengthX = bk.LengthX;
			bu.LengthY = bk.LengthY;
		}

		internal void Draw(int x, int y, Map map, int usernum)
		{
			//処理なし
		}

		/// <summary>
		/// Only bullets with DeathTime 0 are advanced. An owner or target that has started dying is
		/// dropped first, so later steps never act on it.
		/// </summary>
		internal void Update(UnitManager um,BuildingManager bm, Civilization[] c)
		{
			for (int i = 0; i < this.Bullets.Count; i++)
			{
				Bullet b = this.Bullets[i];
				if (b.DeathTime == 0)
				{
					b.time++;
					if (b.o != null && b.o.DeathTime > 0)
						b.o = null;
					if (b.spell != null)
						Ability.BulletUpdateAbility(b, c, b.spell);
					if (b.Targetu != null && b.Targetu.DeathTime != 0)
						b.Targetu = null;
					if (b.Targetb != null && b.Targetb.DeathTime != 0)
						b.Targetb = null;
					if (b.Kind.v.Type == 0)
					{
						if (b.Targetu != null && b.Targetu.DeathTime == 0 && b.PositionZ < 28f)
						{
							BulletCollision.CollisionUnitBullet(b, b.Targetu, c[b.Targetu.pnum], c);
							if (b.DeathTime != 0)
								continue;

							// Steps back by one movement vector and tests again, then restores the
							// position, so a hit at the previous position is also caught.
							b.PositionX -= b.VectorX;
							b.PositionY -= b.VectorY;
							BulletCollision.CollisionUnitBullet(b, b.Targetu, c[b.Targetu.pnum], c);
							b.PositionX += b.VectorX;
							b.PositionY += b.VectorY;
							if (b.DeathTime != 0)
								continue;
						}
						if (b.Targetb != null && b.PositionZ <= 10)
						{
							BulletCollision.CollisionBuildingBullet(b, b.Targetb, c[b.Targetb.pnum], c);
							if (b.DeathTime != 0)
								continue;
						}
					}
					BulletCollision.Update(b, c);
					// Type 2 forgets past hits every Again ticks; with Again 5 that is ticks 5,
					// 10, 15, and so on.
					if (b.Kind.v.Type == 2 && b.time % b.Kind.Again == 0)
						b.Hit.Clear();
					
					// The ground check comes first, so the below-ground effect plays even if range
					// or time has also run out. A LastingTime of 0 means no time limit.
					if (b.PositionZ < 0)
					{
						Event.UnexplodedLongRangeAttackEffect(
							b.PositionX,
							b.PositionY,
							b);
						b.DeathTime = 2;
					}
					else if (b.MoveLength > b.Range)
						b.DeathTime = 2;
					else if (b.Kind.v.LastingTime > 0 && b.time >= b.Kind.v.LastingTime)
						b.DeathTime = 2;
				}
			}
			// Recycling runs after all bullets are updated, so no index is handed out again during
			// this tick.
			foreach (Bullet b in this.Bullets)
			{
				// 死んでいたら消す
				if (b.DeathTime == 2)
				{
					b.Reset();
					this.emptyInd.Enqueue(b.Index);
				}
			}
		}
	}
}
