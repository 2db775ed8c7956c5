// Stand-in for Unity's prefab assets: builds a GameObject tree from the JSON files that ship in Resources; the fields
// that a file leaves unset get Unity's serialized defaults (SerializedDefaults).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	// {"name","active","tag","layer","components":[{"type":"TypeName","fields":{...}}],"children":[...]}
	// Vectors and colours are arrays ([x,y,z]); "@child/path" or "@child/path:Type" names an object of the same prefab;
	// any other string given to an engine-object field is loaded from Resources; a mesh may be given inline as {"vertices","triangles"}.
	static class PrefabJson
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = JsonUtility.Settings.ContractResolver,
			Converters = { new ArrayStructConverter() },
		});

		internal static GameObject Build(string json, string defaultName)
		{
			var fills = new List<(Component, JObject)>();
			GameObject root;
			using (EngineLoop.AssetScope())
			{
				root = Node(JObject.Parse(json), null, defaultName, fills);
				foreach (var (c, fields) in fills)
					foreach (var p in fields.Properties()) Set(c, p.Name, p.Value, root);
			}
			return root;
		}

		static GameObject Node(JObject node, Transform parent, string defaultName, List<(Component, JObject)> fills)
		{
			var go = new GameObject((string)node["name"] ?? defaultName);
			if (parent != null) go.transform.SetParent(parent, false);
			if (node["tag"] != null) go.tag = (string)node["tag"];
			if (node["layer"] != null) go.layer = (int)node["layer"];
			foreach (JObject c in node["components"] ?? new JArray())
			{
				Type type = FindType((string)c["type"]);
				if (type == null) { Debug.LogError("Prefab " + defaultName + ": no component type " + c["type"]); continue; }
				Component comp = go.AddComponent(type);
				SerializedDefaults.Fill(comp);
				if (c["fields"] is JObject f) fills.Add((comp, f));
			}
			foreach (JObject child in node["children"] ?? new JArray()) Node(child, go.transform, "GameObject", fills);
			if (node["active"] != null && !(bool)node["active"]) go.SetActive(false);
			return go;
		}

		internal static Type FindType(string name)
		{
			if (types.TryGetValue(name, out Type t)) return t;
			var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
				.Where(x => typeof(Component).IsAssignableFrom(x)).ToList();
			t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
			return types[name] = t;
		}

		// A field by name (private ones too), else a settable property (Transform.localPosition, Behaviour.enabled).
		static void Set(Component c, string name, JToken value, GameObject root)
		{
			for (Type t = c.GetType(); t != null; t = t.BaseType)
			{
				// Unlike Unity's serializer, this also fills private fields that lack
				// SerializeField.
				FieldInfo f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(c, Convert(value, f.FieldType, root)); return; }
			}
			PropertyInfo p = c.GetType().GetProperty(name, Members);
			if (p != null && p.CanWrite) p.SetValue(c, Convert(value, p.PropertyType, root));
			else Debug.LogError("Prefab " + root.name + ": " + c.GetType().Name + " has no field " + name);
		}

		static object Convert(JToken value, Type type, GameObject root)
		{
			if (value.Type == JTokenType.Null) return null;
			if (type == typeof(Mesh) && value is JObject mesh)
				return new Mesh { vertices = mesh["vertices"].ToObject<Vector3[]>(serializer), triangles = mesh["triangles"].ToObject<int[]>() };
			if (typeof(Object).IsAssignableFrom(type)) return Reference((string)value, type, root);
			Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
			// a serialized class that holds engine objects (a material by its Resources path) or actions: field by field
			if (value is JObject o && (HoldsReferences(type) || type.IsAbstract && o["type"] != null
				|| type.IsClass && o.Properties().Any(p => Field(type, p.Name) is FieldInfo f && typeof(Object).IsAssignableFrom(f.FieldType))))
			{
				if (type.IsAbstract) { type = Derived(type, (string)o["type"]); o = o["fields"] as JObject ?? new JObject(); }
				object made = Activator.CreateInstance(type, true);
				foreach (var p in o.Properties()) Field(type, p.Name)?.SetValue(made, Convert(p.Value, Field(type, p.Name).FieldType, root));
				return made;
			}
			if (element != null && (typeof(Object).IsAssignableFrom(element) || HoldsReferences(element) || element.IsAbstract))
			{
				var items = value.Select(v => Convert(v, element, root)).ToList();
				IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Count; i++) { if (type.IsArray) list[i] = items[i]; else list.Add(items[i]); }
				return list;
			}
			// a PlayMaker variable (FsmString, FsmBool, FsmFloat) from its plain value
			var implicitOp = value is JValue ? type.GetMethods(BindingFlags.Static | BindingFlags.Public).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsPrimitive | m.GetParameters()[0].ParameterType == typeof(string)) : null;
			if (implicitOp != null) return implicitOp.Invoke(null, new[] { value.ToObject(implicitOp.GetParameters()[0].ParameterType) });
			return value.ToObject(type, serializer);
		}

		// A concrete class of an abstract one by name ({"type": "Mis_Text", "fields": {...}} for a PlayMaker action).
		static Type Derived(Type baseType, string name) => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
			.First(x => baseType.IsAssignableFrom(x) && !x.IsAbstract && (x.Name == name || x.FullName == name));

		// A [Serializable] class that holds engine objects (PrefabLinks.Item's prefab) or actions (a PlayMaker state), itself
		// or in its lists: its fields are read one by one.
		static bool HoldsReferences(Type type, int depth = 0) =>
			depth < 4 && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null
			&& type.GetFields(Members).Select(f => f.FieldType).Select(t => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : t)
				.Any(t => typeof(Object).IsAssignableFrom(t) || t.IsAbstract && t.IsClass || HoldsReferences(t, depth + 1));

		static FieldInfo Field(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
				if (t.GetField(name, Members | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
			return null;
		}

		static Object Reference(string text, Type type, GameObject root)
		{
			if (!text.StartsWith("@")) return Resources.LoadAsset(text, type);
			string[] parts = text.Substring(1).Split(':');
			Transform tr = parts[0] == "" ? root.transform : root.transform.Find(parts[0]);
			if (tr == null) { Debug.LogError("Prefab " + root.name + ": no child " + parts[0]); return null; }
			if (parts.Length > 1) return tr.gameObject.GetComponent(parts[1]);
			if (type == typeof(GameObject) || type == typeof(Object)) return tr.gameObject;
			return tr.gameObject.GetComponent(type);
		}

		// Reads Unity structs of floats (Vector3, Quaternion, Color...) from [x,y,z] arrays or {"x":..} objects.
		class ArrayStructConverter : JsonConverter
		{
			public override bool CanWrite => false;
			public override bool CanConvert(Type t) =>
				t.IsValueType && t.Namespace == "UnityEngine" && !t.IsEnum && Fields(t).Length > 0 && Fields(t).All(f => f.FieldType == typeof(float));

			static FieldInfo[] Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken).ToArray();

			public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer s)
			{
				JToken token = JToken.Load(reader);
				object box = Activator.CreateInstance(t);
				FieldInfo[] fields = Fields(t);
				if (token is JArray a) for (int i = 0; i < a.Count && i < fields.Length; i++) fields[i].SetValue(box, (float)a[i]);
				else if (token is JObject o) foreach (var f in fields) if (o[f.Name] != null) f.SetValue(box, (float)o[f.Name]);
				return box;
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer s) => throw new NotSupportedException();
		}
	}
}
