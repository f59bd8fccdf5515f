// Stand-in for the outside library Collision2D: its shapes, filters and path points.
using System;

namespace Collision2D
{
	/// <summary>Team bits of an object (MyTeam) and the teams it meets (TeamMask).
	/// The game gives team t the bit 2^(t-1) and writes 0xFF for every team. Building.BeginCol also passes
	/// Team1/Team2/Team4/Team7 as the layer bits 1, 2, 4 (GameObj.SiteBit) and 7 (GameObj.SiteAllMask), so TeamN = N.</summary>
	public enum Team : ushort
	{
		Team1 = 1, Team2 = 2, Team4 = 4, Team7 = 7,
		/// <summary>Obstacles: a bit of their own plus every team, so that they stop every team.</summary>
		Obstacle = 0x1FF,
		/// <summary>Every bit: meets every object whatever its team.</summary>
		TeamExclusive = 0xFFFF,
	}

	/// <summary>Layer masks for ObjectAttribute.</summary>
	public enum Mask : ushort
	{
		/// <summary>Everything on the field.</summary>
		Terrain = 0xFFFF,
	}

	/// <summary>Filter of a query. An object is hit when its layer bits meet the mask, the teams meet both ways
	/// ((obj.TeamMask &amp; Team) and (TeamMask &amp; obj.MyTeam)), it is not Exception nor ExceptionSelf, and it is not in
	/// the same non-zero Group.</summary>
	public struct ObjectAttribute
	{
		internal ushort mask;
		public Team Team;
		public Team TeamMask;
		public uint Group;
		public IntPtr Exception;
		public IntPtr ExceptionSelf;

		public ObjectAttribute(ushort mask)
		{
			this.mask = mask;
			Team = TeamMask = Team.TeamExclusive;
			Group = 0;
			Exception = ExceptionSelf = IntPtr.Zero;
		}

		public ObjectAttribute(Mask mask) : this((ushort)mask) { }

		internal bool Accepts(CollisionObject o)
		{
			return o.IsHit && (mask & o.bits) != 0 && (o.TeamMask & Team) != 0 && (TeamMask & o.MyTeam) != 0
				&& o.CollisionPtr != Exception && o.CollisionPtr != ExceptionSelf && (Group == 0 || Group != o.Group);
		}
	}

	/// <summary>A point of a path (world coordinates).</summary>
	public struct Point
	{
		public float x, y;
		public Point(float x, float y) { this.x = x; this.y = y; }
	}

	/// <summary>A shape in a Manager. PosX/PosY is its centre; UserData is the game object that owns it.</summary>
	public abstract class CollisionObject
	{
		static long lastId;
		internal readonly Manager manager;
		/// <summary>Layer bits (what queries' masks test) and the layers it responds to on contact.</summary>
		internal readonly ushort bits, mask;
		internal float hw, hh;

		public object UserData;
		public float PosX, PosY;
		public bool IsFixed, IsHit = true, IsNoContactResponse, UseAsDotInPathfindingGrid;
		public Team MyTeam = Team.TeamExclusive, TeamMask = Team.TeamExclusive;
		public ushort PathfindingGridAttribute;
		public uint Group;
		public IntPtr CollisionPtr { get; } = new IntPtr(System.Threading.Interlocked.Increment(ref lastId));

		internal CollisionObject(Manager manager, ushort bits, ushort mask, float hw, float hh)
		{
			this.manager = manager; this.bits = bits; this.mask = mask; this.hw = hw; this.hh = hh;
			manager.objects.Add(this);
		}

		/// <summary>Removes the shape from its manager.</summary>
		public void Release() { manager.objects.Remove(this); manager.gridDirty = true; }
	}

	/// <summary>A circle (units).</summary>
	public class ObjectCircle : CollisionObject
	{
		internal ObjectCircle(Manager m, float radius, ushort bits, ushort mask) : base(m, bits, mask, radius, radius) { }
	}

	/// <summary>An axis-aligned rectangle (buildings, obstacles, resources).</summary>
	public class ObjectRectangle : CollisionObject
	{
		internal ObjectRectangle(Manager m, float width, float height, ushort bits, ushort mask) : base(m, bits, mask, width / 2, height / 2) { }
	}
}
