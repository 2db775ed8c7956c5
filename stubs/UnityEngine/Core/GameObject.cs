// Stand-in for UnityEngine.GameObject: components, active state, tag, layer, scene, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal Transform tr;
		internal bool isAsset;
		internal SceneData sceneData;
		bool selfActive = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool activate)
		{
			this.name = name;
			isAsset = EngineLoop.assetDepth > 0;
			if (!isAsset) sceneData = SceneManager.ForNewObjects;
			all.Add(this);
			tr = new Transform();
			Attach(tr);
			if (activate) Activate();
		}

		public Transform transform => tr;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is stored as a tag here, while Unity throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored as a layer here, while Unity rejects values outside 0 to 31 with an
		/// error.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public Scene scene => new Scene(tr.root.go.sceneData);
		public bool activeSelf => selfActive;
		public bool activeInHierarchy => selfActive && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
		// Receives messages: active and not an asset (prefab).
		internal bool live => !destroyed && activeInHierarchy && !tr.root.go.isAsset;

		public void SetActive(bool value)
		{
			// A destroyed object ignores SetActive here without complaint, while in Unity calling
			// it on a destroyed GameObject throws MissingReferenceException.
			if (destroyed || value == selfActive) return;
			selfActive = value;
			Activate();
		}

		// Brings every behaviour of the tree in line with the active state (Awake, OnEnable, OnDisable).
		internal void Activate()
		{
			foreach (var c in components.ToArray())
				if (c is Behaviour b && !b.destroyed) b.Refresh();
			foreach (var child in tr.children.ToArray()) if (!child.destroyed) child.gameObject.Activate();
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = AddComponentQuiet(type);
			if (c is Behaviour b) b.Refresh();
			return c;
		}
		internal Component AddComponentQuiet(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(tr)) return tr;
				var nt = (Transform)Activator.CreateInstance(type, true);
				tr.ReplaceBy(nt);
				return nt;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		internal Component GetComponent(Type type)
		{
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		internal Component GetComponent(string type)
		{
			foreach (var c in components) if (c.GetType().Name == type && !c.destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)Tree(includeInactive).Select(g => g.GetComponent(typeof(T))).FirstOrDefault(c => c != null);
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

		public T GetComponentInParent<T>()
		{
			for (var t = tr; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
			return default;
		}

		// Depth-first: this object, then its children. As Unity documents it, the object called on is always searched,
		// active or not; includeInactive decides which children: without it, a child switched off is skipped with all
		// below it.
		internal IEnumerable<GameObject> Tree(bool includeInactive, bool root = true)
		{
			if (destroyed || !root && !includeInactive && !activeSelf) yield break;
			yield return this;
			foreach (var child in tr.children.ToArray())
				foreach (var g in child.gameObject.Tree(includeInactive, false)) yield return g;
		}

		// ---- messages ----
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool got = false;
			if (live)
				foreach (var c in components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed) got |= EngineLoop.Call(mb, methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver)
				EngineLoop.Error("SendMessage " + methodName + " has no receiver!");
		}

		// ---- scenes and destruction ----
		internal void MoveToScene(SceneData s, bool asset = false)
		{
			foreach (var g in Tree(true)) { g.sceneData = s; g.isAsset = asset; }
		}

		internal void DestroyTree() => DestroyTrees(new[] { this });

		static bool Under(GameObject g, HashSet<GameObject> roots)
		{
			for (var t = g.tr.parent; t != null; t = t.parent)
				if (roots.Contains(t.gameObject)) return true;
			return false;
		}

		// Objects destroyed together (a scene unloaded, the frame's Destroy calls): as Unity, every OnDisable is sent
		// before any OnDestroy, and a script is gone (null) once its OnDestroy has run.
		internal static void DestroyTrees(IEnumerable<GameObject> gos)
		{
			var batch = gos.Where(g => !g.destroyed).Distinct().ToList();
			var inBatch = new HashSet<GameObject>(batch);
			var roots = batch.Where(g => !Under(g, inBatch)).ToList();
			foreach (var g in roots)
				if (g.live) { g.selfActive = false; g.Activate(); g.selfActive = true; }
			var trees = roots.Select(g => g.Tree(true).ToList()).ToList();
			foreach (var tree in trees)
				foreach (var g in tree)
					foreach (var c in g.components.ToArray())
						if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) { EngineLoop.Call(mb, "OnDestroy", null); mb.Forget(); }
			for (int i = 0; i < roots.Count; i++)
			{
				if (roots[i].tr.parent != null) roots[i].tr.parent.children.Remove(roots[i].tr);
				foreach (var g in trees[i])
				{
					foreach (var c in g.components) c.Forget();
					g.destroyed = true;
				}
			}
			all.RemoveAll(g => g.destroyed);
		}
	}
}
