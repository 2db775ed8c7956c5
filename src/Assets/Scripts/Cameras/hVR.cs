using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// VR: the game runs in VR when started with the "-vrmode" argument (any device but None).
// Without the virtual screen, UI canvases float before the eyes in world space, drawn over the world, and
// the head ray points at the buttons; with the virtual screen (a setting of the Esc menu) the game UI is
// shown on a screen in the world (GameUI.UpResolution) and is worked with the mouse.
public class hVR
{
	internal static readonly hVR me = new hVR();

	const string virtualScreenKey = "VrVirtualScreen";
	const float hudDist = 1f, hudWidth = 1.2f; // metres before the eyes, canvas width
	const float menuDist = 1.5f, menuWidth = 1.6f;
	const int zTestAlways = 8; // CompareFunction.Always for the UI shader's unity_GUIZTestMode
	const string cursorName = "VR Cursor";

	static int vrMode = -1;
	static readonly Dictionary<Material, Material> noZTestMats = new Dictionary<Material, Material>();
	int virtualScreen = -1;

	internal static bool isVrMode
	{
		get
		{
			if (vrMode == -1)
			{
				ArgParcer.ArgValue arg = ArgParcer.GetArgValue("-vrmode");
				vrMode = arg.isExists && arg.strValue != "None" ? 1 : 0;
			}
			return vrMode == 1;
		}
	}

	internal static bool isVirtualScreen
	{
		get { return isVrMode && me.isVirtualScreenEnabled; }
	}

	internal static bool isVrNoVirtualScreen
	{
		get { return isVrMode && !me.isVirtualScreenEnabled; }
	}

	bool isVirtualScreenEnabled
	{
		get
		{
			if (virtualScreen == -1)
				virtualScreen = PlayerPrefs.GetInt(virtualScreenKey, 0);
			return virtualScreen == 1;
		}
	}

	// The Esc menu's "virtual screen" setting: kept, and the game UI laid again for it.
	internal void SetVirtualScreenEnable(bool setEnable)
	{
		if (isVirtualScreenEnabled == setEnable)
			return;
		virtualScreen = setEnable ? 1 : 0;
		PlayerPrefs.SetInt(virtualScreenKey, virtualScreen);
		if (isVrMode && GameUI.me)
			GameUI.me.UpResolution();
	}

	// In VR, the graphics under root get a copy of their material that draws over the world.
	internal static void ApplyNoZTestMat(Transform root)
	{
		if (!isVrNoVirtualScreen || !root)
			return;
		foreach (Graphic g in root.GetComponentsInChildren<Graphic>(true))
		{
			Material from = g.material;
			if (!from || noZTestMats.ContainsValue(from))
				continue;
			Material mat;
			if (!noZTestMats.TryGetValue(from, out mat) || !mat)
			{
				mat = new Material(from);
				mat.SetInt("unity_GUIZTestMode", zTestAlways);
				noZTestMats[from] = mat;
			}
			g.material = mat;
		}
	}

	// In VR, the canvas goes into world space before the eyes (menus a little farther and bigger).
	internal static void UpToVr(Canvas canvas, bool isMenu = false)
	{
		Camera cam = Cam.me ? Cam.me.unityCam : null;
		if (!isVrNoVirtualScreen || !canvas || !cam)
			return;
		canvas.renderMode = RenderMode.WorldSpace;
		canvas.worldCamera = cam;
		Transform tr = canvas.transform;
		if (tr.parent != cam.transform)
			tr.SetParent(cam.transform, false);
		tr.localPosition = new Vector3(0, 0, isMenu ? menuDist : hudDist);
		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one * ((isMenu ? menuWidth : hudWidth) / Mathf.Max(1, Screen.width));
	}

	// In VR, a cursor dot on the panel where the head ray (facing rot) meets it.
	internal static void UpCursorPos(RectTransform panel, Quaternion rot)
	{
		if (!isVrNoVirtualScreen || !panel)
			return;
		Transform cursor = panel.Find(cursorName);
		if (!cursor)
		{
			Image dot = new GameObject(cursorName).AddComponent<Image>();
			dot.rectTransform.SetParent(panel, false);
			dot.rectTransform.sizeDelta = new Vector2(16, 16);
			cursor = dot.transform;
		}
		Vector2 local;
		bool isOver = HeadPointOn(panel, rot * Vector3.forward, out local) && isInside(panel.rect, local);
		cursor.gameObject.SetActive(isOver);
		if (isOver)
		{
			cursor.localPosition = local;
			cursor.SetAsLastSibling();
		}
	}

	// Under the mouse, or in VR under the head ray.
	internal static bool isMouseOrHeadIntersect(RectTransform rect)
	{
		if (!rect)
			return false;
		if (!isVrNoVirtualScreen)
			return nHelp.isMouseIntersect(rect, Input.mousePosition);
		Vector2 local;
		return HeadPointOn(rect, rect.rotation * Vector3.forward, out local) && isInside(rect.rect, local);
	}

	// Where the mouse, or the head ray in VR, points in rect: 0..1 from the bottom-left; true when inside.
	internal static bool MouseOrHead_LocalPos(RectTransform rect, ref Vector2 localPos)
	{
		if (!isVrNoVirtualScreen)
		{
			localPos = nHelp.MouseToLocal(rect, Input.mousePosition);
			return nHelp.isMouseIntersect(rect, Input.mousePosition);
		}
		Vector2 local;
		if (!HeadPointOn(rect, rect.rotation * Vector3.forward, out local))
			return false;
		Rect r = rect.rect;
		localPos = new Vector2((local.x - r.x) / r.width, (local.y - r.y) / r.height);
		return isInside(r, local);
	}

	// Where the camera's forward ray meets the plane of rect (facing normal), in rect's local space.
	static bool HeadPointOn(RectTransform rect, Vector3 normal, out Vector2 local)
	{
		local = Vector2.zero;
		Camera cam = Cam.me ? Cam.me.unityCam : null;
		if (!cam)
			return false;
		Transform head = cam.transform;
		Ray ray = new Ray(head.position, head.forward);
		float dist;
		if (!new Plane(normal, rect.position).Raycast(ray, out dist))
			return false;
		Vector3 p = rect.InverseTransformPoint(ray.GetPoint(dist));
		local = new Vector2(p.x, p.y);
		return true;
	}

	static bool isInside(Rect r, Vector2 p)
	{
		return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
	}
}
