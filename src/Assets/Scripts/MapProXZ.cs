using System.Collections.Generic;
using LiteNetLib.Utils;
using UnityEngine;

/// <summary>
/// A square cell of the map quadtree: the top cells are MapPro.maxSize (1000 m) wide, each cell may have up to 4 child quarters,
/// down to MapPro.maxDepth. A cell holds the map objects that fit in it; it enables them while the camera is within their view
/// distance (by MapPro.loadIfOverPercent, nearest first) and disables them when the camera is out of reach.
/// In Map.bytes a cell is: float viewDist (the farthest view distance of its objects and its children's, at lodBias 1),
/// int itemsCount, int itemsBytes, the items (MapPro_ObjItem.LoadItem3), byte childMask (bit i: quarter i follows, i&amp;1 +x, i&amp;2 +z), the children.
/// </summary>
public class MapProXZ
{
	static List<MapProXZ> cached = new List<MapProXZ>();

	internal int x;
	internal int z;
	internal LinkedListMy<MapPro_ObjItem> items = new LinkedListMy<MapPro_ObjItem>();
	internal MapProXZ[] childs;

	private MapPro mapPro;
	private Vector2 center;
	private int depth;
	private float viewDist;
	private float loadDist;
	private byte[] defferedItems;
	private int defferedCount;
	private bool isLoaded;
	private bool needLoad;

	internal static MapProXZ GetOrCreate(MapPro setMapPro, Vector2 setCenter, int setDepth)
	{
		MapProXZ xz;
		if (cached.Count > 0)
		{
			xz = cached[cached.Count - 1];
			cached.RemoveAt(cached.Count - 1);
		}
		else
		{
			xz = new MapProXZ();
		}
		xz.mapPro = setMapPro;
		xz.center = setCenter;
		xz.depth = setDepth;
		float size = MapPro.DepthToSize(setDepth);
		xz.x = MapPro.FloatToIndex(setCenter.x, size);
		xz.z = MapPro.FloatToIndex(setCenter.y, size);
		return xz;
	}

	internal void LoadBinary3(NetDataReader reader, bool isLoadDeffered)
	{
		viewDist = NetLibExtend.Float(reader);
		int count = NetLibExtend.ReadInt32(reader);
		int bytes = NetLibExtend.ReadInt32(reader);
		if (isLoadDeffered)
		{
			defferedCount = count;
			defferedItems = new byte[bytes];
			reader.GetBytes(defferedItems, bytes);
		}
		else
		{
			LoadItems(reader, count);
		}

		int childMask = NetLibExtend.ReadByte(reader);
		var list = new List<MapProXZ>(4);
		float quarter = MapPro.DepthToSize(depth) * 0.25f;
		for (int i = 0; i < 4; i++)
		{
			if ((childMask & (1 << i)) == 0)
				continue;
			Vector2 pos = center + new Vector2((i & 1) != 0 ? quarter : -quarter, (i & 2) != 0 ? quarter : -quarter);
			MapProXZ child = GetOrCreate(mapPro, pos, depth + 1);
			child.LoadBinary3(reader, isLoadDeffered);
			list.Add(child);
		}
		childs = list.Count > 0 ? list.ToArray() : null;
		UpAABB();
	}

	private void LoadItems(NetDataReader reader, int count)
	{
		for (int i = 0; i < count; i++)
		{
			MapPro_ObjItem item = MapPro_ObjItem.cached != null && MapPro_ObjItem.cached.NotEmpty ? MapPro_ObjItem.cached.TakeFirst() : new MapPro_ObjItem();
			item.LoadItem3(reader, mapPro);
			items.Add(item);
			MapPro_ObjItem.totalIds++;
		}
	}

	private void LoadDefferedItems()
	{
		if (defferedItems == null)
			return;
		LoadItems(new NetDataReader(defferedItems), defferedCount);
		defferedItems = null;
		defferedCount = 0;
	}

	internal void UpAABB()
	{
		loadDist = viewDist * QualitySettings.lodBias;
		if (childs == null)
			return;
		foreach (var child in childs)
		{
			child.UpAABB();
		}
	}

