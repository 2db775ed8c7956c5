/*
 * Represents one placed map object: its transform, its shared MapProObjInfo and an optional data
 * block in the map's file store. While enabled, a DistanceWorker reports visibility through
 * EventVisible. Becoming visible queues the item in MapPro.needToCreate, where UpdateLoading is
 * called until the info is ready, the block is loaded and an instance is obtained. The instance's
 * own Distance then takes over and the worker is released. Becoming invisible queues the instance
 * in needToMoveCache and restores a worker if the item is still enabled.
 */
using System.Collections.Generic;
using System.IO;
using LiteNetLib.Utils;
using UnityEngine;

public class MapPro_ObjItem : LinkedListMyNode, DistanceWorker.IEvents, FileBlocks_File.IEventComplete
{
	public static int totalIds;

	internal static LinkedListMy<MapPro_ObjItem> cached;

	internal MapProObjInfo.Obj created;

	internal Vector3 pos;

	internal Vector3 scale;

	internal Vector3 rot;

	private bool is_view_settings_dencity = true;

	/// <summary>
	/// -900 means the quality value has not been rolled; InitCurDencity rolls it once in play mode.
	/// </summary>
	private int curQualityGenerated = -900;

	/// <summary>
	/// -1 means the item has no data block.
	/// </summary>
	private int file_id_data = -1;

	internal MapProObjInfo objInfo;

	private DistanceWorker worker;

	private bool isVisible;

	private bool isEnabled;

	private Vector3[] viewLine;

	private FileBlocks_File loading;

	public MapPro_ObjItem nextItem
	{
		get
		{
			return (MapPro_ObjItem)Next;
		}
	}

	private MapPro mapPro
	{
		get
		{
			return objInfo.mapPro;
		}
	}

	internal void Unload()
	{
		Disable();
		RemoveDistWorker();
		// Returns the view line to the shared pool, so LoadItem3 can later refill this item.
		Created.LineToCache(ref viewLine);
		objInfo = null;
		is_view_settings_dencity = true;
		curQualityGenerated = -900;
		isVisible = false;
	}

	internal void InitCurDencity()
	{
		if (objInfo == null)
		{
			Debug.LogError("Parent.objInfo is null");
		}
		else if (!(objInfo.quality == null) && this.curQualityGenerated == -900 && Application.isPlaying)
		{
			this.curQualityGenerated = objInfo.quality.GenerateVal();
			UpdateObjectsDencity();
		}
	}

	internal void UpdateObjectsDencity()
	{
		if (!objInfo.quality || this.curQualityGenerated == -900)
		{
			return;
		}
		bool flag = is_view_settings_dencity;
		bool is_view_settings_dencity2 = objInfo.quality.CanUseIt(this.curQualityGenerated);
		// When the result changes, the item is disabled and re-enabled if it was enabled. For
		// example, if CanUseIt turns false, Disable caches the instance and Enable then skips
		// InitDistWorker.
		if (flag != is_view_settings_dencity2)
		{
			is_view_settings_dencity = !is_view_settings_dencity;
			bool isEnabled = this.isEnabled;
			Disable();
			if (isEnabled)
			{
				Enable(false);
			}
		}
	}

	internal void Enable(bool isNeedFullMap)
	{
		if (!isEnabled)
		{
			isEnabled = true;
			// Full-map mode skips distance checks, and visibility follows needLoadOnServer
			// directly.
			if (isNeedFullMap)
			{
				EventVisible(objInfo.needLoadOnServer);
			}
			else
			{
				InitCurDencity();
				if (is_view_settings_dencity)
				{
					InitDistWorker();
				}
			}
		}
	}

	private void InitDistWorker()
	{
		if (this.worker != null)
		{
			Debug.LogError("Worker not null");
			return;
		}
		this.worker = DistanceWorker.GetOrCreate();
		this.worker.Init(objInfo.dists, this, null, null);
		// The worker gets the item's placement and view line so it can judge visibility before any
		// instance exists.
		this.worker.SetData(pos, Quaternion.Euler(rot), scale, viewLine);
		this.worker.SetDistanceWokrerEnable(true);
	}

	internal void Disable()
	{
		if (isEnabled)
		{
			isEnabled = false;
			RemoveDistWorker();
			// Making the item invisible releases its instance, or its pending queue entry and
			// block load.
			EventVisible(false);
		}
	}

	public void EventVisible(bool setVisible)
	{
		if (setVisible != isVisible)
		{
			isVisible = setVisible;
			if (isVisible)
			{
				mapPro.needToCreate.Add(this);
			}
			else if (created != null)
			{
				CreatedMoveToCache();
			}
			else
			{
				// The item was never created, so it is dropped from the queue and any block load
				// is cancelled.
				mapPro.needToCreate.Remove(this);
				RemoveLoader();
			}
		}
	}

