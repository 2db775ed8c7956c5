/*
 * Resolves asset bundles by GUID or by file name and hands their loaded objects to callbacks.
 * Awake parses an XML dependency file into Bundle records, indexes each one both ways and links
 * their dependency lists. It also stores the static instance that every static download call goes
 * through, so Awake has to run first. A download answers at once, or queues its callback on the
 * Bundle and puts the bundle into a loading list that UpLoading advances, or, outside play mode,
 * loads the asset directly. Each Bundle goes through loading its file, loading all assets, firing
 * queued callbacks and then unloading, with dependencies loaded and initialized before their
 * owner.
 */
using LiteNetLib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;


public class DownloadAssetBundle : MonoBehaviour
{
	private const bool printDebugLog = true;
	private const float maxTimeLoad = 10f;
	/// <summary>
	/// Sum of cur2.Ms readings added by DownloadCoroutione; a coroutine yields frames while this
	/// sum is above maxTimeLoad.
	/// </summary>
	private static float loadTimeOnThisFrame;
	public static DownloadAssetBundle me;
	/// <summary>
	/// Set by initLinks; once true, Download answers every call at once with whatever the bundle
	/// holds instead of queuing.
	/// </summary>
	public static bool useDirectLinksAndLinksLoaded;
	public bool inEditorLoadFromBundles = false;

	private static string _pathToSreamAssets;

	public static string pathToSreamAssets
	{
		get
		{
			// Built on first access and then cached; bundle file names are appended directly, so
			// it ends with a slash.
			return _pathToSreamAssets ??=
				 Application.streamingAssetsPath + "/Bundles/";
		}
	}

	private void Awake()
	{
		this.loadTime = 0;
		this.initTime = 0;
		this.total = 0;
		this.loadingCount = 0;
		// Set before the depsFile check so the static download methods have an instance even when
		// no dependency file is assigned.
		DownloadAssetBundle.me = this;
		// Outside the editor the inspector flag is forced off.
		this.inEditorLoadFromBundles = this.inEditorLoadFromBundles && Application.isEditor;
		if (!this.depsFile)
		{
			return;
		}
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(this.depsFile.text);
		XmlElement xRoot = xmlDoc.Get("Root");
		this.LoadControlArr(xRoot.Get("Data").Get("Cars"), this.cars);
		this.LoadControlArr(xRoot.Get("Data").Get("Players"), this.players);
		this.LoadRenderSettings(xRoot.Get("Data").Get("RenderSettings"));
		// First pass creates a Bundle per item, keyed by its GUID, and registers it under the
		// value of its lowercase guid attribute as its file name; Dictionary.Add throws if two
		// items share that name.
		foreach (XmlElement xmlElement in xRoot.Get("Items").ChildNodes)
		{
			string guid = xmlElement.GetString("GUID");
			Bundle item = this.GetBundleByGUID(guid, canBeNull: false);
			item.fname = xmlElement.GetString("guid");
			this.bundles_by_name.Add(item.fname, item);
		}
		// Second pass runs only after every name is registered, so a Dep may point at an item
		// listed later; Dep names are looked up by file name, so each dependency has to appear
		// among the Items.
		foreach (XmlElement xmlElement5 in xRoot.Get("Items").ChildNodes)
		{
			string guid2 = xmlElement5.GetString("GUID");
			Bundle bundle = this.GetBundleByGUID(guid2, canBeNull: false);
			foreach (XmlElement xmlElement6 in xmlElement5.ChildNodes)
			{
				if (xmlElement6.Name == "Dep")
				{
					bundle.dependecies.Add(this.GetBundleByName(xmlElement6.GetString("guid")));
				}
			}
		}
		ControlArray.InitControlItems();
		WeatherManager.InitBundles();
		// With direct links, bundles get their objects from LinksToGUID instead of from bundle
		// files.
		if (this.useDirectLinks) this.initLinks();
	}

	void LoadRenderSettings(XmlElement xRenderSettings)
	{
		// Clears first so a repeated call does not duplicate entries; an unknown GUID gets a fresh
		// Bundle, since canBeNull defaults to false.
		renderSettings.Clear();
		foreach (XmlElement xmlElement in xRenderSettings.ChildNodes)
		{
			var guid = xmlElement.GetString("GUID");
			var b = GetBundleByGUID(guid);
			if (b != null)
				renderSettings.Add(b);
		}
	}
	private void LoadControlArr(XmlElement xArr, List<ControlArray.ControlItem> toArr)
	{
		toArr.AddRange(
			from XmlElement car in xArr.ChildNodes
			select new ControlArray.ControlItem
			{
				name = car.GetString("name"),
				fileGUID = car.GetString("GUID")
			});
	}

