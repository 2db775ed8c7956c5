using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;

// The project's helpers: maths, transforms, rigidbodies, lists, strings, XML and UI.
// Called both as nHelp.X(a, ...) and as extensions a.X(...).
public static class nHelp
{
	#region Maths

	internal static Vector2 xz(this Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	internal static Vector3 xYz(this Vector2 v, float y = 0f)
	{
		return new Vector3(v.x, y, v.y);
	}

	internal static Vector3 xYz(this Vector3 v, float y = 0f)
	{
		return new Vector3(v.x, y, v.z);
	}

	internal static Vector2 toXY(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	internal static Vector3 midPoint(Vector3 a, Vector3 b)
	{
		return (a + b) * 0.5f;
	}

	internal static Vector3 Mul(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	internal static Vector2 Mul(Vector2 a, Vector2 b)
	{
		return new Vector2(a.x * b.x, a.y * b.y);
	}

	internal static float Dot(Vector2 a, Vector2 b)
	{
		return a.x * b.x + a.y * b.y;
	}

	// z of the 3D cross: > 0 when b turns counter-clockwise from a.
	internal static float Cross(this Vector2 a, Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	// The same on the ground plane (x, z): a Vector3 is taken by its x and z.
	internal static float Cross(Vector3 a, Vector3 b)
	{
		return a.x * b.z - a.z * b.x;
	}

	internal static float Cross(Vector2 a, Vector3 b)
	{
		return a.x * b.z - a.y * b.x;
	}

	internal static float fast_length(this Vector3 v)
	{
		return (float)System.Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
	}

	// The length a normalisation of v divides by.
	internal static float NormThis(Vector3 v)
	{
		return v.magnitude;
	}

	internal static Quaternion Inverse(Quaternion q)
	{
		return Quaternion.Inverse(q);
	}

	internal static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
	{
		return nQuat.FromAxes(xAxis, yAxis, zAxis);
	}

	// Rotation about the local x axis, in radians.
	internal static float GetPitch(Quaternion q)
	{
		return (float)System.Math.Atan2(2f * (q.y * q.z + q.w * q.x), 1f - 2f * (q.x * q.x + q.y * q.y));
	}

	internal static Vector3 ClosestPointOnSegment2(Vector3 p, Vector3 a, Vector3 b)
	{
		Vector3 ab = b - a;
		float len2 = Vector3.Dot(ab, ab);
		if (len2 < 1e-12f)
			return a;
		return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
	}

	// Where a ray from origin along dir enters the circle (center, radius); when it misses, the circle's point nearest the ray.
	internal static Vector2 RayCastSphere(Vector2 center, float radius, Vector2 origin, Vector2 dir)
	{
		dir = dir.normalized;
		float along = Mathf.Max(0f, Dot(center - origin, dir));
		Vector2 nearest = origin + dir * along;
		Vector2 toNearest = nearest - center;
		float dist2 = Dot(toNearest, toNearest);
		if (dist2 <= radius * radius)
			return origin + dir * Mathf.Max(0f, along - Mathf.Sqrt(radius * radius - dist2));
		return center + toNearest.normalized * radius;
	}

	// Ray against the triangle (v0, v1, v2), both faces; dist is set to the hit's distance along the ray.
	internal static bool isIntersects(Ray ray, ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref float dist)
	{
		Vector3 e1 = v1 - v0;
		Vector3 e2 = v2 - v0;
		Vector3 p = Vector3.Cross(ray.direction, e2);
		float det = Vector3.Dot(e1, p);
		if (Mathf.Abs(det) < 1e-10f)
			return false;
		float inv = 1f / det;
		Vector3 t = ray.origin - v0;
		float u = Vector3.Dot(t, p) * inv;
		if (u < 0f || u > 1f)
			return false;
		Vector3 q = Vector3.Cross(t, e1);
		float v = Vector3.Dot(ray.direction, q) * inv;
		if (v < 0f || u + v > 1f)
			return false;
		float d = Vector3.Dot(e2, q) * inv;
		if (d < 0f)
			return false;
		dist = d;
		return true;
	}

	internal static AABB AABB(Bounds bounds)
	{
		return new AABB(bounds);
	}

	internal static Color Blend(Color from, Color to, float alpha)
	{
		alpha = Mathf.Clamp01(alpha);
		return new Color(Mathf.Lerp(from.r, to.r, alpha), Mathf.Lerp(from.g, to.g, alpha), Mathf.Lerp(from.b, to.b, alpha), Mathf.Lerp(from.a, to.a, alpha));
	}

	#endregion

	#region Transforms

	internal static Vector3 worldPositionToLocal(Transform tr, Vector3 worldPos)
	{
		return tr.InverseTransformPoint(worldPos);
	}

	// Position of tr in the space of byTr.
	internal static Vector3 localPositionByTransform(Transform tr, Transform byTr)
	{
		return byTr.InverseTransformPoint(tr.position);
	}

	// Rotation of tr in the space of byTr.
	internal static Quaternion localRotationByTransform(Transform tr, Transform byTr)
	{
		return Quaternion.Inverse(byTr.rotation) * tr.rotation;
	}

	internal static nNode.mTr GetGlobalTr(this Transform tr)
	{
		return new nNode.mTr { pos = tr.position, rot = tr.rotation, scale = tr.lossyScale };
	}

	// Places tr at the pose (position and rotation) kept in setTr.
	internal static void SetGlobalTr(this Transform tr, nNode.mTr setTr)
	{
		tr.SetPositionAndRotation(setTr.pos, setTr.rot);
	}

	// Places tr where from is, with from's size in the world.
	internal static void SetGlobalTr(this Transform tr, Transform from)
	{
		tr.SetPositionAndRotation(from.position, from.rotation);
		Vector3 want = from.lossyScale;
		Vector3 parentScale = tr.parent ? tr.parent.lossyScale : Vector3.one;
		tr.localScale = new Vector3(Div(want.x, parentScale.x), Div(want.y, parentScale.y), Div(want.z, parentScale.z));
	}

	static float Div(float a, float b)
	{
		return b == 0f ? a : a / b;
	}

	internal static void SetGlobalTr_PosRot(this Transform tr, Transform from)
	{
		tr.SetPositionAndRotation(from.position, from.rotation);
	}

	internal static void SetPosRotFrom(Transform tr, Transform from)
	{
		tr.SetPositionAndRotation(from.position, from.rotation);
	}

	// Copies from's local position, rotation and scale.
	internal static void SetLocalTr(Transform tr, Transform from)
	{
		tr.localPosition = from.localPosition;
		tr.localRotation = from.localRotation;
		tr.localScale = from.localScale;
	}

	internal static void ResetLocal(this Transform tr)
	{
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;
	}

	internal static void ResetGlobal(Transform tr)
	{
		tr.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
		tr.localScale = Vector3.one;
	}

	internal static void SetParentResetLocal(this Transform tr, Transform parent)
	{
		tr.SetParent(parent, false);
		ResetLocal(tr);
	}

	// Stretches the rect over its whole parent.
	internal static void FillFull(this RectTransform rect)
	{
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		rect.offsetMin = Vector2.zero;
		rect.offsetMax = Vector2.zero;
	}

	// Destroys every child of root except keep.
	internal static void RemoveChildsIgnoreIt(Transform root, Transform keep)
	{
		for (int i = root.childCount - 1; i >= 0; i--)
		{
			Transform child = root.GetChild(i);
			if (child != keep)
				Object.Destroy(child.gameObject);
		}
	}

	// The first T on a descendant named name (depth first).
	internal static T GetChildByName<T>(this Transform root, string name) where T : Component
	{
		for (int i = 0; i < root.childCount; i++)
		{
			Transform child = root.GetChild(i);
			if (child.name == name)
			{
				T c = child.GetComponent<T>();
				if (c)
					return c;
			}
			T inChild = GetChildByName<T>(child, name);
			if (inChild)
				return inChild;
		}
		return null;
	}

	#endregion

	#region Rigidbody, components, collisions

	internal static void ResetForces(this Rigidbody body)
	{
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
	}

	internal static Vector3 GetLocalVeloctiy(this Rigidbody body)
	{
		return Quaternion.Inverse(body.rotation) * body.velocity;
	}

	internal static void SetLocalVelocity(this Rigidbody body, Vector3 localVelocity)
	{
		body.velocity = body.rotation * localVelocity;
	}

	internal static Vector3 GetLocalAnglarVeloctiy(this Rigidbody body)
	{
		return Quaternion.Inverse(body.rotation) * body.angularVelocity;
	}

	internal static void SetLocalAngularVelocity(this Rigidbody body, Vector3 localAngularVelocity)
	{
		body.angularVelocity = body.rotation * localAngularVelocity;
	}

	internal static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		return c ? c : go.AddComponent<T>();
	}

	// A copy of the prefab's object; null when there is no prefab.
	internal static GameObject InstanciateSafe(this Component prefab)
	{
		return prefab ? Object.Instantiate(prefab.gameObject) : null;
	}

	// Adds to go a copy of the component from: same type, its settable values copied.
	internal static T AddComponent<T>(GameObject go, T from) where T : Component
	{
		System.Type type = from.GetType();
		T c = (T)go.AddComponent(type);
		for (System.Type t = type; t != typeof(Component) && t != null; t = t.BaseType)
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			foreach (FieldInfo f in t.GetFields(flags))
				f.SetValue(c, f.GetValue(from));
			foreach (PropertyInfo p in t.GetProperties(flags))
			{
				// material(s) and mesh would make copies of the shared ones.
				if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || p.Name == "material" || p.Name == "materials" || p.Name == "mesh")
					continue;
				p.SetValue(c, p.GetValue(from));
			}
		}
		return c;
	}

	public struct Impact
	{
		internal float impulce;
		internal ContactPoint point;

		internal Control TryFindControl()
		{
			return point.otherCollider ? hPhysics.tryFindControl(point.otherCollider) : null;
		}

		public static implicit operator global::Impact(Impact i)
		{
			return new global::Impact { impulce = i.impulce, point = i.point };
		}
	}

	// The collision's impulse, at its hardest-hit contact (the one met most head-on).
	internal static Impact GetMaxImpact(Collision coll)
	{
		Impact ret = new Impact();
		if (coll == null)
			return ret;
		ContactPoint[] contacts = coll.contacts;
		Vector3 vel = coll.relativeVelocity;
		float best = -1f;
		for (int i = 0; i < contacts.Length; i++)
		{
			float hit = Mathf.Abs(Vector3.Dot(contacts[i].normal, vel));
			if (hit > best)
			{
				best = hit;
				ret.point = contacts[i];
			}
		}
		ret.impulce = coll.impulse.magnitude;
		return ret;
	}

	// Per-vertex tangents from positions, normals and uv (w is the bitangent's sign).
	internal static void CalculateTangents(Mesh mesh)
	{
		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = mesh.normals;
		Vector2[] uv = mesh.uv;
		int[] triangles = mesh.triangles;
		int count = vertices.Length;
		if (normals.Length != count || uv.Length != count)
			return;
		Vector3[] tan1 = new Vector3[count];
		Vector3[] tan2 = new Vector3[count];
		for (int i = 0; i + 2 < triangles.Length; i += 3)
		{
			int i1 = triangles[i], i2 = triangles[i + 1], i3 = triangles[i + 2];
			Vector3 e1 = vertices[i2] - vertices[i1], e2 = vertices[i3] - vertices[i1];
			Vector2 w1 = uv[i2] - uv[i1], w2 = uv[i3] - uv[i1];
			float det = w1.x * w2.y - w2.x * w1.y;
			float r = Mathf.Abs(det) < 1e-12f ? 0f : 1f / det;
			Vector3 sdir = (e1 * w2.y - e2 * w1.y) * r;
			Vector3 tdir = (e2 * w1.x - e1 * w2.x) * r;
			tan1[i1] += sdir; tan1[i2] += sdir; tan1[i3] += sdir;
			tan2[i1] += tdir; tan2[i2] += tdir; tan2[i3] += tdir;
		}
		Vector4[] tangents = new Vector4[count];
		for (int i = 0; i < count; i++)
		{
			Vector3 n = normals[i];
			Vector3 t = (tan1[i] - n * Vector3.Dot(n, tan1[i])).normalized;
			float w = Vector3.Dot(Vector3.Cross(n, tan1[i]), tan2[i]) < 0f ? -1f : 1f;
			tangents[i] = new Vector4(t.x, t.y, t.z, w);
		}
		mesh.tangents = tangents;
	}

	#endregion

	#region Lists

	internal static bool isEmpty<T>(this ICollection<T> c)
	{
		return c == null || c.Count == 0;
	}

	internal static bool NotEmpty<T>(this ICollection<T> c)
	{
		return c != null && c.Count > 0;
	}

	internal static int Size<T>(this ICollection<T> c)
	{
		return c == null ? 0 : c.Count;
	}

	internal static bool isExists<T>(this ICollection<T> c, T item)
	{
		return c != null && c.Contains(item);
	}

	// Adds item unless the list has it; true when added.
	internal static bool AddIfNotExits<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
			return false;
		list.Add(item);
		return true;
	}