	private void RemoveDistWorker()
	{
		if (this.worker != null)
		{
			this.worker.Reset();
		}
		this.worker = null;
		RemoveLoader();
	}

	private void RemoveLoader()
	{
		if (this.loading != null)
		{
			this.loading.Reset();
		}
		this.loading = null;
	}

	internal void SetCreated()
	{
		if (created == null)
		{
			Debug.LogError("SetCreated, but created == null");
		}
		if (created != null && created.distance != null)
		{
			// The instance's Distance now reports visibility for this item, so the worker is
			// released; instances without a Distance keep it.
			created.distance.visibleEvent_ObjInfo = this;
			created.distance.isMovable = objInfo.isMovable;
			created.distance.UpTr();
			RemoveDistWorker();
		}
		mapPro.needToCreate.Remove(this);
		if (MapPro.loggerLevel >= mLogger.Level.Medium)
		{
			Debug.Log(string.Concat("MapProXZ_Items.SetCreated, created: ", (created != null && created.go) ? created.go.name : "null", " obj info: ", (created != null && created.go) ? created.go.name : "null"));
		}
	}

	internal void CreatedMoveToCache()
	{
		if (created == null)
		{
			Debug.LogError("CreatedMoveToCache, but created == null");
		}
		if (created != null && created.distance != null)
		{
			created.distance.visibleEvent_ObjInfo = null;
		}
		mapPro.needToMoveCache.Add(new MapPro.ToCache
		{
			info = objInfo,
			obj = created
		});
		created = null;
		// If the item is still enabled after losing its instance, distance tracking falls back to
		// a fresh worker.
		if (isEnabled && worker == null)
		{
			InitDistWorker();
		}
	}

	/// <summary>
	/// Returns true to keep waiting (info not ready, block loading or no instance yet) and false
	/// when the item is done or no longer wanted.
	/// </summary>
	internal bool UpdateLoading()
	{
		if (!isVisible)
		{
			Debug.LogError("Item.isVisible must be true, but if not");
		}
		if (created != null)
		{
			Debug.LogError("Item.created != null - ie Its created, but we try to load it, from needToCreate list");
			return false;
		}
		if (!objInfo.isReady())
		{
			return true;
		}
		InitCurDencity();
		if (!is_view_settings_dencity)
		{
			return false;
		}
		// Items with a data block start the block load and wait for it;
		// FileBlock_CompleteLoadEvent retries as soon as it finishes.
		if (file_id_data != -1)
		{
			if (loading == null)
			{
				loading = mapPro.fileBlocks.LoadFileByIndex(file_id_data, this);
				return true;
			}
			if (loading != null && !loading.isDone)
			{
				return true;
			}
		}
		objInfo.TryGetOne(this);
		if (created == null)
		{
			return true;
		}
		// The block loader is released only after TryGetOne has read its data through GetData.
		RemoveLoader();
		SetCreated();
		return false;
	}

	public void FileBlock_CompleteLoadEvent(FileBlocks_File file)
	{
		// The retry runs only within the frame's time budget, and the time it spends is charged
		// back through Initializer.AddTime.
		if (Initializer.isHaveTime)
		{
			nTime.Watch cur = nTime.Cur;
			UpdateLoading();
			Initializer.AddTime(cur.Ms);
		}
	}

	internal void LoadBinary2(BinaryReader reader, MapPro mapPro)
	{
	}

	internal void LoadItem3(NetDataReader reader, MapPro mapPro)
	{
		// Record layout: pos, scale, rot, info id and block index; when the index is above 0, a
		// byte count follows with that many view line points.
		NetLibExtend.Vec3(reader, ref pos);
		NetLibExtend.Vec3(reader, ref scale);
		NetLibExtend.Vec3(reader, ref rot);
		objInfo = mapPro.objInfoByID(NetLibExtend.ReadInt32(reader), false);
		file_id_data = NetLibExtend.ReadInt32(reader);
		// Any earlier view line is returned to the pool first, so a reused item starts without
		// one.
		Created.LineToCache(ref viewLine);
		if (file_id_data > 0)
		{
			int num = NetLibExtend.ReadByte(reader);
			if (num < 0 || num > 254)
			{
				Debug.LogError("Error wrong decal line len: " + num + " must be 0 - 254");
			}
			viewLine = Created.TakeLine(num);
			// Points are read only when TakeLine returns an array.
			if (viewLine != null)
			{
				for (int i = 0; i < viewLine.Length; i++)
				{
					NetLibExtend.Vec3(reader, ref viewLine[i]);
				}
			}
		}
	}

	public NetDataReader GetData()
	{
		if (file_id_data != -1 && loading != null)
		{
			return loading.GetNetReader();
		}
		return null;
	}

	public void EventVisibleImposter(bool setVisible)
	{
	}

	public void EventMaxDistByCurDencity(float maxDistByCurDesity)
	{
	}

	public void EventOpacityChanget(float opacity)
	{
	}
}
