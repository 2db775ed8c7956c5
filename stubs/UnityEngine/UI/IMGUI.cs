// Stand-in for UnityEngine's IMGUI (GUI, GUILayout, GUIStyle, GUISkin, Event): nothing drawn;
// GUI.Button / GUILayout.Button answer true for a label the host or a test pressed this frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

	public enum EventType { Layout = 8, Repaint = 7 }

	public sealed class Event
	{
		// OnGUI runs once a frame here, as a repaint.
		public static Event current { get; } = new Event();
		public EventType type { get; set; } = EventType.Repaint;
	}

	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public sealed class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
	}

	public sealed class GUISkin
	{
		public GUIStyle label { get; set; } = new GUIStyle();
	}

	public static class GUI
	{
		static readonly HashSet<string> pressed = new HashSet<string>();

		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static GUISkin skin { get; set; } = new GUISkin();

		// For the host and tests: the button with this label answers true until the end of the current frame.
		public static void Press(string label)
		{
			lock (pressed) pressed.Add(label);
			EngineLoop.FrameEnded -= Consume;
			EngineLoop.FrameEnded += Consume;
		}
		static void Consume()
		{
			EngineLoop.FrameEnded -= Consume;
			lock (pressed) pressed.Clear();
		}
		internal static bool IsPressed(string label)
		{
			lock (pressed) return enabled && label != null && pressed.Contains(label);
		}

		/// <summary>
		/// True on every call this frame, unlike Unity, which answers true on one event only.
		/// </summary>
		public static bool Button(Rect position, string text) => IsPressed(text);
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		/// <summary>
		/// Gives the value back unmoved; Unity's follows the mouse.
		/// </summary>
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
		public static void EndScrollView() { }
	}

	public static class GUILayout
	{
		public static bool Button(string text) => GUI.IsPressed(text);
		public static void Label(string text) { }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
	}
}
