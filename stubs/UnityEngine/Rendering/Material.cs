// Stand-in for UnityEngine's Material, MaterialPropertyBlock and Shader: properties kept in a dictionary by id, keywords in a set, no GPU.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		// Property values by id (float, Color, Vector4, Texture...). Not readonly: Instantiate copies fields and gives the clone fresh containers.
		internal Dictionary<int, object> values = new Dictionary<int, object>();
		internal HashSet<string> keywords = new HashSet<string>();
		internal Renderer owner; // the renderer whose `material` made this copy

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			values = new Dictionary<int, object>(source.values);
			keywords = new HashSet<string>(source.keywords);
		}
		public Material(string contents) { shader = Shader.Find(""); }

		public Shader shader { get; set; }
		/// <summary>
		/// There is always one pass, whatever the shader, and GetPassName gives an empty name for
		/// any index. Unity reports the shader's own passes.
		/// </summary>
		public int passCount => 1;
		public string GetPassName(int pass) => "";
		public int FindPass(string passName) => 0; // the one pass answers for any name (shaders are not shipped)

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Vector2 mainTextureOffset { get => Get(Id("_MainTex_ST.offset"), Vector2.zero); set => SetTextureOffset("_MainTex", value); }
		public Vector2 mainTextureScale { get => Get(Id("_MainTex_ST.scale"), Vector2.one); set => SetTextureScale("_MainTex", value); }

		static int Id(string name) => Shader.PropertyToID(name);
		T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
		/// <summary>
		/// This is true only for a property already set on this material, through a setter or a
		/// copied source. Unity asks the shader, so a declared property counts even before it is
		/// set.
		/// </summary>
		public bool HasProperty(string name) => values.ContainsKey(Id(name));

		public void SetFloat(string name, float value) => values[Id(name)] = value;
		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public float GetFloat(string name) => Get(Id(name), 0f);
		public float GetFloat(int nameID) => Get(nameID, 0f);
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => (int)GetFloat(nameID);
		public void SetColor(string name, Color value) => values[Id(name)] = value;
		public void SetColor(int nameID, Color value) => values[nameID] = value;
		public Color GetColor(string name) => Get(Id(name), Color.white);
		public void SetVector(string name, Vector4 value) => values[Id(name)] = value;
		public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
		public void SetTexture(string name, Texture value) => values[Id(name)] = value;
		public void SetTexture(int nameID, Texture value) => values[nameID] = value;
		public Texture GetTexture(string name) => Get<Texture>(Id(name), null);
		public void SetTextureOffset(string name, Vector2 value) => values[Id(name + "_ST.offset")] = value;
		public void SetTextureScale(string name, Vector2 value) => values[Id(name + "_ST.scale")] = value;

		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
	}

	public sealed class MaterialPropertyBlock
	{
		internal Dictionary<int, object> values = new Dictionary<int, object>();

		public void Clear() => values.Clear();
		public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => values[nameID] = value;
		public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
		public void SetVectorArray(string name, List<Vector4> values) => this.values[Shader.PropertyToID(name)] = values.ToArray();
		public void SetMatrixArray(string name, List<Matrix4x4> values) => this.values[Shader.PropertyToID(name)] = values.ToArray();
		public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
		public float GetFloat(int nameID) => values.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		Shader(string name) { this.name = name; }

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		// Any name answers with one Shader object per name (shaders are not shipped).
		public static Shader Find(string name)
		{
			name ??= "";
			if (!found.TryGetValue(name, out var s) || !s) found[name] = s = new Shader(name);
			return s;
		}
		// Stable ids: the same name always gets the same id.
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name ?? "", out int id)) ids[name ?? ""] = id = ids.Count + 1;
				return id;
			}
		}

		public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
		public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
		public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
		public static void SetGlobalColor(int nameID, Color value) => globals[nameID] = value;
	}
}
