/*
 * Loads a streamed binary map and keeps its 1000-unit grid cells loaded, cached and created around
 * the camera within a per-frame time budget. LoadBinary3 reads the header, the object descriptors
 * and the cells from the last block of Map.bytes. UpdateLoading is then meant to be called
 * repeatedly: each call may unload cells, load new ones, move objects to cache and create queued
 * objects. Each call stops early when Initializer reports the frame's time is spent. Unload and
 * Remove tear this state down and reset the static counters and object pools.
 */
using System.Collections.Generic;
using System.IO;
using LiteNetLib.Utils;
using UnityEngine;
using UnityEngine.Rendering;

[System.Serializable]
public class MapPro
{
	internal const HideFlags flagWhenLoaded = HideFlags.DontSave;
	/// <summary>
	/// Cached objects are also kept out of the hierarchy and made read-only, on top of not being
	/// saved.
	/// </summary>
	internal const HideFlags flagWhenCached = flagWhenLoaded | HideFlags.NotEditable | HideFlags.HideInHierarchy;
	internal const int binaryVersion = 15;
	/// <summary>
	/// Set by LoadBinary3 from the file header so that readers called during loading can check the
	/// format version.
	/// </summary>
	internal static int curLoadingVersion;
	internal const float maxSize = 1000;
	internal const int maxDepth = 4;
	internal static Vector2 curCamPos;
	internal static bool allLoadedByPercent;

	internal IDictionary<string, MapProObjInfo> objInfos = new Dictionary<string, MapProObjInfo>();
	internal IDictionary<int, MapProObjInfo> objInfosByID = new Dictionary<int, MapProObjInfo>();

	internal List<MapProXZ> xzArr = new List<MapProXZ>();
	public static mLogger.Level loggerLevel = mLogger.Level.Off;
	private int lastFindID = -1;

	internal FileBlocks fileBlocks;

	internal void LoadBinary3()
	{
		// The pools must exist before Unload and cell loading run, since those may return items to
		// them.
		InitCaches();
		existsObjFolder = true;
		if(Application.isEditor)
		{
			existsObjFolder = Application.isPlaying && System.IO.Directory.Exists(Application.dataPath + "/Resources/Objects");
		}

		Unload();

		nTime.Watch watch = nTime.Cur;

		fileBlocks = new FileBlocks("Map.bytes");

		// The header, object table and cell table are all stored in the last block; WaitLoading
		// blocks until it is read.
		var fileBlocksFile = fileBlocks.LoadFileByIndex(fileBlocks.itemsCount - 1);
		NetDataReader reader = fileBlocksFile.WaitLoading();

		curLoadingVersion = reader.ReadInt32();
		if(curLoadingVersion < binaryVersion)
		{
			Debug.LogWarning("Load version " + curLoadingVersion + " but cur " + binaryVersion);
		}
		IDs = reader.ReadInt32();
		objInfos_IDs = reader.ReadInt32();

		int count = reader.ReadInt32();
		for(int obj_i = 0; obj_i < count; obj_i++)
		{
			MapProObjInfo info = new MapProObjInfo(this, 0);
			info.LoadBinary3(reader);
			objInfos.Add(info.objGUID, info);
			objInfosByID.Add(info.id, info);
		}

		// Deferred cell loading is used only when the file was written by exactly the current
		// format version.
		bool isLoadDeffered = MapProEdit.CanLoadDeffered() && curLoadingVersion == binaryVersion;
		count = reader.ReadInt32();
		for(int xz_i = 0; xz_i < count; xz_i++)
		{
			int xzX = reader.ReadInt32();
			int xzZ = reader.ReadInt32();
			// xzAt creates the cell if it is not in xzArr yet, so a fresh map gets one cell per
			// stored coordinate pair.
			MapProXZ xz = xzAt(xzX, xzZ);
			xz.LoadBinary3(reader, isLoadDeffered);
		}

		if(loggerLevel >= mLogger.Level.Full)
			UnityEngine.Debug.Log("MapPro.LoadingBynary, objInfos.Len: " + objInfos.Count + "xz.count: " + count
				+ " IDs " + IDs + " curLoadingVersion " + curLoadingVersion);

		Debug.Log("Load Time " + watch.Ms
			+ "\t guid: " + @"Map.bytes");
		// Releases the header block once everything has been read from it.
		fileBlocksFile.Reset();
	}

