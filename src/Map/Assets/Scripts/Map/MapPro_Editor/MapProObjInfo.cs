/*
 * Holds one map prefab's metadata and a pool of its instances. The source object is obtained
 * lazily by isReady, either from Resources through a LinkResource holder or from an asset bundle
 * download, or it is pushed in directly by SetLoadedObject. TryGetOne then serves a MapPro_ObjItem
 * from the pool or from a new copy, places it from the item's transform and applies the item's
 * binary data. ToCach returns instances to the pool, and RemoveCache and Remove destroy them.
 * Instance counters live on MapProLoader.me, so that loader must exist while pooling runs.
 */
using System;
using System.IO;
using LiteNetLib.Utils;
using UnityEngine;

public class MapProObjInfo
{
	/// <summary>
	/// A pooled instance together with components looked up once: its data handler, a non-kinematic
	/// Rigidbody and, on clients, its DistanceWorker.
	/// </summary>
	public class Obj
	{
		public GameObject go;

		public DistanceWorker distance;

		public MapProData data;

		public Rigidbody rb;

		public void InitData()
		{
			if (!go)
			{
				distance = null;
				data = null;
				rb = null;
				return;
			}
			data = GetData(go);
			rb = go.GetComponent<Rigidbody>();
			// Kinematic bodies are dropped, so InitIt resets forces only on non-kinematic ones.
			if (rb && rb.isKinematic)
			{
				rb = null;
			}
		}

		public void Unload()
		{
			UnityEngine.Object.Destroy(go);
			ResetLinks();
		}

		public void ResetLinks()
		{
			go = null;
			distance = null;
			data = null;
			rb = null;
		}
	}

	/// <summary>
	/// Global switch: while it is false, isReady reports not ready for every info.
	/// </summary>
	public static bool canCreate = true;

	public GameObject obj;

	public GameObject copyFrom;

	internal Cache<Obj> cached = new Cache<Obj>();

	public string objGUID;

	public string objPath;

	public int id;

	internal int totalIdx;

	private bool startLoad;

	private bool isLoaded;

	private ResourceRequest loadAsync;

	internal DecalData decalData;

	internal DistanceWorker.Dist6 dists;

	internal bool isMovable;

	private int localCreateCount;

	internal bool isDecal;

	internal Quality quality;

	internal bool needLoadOnServer;

	internal MapPro mapPro;

	private GameObject setParent;

	internal MapProObjInfo(MapPro setMapPro, int setID)
	{
		mapPro = setMapPro;
		id = setID;
		dists.Reset();
	}

	internal void ObjLoadedCallBack(DownloadAssetBundle.Bundle bundle)
	{
		if (bundle.mainAsset != null)
		{
			SetLoadedObject(bundle.FindGameObject());
			return;
		}
		SetLoadedObject(null);
		Debug.LogWarning("Bundle mainAsset for objGUID is null: " + objGUID);
	}

	internal void SetLoadedObject(UnityEngine.Object file)
	{
		isLoaded = true;
		// obj and copyFrom start as the same object; the branches below may swap in a copy.
		copyFrom = (obj = file as GameObject);
		if (obj == null)
		{
			if (!Application.isPlaying)
			{
				Debug.LogWarning("MapProObjInfo.SetLoadedObject obj == null, guid: " + objGUID);
			}
			return;
		}
		if (NetManager.isServer)
		{
			// The server works on a hidden, inactive clone stripped of the listed distance, LOD,
			// rendering and effect components, so server instances carry none of them.
			copyFrom = (obj = UnityEngine.Object.Instantiate(obj));
			obj.SetActive(false);
			obj.hideFlags = HideFlags.HideAndDontSave;
			DeleteAllByType<Distance>();
			DeleteAllByType<DistanceView>();
			DeleteAllByType<LODGroup>();
			DeleteAllByType<MeshRenderer>();
			DeleteAllByType<MeshRenderer>();
			DeleteAllByType<MeshFilter>();
			DeleteAllByType<Tree>();
			DeleteAllByType<PrefabGUID>();
			DeleteAllByType<Quality>();
			DeleteAllByType<TreeMatFix>();
			DeleteAllByType<Wire>();
			DeleteAllByType<CollisionParticles>();
		}
		else if (Application.isPlaying)
		{
			Destruction component = obj.GetComponent<Destruction>();
			if (component)
			{
				obj.SetActive(false);
				// The clone is made while the source is inactive, so it starts inactive too. Its
				// own DestroedObject is destroyed and replaced with the source's, and then the
				// source is reactivated.
				copyFrom = UnityEngine.Object.Instantiate(obj, InitSetParent());
				Destruction component2 = copyFrom.GetComponent<Destruction>();
				UnityEngine.Object.Destroy(component2.DestroedObject);
				component2.DestroedObject = component.DestroedObject;
				obj.SetActive(true);
			}
		}
		// Outside the editor the template is deactivated, so copies start inactive until InitIt
		// activates them.
		if (!Application.isEditor && copyFrom.activeSelf)
		{
			copyFrom.SetActive(false);
		}
		decalData = obj.GetComponent<DecalData>();
		isDecal = decalData;
		// isMovable is true when the root or any child has a Rigidbody.
		isMovable = obj.GetComponentInChildren<Rigidbody>();
		quality = obj.GetComponent<Quality>();
	}

