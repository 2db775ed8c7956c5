/*
 * Keeps a MeshFilter's shared mesh bound to a named resource through ResourceLoading. Update
 * acquires and reference-counts the item once, polls it until the asynchronous load finishes,
 * assigns the mesh and then notifies loadingComplete, even when loading failed. UnloadMesh
 * releases the reference and clears the filter, so each acquire is paired with a release across
 * disable, destroy and renaming.
 */
using UnityEngine;

public class LoadMeshFromResource : MonoBehaviour 
{
	public interface IMeshLoaded
	{
		void Loaded(LoadMeshFromResource meshLoader);
	}
	public string loadMeshName;
	public bool unloadWhenDisable;
	ResourceLoading.Item resourceItem;
	bool isLoaded;

	internal IMeshLoaded loadingComplete;

	void Update()
	{
		if (resourceItem==null) 
		{
			resourceItem = ResourceLoading.GetItem (loadMeshName);
			resourceItem.AddRef ();
		}

		if (!isLoaded && resourceItem.isLoaded(true)) 
		{
			isLoaded = true;

			if (!resourceItem.mesh) 
			{
				Debug.LogError ("Fail to load mesh from resource: " + loadMeshName, gameObject);
				enabled = false;
			}
			else 
			{
				MeshFilter meshFilter = GetComponent<MeshFilter>();
				if (meshFilter) 
				{
					meshFilter.sharedMesh = resourceItem.mesh;
				}
			}

			loadingComplete?.Loaded (this);
		}
	}

	void OnDestroy()
	{
		UnloadMesh ();
	}

	void OnDisable()

	{
		if (unloadWhenDisable) 
		{
			UnloadMesh ();
		}
	}

	void OnEnable()
	{
		if (unloadWhenDisable) 
		{
			// Called directly so a re-enabled component reacquires its item in the same frame.
			Update ();
		}
	}

	void UnloadMesh()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (meshFilter) 
		{
			meshFilter.sharedMesh = null;
		}

		resourceItem?.MinusRef ();
		resourceItem = null;
		isLoaded = false;
	}
	
	internal void SetMeshName(string setLoad)
	{
		if (loadMeshName == setLoad)
		{
			return;
		}

		UnloadMesh ();
		loadMeshName = setLoad;
		
		if (enabled && gameObject.activeInHierarchy)
		{
			Update ();
		}
	}
}
