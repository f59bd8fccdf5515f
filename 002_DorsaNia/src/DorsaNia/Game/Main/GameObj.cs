/*
 * Base for field objects: keeps map-space coordinates and a map cell next to the screen-space
 * Position inherited from the sprite. Objects start disabled and hidden, with both texture layers
 * in transparent blend.
 */
using System;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// フィールド上のゲームオブジェクトの基底。
	/// </summary>
	public abstract class GameObj : ActSprite
	{
		public const ushort UnitBit = 3;
		public const ushort BuildBit = 3;
		public const ushort PassBuildBit = 1;
		public const ushort ResourceBit = 2;
		public const ushort ObstacleBit = 2;
		/// <summary>
		/// AllMask 3 covers bits 1 and 2, SiteAllMask 7 adds SiteBit 4, and GeniusAllMask sets all
		/// 16 bits of a ushort.
		/// </summary>
		public const ushort AllMask = 3;
		public const ushort ColMask = 2;
		public const ushort AttackMask = 1;
		public const ushort SiteBit = 4;
		public const ushort SiteAllMask = 7;
		public const ushort GeniusAllMask = 65535;

		public static ObjectAttribute AllMaskAttribute = new ObjectAttribute(AllMask);
		public static ObjectAttribute AttackMaskAttribute = new ObjectAttribute(AttackMask);
		public static ObjectAttribute ColMaskAttribute = new ObjectAttribute(ColMask);
		public static ObjectAttribute SiteAllMaskAttribute = new ObjectAttribute(SiteAllMask);
		public static ObjectAttribute GeniusAllMaskAttribute = new ObjectAttribute(GeniusAllMask);

		public float PositionX;
		public float PositionY;

		internal GameMain main;

		/// <summary>
		/// Map cell; stays at 64 until Utls.SetonMAP sets it from the position.
		/// </summary>
		public int MX = 64;
		public int MY = 64;

		public GameObj(Byte priority)
			: base(priority)
		{
			this.SetAlphaBlend(0, AlphaBlend.Trans);
			this.SetAlphaBlend(1, AlphaBlend.Trans);
			this.Enable = false;
			this.IsShown = false;
		}

		public override void OnUpdate()
		{
		}
	}
}
