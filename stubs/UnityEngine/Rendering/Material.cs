// Stand-in for UnityEngine's Material, MaterialPropertyBlock and Shader: properties kept in a dictionary, keywords in a set, no GPU.
using System.Collections.Generic;

namespace UnityEngine
{
	// Property values by id (float, Color, Vector4, Texture, Matrix4x4 or arrays), shared by Material, MaterialPropertyBlock and Shader's globals.
	internal static class Props
	{
		internal static T Get<T>(Dictionary<int, object> values, int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
	}

	public class Material : Object
	{
		// Not readonly: Instantiate copies fields (and gives the clone fresh containers).
		internal Dictionary<int, object> values = new Dictionary<int, object>();
		internal HashSet<string> keywords = new HashSet<string>();
		internal Renderer owner; // the renderer whose `material` made this copy
		int queue = -1;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			CopyPropertiesFromMaterial(source);
		}
		public Material(string contents) { shader = Shader.Find(""); }

		public Shader shader { get; set; }
		public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }
		public int passCount => 1;
		public string[] shaderKeywords { get => new List<string>(keywords).ToArray(); set { keywords.Clear(); if (value != null) keywords.UnionWith(value); } }
		public bool enableInstancing { get; set; }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

		static int Id(string name) => Shader.PropertyToID(name);
		void Set(int id, object value) => values[id] = value;
		public bool HasProperty(string name) => HasProperty(Id(name));
		public bool HasProperty(int nameID) => values.ContainsKey(nameID);

