// Stand-in for the umw engine: the value types and enums that the game names.
using System;

namespace umw
{
	public struct Vector2D
	{
		public float X, Y;
		public static readonly Vector2D Zero = new Vector2D(0, 0);

		public Vector2D(float x, float y) { X = x; Y = y; }

		public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
		public void Normalize() { float l = Length(); if (l > 0) { X /= l; Y /= l; } }
		public static float Distance(Vector2D a, Vector2D b) { return (a - b).Length(); }
		public static float DistanceSquared(Vector2D a, Vector2D b) { return Dot(a - b, a - b); }
		public static float Dot(Vector2D a, Vector2D b) { return a.X * b.X + a.Y * b.Y; }
		public static Vector2D operator +(Vector2D a, Vector2D b) { return new Vector2D(a.X + b.X, a.Y + b.Y); }
		public static Vector2D operator -(Vector2D a, Vector2D b) { return new Vector2D(a.X - b.X, a.Y - b.Y); }
		public static Vector2D operator *(Vector2D a, float s) { return new Vector2D(a.X * s, a.Y * s); }
	}

	/// <summary>Only the target of an unused alias.</summary>
	public struct Vector3D { }

	public struct Point2D
	{
		public int X, Y;

		public Point2D(int x, int y) { X = x; Y = y; }

		public static bool operator ==(Point2D a, Point2D b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Point2D a, Point2D b) { return !(a == b); }
		public override bool Equals(object o) { return o is Point2D && (Point2D)o == this; }
		public override int GetHashCode() { return X * 397 ^ Y; }
	}

	public struct RectF
	{
		public float X, Y, Width, Height;
		public static readonly RectF Zero = new RectF();

		public RectF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
	}

	public struct RectI
	{
		public int X, Y, Width, Height;

		public RectI(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
	}

	/// <summary>RGBA, each 0..1.</summary>
	public struct Color
	{
		public float R, G, B, A;

		public Color(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }

		public static Color White { get { return new Color(1, 1, 1, 1); } }
		public static Color Black { get { return new Color(0, 0, 0, 1); } }
		public static Color Red { get { return new Color(1, 0, 0, 1); } }
		public static Color Blue { get { return new Color(0, 0, 1, 1); } }
		public static Color Yellow { get { return new Color(1, 1, 0, 1); } }
		public static Color Gray { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
		public static Color LightGray { get { return new Color(0.827f, 0.827f, 0.827f, 1); } }
	}

	/// <summary>A pack file and its key (the key is not used: packs are zip archives).</summary>
	public struct PathAndKey
	{
		internal string Path, Key;

		public PathAndKey(string path, string key) { Path = path; Key = key; }
	}

	/// <summary>Parameter block of Actor2D.DrawPolygons: one textured quad (a parallelogram), as ActMap.DrawMap fills it.
	/// Position0..3 are the screen corners of Src's upper-left, upper-right, lower-left and lower-right; Color0..3 their colours.</summary>
	public struct Polygon2DParamater
	{
		public Vector2D Position0, Position1, Position2, Position3;
		public RectF Src;
		public Color Color0, Color1, Color2, Color3;
		public Texture Texture;
		public AlphaBlend AlphaBlend;
		public int DrawingPriority;
	}

	public static class DXVersion
	{
		/// <summary>Only the target of an unused alias.</summary>
		public static class DX9 { }
	}

	public enum AlphaBlend
	{
		None = 0,
		Trans = 1, Transparent = Trans, Alpha = Trans, Blend = Trans, Normal = Trans,
		Add = 2, Additive = Add,
		LogicalButNotMinus = 3,
	}

	/// <summary>Which point of a drawn rectangle or text lies on its position.</summary>
	public enum CenterPosition
	{
		UpperLeft = 0, Upper_Left = UpperLeft, LEFT_UP = UpperLeft, LeftUp = UpperLeft, LeftTop = UpperLeft,
		TopLeft = UpperLeft, UpLeft = UpperLeft, LeftOrTop = UpperLeft,
		UpperCenter = 1, TopCenter = UpperCenter,
		UpperRight = 2,
		Left = 3,
		Center = 4, CENTER = Center, CenterCenter = Center,
		BottomLeft = 5,
		BottomRight = 6,
		CenterBottom = 7, DownCenter = CenterBottom,
		/// <summary>The centre is the centerOffset, measured from the upper left (ActSprite's animation CenterX/Y, Human's message box).</summary>
		Middle = 8, MiddleCenter = Middle,
	}

	/// <summary>Curve at the start of a tween (the stand-in eases linearly).</summary>
	public enum EasingStart
	{
		None = 0, Zero = None, Linear = None,
		MIN = -100,
		MAX = 100, Quadratic = MAX, Slow = MAX, Smooth = MAX, Start = MAX, Ready = MAX,
	}

	/// <summary>Curve at the end of a tween (the stand-in eases linearly).</summary>
	public enum EasingEnd
	{
		None = 0, Zero = None, Linear = None,
		MIN = -100,
		MAX = 100, Quadratic = MAX, Slow = MAX, Smooth = MAX, Start = MAX, Stop = MAX,
	}

	/// <summary>Answer of an event condition: Suspend = not yet, Wait = run the action until it returns false, Vanish = run it once.</summary>
	public enum Scene2DEventState { Wait, Suspend, Vanish }
}
