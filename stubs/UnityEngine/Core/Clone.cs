// Stand-in for Unity's Instantiate: clones a GameObject tree and copies serialized state, remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Clone
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Make(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) return CopyPlain(original);

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var root = Shell(srcGo, map);
			root.name = srcGo.name + "(Clone)";
			foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
				if (pair.Key is Component sc) CopyFields(sc, pair.Value, map);

			var rt = root.transform;
			var st = srcGo.transform;
			if (parent != null)
			{
				rt.parentTr = parent;
				parent.children.Add(rt);
				root.MoveToScene(parent.root.go.sceneData, parent.root.go.isAsset);
			}
			if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
			else if (worldStays || parent == null) { rt.position = st.position; rt.rotation = st.rotation; }
			root.Activate();
			return map[original];
		}

		// A new, not yet activated copy of the tree: objects, components (constructors run), locals.
		static GameObject Shell(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false);
			map[src] = go;
			go.tag = src.tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			go.hideFlags = src.hideFlags;
			if (!src.activeSelf) go.SetActive(false);
			foreach (var c in src.components)
			{
				if (c.destroyed) continue;
				var nc = go.AddComponentQuiet(c.GetType());
				if (c is Behaviour b) ((Behaviour)nc).enabledQuiet = b.enabled;
				map[c] = nc;
			}
			var t = go.transform;
			t.localPosition = src.transform.localPosition;
			t.localRotation = src.transform.localRotation;
			t.localScale = src.transform.localScale;
			foreach (var child in src.transform.children)
			{
				var cg = Shell(child.gameObject, map);
				cg.transform.parentTr = t;
				t.children.Add(cg.transform);
			}
			return go;
		}

		// Copies fields from one component to its clone: the project's serialized fields; engine parts' fields all.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
				CopyOwn(t, src, dst, map, 0);
		}
		static void CopyOwn(Type t, object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			bool engine = t.Assembly == typeof(Object).Assembly;
			foreach (var f in Own(t))
				if (engine ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : Serialized(f))
					f.SetValue(dst, Copy(f.GetValue(src), map, depth));
		}

		static FieldInfo[] Own(Type t)
		{
			if (!cache.TryGetValue(t, out var fs)) cache[t] = fs = Array.FindAll(t.GetFields(Fields), f => !f.IsLiteral);
			return fs;
		}

		// Unity's rule: public or [SerializeField], not readonly or [NonSerialized], of a type it serializes.
		static bool Serialized(FieldInfo f) =>
			(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && Serializable(f.FieldType);

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
			if (IsList(t)) return Element(t.GetGenericArguments()[0]);
			return Element(t);
		}
		static bool Element(Type t) =>
			t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
			|| t.IsValueType && (t.Namespace ?? "").StartsWith("UnityEngine") || Deep(t);
		// [Serializable] classes and structs (the project's and the engine's): copied by value.
		static bool Deep(Type t) =>
			!t.IsAbstract && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
			&& !(t.Namespace ?? "").StartsWith("System") || typeof(HutongGames.PlayMaker.FsmStateAction).IsAssignableFrom(t);	// PlayMaker serializes its actions itself
		static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType && (t.Namespace ?? "").StartsWith("UnityEngine");
		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		// A value as the clone gets it: objects of the tree remapped, arrays, lists and serializable data copied
		// (listeners added in code are not), other collections shallow-copied, anything else shared.
		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
			// A null field of a [Serializable] class stays null in the clone, whereas Unity's
			// serializer gives the clone a new instance with default values.
			if (v == null || v is string || depth > 10) return v;
			var type = v.GetType();
			if (Plain(type)) return v;
			if (v is Array a)
			{
				var na = (Array)a.Clone();
				if (Plain(type.GetElementType())) return na;
				for (int i = 0; i < na.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (v is IList list && IsList(type))
			{
				var nl = (IList)Activator.CreateInstance(type);
				foreach (var item in list) if (!(item is Delegate)) nl.Add(Copy(item, map, depth + 1));
				return nl;
			}
			if (Deep(type))
			{
				// The copy keeps the runtime type of the value; Unity serializes such a field by
				// its declared type, so a derived instance held in a base-typed field comes back
				// as the base type there.
				object n = type.IsValueType ? v : type.GetConstructor(Type.EmptyTypes) == null
					? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
				for (var t = type; t != typeof(object) && t != typeof(ValueType); t = t.BaseType) CopyOwn(t, v, n, map, depth + 1);
				return n;
			}
			if (!(v is ICollection) || !type.IsGenericType) return v;
			try { return Activator.CreateInstance(type, v); } catch (Exception) { return v; }
		}

		// Non-GameObject assets (materials, meshes...): a field-by-field copy with fresh containers.
		static Object CopyPlain(Object original)
		{
			var type = original.GetType();
			var n = (Object)RuntimeHelpers.GetUninitializedObject(type);
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			for (var t = type; t != typeof(Object); t = t.BaseType) CopyOwn(t, original, n, map, 0);
			n.Init(original.name + "(Clone)", original.hideFlags);
			return n;
		}
	}
}