	private Bundle GetBundleByName(string name)
	{
		Bundle result;
		this.bundles_by_name.TryGetValue(name, out result);
		return result;
	}

	/// <summary>
	/// Returns the existing Bundle for the GUID; when there is none it creates and registers one,
	/// unless canBeNull is true, in which case it returns null.
	/// </summary>
	private Bundle GetBundleByGUID(string guid, bool canBeNull = false)
	{
		Bundle bundle;
		if (!this.bundles_by_guid.TryGetValue(guid, out bundle) && !canBeNull)
		{
			bundle = new Bundle
			{
				fileGUID = guid
			};
			this.bundles_by_guid.Add(guid, bundle);
		}
		return bundle;
	}

	/// <summary>
	/// Returns true whether or not the application is playing, so the callers below take their
	/// bundle branch.
	/// </summary>
	internal static bool loadFromRealBundles()
	{
		if (Application.isPlaying)
		{
			return true;
		}
		return true;
	}

	internal static void DownloadByGUID(string objGUID, CallBackLoaded loadedCallBack)
	{
		if (loadFromRealBundles())
		{
			// Only GUIDs already known from the dependency file resolve; an unknown one yields
			// null, which Download answers with an empty Bundle.
			DownloadAssetBundle.Download(DownloadAssetBundle.me.GetBundleByGUID(objGUID, true), loadedCallBack);
			return;
		}
		DownloadAssetBundle.Download(new DownloadAssetBundle.Bundle
		{
			fname = hAssetDatabase.GUIDToAssetPath(objGUID)
		}, loadedCallBack);
	}

	internal static void DownloadByPath(string editorPath, string pathInBundles, CallBackLoaded loadedCallBack)
	{
		if (loadFromRealBundles())
		{
			// Looks up the bundle file name from the dependency file; no match gives null, and the
			// callback gets an empty Bundle.
			DownloadAssetBundle.Download(DownloadAssetBundle.me.GetBundleByName(pathInBundles), loadedCallBack);
			return;
		}
		DownloadAssetBundle.Download(new DownloadAssetBundle.Bundle
		{
			fname = editorPath
		}, loadedCallBack);
	}

	private static void Download(DownloadAssetBundle.Bundle b, CallBackLoaded loadedCallBack)
	{
		// A null bundle still runs the callback, with a fresh Bundle whose mainAsset is null.
		if (b == null)
		{
			if (loadedCallBack != null)
			{
				loadedCallBack(new DownloadAssetBundle.Bundle());
			}
			return;
		}
		// Already loaded, or direct links are active: the callback runs synchronously and the
		// queue is not touched.
		if (b.mainAsset || DownloadAssetBundle.useDirectLinksAndLinksLoaded)
		{
			if (loadedCallBack != null)
			{
				loadedCallBack(b);
			}
		}
		else if (Application.isPlaying)
		{
			if (loadedCallBack != null)
			{
				// Queued callbacks run from Bundle.CallBack once the bundle is initialized or
				// given a linked object.
				b.loadDelegates.Add(loadedCallBack);
			}
			// With direct links, the callback waits for initLinks to supply the object.
			if (DownloadAssetBundle.me.useDirectLinks)
			{
				return;
			}
			if (DownloadAssetBundle.loadFromRealBundles())
			{
				// total counts each bundle once, even if several callers request it while it is
				// loading.
				if (DownloadAssetBundle.me.loading.AddIfNotExits(b))
				{
					DownloadAssetBundle.me.total++;
				}
				DownloadAssetBundle.me.loadingCount = DownloadAssetBundle.me.loading.Count;
				DownloadAssetBundle.me.UpLoading();
				return;
			}
			// One coroutine per bundle; later callers only add to loadDelegates.
			if (b.loadingCoruntine == null)
			{
				b.loadingCoruntine = DownloadAssetBundle.me.StartCoroutine(DownloadAssetBundle.me.DownloadCoroutione(b));
				return;
			}
		}
		else
		{
			// Edit mode: a synchronous load through hAssetDatabase, timed into loadTime as cur.Ms
			// divided by 1000.
			nTime.Watch cur = nTime.Cur;
			b.mainAsset = hAssetDatabase.LoadAssetAtPath<UnityEngine.Object>(b.fname);
			if (DownloadAssetBundle.me)
			{
				// allTimeStart is set only on the first load, since afterwards it is at least 1.
				if (DownloadAssetBundle.me.allTimeStart < 1f)
				{
					DownloadAssetBundle.me.allTimeStart = nTime.Ms;
				}
				DownloadAssetBundle.me.total++;
				DownloadAssetBundle.me.loadTime += cur.Ms / 1000f;
			}
			if (loadedCallBack != null)
			{
				loadedCallBack(b);
			}
		}
	}

