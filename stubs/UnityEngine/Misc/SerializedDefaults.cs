// Stand-in for Unity's serializer's rule for the fields that a scene or a prefab leaves unset (shared by the host's laid
// objects and the JSON prefabs): "" for strings, empty arrays and lists, a new instance of each [Serializable] class
// (a UnityEvent too), filled the same way; the engine's own classes keep theirs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class SerializedDefaults
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static void Fill(object obj) => Fill(obj, obj.GetType(), 0);

		static void Fill(object obj, Type type, int depth)
		{
			for (var t = type; t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					if (f.IsLiteral || f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						continue;
					if (f.GetValue(obj) != null)
						continue;
					object v = Default(f.FieldType, depth);
					if (v != null)
						f.SetValue(obj, v);
				}
		}

		static object Default(Type type, int depth)
		{
			if (type == typeof(string))
				return "";
			if (type.IsArray && type.GetArrayRank() == 1)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(type);
			// Nesting stops at depth 6 here, where Unity's serializer goes ten levels deep.
			if (depth < 6 && type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type)
				&& type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
				&& !(type.Namespace ?? "").StartsWith("System") && type.GetConstructor(Type.EmptyTypes) != null)
			{
				object v = Activator.CreateInstance(type);
				Fill(v, type, depth + 1);
				return v;
			}
			return null;
		}
	}
}
