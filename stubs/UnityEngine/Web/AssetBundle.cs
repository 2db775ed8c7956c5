// Stand-in for UnityEngine's AssetBundle: a file holding one JSON prefab or an array of them (the first is the main asset).
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset => allAssets != null && allAssets.Length > 0 ? allAssets[0] : null;
		public Object[] allAssets { get; internal set; }
	}

	public class AssetBundle : Object
	{
		readonly List<Object> assets = new List<Object>();

		// A missing or unreadable file is not found: null, as Unity answers.
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return FromBytes(File.ReadAllBytes(path), path);
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
			// Done before it returns; Unity's finishes on later frames.
			request.Finish();
			return request;
		}

		internal static AssetBundle FromBytes(byte[] data, string path)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			JToken root;
			try { root = JToken.Parse(Encoding.UTF8.GetString(data)); }
			catch (Newtonsoft.Json.JsonException)
			{
				Debug.LogError("Unable to read header from archive file: " + path);
				return null;
			}
			var bundle = new AssetBundle { name = name };
			foreach (JToken prefab in root is JArray list ? (IEnumerable<JToken>)list : new[] { root })
				bundle.assets.Add(PrefabJson.Build(prefab.ToString(), name));
			return bundle;
		}

		public Object[] LoadAllAssets() => assets.ToArray();

		public AssetBundleRequest LoadAllAssetsAsync()
		{
			var request = new AssetBundleRequest { allAssets = LoadAllAssets() };
			request.Finish();
			return request;
		}

		// Unloads the bundle; with true the loaded assets go too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in assets) DestroyImmediate(asset);
			assets.Clear();
			Destroy(this);
		}
	}
}
