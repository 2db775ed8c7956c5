// Stand-in for UnityEngine.SceneManagement: scenes laid by the host (EngineLoop.LayScene) by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData
	{
		internal string name;
		internal bool loaded;
	}

	public struct Scene
	{
		readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }

		public string name => data == null ? null : data.name ?? (EngineLoop.SceneNames.Count > 0 ? EngineLoop.SceneNames[0] : "");
		public bool isLoaded => data != null && data.loaded;
		public GameObject[] GetRootGameObjects()
		{
			// Roots are returned whether or not the scene is loaded, while Unity throws
			// ArgumentException for a scene that is not loaded.
			var d = data;
			return GameObject.all.Where(g => d != null && g.sceneData == d && !g.isAsset && g.transform.parent == null).ToArray();
		}
	}

	public static class SceneManager
	{
		static readonly List<SceneData> scenes = new List<SceneData>();
		static SceneData active, laying;
		internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

		static SceneManager() => Reset();

		// The scene new GameObjects go to: the one being laid, else the active one.
		internal static SceneData ForNewObjects => laying ?? active;

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (InBuild(sceneName)) pending.Add((sceneName, mode, null));
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!InBuild(sceneName)) return null;
			// The whole load runs in the next frame's LoadPending and finishes the operation
			// there, while Unity spreads an async load over several frames.
			var op = new AsyncOperation();
			pending.Add((sceneName, mode, op));
			return op;
		}
		static bool InBuild(string name)
		{
			if (EngineLoop.SceneNames.Count == 0 || EngineLoop.SceneNames.Contains(name)) return true;
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		public static Scene GetActiveScene() => new Scene(active);
		public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => new Scene(s).name == name));
		public static Scene[] GetAllScenes() => scenes.Select(s => new Scene(s)).ToArray();

		// Runs at the start of a frame: loads asked for since the last one.
		internal static void LoadPending()
		{
			var now = pending.ToArray();
			pending.Clear();
			foreach (var (name, mode, op) in now)
			{
				if (mode == LoadSceneMode.Single)
				{
					GameObject.DestroyTrees(GameObject.all.Where(go => go.transform.parent == null && !go.isAsset && go.sceneData != DontDestroyScene && (go.hideFlags & HideFlags.DontSaveInBuild) == 0).ToList());
					scenes.Clear();
				}
				var s = new SceneData { name = name };
				scenes.Add(s);
				if (mode == LoadSceneMode.Single) active = s;
				laying = s;
				try { EngineLoop.LayScene?.Invoke(name); }
				catch (System.Exception e) { Debug.LogException(e); }
				finally { laying = null; }
				s.loaded = true;
				op?.Finish();
			}
		}

		internal static void Reset()
		{
			pending.Clear();
			scenes.Clear();
			active = new SceneData { loaded = true };
			scenes.Add(active);
		}
	}
}