	private void InitCaches()
	{
		// While playing, each pool starts empty; outside play mode there are no pools at all.
		if(Application.isPlaying)
		{
			MapPro_ObjItem.cached = new LinkedListMy<MapPro_ObjItem>();
			DistanceWorker.cached = new LinkedListMy<DistanceWorker>();
			FileBlocks_File.cached = new LinkedListMy<FileBlocks_File>();
		}
		else
		{
			MapPro_ObjItem.cached = null;
			DistanceWorker.cached = null;
			FileBlocks_File.cached = null;
		}
	}

	public void Unload()
	{
		objInfos.Clear();
		objInfosByID.Clear();
		foreach(var xz in xzArr)
		{
			xz.Unload();
		}
		xzArr.Clear();
		ResetDist2CamPercet();

		// Resets the static item counter as well, so IDs restart from zero on the next load.
		MapPro_ObjItem.totalIds = 0;
		IDs = 0;
		printErrorPathOrGuid.Clear();
		lastFindObj = null;
		lastFindID = -1;
		needToMoveCache.Clear();
		if(fileBlocks != null)
		{
			fileBlocks.Destroy();
			fileBlocks = null;
		}
	}

	internal void ResetDist2CamPercet()
	{
		loadIfOverPercent = 99;
	}

	public void RemoveCache()
	{
		int count = 0;
		foreach(var info in objInfos)
		{
			if(info.Value != null)
				count += info.Value.RemoveCache();
		}
		UnityEngine.Debug.Log("-------------------------------------------- REM MAP CACHED " + count);
	}

	public void Remove()
	{
		foreach(var xz in xzArr)
		{
			xz.Remove();
		}
		// Passing true drains the whole cache queue regardless of the remaining frame time.
		UpNeedToCache(true);
		foreach(var info in objInfos)
		{
			if(info.Value != null)
				info.Value.Remove();
		}
		Unload();
		MapPro_ObjItem.cached.Clear();
		DistanceWorker.cached.Clear();
		Created.CleanUpCachedArrays();
	}

	internal MapProObjInfo objInfoByGUID(string objGUID, bool canReturnNull = false)
	{
		MapProObjInfo objInfo;
		if(!objInfos.TryGetValue(objGUID, out objInfo))
		{
			if(canReturnNull)
				return null;
			// New descriptors take the next value of objInfos_IDs and are registered under their
			// GUID.
			objInfo = new MapProObjInfo(this, ++objInfos_IDs);
			objInfo.SetObjGUID(objGUID);
			objInfos.Add(objGUID, objInfo);
		}
		return objInfo;
	}

	MapProObjInfo lastFindObj;

	internal MapProObjInfo objInfoByID(int ID, bool canReturnNull = false)
	{
		// One-entry memo: repeated lookups of the same ID skip the dictionary.
		if(lastFindID == ID)
		{
			return lastFindObj;
		}
		MapProObjInfo objInfo;
		if(!objInfosByID.TryGetValue(ID, out objInfo))
		{
			// On a miss the result is null, and that null is memoized like any other result.
			Debug.LogError("Not Found object info by ID: " + ID);
		}
		lastFindID = ID;
		lastFindObj = objInfo;
		return objInfo;
	}

	float DistanceView(GameObject go, bool isDecal)
	{
		if(isDecal)
		{
			float add = go.GetComponent<Decal>().GetAddDistView();
			return (DistanceWorker.CalculateDist(go.transform.lossyScale, Decal.def_dists, 0.3f) + add);
		}
		else
		{
			var distance = go.GetComponent<Distance>();
			if(!distance)
				return 0;
			return DistanceWorker.CalculateDist(go.transform.lossyScale, DistanceWorker.Dist6.Init(distance.distances), 0.3f);
		}
	}

	internal MapProXZ xzAt(Vector3 pos)
	{
		// Example with maxSize 1000: position (1499, -1600) maps to cell (1, -2).
		return xzAt(FloatToIndex(pos.x, maxSize), FloatToIndex(pos.z, maxSize));
	}

