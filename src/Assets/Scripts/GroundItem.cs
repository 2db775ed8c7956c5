/*
 * Tracks one ground tile at grid cell x, z. It loads the tile's prefab asynchronously from
 * Resources, instantiates it under the owning GroundLoader, shows or hides it, and unloads it when
 * it is hidden and far from the camera. UpdateVisible is the per-tick entry: it polls a pending
 * load, applies nowVisibledAndUsed, then clears distant hidden tiles. LoadIfNeed starts a new load
 * only when no sibling load is below 70% progress, unless forced.
 */
using UnityEngine;

[System.Serializable]
public class GroundItem
{
    internal GroundLoader ground;
    public int x;
    public int z;
    public Vector2 xz;
    public bool isLoaded;
    public GameObject Instanciated;
    public bool nowVisibledAndUsed;
    private ResourceRequest loading;
    static int unloadCount;

    /// <summary>
    /// A null asset still marks the item loaded and notifies the ground, so it is not requested
    /// again. In a real non-editor game the mesh is uploaded and its CPU copy dropped. The elapsed
    /// time goes to Initializer.
    /// </summary>
    internal void SetObject(Object setObject)
    {
        var w = nTime.Cur;
        loading = null;
        isLoaded = true;
        if (setObject)
        {
            Instanciated = Object.Instantiate(setObject, ground.transform) as GameObject;
            Instanciated.gameObject.hideFlags = ground.canSelect
                ? HideFlags.DontSave
                : HideFlags.HideAndDontSave;

            if (Nuligine.RealGame && !Application.isEditor)
            {
                var mesh = Instanciated.GetComponent<MeshFilter>().sharedMesh;
                mesh.name += " " + nTime.Ms;
                mesh.UploadMeshData(true);
            }
            Instanciated.gameObject.SetActive(isVisibled);
        }
        ground.Created(this);
        Initializer.AddTime(w.Ms);
    }

    public int id
    {
        get
        {
            // For example, x 3 and z 17 give 3017; different cells get different ids only while z
            // stays within 0 to 999.
            return x * 1000 + z;
        }
    }

    /// <summary>
    /// Starts true, so a tile instantiated before its first UpdateVisible is created active.
    /// </summary>
    bool isVisibled = true;

    internal void Clear()
    {
        if (Instanciated)
        {
            Resources.UnloadAsset(Instanciated.GetComponent<MeshFilter>().sharedMesh);
            if (Application.isEditor) Object.DestroyImmediate(Instanciated);
            else Object.Destroy(Instanciated);
        }
        Instanciated = null;
        isLoaded = false;
        // The counter runs from 1 to 15 and resets to 0 on the sixteenth clear.
        if ((unloadCount = unloadCount + 1) > 15)
        {
            unloadCount = 0;
        }
    }

    internal void ClearIfNotVisible()
    {
        if (!isVisibled && isLoaded) Clear();
    }

    public void UpdateVisible(ref Vector2 camXZ)
    {
        // This polls a load that is already in flight; it never starts one.
        if (!isLoaded && loading != null) LoadIfNeed();
        if (isVisibled != nowVisibledAndUsed)
        {
            isVisibled = nowVisibledAndUsed;
            if (Instanciated)
                Instanciated.gameObject.SetActive(isVisibled);
        }

        if (!isVisibled && isLoaded && Application.isPlaying)
        {
            // Hidden tiles are unloaded only in play mode, when hVec2.FastLen of tile and camera
            // positions exceeds GroundLoader.dist2clearItem.
            float sqrDist = hVec2.FastLen(ref xz, ref camXZ);
            float d2c = GroundLoader.dist2clearItem;
            if (sqrDist > d2c) Clear();
        }
    }

    /// <summary>
    /// For x 3 and z 17 the path is "Ground/x 3 z 17". Once the request is done, a later call
    /// instantiates the result.
    /// </summary>
    public void LoadIfNeed(bool ForceLoad = false)
    {
        if (isLoaded) return;
        if (loading == null)
        {
            if (ForceLoad || !isBisyLoading())
            {
                string path = "Ground/x " + x + " z " + z;
                loading = Resources.LoadAsync<GameObject>(path);
                loading.priority = Consts.LoadingPriority.Grond;
            }
        }
        else
        {
            if (loading.isDone) SetObject(loading.asset);
        }
    }

    /// <summary>
    /// Checks every item of the ground, including this one.
    /// </summary>
    private bool isBisyLoading()
    {
        for (int i = 0; i < ground.items.Count; i++)
        {
            GroundItem item = ground.items[i];
            if (item.loading != null)
            {
                if (item.loading.progress < 0.7f) return true;
            }
        }
        return false;
    }
}
