/*
 * Exact triangle hit test for shots against a mesh on a car part. Awake caches each Mesh's
 * triangle indices and vertices in a static dictionary shared by every instance using that mesh,
 * then registers the component with the parent Control; OnDestroy unregisters it. ProcessShot
 * moves every triangle into world space and tests it against the ray. On a window the CarWindow
 * decides what happens and may fill glass decal data; on other parts the nearest hit is kept in
 * curDist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WeaponeCollisionMesh : MonoBehaviour
{
    public class MeshData
    {
        internal int[] ib;
        internal Vector3[] vertexes;
    }
    /// <summary>
    /// Unity's mesh.triangles and mesh.vertices return new arrays on each access, so caching them
    /// once per mesh avoids copying them for every shot.
    /// </summary>
    public static IDictionary<Mesh, MeshData> mesh_data_arr = new Dictionary<Mesh, MeshData>();

    public Mesh mesh;
    public PhysicMaterial phMat;

    MeshData meshData;
    Control control;
    CarWindow window;
    bool isWindow;
    CarDoor door;
    Transform tr;
    void Awake()
    {
        tr = transform;
        window = GetComponent<CarWindow>();
        door = GetComponent<CarDoor>();
        isWindow = window;
        if (!mesh)
        {
            // With no mesh, Awake returns before registering, and meshData stays null.
            Debug.LogError("WeaponeCollisionMesh Mesh == null, need set mesh, name: " + name, this);
            return;
        }

        if (!mesh_data_arr.TryGetValue(mesh, out meshData))
        {
            meshData = new MeshData()
            {
                ib = mesh.triangles,
                vertexes = mesh.vertices,
            };
            mesh_data_arr.Add(mesh, meshData);
        }
        control = GetComponentInParent<Control>();
        control.weaponeCollisonMeshes.Add(this);
    }
    private void OnDestroy()
    {
        control.weaponeCollisonMeshes.RemoveFast(this);
    }
    public bool ProcessShot(ref Ray ray, ref float curDist, ref hPhysics.RayShotResult shot)
    {
        var local = tr.localToWorldMatrix;
        bool was = false;
        for (var i = 0; i < meshData.ib.Length; i += 3)
        {
            var i0 = meshData.ib[i];
            var i1 = meshData.ib[i + 1];
            var i2 = meshData.ib[i + 2];
            var v0 = local.MultiplyPoint(meshData.vertexes[i0]);
            var v1 = local.MultiplyPoint(meshData.vertexes[i1]);
            var v2 = local.MultiplyPoint(meshData.vertexes[i2]);
            var find_dist = 0f;
            // A triangle counts only if it is no farther than the current best distance, so
            // curDist shrinks toward the nearest hit.
            if (nHelp.isIntersects(ray, ref v0, ref v1, ref v2, ref find_dist) && find_dist <= curDist)
            {
                if (isWindow)
                {
                    // A window always returns false, so it never stops the shot; decal data is
                    // filled only when ShotIt returns true. The normal is the cross product of two
                    // edges, so its sign follows the triangle's winding.
                    if (window.ShotIt())
                    {
                        var n0 = (v1 - v0).normalized;
                        var n1 = (v2 - v0).normalized;

                        shot.needCreateGlassDecal = window;
                        shot.glassDecalNormal = Vector3.Cross(n0, n1).normalized;
                        shot.glassDecalPos = ray.GetPoint(find_dist);
                        shot.phMatGlass = phMat;
                    }
                    return false;
                }
                else
                {
                    curDist = find_dist;
                    was = true;
                }
            }
        }

        // True only when some non-window triangle was hit within the distance, with curDist then
        // holding the nearest one.
        return was;
    }
}
