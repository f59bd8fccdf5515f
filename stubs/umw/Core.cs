// Stand-in for the umw engine: Core, the host that opens one WinForms window and runs the scenes frame by frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SD = System.Drawing;

namespace umw
{
	public static class Core
	{
		static Window window;
		static SD.Bitmap backBuffer;
		static bool closed;
		static readonly List<Scene2D> scenes = new List<Scene2D>(), added = new List<Scene2D>();
		static long sceneCount, drawCount, nextFrame, fpsStart, lastPresent;
		static int frames;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static readonly List<DrawCall> drawCalls = new List<DrawCall>();

		static Core()
		{
			DisplaySize = new Point2D(800, 600);
			TargetFPS = 60;
			IsRendering = true;
		}

		/// <summary>Back-buffer size.</summary>
		public static Point2D DisplaySize { get; private set; }
		public static int TargetFPS { get; set; }
		/// <summary>Measured frames per second.</summary>
		public static float FPS { get; private set; }
		/// <summary>When false the frame runs but is not painted.</summary>
		public static bool IsRendering { get; set; }
		public static bool IsWindowActive { get; private set; }
		public static bool IsWindowMoving { get { return window != null && window.Moving; } }
		public static IntPtr WindowHandle { get { return window != null ? window.Handle : IntPtr.Zero; } }

		/// <summary>Opens the window; false when it cannot be opened.</summary>
		public static bool Initialize(string windowTitle, Point2D windowSize, bool flag)
		{
			try
			{
				DisplaySize = windowSize;
				backBuffer = new SD.Bitmap(windowSize.X, windowSize.Y, PixelFormat.Format32bppPArgb);
				window = new Window(windowTitle, windowSize);
				window.Show();
				// as under the DirectX engine, no WinForms context: BackgroundWorker completions run on the pool (ActMap waits for them)
				WindowsFormsSynchronizationContext.AutoInstall = false;
				SynchronizationContext.SetSynchronizationContext(null);
				return true;
			}
			catch (Exception)
			{
				window = null;
				backBuffer = null;
				return false;
			}
		}

		/// <summary>Toggles between the window and full screen.</summary>
		public static void ChangeScreenMode()
		{
			if (window == null) return;
			bool full = window.FormBorderStyle != FormBorderStyle.None;
			window.FormBorderStyle = full ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
			window.WindowState = full ? FormWindowState.Maximized : FormWindowState.Normal;
			if (!full) window.ClientSize = new SD.Size(DisplaySize.X, DisplaySize.Y);
		}

		public static void FinalizeCore()
		{
			closed = true;
			if (window != null) window.Dispose();
			window = null;
		}

		public static void Exit()
		{
			closed = true;
			if (window != null) window.Close();
		}

		/// <summary>Per-frame update of the sounds (fades).</summary>
		public static void Update()
		{
			SoundManager.Step(1f / Math.Max(1, TargetFPS));
		}

		/// <summary>The scene starts at the next frame.</summary>
		public static void AddScene(Scene2D scene)
		{
			added.Add(scene);
		}

		/// <summary>Pumps the window's events, runs one frame, paints it and waits for the frame time; false once the window is closed.</summary>
		public static bool DoEvent()
		{
			if (window != null) Application.DoEvents();
			// once a frame (asking X is slow); the focus too: an X server without a window manager activates no form
			IsWindowActive = window != null && (Form.ActiveForm == window || window.ContainsFocus);
			if (closed) return false;
			Keyborad.NextFrame();
			Mouse.NextFrame();
			RunFrame();
			// above 60 frames a second (fast forward) the frames run and about 30 a second are painted
			if (window != null && !closed && IsRendering && (TargetFPS <= 60 || Milliseconds - lastPresent >= 33)) Present();
			lock (drawCalls) drawCalls.Clear();
			if (window != null) Pace();
			return !closed;
		}

		static void RunFrame()
		{
			while (added.Count > 0)
			{
				var s = added[0];
				added.RemoveAt(0);
				s.order = ++sceneCount;
				scenes.Add(s);
				s.OnStart();
			}
			var order = scenes.OrderBy(s => s.Priority).ThenBy(s => s.order).ToArray();
			foreach (var s in order) s.FrameSync();
			foreach (var s in order) s.FrameUpdate();
			foreach (var s in order) if (s.IsShown) s.FrameDraw();
			foreach (var s in order) s.FrameEnd();
			for (Scene2D dead; (dead = scenes.FirstOrDefault(s => s.vanishing)) != null; )
			{
				scenes.Remove(dead);
				dead.Destroy();
			}
		}

