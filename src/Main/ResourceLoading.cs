/*
 * Shares loaded Resources assets by path. GetItem returns the single Item for each path and
 * registers new ones in both the lookup map and the inspector-visible list; callers pair AddRef
 * with MinusRef. Items load synchronously through Load or asynchronously by polling isLoaded, and
 * a loaded GameObject's MeshFilter mesh is extracted. Update scans a few items per frame and
 * unloads the ones that are unreferenced and no longer held.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceLoading : MonoBehaviour 
{
	static ResourceLoading me;
	public List<Item> items = new List<Item>();
	static Dictionary<string, Item> itemsMap = new Dictionary<string, Item>();
	int upIndex;

	[System.Serializable]
	public class Item
	{
		public enum State
		{
			Unloaded,
			Loading,
			Loaded,
		}

		public string name;
		[SerializeField] State state;
		public Object obj;
		public Mesh mesh;
		[SerializeField] int refCount;
		public float holdSec;
		[SerializeField] float lastAccesTimeMs;
		ResourceRequest request;

		public void AddRef()
		{
			refCount++;
		}

		public void MinusRef()
		{
			refCount--;
		}

		internal void Load ()
		{
			lastAccesTimeMs = nTime.Ms_thisFrame;
			if (state == State.Unloaded) 
			{
				// The synchronous path marks the item as loaded and leaves mesh untouched, unlike
				// TryFinishLoading.
				state = State.Loaded;
				if (!string.IsNullOrEmpty(name)) 
				{
					obj = Resources.Load(name);
				}
			}

			if (state == State.Loading) 
			{
				// Accessing asset completes the request synchronously on this thread.
				obj = request.asset;
				TryFinishLoading ();
			}
		}

		internal bool isLoaded(bool starLoadIfNotstarted = true)
		{
			lastAccesTimeMs = nTime.Ms_thisFrame;
			if (state == State.Loaded) 
			{
				return true;
			}

			if (state == State.Unloaded && starLoadIfNotstarted) 
			{
				if (string.IsNullOrEmpty(name)) 
				{
					state = State.Loaded;
				}
				else 
				{
					state = State.Loading;
					request = Resources.LoadAsync(name);
				}
			}

			if (state == State.Loading) 
			{
				TryFinishLoading ();
			}

			return state == State.Loaded;
		}

		void TryFinishLoading()
		{
			if (request.isDone) 
			{
				state = State.Loaded;
				obj = request.asset;
				request = null;

				mesh = null;
				GameObject tryAsGo = obj as GameObject;
				if (tryAsGo) 
				{
					MeshFilter meshFilter = tryAsGo.GetComponent<MeshFilter>();
					mesh = meshFilter ? meshFilter.sharedMesh : null;
					if (mesh) 
					{
						mesh.UploadMeshData(true);
					}
				}
			}
		}

		public bool RemoveIfNeed()
		{
			if (refCount > 0)
			{
				return false;
			}

			// holdSec keeps an unreferenced item after its last access. With holdSec 2, the item
			// stays until 2000 ms have passed; values up to 0.1 disable the hold.
			if (holdSec > 0.1f && nTime.Ms_thisFrame - lastAccesTimeMs < holdSec * 1000) 
			{
				return false;
			}

			if (state == State.Loading) 
			{
				TryFinishLoading ();
				if (state == State.Loading) 
				{
					return false;
				}
			}

			if (mesh) 
			{
				Resources.UnloadAsset(mesh);
			}
			else
			if (obj) 
			{
				Resources.UnloadAsset(obj);
			}
			obj = null;
			mesh = null;

			state = State.Unloaded;

			// Removing the entry from the map makes the next GetItem for this path create a fresh
			// Item.
			itemsMap.Remove(name);
			return true;
		}
	}

	void OnEnable()
	{
		me = this;
		Debug.Log ("ResourceLoading created " + name, gameObject);
	}

	public static Item GetItem(string path)
	{
		Item r;
		if (itemsMap.TryGetValue(path, out r)) 
		{
			return r;
		}

		r = new Item();
		r.name = path;
		itemsMap.Add (path, r);

		me.items.Add(r);
		return r;
	}

	void Update()
	{
		// The pre-decrement allows at most three checks per frame: k goes 3, 2, 1, and then 0
		// stops the loop.
		int k = 4;
		while (--k > 0 && items.NotEmpty()) 
		{
			if (upIndex >= items.Count) 
			{
				upIndex = 0;
			}
			if (items[upIndex].RemoveIfNeed()) 
			{
				// upIndex is not advanced, because the next item has shifted into this slot.
				items.RemoveAt(upIndex);
				continue;
			}
			upIndex++;
		}
	}
}