	internal MapProXZ xzAt(int x, int z)
	{
		for(int xz_i = 0; xz_i < xzArr.Count; xz_i++)
		{
			var xz = xzArr[xz_i];
			if(xz.x == x && xz.z == z)
				return xz;
		}
		MapProXZ xz2 = MapProXZ.GetOrCreate(this, new Vector2(x * maxSize, z * maxSize),0);
		xzArr.Add(xz2);
		return xz2;
	}

	/// <summary>
	/// Rounds f/size to the nearest integer, so cell n covers n*size ± size/2. Example: 400 → 0.9 →
	/// 0; -600 → -0.1, then shifted below zero to -1.1 before truncation → -1.
	/// </summary>
	internal static int FloatToIndex(float f, float size)
	{
		float pos = (f / size) + 0.5f;
		if(pos < 0) pos--;
		return (int)pos;
	}

	/// <summary>
	/// Halves maxSize once per level: depth 2 gives 250, maxDepth 4 gives 62.5.
	/// </summary>
	internal static float DepthToSize(int Depth)
	{
		float size = maxSize;
		for(; Depth > 0; Depth--)
		{
			size *= 0.5f;
		}
		return size;
	}

	/// <summary>
	/// Starts at 99. Each UpdateLoading in which everything finished lowers it by 5, clamped at 0:
	/// 99, 94, …, 4, then 0 on the twentieth such call.
	/// </summary>
	internal static float loadIfOverPercent = 99;

	public void UpdateLoading()
	{
		UpLodDist();

		allLoadedByPercent = true;
		FileBlocks_File.ApplyCompleteEvents();
		// The server and AI full-map mode load every cell regardless of the camera.
		bool isFullMap = (isNeedFullMap || NetManager.isServer);
		for(int xz_i = 0; xz_i < xzArr.Count; xz_i++)
		{
			xzArr[xz_i].CheckIntersectAndUnloadIfNeed(true, isFullMap);
		}
		// Loading new cells is skipped entirely in frames whose time budget is already spent.
		if(Initializer.isHaveTime)
		{
			for(int xz_i = 0; xz_i < xzArr.Count; xz_i++)
			{
				xzArr[xz_i].UpdateLoad(isFullMap);
			}
		}

		UpNeedToCache();
		UpNeedToCreate(isFullMap);

		// Any step that runs out of time clears allLoadedByPercent, so the countdown only advances
		// on fully completed calls.
		if(loadIfOverPercent > 0 && allLoadedByPercent)
		{
			loadIfOverPercent = Mathf.Clamp(loadIfOverPercent - 5, 0, 100);
		}

		RemoveTexturesAndSomeDataOnServer();
	}

	public List<ToCache> needToMoveCache = new List<ToCache>();
	public List<MapPro_ObjItem> needToCreate = new List<MapPro_ObjItem>();
	public List<string> printErrorPathOrGuid = new List<string>();

	public struct ToCache
	{
		public MapProObjInfo.Obj obj;
		public MapProObjInfo info;
	}

	private void UpNeedToCache(bool forceAll = false)
	{
		while(needToMoveCache.NotEmpty())
		{
			// A budget overrun leaves the rest of the queue for the next call and marks loading as
			// incomplete.
			if(!Initializer.isHaveTime && !forceAll)
			{
				allLoadedByPercent = false;
				return;
			}
			var upTime = nTime.Cur;

			var item = needToMoveCache[0];
			item.info.ToCach(item.obj);
			needToMoveCache.RemoveFast(0);
			Initializer.AddTime(upTime.Ms);
		}
	}

	private void UpNeedToCreate(bool isFullMap)
	{
		for(int i = 0; i < needToCreate.Count; i++)
		{
			if(!Initializer.isHaveTime)
			{
				allLoadedByPercent = false;
				return;
			}
			var upTime = nTime.Cur;
			if(needToCreate[i].UpdateLoading())
				allLoadedByPercent = false;
			else
				i--;
			// In full-map mode only a tenth of the time is charged, so many more items are created
			// per call.
			Initializer.AddTime(isFullMap ? upTime.Ms / 10 : upTime.Ms);
		}
	}

	bool texturesWasRemoved;

