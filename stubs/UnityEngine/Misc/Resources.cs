// Stand-in for UnityEngine's Resources: files under <AppContext.BaseDirectory>/Resources (text assets, JSON prefabs and materials).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;
		public Object asset => loaded;
		public int priority { get; set; }
	}

	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => LoadAsset(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => LoadAsset(path, typeof(T)) as T;

		// A prefab answers for GameObject and its components; a text file for TextAsset; art that is not there is null.
		internal static Object LoadAsset(string path, Type type)
		{
			Object asset = LoadFile(path);
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		static Object LoadFile(string path)
		{
			if (cache.TryGetValue(path, out Object cached) && cached) return cached;
			string file = Path.Combine(Root, path);
			Object asset = null;
			if (File.Exists(file + ".prefab.json")) asset = PrefabJson.Build(File.ReadAllText(file + ".prefab.json"), Path.GetFileName(path));
			else if (File.Exists(file + ".mat.json")) asset = BuildMaterial(File.ReadAllText(file + ".mat.json"), Path.GetFileName(path));
			else
			{
				string found = textExtensions.Select(e => file + e).FirstOrDefault(File.Exists);
				if (found != null) asset = new TextAsset(File.ReadAllBytes(found)) { name = Path.GetFileName(path) };
			}
			if (asset) cache[path] = asset;
			return asset;
		}

		// A material: {"shader": name, "textures": {"_Property": "texture name"}}; its textures are blank placeholders.
		static Material BuildMaterial(string json, string name)
		{
			var o = Newtonsoft.Json.Linq.JObject.Parse(json);
			var mat = new Material(Shader.Find((string)o["shader"] ?? "")) { name = name };
			if (o["textures"] is Newtonsoft.Json.Linq.JObject textures)
				foreach (var p in textures.Properties()) mat.SetTexture(p.Name, new Texture2D(1, 1) { name = (string)p.Value });
			return mat;
		}

		// Loads at once: the request is done when it is made.
		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var request = new ResourceRequest { loaded = LoadAsset(path, type) };
			request.Finish();
			return request;
		}

		// The loaded prefabs and files, which outlive a scene's own assets.
		internal static HashSet<Object> Loaded() => new HashSet<Object>(cache.Values);

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var kv in cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).ToList()) cache.Remove(kv.Key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}

		// Every object of a type, inactive ones and assets included.
		public static Object[] FindObjectsOfTypeAll(Type type) => Object.AllObjects().Where(o => o && type.IsInstanceOfType(o)).ToArray();
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
	}
}
