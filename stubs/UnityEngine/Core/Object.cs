// Stand-in for UnityEngine.Object: names, Unity's null rules, Destroy, Instantiate, FindObjectsOfType.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
		DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int nextId;
		// Objects that are neither GameObjects nor Components, held weakly (for FindObjectsOfType / Resources).
		internal static readonly ConditionalWeakTable<Object, object> others = new ConditionalWeakTable<Object, object>();
		internal int id;
		internal bool destroyed;
		string objName = "";

		public Object()
		{
			id = ++nextId;
			if (!(this is GameObject) && !(this is Component)) others.Add(this, null);
		}
		// For copies made without a constructor (Instantiate of a plain asset).
		internal void Init(string n, HideFlags flags)
		{
			id = ++nextId;
			objName = n;
			hideFlags = flags;
			others.Add(this, null);
		}

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => objName;
		internal virtual void SetName(string value) => objName = value ?? "";
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => id;
		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		// ---- destruction ----
		public static void Destroy(Object obj)
		{
			// Destroy only queues the object. It stays alive until the end pass of
			// EngineLoop.Frame, after rendering and OnGUI, while Unity finishes destruction before
			// rendering.
			if (!IsNull(obj) && !EngineLoop.pendingDestroys.Exists(o => ReferenceEquals(o, obj))) EngineLoop.pendingDestroys.Add(obj);
		}
		/// <summary>
		/// Assets such as prefabs loaded by Resources are destroyed here like any other object,
		/// while Unity's DestroyImmediate refuses to destroy assets unless allowDestroyingAssets is
		/// passed.
		/// </summary>
		public static void DestroyImmediate(Object obj) => DestroyNow(obj);

		internal static void DestroyNow(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Transform tr) { if (tr.gameObject) EngineLoop.Error("Destroying a Transform is not allowed; destroy its GameObject."); }
			else if (obj is Component c) c.DestroyComponent();
			else { obj.destroyed = true; others.Remove(obj); }
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsNull(go) || go.isAsset) return;
			// For a child object this moves its whole root tree, while Unity only warns and does
			// nothing unless it is given a root object or a component on one.
			go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
		}

		// ---- finding ----
		public static T FindObjectOfType<T>() where T : Object => (T)Live(typeof(T)).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => Live(type).ToArray();

		// Live, active, in-scene objects of a type (GameObjects, components, or other loaded objects).
		static IEnumerable<Object> Live(Type type)
		{
			if (typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
				foreach (var go in GameObject.all.ToArray())
					if (!go.destroyed && !go.isAsset && go.activeInHierarchy)
						foreach (var c in go.components.ToArray())
							if (type.IsInstanceOfType(c)) yield return c;
			if (type.IsAssignableFrom(typeof(GameObject)))
				foreach (var go in GameObject.all.ToArray())
					if (!go.destroyed && !go.isAsset && go.activeInHierarchy) yield return go;
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
				foreach (var kv in others.ToArray())
					if (!kv.Key.destroyed && type.IsInstanceOfType(kv.Key)) yield return kv.Key;
		}

		// Every object, assets and inactive ones included (for Resources.FindObjectsOfTypeAll).
		internal static IEnumerable<Object> AllObjects()
		{
			foreach (var go in GameObject.all.ToArray())
			{
				yield return go;
				foreach (var c in go.components.ToArray()) yield return c;
			}
			foreach (var kv in others.ToArray()) if (!kv.Key.destroyed) yield return kv.Key;
		}

		// ---- instantiation ----
		public static T Instantiate<T>(T original) where T : Object => (T)Clone.Make(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone.Make(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone.Make(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone.Make(original, null, false, position, rotation);
	}
}