		internal static long Milliseconds { get { return clock.ElapsedMilliseconds; } }
		internal static bool CanDraw { get { return backBuffer != null; } }

		/// <summary>Queues a drawing of the frame; frames paint by scene Priority, then drawing priority, then call order.</summary>
		internal static void Queue(Scene2D scene, int drawingPriority, Action<SD.Graphics> draw)
		{
			lock (drawCalls)
				drawCalls.Add(new DrawCall { Layer = scene.Priority, Scene = scene.order, Priority = drawingPriority, Order = ++drawCount, Draw = draw });
		}

		static void Present()
		{
			DrawCall[] calls;
			lock (drawCalls) calls = drawCalls.OrderBy(c => c.Layer).ThenBy(c => c.Scene).ThenBy(c => c.Priority).ThenBy(c => c.Order).ToArray();
			using (var g = SD.Graphics.FromImage(backBuffer))
			{
				g.Clear(SD.Color.Black);
				g.InterpolationMode = InterpolationMode.NearestNeighbor;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				g.TextRenderingHint = SD.Text.TextRenderingHint.AntiAlias;
				foreach (var c in calls)
				{
					g.ResetTransform();
					c.Draw(g);
				}
			}
			using (var g = window.CreateGraphics()) window.Blit(g);
			lastPresent = Milliseconds;
		}

		static void Pace()
		{
			long period = Stopwatch.Frequency / Math.Max(1, TargetFPS), now = clock.ElapsedTicks;
			if (nextFrame == 0 || now - nextFrame > period * 5) nextFrame = now;
			nextFrame += period;
			long wait = (nextFrame - clock.ElapsedTicks) * 1000 / Stopwatch.Frequency;
			if (wait > 0) Thread.Sleep((int)wait);
			frames++;
			if (now - fpsStart >= Stopwatch.Frequency)
			{
				FPS = frames * (float)Stopwatch.Frequency / (now - fpsStart);
				frames = 0;
				fpsStart = now;
			}
		}

		class DrawCall
		{
			public int Layer, Priority;
			public long Scene, Order;
			public Action<SD.Graphics> Draw;
		}

		/// <summary>The game window: shows the back buffer and feeds Mouse, Keyborad and InputMethod.</summary>
		sealed class Window : Form
		{
			internal bool Moving;

			internal Window(string title, Point2D size)
			{
				Text = title;
				ClientSize = new SD.Size(size.X, size.Y);
				FormBorderStyle = FormBorderStyle.FixedSingle;
				MaximizeBox = false;
				StartPosition = FormStartPosition.CenterScreen;
				SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
				MouseMove += (s, e) => Mouse.OnMove(e.X * DisplaySize.X / Math.Max(1, ClientSize.Width), e.Y * DisplaySize.Y / Math.Max(1, ClientSize.Height));
				MouseDown += (s, e) => Mouse.OnButton(e.Button, true);
				MouseUp += (s, e) => Mouse.OnButton(e.Button, false);
				MouseWheel += (s, e) => Mouse.OnWheel(e.Delta);
				KeyDown += (s, e) => Keyborad.OnKey(e.KeyCode, true);
				KeyUp += (s, e) => Keyborad.OnKey(e.KeyCode, false);
				KeyPress += (s, e) => InputMethod.OnChar(e.KeyChar);
				Deactivate += (s, e) => { Keyborad.Release(); Mouse.Release(); };
				ResizeBegin += (s, e) => Moving = true;
				ResizeEnd += (s, e) => Moving = false;
				FormClosed += (s, e) => closed = true;
				Paint += (s, e) => Blit(e.Graphics);
			}

			protected override bool IsInputKey(Keys keyData) { return true; }

			internal void Blit(SD.Graphics g)
			{
				if (backBuffer == null) return;
				g.InterpolationMode = InterpolationMode.NearestNeighbor;
				g.DrawImage(backBuffer, ClientRectangle);
			}
		}
	}
}