	private void RemoveTexturesAndSomeDataOnServer()
	{
		// Runs at most once, in the same call that brings loadIfOverPercent to 0 with everything
		// loaded.
		if(allLoadedByPercent && loadIfOverPercent < 1 && !texturesWasRemoved)
		{
			texturesWasRemoved = true;
			NetManagerTools.ignoreLogUnloadAsset = true;
			if(!Application.isEditor)
			{
				// Only a standalone batch-mode build frees materials, shaders, textures and audio
				// clips, which a headless process does not render.
				if(NetManagerTools.isCommandLineArgBatchmode())
				{
					Debug.Log("Textures was remed");
					var mats = Resources.FindObjectsOfTypeAll<Material>();
					foreach(var mat in mats)
					{
						Resources.UnloadAsset(mat);
					}
					var shaders = Resources.FindObjectsOfTypeAll<Shader>();
					foreach(var mat in shaders)
					{
						Resources.UnloadAsset(mat);
					}
					var textures = Resources.FindObjectsOfTypeAll<Texture>();
					foreach(var t in textures)
					{
						Resources.UnloadAsset(t);
					}
					var clips = Resources.FindObjectsOfTypeAll<AudioClip>();
					foreach(var clip in clips)
					{
						Resources.UnloadAsset(clip);
					}
					Settings.UnloadAllUnused(false, false);
				}
			}
			NetManagerTools.ignoreLogUnloadAsset = false;
		}
	}

	float lastLodBias;

	private void UpLodDist()
	{
		// Cell bounds depend on the LOD bias, so they are recomputed only when the bias changes.
		if(lastLodBias == QualitySettings.lodBias)
			return;

		lastLodBias = QualitySettings.lodBias;
		for(int xz_i = 0; xz_i < xzArr.Count; xz_i++)
		{
			xzArr[xz_i].UpAABB();
		}
	}

	internal List<MapProObjInfo> FindAllObjInfos()
	{
		var ret = new List<MapProObjInfo>();
		foreach(var xz in xzArr)
		{
			FindAllObjInfos(xz, ret);
		}
		return ret;
	}

	private void FindAllObjInfos(MapProXZ xz, List<MapProObjInfo> ret)
	{
		var item = xz.items.firstItem;
		while(item != null)
		{
			// Several items may share one descriptor; AddIfNotExits keeps the result free of
			// duplicates.
			ret.AddIfNotExits(item.objInfo);
			item = item.nextItem;
		}
		if(xz.childs == null)
			return;
		foreach(var child in xz.childs)
		{
			FindAllObjInfos(child, ret);
		}
	}

	internal void UpdateObjectsDencity()
	{
		for(int xz_i = 0; xz_i < xzArr.Count; xz_i++)
		{
			xzArr[xz_i].UpdateObjectsDencity();
		}
	}

	public static void WriteIfChange(byte[] buff, string path)
	{
		byte[] prev = new byte[] { };
		bool isWereReadError = true;

		// Despite its name, isWereReadError ends up true only when the existing file matches buff
		// exactly.
		try
		{
			prev = System.IO.File.ReadAllBytes(path);
		}
		catch(System.Exception)
		{
			// An unreadable or missing file counts as different, so the file is always written in
			// that case.
			isWereReadError = false;
		}

		isWereReadError = isWereReadError && prev.Length == buff.Length;
		if(isWereReadError)
		{
			for(int i = 0; i < buff.Length; i++)
			{
				if(buff[i] != prev[i])
				{
					isWereReadError = false;
					break;
				}
			}
		}
		if(!isWereReadError)
			System.IO.File.WriteAllBytes(path, buff);
	}

	public void SetLoadFullSceneForAI(bool setLoad)
	{
		if(isNeedFullMap == setLoad)
			return;

		// Each cell runs its unload check with both flags false before the mode switches.
		for(int xz_i = 0; xz_i < xzArr.Count; xz_i++)
		{
			xzArr[xz_i].CheckIntersectAndUnloadIfNeed(false, false);
		}

		isNeedFullMap = setLoad;
		// Restarts the load-percent countdown so that server cleanup waits for the new set of
		// cells.
		loadIfOverPercent = 99;
	}

	internal bool isNeedFullMap = false;
	internal static bool existsObjFolder;
	public int IDs;
	public int objInfos_IDs;
}
