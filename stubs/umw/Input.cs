// Stand-in for the umw engine: mouse, keyboard and text input, taken from the game window once per frame.
using System.Collections.Generic;
using System.Windows.Forms;

namespace umw
{
	/// <summary>DirectInput DIK scan codes (the game casts ShortcutKeyCode, which has the same numbers, to KeyCode).</summary>
	public enum KeyCode
	{
		ESCAPE = 0x01,
		KEY_1 = 0x02, KEY_2 = 0x03, KEY_3 = 0x04, KEY_4 = 0x05, KEY_5 = 0x06, KEY_6 = 0x07, KEY_7 = 0x08, KEY_8 = 0x09, KEY_9 = 0x0A, KEY_0 = 0x0B,
		BACK = 0x0E, BackSpace = BACK,
		Q = 0x10, W = 0x11, E = 0x12, R = 0x13, T = 0x14, Y = 0x15, U = 0x16, I = 0x17, O = 0x18, P = 0x19,
		RETURN = 0x1C, Return = RETURN, Enter = RETURN, ENTER = RETURN,
		LCONTROL = 0x1D, LCTRL = LCONTROL, LControl = LCONTROL, LeftControl = LCONTROL, LEFT_CONTROL = LCONTROL,
		A = 0x1E, S = 0x1F, D = 0x20, F = 0x21, G = 0x22, H = 0x23, J = 0x24, K = 0x25, L = 0x26,
		SEMICOLON = 0x27,
		LSHIFT = 0x2A, LeftShift = LSHIFT,
		Z = 0x2C, X = 0x2D, C = 0x2E, V = 0x2F, B = 0x30, N = 0x31, M = 0x32,
		RSHIFT = 0x36, RightShift = RSHIFT,
		LMENU = 0x38, LeftAlt = LMENU,
		SPACE = 0x39, Space = SPACE, KEY_SPACE = SPACE,
		F1 = 0x3B,
		COLON = 0x92,
		RCONTROL = 0x9D, RCTRL = RCONTROL, RControl = RCONTROL, RightControl = RCONTROL, RIGHT_CONTROL = RCONTROL,
		RMENU = 0xB8, RightAlt = RMENU,
		UP = 0xC8, UpArrow = UP,
		LEFT = 0xCB, LeftArrow = LEFT,
		RIGHT = 0xCD, RightArrow = RIGHT,
		DOWN = 0xD0, DownArrow = DOWN,
	}

	/// <summary>Push: down since this frame; Down: held; Pull: released this frame. Clicked is Push.</summary>
	public enum KeyState
	{
		None = 0,
		Push = 1, Clicked = Push, DOWN = Push,
		Down = 2, Pushed = Down, Pressing = Down, PRESSED = Down, Hold = Down,
		Pull = 3,
	}

	/// <summary>Push: down since this frame; Down: held; Up: released this frame; Free: up.</summary>
	public enum MouseState
	{
		None = 0, Free = None,
		Push = 1, Press = Push, DOWN = Push, FirstPressed = Push,
		Down = 2, PRESSED = Down,
		Up = 3, Release = Up,
	}

	public static class Mouse
	{
		const int DoubleClickMilliseconds = 500;
		static readonly bool[] raw = new bool[3], latched = new bool[3], was = new bool[3], held = new bool[3];
		static readonly MouseState[] states = new MouseState[3];
		static int x, y, wheel;
		static long lastLeftPush;

		public static Point2D Position { get; private set; }
		/// <summary>Where the left button was last pushed.</summary>
		public static Point2D PushLeftPosition { get; private set; }
		public static MouseState LeftState { get { return states[0]; } }
		public static MouseState RightState { get { return states[1]; } }
		/// <summary>The wheel (middle) button.</summary>
		public static MouseState WheelState { get { return states[2]; } }
		/// <summary>Wheel notches this frame (&gt;0 up).</summary>
		public static float WheelRotate { get; private set; }
		/// <summary>The button is down.</summary>
		public static bool ClickedLeft { get { return states[0] == MouseState.Push || states[0] == MouseState.Down; } }
		public static bool ClickedRight { get { return states[1] == MouseState.Push || states[1] == MouseState.Down; } }
		public static bool ClickedWheel { get { return states[2] == MouseState.Push || states[2] == MouseState.Down; } }
		public static bool DoubleClickedLeft { get; private set; }

		internal static void OnMove(int mouseX, int mouseY) { x = mouseX; y = mouseY; }
		internal static void OnWheel(int delta) { wheel += delta; }

		internal static void OnButton(MouseButtons button, bool down)
		{
			int i = button == MouseButtons.Left ? 0 : button == MouseButtons.Right ? 1 : button == MouseButtons.Middle ? 2 : -1;
			if (i < 0) return;
			raw[i] = down;
			if (down) latched[i] = true;
		}

		internal static void Release() { for (int i = 0; i < 3; i++) raw[i] = false; }