	private List<Bundle> loading = new List<Bundle>();

	/// <summary>
	/// Loads proceed in list order: the first loop stops at the first bundle whose file is not
	/// loaded yet, so the bundles after it wait. The second loop initializes from the front and
	/// removes each finished bundle, and i-- keeps the index on the element that moved into slot i.
	/// It stops at the first unfinished bundle, so completions are delivered in queue order.
	/// </summary>
	private void UpLoading()
	{
		this.allTime = (nTime.Ms - this.allTimeStart) / 1000f;
		for (int i = 0; i < this.loading.Count; i++)
		{
			if (!this.loading[i].UpLoad())
			{
				break;
			}
		}
		for (int i = 0; i < this.loading.Count; i++)
		{
			if (!this.loading[i].UpInit())
			{
				break;
			}
			this.loading.AddIfNotExits(this.loading[i]);
			this.loading.RemoveAt(i);
			i--;
			loadingCount = this.loading.Count;
		}
	}

	private IEnumerator DownloadCoroutione(Bundle b)
	{
		// Spreads edit-mode loads over frames by yielding until the shared time sum drops to
		// maxTimeLoad or below.
		while (DownloadAssetBundle.loadTimeOnThisFrame > DownloadAssetBundle.maxTimeLoad)
		{
			yield return null;
		}
		nTime.Watch cur2 = nTime.Cur;
		b.SetObjFromLinks(hAssetDatabase.LoadAssetAtPath<UnityEngine.Object>(b.fname));
		DownloadAssetBundle.loadTimeOnThisFrame += cur2.Ms;
		b.loadingCoruntine = null;
		yield break;
	}

	public void initLinks()
	{
		// Without a LinksToGUID instance the flag stays false and Download keeps queuing.
		if (!LinksToGUID.me) return;
		DownloadAssetBundle.useDirectLinksAndLinksLoaded = true;
		foreach (LinksToGUID.Link link in LinksToGUID.me.links)
		{
			Bundle bundle;
			// Links whose GUIDs are not in the dependency file are ignored; matching bundles fire
			// their queued callbacks at once.
			if (this.bundles_by_guid.TryGetValue(link.GUID, out bundle))
			{
				bundle.SetObjFromLinks(link.file);
			}
		}
	}

	public List<ControlArray.ControlItem> cars = new List<ControlArray.ControlItem>();

	public List<ControlArray.ControlItem> players = new List<ControlArray.ControlItem>();

	public List<Bundle> renderSettings = new List<Bundle>();

	/// <summary>
	/// Holds the same Bundle objects as bundles_by_name, indexed by GUID; Awake fills both.
	/// </summary>
	private Dictionary<string, Bundle> bundles_by_guid = new Dictionary<string, Bundle>();

	private Dictionary<string, Bundle> bundles_by_name = new Dictionary<string, Bundle>();

	/// <summary>
	/// Size of the loading list, refreshed by Download and UpLoading.
	/// </summary>
	public int loadingCount;

	public int total;

	public float allTime;

	private float allTimeStart;

	public TextAsset depsFile;

	/// <summary>
	/// Seconds accumulated across bundle file loads; initTime does the same for asset loading.
	/// </summary>
	public float loadTime;

	public float initTime;

	public bool useDirectLinks = false;