		public void SetFloat(string name, float value) => Set(Id(name), value);
		public void SetFloat(int nameID, float value) => Set(nameID, value);
		public float GetFloat(string name) => GetFloat(Id(name));
		public float GetFloat(int nameID) => values.TryGetValue(nameID, out var v) ? v is int i ? i : v is float f ? f : 0f : 0f;
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => (int)GetFloat(nameID);
		public void SetColor(string name, Color value) => Set(Id(name), value);
		public void SetColor(int nameID, Color value) => Set(nameID, value);
		public Color GetColor(string name) => GetColor(Id(name));
		public Color GetColor(int nameID) => values.TryGetValue(nameID, out var v) && v is Vector4 w ? new Color(w.x, w.y, w.z, w.w) : Props.Get(values, nameID, Color.white);
		public void SetVector(string name, Vector4 value) => Set(Id(name), value);
		public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
		public Vector4 GetVector(string name) => GetVector(Id(name));
		public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out var v) && v is Color c ? new Vector4(c.r, c.g, c.b, c.a) : Props.Get(values, nameID, Vector4.zero);
		public void SetTexture(string name, Texture value) => Set(Id(name), value);
		public void SetTexture(int nameID, Texture value) => Set(nameID, value);
		public Texture GetTexture(string name) => Props.Get<Texture>(values, Id(name), null);
		public Texture GetTexture(int nameID) => Props.Get<Texture>(values, nameID, null);
		public void SetMatrix(string name, Matrix4x4 value) => Set(Id(name), value);
		public void SetMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
		public void SetMatrixArray(string name, Matrix4x4[] values) => Set(Id(name), values.Clone());
		public void SetMatrixArray(int nameID, Matrix4x4[] values) => Set(nameID, values.Clone());
		public void SetVectorArray(string name, Vector4[] values) => Set(Id(name), values.Clone());
		public void SetVectorArray(int nameID, Vector4[] values) => Set(nameID, values.Clone());
		public void SetTextureOffset(string name, Vector2 value) => Set(Id(name + "_ST.offset"), value);
		public Vector2 GetTextureOffset(string name) => Props.Get(values, Id(name + "_ST.offset"), Vector2.zero);
		public void SetTextureScale(string name, Vector2 value) => Set(Id(name + "_ST.scale"), value);
		public Vector2 GetTextureScale(string name) => Props.Get(values, Id(name + "_ST.scale"), Vector2.one);

		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
		public int FindPass(string passName) => -1;
		public string GetPassName(int pass) => "";

		public void CopyPropertiesFromMaterial(Material mat)
		{
			values = new Dictionary<int, object>(mat.values);
			keywords.Clear();
			keywords.UnionWith(mat.keywords);
			queue = mat.queue;
		}
		public void Lerp(Material start, Material end, float t)
		{
			foreach (var kv in end.values)
			{
				object a = start.values.TryGetValue(kv.Key, out var s) ? s : kv.Value;
				values[kv.Key] = a is float fa && kv.Value is float fb ? Mathf.Lerp(fa, fb, t)
					: a is Color ca && kv.Value is Color cb ? Color.Lerp(ca, cb, t)
					: a is Vector4 va && kv.Value is Vector4 vb ? Vector4.Lerp(va, vb, t)
					: kv.Value;
			}
		}
	}

	public sealed class MaterialPropertyBlock
	{
		internal Dictionary<int, object> values = new Dictionary<int, object>();

		void Set(int id, object value) => values[id] = value;
		public bool isEmpty => values.Count == 0;
		public void Clear() => values.Clear();
		internal void CopyFrom(MaterialPropertyBlock other) => values = new Dictionary<int, object>(other.values);

		public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => Set(nameID, value);
		public float GetFloat(string name) => Props.Get(values, Shader.PropertyToID(name), 0f);
		public float GetFloat(int nameID) => Props.Get(values, nameID, 0f);
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => (int)GetFloat(nameID);
		public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => Set(nameID, value);
		public Color GetColor(string name) => Props.Get(values, Shader.PropertyToID(name), Color.clear);
		public Color GetColor(int nameID) => Props.Get(values, nameID, Color.clear);
		public void SetVector(string name, Vector4 value) => Set(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
		public Vector4 GetVector(string name) => Props.Get(values, Shader.PropertyToID(name), Vector4.zero);
		public Vector4 GetVector(int nameID) => Props.Get(values, nameID, Vector4.zero);
		public void SetTexture(string name, Texture value) => Set(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => Set(nameID, value);
		public void SetMatrix(string name, Matrix4x4 value) => Set(Shader.PropertyToID(name), value);
		public void SetMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
		public void SetVectorArray(string name, Vector4[] values) => Set(Shader.PropertyToID(name), values.Clone());
		public void SetVectorArray(string name, List<Vector4> values) => Set(Shader.PropertyToID(name), values.ToArray());
		public void SetMatrixArray(string name, List<Matrix4x4> values) => Set(Shader.PropertyToID(name), values.ToArray());
		public void SetVectorArray(int nameID, Vector4[] values) => Set(nameID, values.Clone());
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		Shader(string name) { this.name = name; }

		public int renderQueue { get; set; } = 2000;
		public int maximumLOD { get; set; } = -1;
		public bool isSupported => true;
		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		// Any name answers with one Shader object per name (shaders are not shipped).
		public static Shader Find(string name)
		{
			name ??= "";
			if (!found.TryGetValue(name, out var s) || !s) found[name] = s = new Shader(name);
			return s;
		}
		public static int PropertyToID(string name)
		{
			name ??= "";
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
				return id;
			}
		}

		public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
		public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);
		public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
		public static float GetGlobalFloat(string name) => Props.Get(globals, PropertyToID(name), 0f);
		public static void SetGlobalInt(string name, int value) => SetGlobalFloat(name, value);
		public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalColor(int nameID, Color value) => globals[nameID] = value;
		public static Color GetGlobalColor(string name) => Props.Get(globals, PropertyToID(name), Color.clear);
		public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
		public static Vector4 GetGlobalVector(string name) => Props.Get(globals, PropertyToID(name), Vector4.zero);
		public static void SetGlobalTexture(string name, Texture value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalTexture(int nameID, Texture value) => globals[nameID] = value;
		public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => globals[nameID] = value;
	}
}