		internal static void NextFrame()
		{
			Position = new Point2D(x, y);
			for (int i = 0; i < 3; i++)
			{
				states[i] = (MouseState)Keyborad.Step(ref was[i], raw[i] || held[i], ref latched[i]);
				held[i] = states[i] == MouseState.Push; // down for the next frame too, as a clicked button is
			}
			DoubleClickedLeft = false;
			if (states[0] == MouseState.Push)
			{
				PushLeftPosition = Position;
				long now = Core.Milliseconds;
				DoubleClickedLeft = lastLeftPush != 0 && now - lastLeftPush <= DoubleClickMilliseconds;
				lastLeftPush = DoubleClickedLeft ? 0 : now;
			}
			WheelRotate = wheel / 120f;
			wheel = 0;
		}
	}

	/// <summary>(sic) The keyboard.</summary>
	public static class Keyborad
	{
		const int DoubleClickMilliseconds = 500;
		static readonly bool[] raw = new bool[256], latched = new bool[256], was = new bool[256], held = new bool[256], doubled = new bool[256];
		static readonly KeyState[] states = new KeyState[256];
		static readonly long[] lastPush = new long[256];
		static readonly Dictionary<Keys, KeyCode> codes = new Dictionary<Keys, KeyCode>
		{
			{ Keys.Escape, KeyCode.ESCAPE }, { Keys.Back, KeyCode.BACK }, { Keys.Return, KeyCode.RETURN }, { Keys.Space, KeyCode.SPACE },
			{ Keys.F1, KeyCode.F1 }, { Keys.Oem1, KeyCode.SEMICOLON }, { Keys.Oem7, KeyCode.COLON }, // keys by place, as DirectInput: JIS ':' sits where US has '\''
			{ Keys.ControlKey, KeyCode.LCONTROL }, { Keys.LControlKey, KeyCode.LCONTROL }, { Keys.RControlKey, KeyCode.RCONTROL },
			{ Keys.ShiftKey, KeyCode.LSHIFT }, { Keys.LShiftKey, KeyCode.LSHIFT }, { Keys.RShiftKey, KeyCode.RSHIFT },
			{ Keys.Menu, KeyCode.LMENU }, { Keys.LMenu, KeyCode.LMENU }, { Keys.RMenu, KeyCode.RMENU },
			{ Keys.Up, KeyCode.UP }, { Keys.Left, KeyCode.LEFT }, { Keys.Right, KeyCode.RIGHT }, { Keys.Down, KeyCode.DOWN },
		};

		static Keyborad()
		{
			for (char c = 'A'; c <= 'Z'; c++) codes.Add((Keys)c, (KeyCode)System.Enum.Parse(typeof(KeyCode), c.ToString()));
			for (int i = 0; i <= 9; i++) codes.Add(Keys.D0 + i, i == 0 ? KeyCode.KEY_0 : (KeyCode)(i + 1));
		}

		public static KeyState GetState(KeyCode key) { return states[(int)key]; }
		/// <summary>Pushed this frame.</summary>
		public static bool IsClicked(KeyCode key) { return states[(int)key] == KeyState.Push; }
		/// <summary>Pushed this frame, shortly after the previous push.</summary>
		public static bool DoubleClicked(KeyCode key) { return doubled[(int)key]; }

		internal static void OnKey(Keys key, bool down)
		{
			KeyCode code;
			if (!codes.TryGetValue(key, out code)) return;
			raw[(int)code] = down;
			if (down) latched[(int)code] = true;
		}

		internal static void Release() { for (int i = 0; i < raw.Length; i++) raw[i] = false; }

		/// <summary>0 none, 1 push, 2 down, 3 released; a press and release between two frames still counts as a push.</summary>
		internal static int Step(ref bool wasDown, bool isDown, ref bool latch)
		{
			bool down = isDown || latch;
			latch = false;
			int state = down ? (wasDown ? 2 : 1) : (wasDown ? 3 : 0);
			wasDown = down;
			return state;
		}

		internal static void NextFrame()
		{
			long now = Core.Milliseconds;
			for (int i = 0; i < states.Length; i++)
			{
				// a pushed key is down for the next frame too, however short the press (Push, Down, Pull), as a typed key is
				states[i] = (KeyState)Step(ref was[i], raw[i] || held[i], ref latched[i]);
				held[i] = states[i] == KeyState.Push;
				doubled[i] = false;
				if (states[i] != KeyState.Push) continue;
				doubled[i] = lastPush[i] != 0 && now - lastPush[i] <= DoubleClickMilliseconds;
				lastPush[i] = doubled[i] ? 0 : now;
			}
		}
	}

	/// <summary>Text typed into the window while Enable (no IME composition in the stand-in).</summary>
	public static class InputMethod
	{
		static string text = "";

		public static bool Enable { get; set; }
		public static string Text { get { return text; } set { text = value ?? ""; } }
		public static bool IsComposing { get { return false; } }
		public static bool IsOpenedCandidate() { return false; }
		public static void SetIMEStatus(bool open) { }

		internal static void OnChar(char c)
		{
			if (!Enable) return;
			if (c == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
			else if (!char.IsControl(c)) text += c;
		}
	}

	public class AsyncInput
	{
		/// <summary>A snapshot of the input; KeyStates and KeyDoubleClicked are indexed by (int)KeyCode.</summary>
		public class InputData
		{
			public Point2D MousePosition;
			public MouseState MouseLeftState, MouseRightState, MouseWheelState;
			public bool DoubleClickedLeft;
			public KeyState[] KeyStates = new KeyState[256];
			public bool[] KeyDoubleClicked = new bool[256];
		}
	}
}
