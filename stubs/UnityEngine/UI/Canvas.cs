// Stand-in for UnityEngine's Canvas and RenderMode (values kept; screen-space roots span the screen).
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		RenderMode mode;

		public RenderMode renderMode { get => mode; set { mode = value; if (gameObject != null) PlaceRoots(transform); } }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100;
		public bool overrideSorting { get; set; }
		public int targetDisplay { get; set; }

		// A canvas with no canvas above it that draws in screen space: its rect is the screen.
		internal static bool IsScreenRoot(Transform t)
		{
			var c = t.GetComponent<Canvas>();
			if (c == null || c.mode == RenderMode.WorldSpace) return false;
			for (var p = t.parent; p != null; p = p.parent) if (p.GetComponent<Canvas>() != null) return false;
			return true;
		}

		// Puts the screen-space root canvas above t at the screen's centre, unrotated, scale 1.
		internal static void PlaceRoots(Transform t)
		{
			// Camera-mode roots are placed in screen pixels too, unlike Unity, which puts them
			// planeDistance before the camera.
			for (; t != null; t = t.parent)
				if (t is RectTransform rt && IsScreenRoot(rt))
				{
					rt.position = new Vector3(Screen.width * rt.pivot.x, Screen.height * rt.pivot.y, 0);
					rt.rotation = Quaternion.identity;
					rt.localScale = Vector3.one;
				}
		}
	}
}