	private void DeleteAllByType<T>() where T : Component
	{
		foreach (T component in obj.GetComponents<T>())
		{
			UnityEngine.Object.Destroy(component);
		}
	}

	internal void TryGetOne(MapPro_ObjItem it)
	{
		// When the frame's time budget is spent, created stays null and the item's UpdateLoading
		// returns true.
		if (!Initializer.isHaveTime)
		{
			return;
		}
		Obj one = cached.GetOne();
		// A new instance is made only when the pool is empty and a source has been set.
		if (one == null && isLoaded)
		{
			one = CreateObj();
			if (one != null && one.go)
			{
				one.go.transform.SetParent(InitSetParent());
			}
			// CreateObj always returns an Obj, possibly with a null go, so the counters rise and
			// the item receives it either way; ToCach later clears such an entry instead of
			// pooling it.
			MapProLoader.me.Instance_Count++;
			localCreateCount++;
		}
		if (one != null)
		{
			MapProLoader.me.Used_Count++;
			InitIt(it, one);
			it.created = one;
		}
	}

	private Transform InitSetParent()
	{
		// In the real game instances sit at the scene root; otherwise they are grouped under one
		// holder per info, named after the source and parented to the loader.
		if (Nuligine.RealGame)
		{
			return null;
		}
		if (!setParent)
		{
			setParent = new GameObject(obj.name);
			setParent.transform.SetParent(MapProLoader.me.transform);
			setParent.transform.localPosition = Vector3.zero;
		}
		return setParent.transform;
	}

	private Obj CreateObj()
	{
		// Decals get a fresh inactive GameObject with a Decal built from the shared DecalData, not
		// a prefab copy.
		if (decalData)
		{
			GameObject gameObject = new GameObject("Decal");
			gameObject.SetActive(false);
			Decal decal = gameObject.AddComponent<Decal>();
			decal.isInPrefab = false;
			decal.data = decalData;
			return new Obj
			{
				go = gameObject,
				data = decal
			};
		}
		Obj obj = new Obj();
		if (copyFrom)
		{
			obj.go = mPrefabUtility.InstantiatePrefab(copyFrom);
		}
		if (obj.go)
		{
			obj.InitData();
			if (NetManager.isServer)
			{
				obj.go.SetActive(true);
			}
		}
		else if (!string.IsNullOrEmpty(objPath))
		{
			// Missing-object warnings appear once per path or GUID, tracked in
			// printErrorPathOrGuid.
			if (mapPro.printErrorPathOrGuid.AddIfNotExits(objPath))
			{
				Debug.LogWarning("MapProObjInfo, obj.go == null, guid: " + objPath);
			}
		}
		else if (!string.IsNullOrEmpty(objGUID) && mapPro.printErrorPathOrGuid.AddIfNotExits(objGUID))
		{
			Debug.LogWarning("MapProObjInfo, obj.go == null, guid is empty, guid: " + objGUID);
		}
		return obj;
	}

	private void InitIt(MapPro_ObjItem it, Obj ctr)
	{
		if (!ctr.go)
		{
			return;
		}
		// DontSave keeps placed instances out of scene saves; ToCach switches pooled ones to
		// HideAndDontSave.
		ctr.go.hideFlags = HideFlags.DontSave;
		Transform transform = ctr.go.transform;
		// Positions are local to the parent chosen by InitSetParent, and rot holds Euler angles in
		// degrees.
		transform.localPosition = it.pos;
		transform.localScale = it.scale;
		transform.localRotation = Quaternion.Euler(it.rot);
		if (ctr.data != null)
		{
			NetDataReader netDataReader = it.GetData();
			if (netDataReader != null)
			{
				try
				{
					// The data comes from the item's loaded file block; a failed parse is logged
					// and the instance is still activated.
					ctr.data.LoadIt(netDataReader);
				}
				catch (Exception ex)
				{
					Debug.LogError("Fail to load binary data, name:" + ctr.go.name + ex);
				}
			}
		}
		if (ctr.rb)
		{
			ctr.rb.ResetForces();
		}
		transform.gameObject.SetActive(true);
		if (!NetManager.isServer)
		{
			ctr.distance = TryFindDistance(ctr.go);
			// In the editor, a missing Distance is reported once per path, except on car and human
			// spawners.
			if (Application.isEditor && Application.isPlaying && ctr.distance == null && !ctr.go.GetComponent<SpawnCar>() && !ctr.go.GetComponent<SpawnHuman>() && mapPro.printErrorPathOrGuid.AddIfNotExits(objPath))
			{
				Debug.LogError("Distance Script - Not Found for obj: " + objPath, ctr.go);
			}
		}
		mEditorUtility.SetDirty(transform);
	}