	/// <summary>
	/// Disables the objects of the cells the camera is out of reach of (of every cell, when isCheckIntersect is false),
	/// and marks the cells to load: within reach and near enough for MapPro.loadIfOverPercent (or all, for the full map).
	/// </summary>
	internal void CheckIntersectAndUnloadIfNeed(bool isCheckIntersect, bool isFullMap)
	{
		float percent = 100;
		bool intersect = isFullMap || (isCheckIntersect && Intersect(out percent));
		needLoad = intersect && (isFullMap || percent >= MapPro.loadIfOverPercent);
		if (!intersect && isLoaded)
		{
			DisableItems();
		}
		if (childs == null)
			return;
		foreach (var child in childs)
		{
			child.CheckIntersectAndUnloadIfNeed(intersect && isCheckIntersect, isFullMap);
		}
	}

	private bool Intersect(out float percent)
	{
		float half = MapPro.DepthToSize(depth) * 0.5f;
		float dx = Mathf.Max(Mathf.Abs(MapPro.curCamPos.x - center.x) - half, 0);
		float dz = Mathf.Max(Mathf.Abs(MapPro.curCamPos.y - center.y) - half, 0);
		float dist = Mathf.Sqrt(dx * dx + dz * dz);
		percent = loadDist > 0 ? Mathf.Clamp01(1 - dist / loadDist) * 100 : 0;
		return dist <= loadDist;
	}

	internal void UpdateLoad(bool isFullMap)
	{
		if (needLoad && !isLoaded)
		{
			if (Initializer.isHaveTime)
			{
				nTime.Watch watch = nTime.Cur;
				EnableItems(isFullMap);
				Initializer.AddTime(watch.Ms);
			}
			else
			{
				MapPro.allLoadedByPercent = false;
			}
		}
		if (childs == null)
			return;
		foreach (var child in childs)
		{
			child.UpdateLoad(isFullMap);
		}
	}

	private void EnableItems(bool isFullMap)
	{
		isLoaded = true;
		LoadDefferedItems();
		for (var item = items.firstItem; item != null; item = item.nextItem)
		{
			item.Enable(isFullMap);
		}
	}

	private void DisableItems()
	{
		isLoaded = false;
		for (var item = items.firstItem; item != null; item = item.nextItem)
		{
			item.Disable();
		}
	}

	internal void UpdateObjectsDencity()
	{
		for (var item = items.firstItem; item != null; item = item.nextItem)
		{
			item.UpdateObjectsDencity();
		}
		if (childs == null)
			return;
		foreach (var child in childs)
		{
			child.UpdateObjectsDencity();
		}
	}

	/// <summary>Disables every object of this cell and below; their created objects go to the cache.</summary>
	internal void Remove()
	{
		if (isLoaded)
			DisableItems();
		needLoad = false;
		if (childs == null)
			return;
		foreach (var child in childs)
		{
			child.Remove();
		}
	}

	/// <summary>Gives back the objects, the child cells and this cell to their caches.</summary>
	internal void Unload()
	{
		MapPro_ObjItem item;
		while ((item = items.TakeFirst()) != null)
		{
			item.Unload();
			if (MapPro_ObjItem.cached != null)
				MapPro_ObjItem.cached.Add(item);
		}
		if (childs != null)
		{
			foreach (var child in childs)
			{
				child.Unload();
			}
		}
		childs = null;
		defferedItems = null;
		defferedCount = 0;
		isLoaded = false;
		needLoad = false;
		viewDist = loadDist = 0;
		mapPro = null;
		cached.Add(this);
	}

	internal int GetCountItemsEnabled()
	{
		int count = isLoaded ? items.Count : 0;
		if (childs != null)
			foreach (var child in childs)
				count += child.GetCountItemsEnabled();
		return count;
	}

	internal int GetCountItemsDisabled()
	{
		int count = isLoaded ? 0 : items.Count + defferedCount;
		if (childs != null)
			foreach (var child in childs)
				count += child.GetCountItemsDisabled();
		return count;
	}

	internal int GetCountUsedObjects()
	{
		int count = 0;
		for (var item = items.firstItem; item != null; item = item.nextItem)
		{
			if (item.created != null)
				count++;
		}
		if (childs != null)
			foreach (var child in childs)
				count += child.GetCountUsedObjects();
		return count;
	}
}