	// Removes item by moving the last element into its place (order not kept); true when found.
	internal static bool RemoveFast<T>(this List<T> list, T item)
	{
		int index = list.IndexOf(item);
		if (index < 0)
			return false;
		RemoveFast(list, index);
		return true;
	}

	internal static void RemoveFast<T>(this List<T> list, int index)
	{
		int last = list.Count - 1;
		list[index] = list[last];
		list.RemoveAt(last);
	}

	// The last element (default when empty), without LINQ.
	internal static T Last_NoAlloc<T>(this List<T> list)
	{
		return list.Count > 0 ? list[list.Count - 1] : default;
	}

	internal static T PopBack<T>(this List<T> list)
	{
		int last = list.Count - 1;
		T item = list[last];
		list.RemoveAt(last);
		return item;
	}

	internal static T AddRet<T>(this List<T> list, T item)
	{
		list.Add(item);
		return item;
	}

	internal static T GetRandom<T>(this IList<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	internal static T Choice<T>(this T[] arr)
	{
		return mRandom.Choice(arr);
	}

	// A new array: arr with item appended.
	internal static T[] Add_AndReturnBack<T>(this T[] arr, T item)
	{
		T[] ret = new T[arr.Length + 1];
		System.Array.Copy(arr, ret, arr.Length);
		ret[arr.Length] = item;
		return ret;
	}

	#endregion

	#region Strings

	internal static int ToIntFafe(this string s, int def = 0)
	{
		return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;
	}

	internal static float ToFloatSafe(this string s, float def = 0f)
	{
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : def;
	}

	// "true"/"True"/"1" are true; anything else, null too, is false.
	internal static bool toBoolSafe(this string s)
	{
		if (s == null)
			return false;
		s = s.Trim();
		return bool.TryParse(s, out bool b) ? b : s == "1";
	}

	internal static string MaxLen(string s, int maxLen)
	{
		return s == null || s.Length <= maxLen ? s : s.Substring(0, maxLen);
	}

	#endregion

	#region UI and input

	// The camera a rect's root canvas is seen through (none for an overlay canvas).
	static Camera UiCamera(RectTransform rect)
	{
		Canvas canvas = rect.GetComponentInParent<Canvas>();
		while (canvas && canvas.transform.parent)
		{
			Canvas up = canvas.transform.parent.GetComponentInParent<Canvas>();
			if (!up)
				break;
			canvas = up;
		}
		return canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
	}

	internal static bool isMouseIntersect(this RectTransform rect, Vector2 screenPos)
	{
		return rect && RectTransformUtility.RectangleContainsScreenPoint(rect, screenPos, UiCamera(rect));
	}

	internal static bool MouseOrHead_LocalPos(this RectTransform rect, ref Vector2 localPos)
	{
		return hVR.MouseOrHead_LocalPos(rect, ref localPos);
	}

	// Screen point in the rect: (0, 0) bottom-left, (1, 1) top-right; clamp01 keeps it inside.
	internal static Vector2 MouseToLocal(RectTransform rect, Vector2 screenPos, bool clamp01 = false)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPos, UiCamera(rect), out Vector2 local);
		Rect r = rect.rect;
		Vector2 ret = new Vector2(Div(local.x - r.x, r.width), Div(local.y - r.y, r.height));
		if (clamp01)
			ret = new Vector2(Mathf.Clamp01(ret.x), Mathf.Clamp01(ret.y));
		return ret;
	}

	// As MouseToLocal, with y from the top: (0, 0) top-left, (1, 1) bottom-right.
	internal static Vector2 MouseToLocal_0UP(RectTransform rect, Vector2 screenPos)
	{
		Vector2 ret = MouseToLocal(rect, screenPos);
		ret.y = 1f - ret.y;
		return ret;
	}

	internal static bool isPressed(Touch touch)
	{
		return touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary;
	}

	// Width / height of the sprite (1 without one).
	internal static float GetSizeAcpect(Sprite sprite)
	{
		if (!sprite || sprite.rect.height <= 0f)
			return 1f;
		return sprite.rect.width / sprite.rect.height;
	}

	#endregion

	#region XML
	// Values are attributes of an element; child elements are found or made by name.
	// NowSave marks an element (and what is below it) as being saved or loaded, for Float/Vec3/Color.

	static readonly ConditionalWeakTable<XmlNode, StrongBox<bool>> saveMarks = new ConditionalWeakTable<XmlNode, StrongBox<bool>>();

	// A new child element (a document's root for a document).
	internal static XmlElement Add(this XmlNode node, string name)
	{
		XmlDocument doc = node as XmlDocument ?? node.OwnerDocument;
		XmlElement el = doc.CreateElement(name);
		node.AppendChild(el);
		return el;
	}

	// The child element named name, made when missing (a document already holding another root gives a loose one).
	internal static XmlElement Get(this XmlNode node, string name)
	{
		XmlElement el = GetCanNull(node, name);
		if (el != null)
			return el;
		XmlDocument doc = node as XmlDocument ?? node.OwnerDocument;
		if (node is XmlDocument && doc.DocumentElement != null)
			return doc.CreateElement(name);
		return Add(node, name);
	}

	internal static XmlElement GetCanNull(this XmlNode node, string name)
	{
		if (node == null)
			return null;
		for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
			if (n is XmlElement el && el.Name == name)
				return el;
		return null;
	}

	internal static void SetString(this XmlElement el, string key, string value)
	{
		el.SetAttribute(key, value ?? "");
	}

	internal static string GetString(this XmlElement el, string key, string def = "")
	{
		return el != null && el.HasAttribute(key) ? el.GetAttribute(key) : def;
	}

	internal static void SetInt(this XmlElement el, string key, int value)
	{
		el.SetAttribute(key, value.ToString(CultureInfo.InvariantCulture));
	}

	internal static int GetInt(this XmlElement el, string key, int def = 0)
	{
		return el != null && el.HasAttribute(key) ? el.GetAttribute(key).ToIntFafe(def) : def;
	}

	internal static void SetBool(this XmlElement el, string key, bool value)
	{
		el.SetAttribute(key, value ? "true" : "false");
	}

	internal static bool GetBool(this XmlElement el, string key, bool def = false)
	{
		return el != null && el.HasAttribute(key) ? el.GetAttribute(key).toBoolSafe() : def;
	}

	internal static void SetVec3(this XmlElement el, string key, Vector3 v)
	{
		el.SetAttribute(key, FloatsToString(v.x, v.y, v.z));
	}

	internal static Vector3 GetVec3(this XmlElement el, string key, Vector3 def = default)
	{
		float[] f = GetFloats(el, key, 3);
		return f == null ? def : new Vector3(f[0], f[1], f[2]);
	}

	internal static void NowSave(XmlElement el, bool isSave)
	{
		saveMarks.AddOrUpdate(el, new StrongBox<bool>(isSave));
	}

	internal static bool isNowSave(XmlElement el)
	{
		for (XmlNode n = el; n != null; n = n.ParentNode)
			if (saveMarks.TryGetValue(n, out StrongBox<bool> mark))
				return mark.Value;
		return false;
	}

	// Saves value, or loads it (def when missing), as el is marked by NowSave.
	internal static void Float(XmlElement el, string key, ref float value, float def)
	{
		if (isNowSave(el))
			el.SetAttribute(key, FloatsToString(value));
		else
		{
			float[] f = GetFloats(el, key, 1);
			value = f == null ? def : f[0];
		}
	}

	// Saves v, or loads it (unchanged when missing).
	internal static void Vec3(XmlElement el, string key, ref Vector3 v)
	{
		if (isNowSave(el))
			SetVec3(el, key, v);
		else
			v = GetVec3(el, key, v);
	}

	internal static void Color(XmlElement el, string key, ref Color c, Color def)
	{
		if (isNowSave(el))
			el.SetAttribute(key, FloatsToString(c.r, c.g, c.b, c.a));
		else
		{
			float[] f = GetFloats(el, key, 4);
			c = f == null ? def : new Color(f[0], f[1], f[2], f[3]);
		}
	}

	static string FloatsToString(params float[] values)
	{
		string[] s = new string[values.Length];
		for (int i = 0; i < values.Length; i++)
			s[i] = values[i].ToString(CultureInfo.InvariantCulture);
		return string.Join(",", s);
	}

	// count floats from "a,b,..."; null when missing or malformed.
	static float[] GetFloats(XmlElement el, string key, int count)
	{
		if (el == null || !el.HasAttribute(key))
			return null;
		string[] s = el.GetAttribute(key).Split(',');
		if (s.Length != count)
			return null;
		float[] f = new float[count];
		for (int i = 0; i < count; i++)
			if (!float.TryParse(s[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f[i]))
				return null;
		return f;
	}

	#endregion
}
