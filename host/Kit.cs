// The host's way of laying scene data: objects and prefabs with the real components and the field values
// that a scene file would hold. Fields left unset get what Unity's serializer gives them (SerializedDefaults).
using System;
using System.Reflection;
using UnityEngine;

static class Kit
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// A root object of the scene being laid; it wakes (Awake, OnEnable) when the whole scene is laid.
	internal static GameObject Obj(string name, string layer = null)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (layer != null)
			go.layer = LayerMask.NameToLayer(layer);
		return go;
	}

	// A prefab: an asset, in no scene, woken only in its instances.
	internal static GameObject Prefab(string name, Action<GameObject> build)
	{
		using (EngineLoop.AssetScope())
		{
			var go = new GameObject(name);
			build(go);
			return go;
		}
	}

	internal static T Prefab<T>(string name, Action<GameObject, T> build = null) where T : Component
	{
		T made = null;
		Prefab(name, go =>
		{
			made = Add<T>(go);
			build?.Invoke(go, made);
		});
		return made;
	}

	internal static GameObject Child(GameObject parent, string name, bool active = true)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		if (!active)
			go.SetActive(false);
		return go;
	}

	// A child on a RectTransform, as UI objects are.
	internal static GameObject UI(GameObject parent, string name, bool active = true)
	{
		var go = Child(parent, name, active);
		go.AddComponent<RectTransform>();
		return go;
	}

	// A canvas (a UI root) on the object.
	internal static void Canvas(GameObject go)
	{
		go.AddComponent<RectTransform>();
		Add<Canvas>(go);
	}

	internal static T Add<T>(GameObject go, Action<T> set = null) where T : Component
	{
		var c = go.GetComponent<T>() ?? go.AddComponent<T>();
		SerializedDefaults.Fill(c);
		set?.Invoke(c);
		return c;
	}

	// A UI child with a component on it.
	internal static T UI<T>(GameObject parent, string name, Action<T> set = null) where T : Component
	{
		return Add(UI(parent, name), set);
	}

	// A private [SerializeField] field, as the scene data sets it.
	internal static void Set(object obj, string field, object value)
	{
		for (var t = obj.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(field, Fields);
			if (f != null)
			{
				f.SetValue(obj, value);
				return;
			}
		}
		// an engine component's inspector value that the code never touches (Rigidbody.drag)
		var p = obj.GetType().GetProperty(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (p != null && p.CanWrite)
		{
			p.SetValue(obj, value);
			return;
		}
		throw new MissingFieldException(obj.GetType().Name, field);
	}

	// Binds a UnityEvent field of a component to a method of the target (with its argument, an object or a
	// bool, if it takes one), as a scene's event binding does.
	internal static EventBinding Bind(Component source, string eventName, UnityEngine.Object target, string method, object arg = null)
	{
		return Add<EventBinding>(source.gameObject, b =>
		{
			b.source = source;
			b.eventName = eventName;
			b.target = target;
			b.method = method;
			b.objectArg = arg as UnityEngine.Object;
			b.boolArg = arg is bool on && on;
		});
	}

	// A sound effect prefab: an AudioSource with a blank clip, and its AudioInfo (the volume a pooled play takes, at random).
	internal static GameObject Sound(string name)
	{
		return Prefab(name, go => { Add<AudioSource>(go, a => a.clip = AudioClip.Create(name, 44100, 1, 44100, false)); Add<AudioInfo>(go); });
	}

	// Fills each sound field of a data holder (GameObject, or an array of them) with a blank sound prefab.
	internal static void Sounds(object data)
	{
		foreach (var f in data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			if (f.FieldType == typeof(GameObject) && f.GetValue(data) == null)
				f.SetValue(data, Sound(f.Name));
			else if (f.FieldType == typeof(GameObject[]) && ((GameObject[])f.GetValue(data) ?? new GameObject[0]).Length == 0)
				f.SetValue(data, new[] { Sound(f.Name) });
	}
}
