// Stand-in for the umw engine: Actor2D and its sprite, text and text-box kinds, and the movers (tweens).
using System;
using System.Collections.Generic;

namespace umw
{
	/// <summary>
	/// Something updated and drawn inside a Scene2D. In its first frame: OnStart, OnFirstSync, FirstSync; each frame
	/// (while IsUpdated): OnUpdateSync, OnUpdate, Update, movers; when drawn (while IsShown): OnDraw, DrawActor.
	/// Draw calls of an actor are relative to its Position.
	/// </summary>
	public class Actor2D
	{
		public static int DEAD_DRAWING_PRIORITY = int.MaxValue;

		public Vector2D Position;
		public Vector2D Scale = new Vector2D(1, 1);
		public Vector2D CenterOffset;
		public Color Color = Color.White;
		/// <summary>Degrees.</summary>
		public float Angle;
		public CenterPosition CenterPosition = CenterPosition.Center;
		/// <summary>Z-order within the scene.</summary>
		public int DrawingPriority;
		/// <summary>Update order within the scene.</summary>
		public int Priority;
		public bool IsShown = true, IsUpdated = true, Enable = true;

		public event Action<Actor2D> Update, FirstSync;

		internal bool vanishing;
		bool hasStarted;
		readonly List<Mover> movers = new List<Mover>();

		public Actor2D() { IsAlive = true; }

		/// <summary>False once the actor has been removed from its scene.</summary>
		public bool IsAlive { get; private set; }
		/// <summary>Frames since the actor started.</summary>
		public int Time { get; private set; }
		public Scene2D Scene { get; internal set; }

		/// <summary>Runs mover(actor, frame 1..duration, duration) each frame after delay frames; then onFinished.</summary>
		public void AddMover(Func<Actor2D, int, int, bool> mover, int delay, int duration, Action<Actor2D> onFinished = null)
		{
			movers.Add(new Mover { Run = mover, Wait = delay, Duration = duration, Finished = onFinished });
		}

		/// <summary>The actor is removed at the end of the frame.</summary>
		public void BeVanished() { vanishing = true; }

		public virtual void OnStart() { }
		public virtual void OnFirstSync() { }
		public virtual void OnUpdateSync() { }
		public virtual void OnUpdate() { }
		public virtual void OnDraw() { }
		public virtual void OnDestruct() { }
		protected virtual void DrawActor() { }

		/// <summary>Draws the first count polygons (relative to Position), each at its own DrawingPriority.</summary>
		public void DrawPolygons(Polygon2DParamater[] polygons, int count)
		{
			for (int i = 0; i < count; i++) GraphicsManager.QueuePolygon(Scene, Position, polygons[i]);
		}

		public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, Color[] colors, AlphaBlend alphaBlend, int drawingPriority)
		{
			GraphicsManager.QueueRectangle(Scene, drawingPriority, Position + position, centerOffset, centerPosition, angle, scale, src, null, texture, GraphicsManager.First(colors));
		}

