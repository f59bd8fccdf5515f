// Stand-in for the umw engine: Scene2D, a layer of actors with its lifecycle calls, events and immediate drawing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace umw
{
	/// <summary>
	/// A frame of a scene: OnStart when it joins. Sync phase, for all scenes first: OnFirstSync in its first frame, then
	/// OnUpdateSync (while IsUpdated). Update phase: OnFirstUpdate in the first frame, then (while IsUpdated) OnUpdating, the
	/// actors and the events (actors start in the sync phase: one added during the update phase starts at the next frame); later OnDraw and the actors' drawing (while IsShown);
	/// then OnUpdated and OnUpdateEndSync. After BeVanished: OnVanish, the actors' OnDestruct, OnDestruct.
	/// </summary>
	public class Scene2D
	{
		/// <summary>Layer order: higher is updated later and drawn on top.</summary>
		public int Priority;
		public float Depth;
		public bool DepthBufferTest, DepthBufferWrite;
		public bool IsShown = true, IsUpdated = true;

		internal long order;
		internal bool vanishing;
		bool hasStarted;
		readonly List<Actor2D> actors = new List<Actor2D>();
		readonly List<Tuple<Func<Scene2D, Scene2DEventState>, Func<Scene2D, bool>>> events = new List<Tuple<Func<Scene2D, Scene2DEventState>, Func<Scene2D, bool>>>();

		public Scene2D() { IsAlive = true; }
		public Scene2D(bool flag) : this() { }

		/// <summary>False once the scene has been removed.</summary>
		public bool IsAlive { get; private set; }
		public IEnumerable<Actor2D> AllActors { get { return actors.ToArray(); } }

		public void AddActor(Actor2D actor)
		{
			actor.Scene = this;
			actors.Add(actor);
		}

		public void AddEvent(Func<Scene2D, Scene2DEventState> condition, Func<Scene2D, bool> action)
		{
			events.Add(Tuple.Create(condition, action));
		}

		/// <summary>The scene is removed at the end of the frame.</summary>
		public void BeVanished() { vanishing = true; }

		public virtual void OnStart() { }
		public virtual void OnFirstSync() { }
		public virtual void OnFirstUpdate() { }
		public virtual void OnUpdateSync() { }
		public virtual void OnUpdating() { }
		public virtual void OnDraw() { }
		public virtual void OnUpdated() { }
		public virtual void OnUpdateEndSync() { }
		public virtual void OnVanish() { }
		public virtual void OnDestruct() { }

		public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, Color[] colors, AlphaBlend alphaBlend, int drawingPriority)
		{
			GraphicsManager.QueueRectangle(this, drawingPriority, position, centerOffset, centerPosition, angle, scale, src, null, texture, GraphicsManager.First(colors));
		}

		public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, Color color, AlphaBlend alphaBlend, int drawingPriority)
		{
			GraphicsManager.QueueRectangle(this, drawingPriority, position, centerOffset, centerPosition, angle, scale, src, null, texture, color);
		}

		/// <summary>Meaning of p7..p9 unknown; p7 is taken as the alpha (a texture in white, no texture in black).</summary>
		public void DrawRectangle(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, float angle, Vector2D scale, RectF src, Texture texture, float p7, float p8, int p9, int drawingPriority)
		{
			float c = texture != null ? 1 : 0;
			GraphicsManager.QueueRectangle(this, drawingPriority, position, centerOffset, centerPosition, angle, scale, src, null, texture, new Color(c, c, c, p7));
		}

		public void DrawText(Vector2D position, Vector2D centerOffset, CenterPosition centerPosition, string text, int fontSize, Color color, Font font, int drawingPriority = 0)
		{
			GraphicsManager.QueueText(this, drawingPriority, position, centerOffset, centerPosition, text, fontSize, color, font);
		}

		/// <summary>The sync phase, run for every scene before any scene's update phase.</summary>
		internal void FrameSync()
		{
			if (!hasStarted) OnFirstSync();
			if (IsUpdated) OnUpdateSync();
			foreach (var a in actors.ToArray()) a.Begin();
		}

		internal void FrameUpdate()
		{
			if (!hasStarted)
			{
				hasStarted = true;
				OnFirstUpdate();
			}
			bool updates = IsUpdated;
			if (updates) OnUpdating();
			foreach (var a in actors.OrderBy(a => a.Priority).ToArray()) a.FrameUpdate(updates);
			if (!updates) return;
			foreach (var e in events.ToArray())
			{
				var state = e.Item1(this);
				if (state == Scene2DEventState.Suspend) continue;
				if (!e.Item2(this) || state == Scene2DEventState.Vanish) events.Remove(e);
			}
		}

		internal void FrameDraw()
		{
			OnDraw();
			foreach (var a in actors.ToArray()) a.FrameDraw();
		}

		internal void FrameEnd()
		{
			if (IsUpdated)
			{
				OnUpdated();
				OnUpdateEndSync();
			}
			foreach (var a in actors.Where(a => a.vanishing).ToArray())
			{
				actors.Remove(a);
				a.Destroy();
			}
		}

		internal void Destroy()
		{
			OnVanish();
			foreach (var a in actors.ToArray()) a.Destroy();
			actors.Clear();
			OnDestruct();
			IsAlive = false;
		}
	}
}