	/// <summary>
	/// Has three states. The first call starts an async Resources load or a bundle download and
	/// returns false. Later calls return false until the request completes. Once loaded, it returns
	/// true, and bundle results set that state through ObjLoadedCallBack.
	/// </summary>
	internal bool isReady()
	{
		if (!canCreate)
		{
			return false;
		}
		if (isLoaded)
		{
			return true;
		}
		if (startLoad)
		{
			if (loadAsync != null && loadAsync.isDone)
			{
				GameObject gameObject = loadAsync.asset as GameObject;
				LinkResource linkResource = (gameObject ? gameObject.GetComponent<LinkResource>() : null);
				// The Resources asset is a holder whose LinkResource points to the real prefab; a
				// missing holder or link still marks the info as loaded, with a null source.
				SetLoadedObject(linkResource ? linkResource.resource : null);
				loadAsync = null;
				return true;
			}
			return false;
		}
		startLoad = true;
		if (MapPro.existsObjFolder)
		{
			loadAsync = Resources.LoadAsync("Objects/" + objGUID, typeof(GameObject));
			loadAsync.priority = Consts.LoadingPriority.MapProObject;
		}
		else
		{
			DownloadAssetBundle.DownloadByGUID(objGUID, ObjLoadedCallBack);
		}
		return false;
	}

	/// <summary>
	/// Synchronous form of the Resources path that discards any pending async request.
	/// </summary>
	private void ForceLoad()
	{
		if (!isLoaded)
		{
			startLoad = false;
			loadAsync = null;
			isLoaded = true;
			GameObject gameObject = Resources.Load<GameObject>("Objects/" + objGUID);
			LinkResource linkResource = (gameObject ? gameObject.GetComponent<LinkResource>() : null);
			SetLoadedObject(linkResource ? linkResource.resource : null);
		}
	}

	internal void SetObjGUID(string setGUID)
	{
		objGUID = setGUID;
	}

	internal void LoadBinary2(BinaryReader reader)
	{
		// The id is read only for map versions above 14; older files keep the constructor's id.
		if (MapPro.curLoadingVersion > 14)
		{
			id = reader.ReadInt32();
		}
		objGUID = reader.ReadString();
		isDecal = reader.Bool();
		needLoadOnServer = reader.Bool();
		for (int i = 0; i < 6; i++)
		{
			dists[i] = reader.Float();
		}
	}

	/// <summary>
	/// Record layout: id, GUID, path, decal flag, server flag, then six distance floats in dists
	/// order.
	/// </summary>
	internal void LoadBinary3(NetDataReader reader)
	{
		id = NetLibExtend.ReadInt32(reader);
		objGUID = NetLibExtend.ReadString(reader, -1);
		objPath = NetLibExtend.ReadString(reader, -1);
		isDecal = NetLibExtend.Bool(reader);
		needLoadOnServer = NetLibExtend.Bool(reader);
		for (int i = 0; i < 6; i++)
		{
			dists[i] = NetLibExtend.Float(reader);
		}
	}

	internal void ToCach(Obj created)
	{
		// Used_Count drops even for entries whose GameObject was destroyed; those entries are
		// cleared rather than pooled.
		MapProLoader.me.Used_Count--;
		if (!created.go)
		{
			created.ResetLinks();
			return;
		}
		cached.ToCache(created);
		created.go.gameObject.SetActive(false);
		created.go.hideFlags = HideFlags.HideAndDontSave;
	}

	/// <summary>
	/// Checks the root in the order Decal, Wire, SpawnHuman, SpawnCar and returns the first one
	/// found as the data handler.
	/// </summary>
	internal static MapProData GetData(GameObject go)
	{
		Decal component = go.GetComponent<Decal>();
		if (component)
		{
			return component;
		}
		Wire component2 = go.GetComponent<Wire>();
		if (component2)
		{
			return component2;
		}
		SpawnHuman component3 = go.GetComponent<SpawnHuman>();
		if (component3)
		{
			return component3;
		}
		SpawnCar component4 = go.GetComponent<SpawnCar>();
		if (component4)
		{
			return component4;
		}
		return null;
	}

	internal static DistanceWorker TryFindDistance(GameObject go)
	{
		Distance component = go.GetComponent<Distance>();
		if (component)
		{
			return component.worker;
		}
		// Falls back to a Decal's worker, and returns null when neither component is present.
		return go.GetComponent<Decal>()?.worker;
	}

	/// <summary>
	/// Destroys every pooled instance, empties the pool and returns how many there were.
	/// </summary>
	public int RemoveCache()
	{
		for (int i = 0; i < cached.Count; i++)
		{
			cached[i].Unload();
		}
		int count = cached.Count;
		cached.ResetToZero();
		return count;
	}

	public void Remove()
	{
		RemoveCache();
		// The pool is left null, so pooling calls on this info end here.
		cached = null;
		// copyFrom is destroyed only when it differs from obj, as with the Destruction clone.
		if (copyFrom != obj)
		{
			UnityEngine.Object.Destroy(copyFrom);
		}
		copyFrom = (obj = null);
		decalData = null;
		quality = null;
		UnityEngine.Object.Destroy(setParent);
		setParent = null;
	}
}