	public class Bundle
	{
		/// <summary>
		/// Returns mainAsset when it is a GameObject; otherwise the first non-null GameObject in
		/// allAssets, or null.
		/// </summary>
		internal UnityEngine.GameObject FindGameObject()
		{
			UnityEngine.GameObject gameObject = this.mainAsset as UnityEngine.GameObject;
			if (gameObject || this.allAssets == null)
			{
				return gameObject;
			}
			for (int i = 0; i < this.allAssets.Length; i++)
			{
				UnityEngine.Object @object = this.allAssets[i];
				if (!(@object == null))
				{
					gameObject = (@object as UnityEngine.GameObject);
					if (gameObject)
					{
						return gameObject;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// When allAssets is null only mainAsset is checked; otherwise allAssets is scanned in
		/// order and the first GameObject carrying a T wins.
		/// </summary>
		internal T FindByType<T>() where T : UnityEngine.Component
		{
			if (this.allAssets == null)
			{
				UnityEngine.GameObject gameObject = this.mainAsset as UnityEngine.GameObject;
				if (!gameObject)
				{
					return default(T);
				}
				return gameObject.GetComponent<T>();
			}
			else
			{
				for (int i = 0; i < this.allAssets.Length; i++)
				{
					UnityEngine.Object @object = this.allAssets[i];
					if (!(@object == null))
					{
						UnityEngine.GameObject gameObject2 = @object as UnityEngine.GameObject;
						if (gameObject2)
						{
							T component = gameObject2.GetComponent<T>();
							if (component)
							{
								return component;
							}
						}
					}
				}
				return default(T);
			}
		}

		internal UnityEngine.GameObject FindGameObjectHaveType<T>() where T : UnityEngine.Component
		{
			T t = this.FindByType<T>();
			if (!t)
			{
				return null;
			}
			return t.gameObject;
		}

		/// <summary>
		/// Polled repeatedly: returns false while this bundle or any dependency is still loading,
		/// and true once the file stage has ended. A failed load still sets wasLoaded and leaves
		/// bundle null, which UpInit treats as done with no assets.
		/// </summary>
		internal bool UpLoad()
		{
			if (this.wasLoaded)
			{
				return true;
			}

			for (int i = 0; i < this.dependecies.Count; i++)
			{
				if (!this.dependecies[i].UpLoad())
				{
					return false;
				}
			}

			if (Platform.isWebGL())
			{
				// WebGL: downloads from the page URL through the browser cache keyed by version,
				// and waits until caching is ready.
				if (!UnityEngine.Caching.ready)
					return false;

				if (www == null)
				{
					string url = Application.absoluteURL + "Bundles/" + fname;
					www = WWW.LoadFromCacheOrDownload(url, version);
				}

				if (!www.isDone)
				{
					return false;
				}
				else
				{
					if (www.error != null)
					{
						Debug.LogError("WWW download:" + www.error);
					}
					else
					{
						bundle = www.assetBundle;
					}
				}
			}
			else
			{
				bool asyncLoad = true;

				// Starts the file load only on the first poll; later polls just check the request.
				if (loadingAsync == null)
				{
					string url = DownloadAssetBundle.pathToSreamAssets + fname;
					Debug.Log("Start load bundle " + fname + " guid " + fileGUID + " usePath:"+url);
					startLoadTime = nTime.Ms;
					if (asyncLoad)
						loadingAsync = AssetBundle.LoadFromFileAsync(url);
					else
						bundle = AssetBundle.LoadFromFile(url);
				}
				if (asyncLoad && !loadingAsync.isDone)
				{
					return false;
				}
				// Time elapsed for the whole load, divided by 1000 and added to loadTime.
				float time = nTime.Ms - startLoadTime;
				DownloadAssetBundle.me.loadTime += time / 1000;

				if (asyncLoad)
				{
					if (loadingAsync.assetBundle == null)
					{
						Debug.Log("Failed to load AssetBundle : " + DownloadAssetBundle.pathToSreamAssets + fname);
					}
					else
					{
						bundle = loadingAsync.assetBundle;
					}
				}
				// Cleared so that a reload after DeInitLoadingResources starts a new request.
				loadingAsync = null;
			}
			wasLoaded = true;
			return wasLoaded;
		}

		/// <summary>
		/// Polled after UpLoad. Dependencies are brought fully up first with callFromParent set,
		/// which stops them from unloading themselves; this bundle unloads them when it finishes.
		/// An already initialized bundle just flushes callbacks added since.
		/// </summary>
		internal bool UpInit(bool callFromParent = false)
		{
			if (wasInited)
			{
				CallBack();
				return true;
			}

			for (int i = 0; i < dependecies.Count; i++)
			{
				if (!dependecies[i].UpLoad() || !dependecies[i].UpInit(true))
				{
					return false;
				}
			}

			if (!wasLoaded)
			{
				return false;
			}

			// No bundle, after a failed load: it counts as initialized and callbacks receive
			// whatever mainAsset holds.
			if (!bundle)
			{
				wasInited = true;
				CallBack();
				return wasInited;
			}

			bool asyncLoad = true;
			if (asyncLoad && initAsync == null)
			{
				startInitTime = nTime.Ms;
				Debug.Log("INIT all objects " + fname);
				initAsync = bundle.LoadAllAssetsAsync();
			}
			if (asyncLoad && initAsync.isDone)
			{
				float time = nTime.Ms - startInitTime;
				DownloadAssetBundle.me.initTime += time / 1000;

				mainAsset = initAsync.asset;
				allAssets = initAsync.allAssets;
				wasInited = true;
			}
			if (!asyncLoad)
			{
				startInitTime = nTime.Ms;
				Debug.Log("INIT all objects " + fname);
				allAssets = bundle.LoadAllAssets();

				mainAsset = allAssets[0];

				Debug.Log(" inited");
				float time = nTime.Ms - startInitTime;
				DownloadAssetBundle.me.initTime += time / 1000;

				wasInited = true;
			}

			// Callbacks run before DeInitLoadingResources clears mainAsset and allAssets, so they
			// must take what they need during the call.
			if (wasInited)
			{
				if (www != null)
				{
					www.Dispose();
				}
				www = null;
				initAsync = null;
				CallBack();
				DeInitLoadingResources(callFromParent);

				return true;
			}

			return this.wasInited;
		}

		/// <summary>
		/// Bypasses file loading by marking both stages done, so UpLoad and UpInit return true at
		/// once.
		/// </summary>
		internal void SetObjFromLinks(UnityEngine.Object set)
		{
			this.mainAsset = set;
			this.wasLoaded = (this.wasInited = true);
			this.CallBack();
		}

		/// <summary>
		/// Clears after invoking so each callback runs once per load.
		/// </summary>
		private void CallBack()
		{
			for (int i = 0; i < this.loadDelegates.Count; i++)
			{
				this.loadDelegates[i](this);
			}
			this.loadDelegates.Clear();
		}
		/// <summary>
		/// Does nothing when there is no bundle, or when called for a dependency during its
		/// parent's init. Otherwise it unloads the dependencies, unloads the bundle with
		/// Unload(false), which keeps already loaded objects in memory, and resets both stage flags
		/// so a later Download reloads from the file.
		/// </summary>
		internal void DeInitLoadingResources(bool callFromParent)
		{
			if (!bundle)
			{
				return;
			}
			if (callFromParent)
			{
				return;
			}
			for (int i = 0; i < dependecies.Count; i++)
			{
				dependecies[i].DeInitLoadingResources(false);
			}


			if (www != null)
			{
				www.Dispose();
			}

			if (bundle)
			{
				bundle.Unload(false);
			}

			bundle = null;
			loadingAsync = null;
			www = null;
			mainAsset = null;
			for (int i = 0; i < allAssets.Length; i++)
			{
				allAssets[i] = null;
			}
			allAssets = null;
			wasLoaded = wasInited = false;
		}
		internal int version = 1;

		/// <summary>
		/// File name relative to the bundles folder, taken from the dependency file's lowercase
		/// guid attribute; in edit mode it holds an asset path instead.
		/// </summary>
		internal string fname;

		internal string fileGUID;

		internal UnityEngine.Object mainAsset;

		internal UnityEngine.Object[] allAssets;

		internal List<Bundle> dependecies = new List<Bundle>();

		internal List<CallBackLoaded> loadDelegates = new List<CallBackLoaded>();

		internal UnityEngine.Coroutine loadingCoruntine;

		AssetBundle bundle;
		WWW www;
		AssetBundleCreateRequest loadingAsync;
		AssetBundleRequest initAsync;

		bool wasLoaded;
		bool wasInited;

		float startLoadTime;
		float startInitTime;

		internal void Clear()
		{

		}

	}

	public delegate void CallBackLoaded(DownloadAssetBundle.Bundle bundle);
}
