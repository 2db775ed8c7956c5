/*
 * Holds in the scene a list of prefab links, one component for cars and one for humans as set by
 * isCars, published through static fields for ControlArray.InitFromLinks. Awake registers it and
 * re-runs ControlArray.InitControlItems, so arrays that woke earlier get filled too;
 * ExecuteInEditMode makes this happen in the editor as well. On low memory the car prefabs' mesh
 * data is released after upload.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ControlLinks : MonoBehaviour
{
    [System.Serializable]
    public class Link
    {
        public string name;
        public Control file;
        public string GUID;
    }

    public Link[] links = new Link[0];

    public static ControlLinks car;
    public static ControlLinks human;
    public bool isCars;

    void Awake()
    {
        if (isCars)
        {
            car = this;
        }
        else
        {
            human = this;
        }
        ControlArray.InitControlItems();

        if (isCars && Settings.isLowMemory()) UnloadCarMeshes();
    }

    /// <summary>
    /// Index of the first link with that GUID, or -1.
    /// </summary>
    internal int IndexIfGUID(string guid)
    {
        for (int i = 0; i < links.Length; i++)
        {
            if (links[i].GUID == guid)
                return i;
        }
        return -1;
    }

    internal Link FindByGUID(string guid)
    {
        for (int i = 0; i < links.Length; i++)
        {
            if (links[i].GUID == guid)
                return links[i];
        }
        return null;
    }

    /// <summary>
    /// UploadMeshData(true) frees the CPU-side copy after upload, so these meshes stop being
    /// readable from scripts.
    /// </summary>
    private void UnloadCarMeshes()
    {
        foreach (var carRes in links)
        {
            var meshes = carRes.file.GetComponentsInChildren<MeshFilter>();
            foreach (var mesh in meshes)
            {
                mesh.sharedMesh.UploadMeshData(true);
            }
        }
        Settings.UnloadAllUnused(false);
    }
}