		public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, Color color, AlphaBlend alphaBlend, int drawingPriority)
		{
			GraphicsManager.QueueRectangle(Scene, drawingPriority, Position + position, centerOffset, centerPosition, angle, scale, src, null, texture, color);
		}

		/// <summary>Draws src (the whole texture when empty) stretched to size.</summary>
		public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Point2D size, Texture texture, Color[] colors, AlphaBlend alphaBlend, int drawingPriority)
		{
			GraphicsManager.QueueRectangle(Scene, drawingPriority, Position + position, centerOffset, centerPosition, angle, scale, src, size, texture, GraphicsManager.First(colors));
		}

		/// <summary>Meaning of p7..p9 unknown; p7 is taken as the alpha (a texture in white, no texture in black).</summary>
		public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, float p7, float p8, int p9, int drawingPriority)
		{
			float c = texture != null ? 1 : 0;
			GraphicsManager.QueueRectangle(Scene, drawingPriority, Position + position, centerOffset, centerPosition, angle, scale, src, null, texture, new Color(c, c, c, p7));
		}

		public void DrawText(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, string text, int fontSize, Color color, Font font, int drawingPriority)
		{
			GraphicsManager.QueueText(Scene, drawingPriority, Position + position, centerOffset, centerPosition, text, fontSize, color, font);
		}

		/// <summary>p8 and alphaBlend are not used.</summary>
		public void DrawText(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, string text, int fontSize, Color color, Font font, int drawingPriority, float p8, AlphaBlend alphaBlend)
		{
			DrawText(position, centerOffset, centerPosition, text, fontSize, color, font, drawingPriority);
		}

		/// <summary>Starts the actor in its scene's sync phase (one added during the update phase starts at the next frame).</summary>
		internal void Begin()
		{
			if (hasStarted || vanishing) return;
			hasStarted = true;
			OnStart();
			OnFirstSync();
			if (FirstSync != null) FirstSync(this);
		}

		internal void FrameUpdate(bool sceneUpdates)
		{
			if (vanishing || !hasStarted) return;
			if (sceneUpdates && IsUpdated)
			{
				OnUpdateSync();
				OnUpdate();
				if (Update != null) Update(this);
				foreach (var m in movers.ToArray())
				{
					if (m.Wait > 0) { m.Wait--; continue; }
					m.Frame++;
					bool goes = m.Run(this, Math.Min(m.Frame, m.Duration), m.Duration);
					if (m.Frame < m.Duration && goes) continue;
					movers.Remove(m);
					if (m.Finished != null) m.Finished(this);
				}
			}
			Time++;
		}

		internal void FrameDraw()
		{
			if (!hasStarted || vanishing || !IsShown) return;
			OnDraw();
			DrawActor();
		}

		internal void Destroy()
		{
			OnDestruct();
			IsAlive = false;
		}

		class Mover
		{
			public Func<Actor2D, int, int, bool> Run;
			public int Wait, Frame, Duration;
			public Action<Actor2D> Finished;
		}
	}

	/// <summary>Draws Texture (Src of it; all of it when Src is empty), or a rectangle of Color when there is no texture.</summary>
	public class Actor2DSprite : Actor2D
	{
		public Texture Texture;
		public RectF Src;
		public AlphaBlend AlphaBlend = AlphaBlend.Trans;

		protected override void DrawActor()
		{
			GraphicsManager.QueueRectangle(Scene, DrawingPriority, Position, CenterOffset, CenterPosition, Angle, Scale, Src, null, Texture, Color);
		}
	}

	public class Actor2DText : Actor2D
	{
		public string Text;
		public Font Font;
		/// <summary>0 = the size of Font.</summary>
		public int FontSize;

		protected override void DrawActor()
		{
			GraphicsManager.QueueText(Scene, DrawingPriority, Position, CenterOffset, CenterPosition, Text, FontSize, Color, Font);
		}
	}

	/// <summary>
	/// A text box fed by InputMethod: a click on it gives it the input (InputMethod.Enable = true, InputMethod.Text = Text);
	/// while it has the input, Text follows InputMethod.Text. The first box to start has the input until another is clicked.
	/// </summary>
	public class Actor2DInputMethod : Actor2D
	{
		public string Text = "";
		public Font Font;
		/// <summary>0 = the size of Font.</summary>
		public int FontSize;
		public int TextMergin = 1;
		public bool DoAlwaysShowsCursor;
		public Point2D TextBoxSize = new Point2D(160, 14);
		public Color TextBoxBackgroundColor = new Color(0, 0, 0, 0.5f);
		public Color ComposingColor = Color.White, ComposingSelectedColor = Color.White, CandidateColor = Color.White, CandidateSelectedColor = Color.White;

		static Actor2DInputMethod focused;

		public override void OnUpdate()
		{
			if (focused == null || !focused.IsAlive || focused.vanishing) focused = this;
			var m = Mouse.Position;
			if (Mouse.LeftState == MouseState.Push && m.X >= Position.X && m.X < Position.X + TextBoxSize.X
				&& m.Y >= Position.Y && m.Y < Position.Y + TextBoxSize.Y + 2 * TextMergin)
			{
				if (focused != this || !InputMethod.Enable) InputMethod.Text = Text;
				focused = this;
				InputMethod.Enable = true;
			}
			if (focused == this && InputMethod.Enable) Text = InputMethod.Text;
		}

		protected override void DrawActor()
		{
			GraphicsManager.QueueRectangle(Scene, DrawingPriority, Position, Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1, 1),
				new RectF(0, 0, TextBoxSize.X, TextBoxSize.Y + 2 * TextMergin), null, null, TextBoxBackgroundColor);
			bool caret = DoAlwaysShowsCursor || focused == this && InputMethod.Enable;
			GraphicsManager.QueueText(Scene, DrawingPriority, Position + new Vector2D(TextMergin, TextMergin), Vector2D.Zero, CenterPosition.UpperLeft,
				(Text ?? "") + (caret && Time / 15 % 2 == 0 ? "|" : ""), FontSize, Color, Font);
		}
	}

	/// <summary>Factories of movers for Actor2D.AddMover (linear easing).</summary>
	public static class Actor2DMover
	{
		public static Func<Actor2D, int, int, bool> EaseAlphaTo(float alpha, EasingStart start = 0, EasingEnd end = 0)
		{
			float from = 0;
			return (a, frame, frames) =>
			{
				if (frame <= 1) from = a.Color.A;
				a.Color.A = Lerp(from, alpha, frame, frames);
				return true;
			};
		}

		public static Func<Actor2D, int, int, bool> EasePositionTo(Vector2D position, EasingStart start = 0, EasingEnd end = 0)
		{
			Vector2D from = Vector2D.Zero;
			return (a, frame, frames) =>
			{
				if (frame <= 1) from = a.Position;
				a.Position.X = Lerp(from.X, position.X, frame, frames);
				a.Position.Y = Lerp(from.Y, position.Y, frame, frames);
				return true;
			};
		}

		/// <summary>Does nothing for its frames (a timer).</summary>
		public static Func<Actor2D, int, int, bool> None()
		{
			return (a, frame, frames) => true;
		}

		static float Lerp(float from, float to, int frame, int frames)
		{
			return frames <= 0 ? to : from + (to - from) * Math.Min(1f, (float)frame / frames);
		}
	}
}
