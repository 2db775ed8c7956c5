// Stand-in for UnityEngine's Input: key, axis, mouse, touch and gamepad state set by the host or a test.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
		public float radius { get; set; }
		public int tapCount { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touches = new Touch[0];
		static string[] joysticks = new string[0];

		// Down/Up states last one frame; touches that ended go, new ones turn stationary.
		static Input() { EngineLoop.FrameEnded += EndFrame; }

		static void EndFrame()
		{
			down.Clear();
			up.Clear();
			mouseScrollDelta = Vector2.zero;
			var next = new List<Touch>();
			foreach (Touch t in touches)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
				Touch s = t;
				if (s.phase == TouchPhase.Began || s.phase == TouchPhase.Moved) s.phase = TouchPhase.Stationary;
				next.Add(s);
			}
			touches = next.ToArray();
		}

		// A fresh engine: no key, axis or touch held, the mouse at the corner.
		internal static void Reset()
		{
			held.Clear();
			axes.Clear();
			touches = new Touch[0];
			joysticks = new string[0];
			mousePosition = default;
			EndFrame();
		}

		// --- setters for the host and tests ---
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key)) down.Add(key);
			else if (!pressed && held.Remove(key)) up.Add(key);
		}
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;
		public static void SetMouse(Vector3 position, Vector2 scrollDelta = default)
		{
			mousePosition = position;
			mouseScrollDelta = scrollDelta;
		}
		public static void SetTouches(params Touch[] current) => touches = current ?? new Touch[0];
		// The gamepads attached, by name (none: all taken away). Pad n's axes are "Jn_Axis_i", its buttons
		// KeyCode.JoystickNButtonI, set as the other axes and keys.
		public static void SetJoysticks(params string[] names) => joysticks = names ?? new string[0];

		// --- what the game reads ---
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);
		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseScrollDelta { get; private set; }
		public static bool mousePresent => true;
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static bool touchPressureSupported => false;
		public static string[] GetJoystickNames() => (string[])joysticks.Clone();
	}
}
