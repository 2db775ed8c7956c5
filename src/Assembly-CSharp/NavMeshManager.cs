using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

// Bakes a NavMesh around a point for whoever asks (PlayerEnterTo: the way to a car's door when its agent is off
// the mesh) and clears it when that one is done.
public class NavMeshManager : MonoBehaviour
{
    public static NavMeshManager Instance { get; private set; }

    private Dictionary<GameObject, NavMeshSurface> surfaces = new Dictionary<GameObject, NavMeshSurface>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    internal void CreateNavMesh(Vector3 center, GameObject forWho)
    {
        NavMeshSurface surface;
        if (!surfaces.TryGetValue(forWho, out surface) || !surface)
        {
            surface = new GameObject("NavMesh " + forWho.name).AddComponent<NavMeshSurface>();
            surface.transform.SetParent(transform);
            surfaces[forWho] = surface;
        }
        surface.transform.position = center;
        surface.BuildNavMesh();
    }

    internal void ClearNavMesh(GameObject forWho)
    {
        NavMeshSurface surface;
        if (!surfaces.TryGetValue(forWho, out surface))
            return;
        surfaces.Remove(forWho);
        if (surface)
            Destroy(surface.gameObject);
    }
}
