/*
 * Rebakes the NavMeshSurface on this object around the first user's body, moving the object to
 * that position before each bake.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshSurface))]
public class NavigationBaker : MonoBehaviour
{
    [SerializeField]
    private float _timeBetweenBakes = 0.0f;
    
    private NavMeshSurface _navMesh;
    private float _lastTimeBaked;
    public Transform _playersPostion;
    
    private void Start()
    {
        _navMesh = GetComponent<NavMeshSurface>();
    }

    private void Update()
    {
        InputControl player = InputControl.GetFirstUser();
        if (player != null && player.currentOrParent && player.currentOrParent.body)
            _playersPostion = player.currentOrParent.body.transform;

        if (!_navMesh || !_playersPostion)
            return;

        // _lastTimeBaked holds the next allowed bake time. With the default interval of 0, a bake
        // runs every frame.
        if (Time.time < _lastTimeBaked)
            return;

        _lastTimeBaked = Time.time + _timeBetweenBakes;
        transform.position = _playersPostion.position;
        _navMesh.BuildNavMesh();
    }
}
