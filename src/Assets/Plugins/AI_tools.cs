/*
 * Wraps Unity navigation for agents. Unless NetManagerTools.isCommandLineArgHaveServerStr is true,
 * Awake publishes the component through the static me field and loads baked NavMesh data into the
 * child NavMeshSurface asynchronously. Path queries share one static NavMeshPath, so each result
 * is the corner array of the latest query. When no path is found, the target is snapped to the
 * nearest NavMesh point and the query is retried a bounded number of times. EnableNavMesh unloads
 * or reloads the data at runtime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class AI_NavMesh : MonoBehaviour
{
	private static float sampleNavMeshRadius = 10;
	private static NavMeshPath _path;
	public static AI_NavMesh me;
	public static NavMeshSurface NavMeshSurface;

	private void Awake()
	{
		// On a server-argument launch nothing is set up, so me, _path and NavMeshSurface stay
		// unset.
		if (NetManagerTools.isCommandLineArgHaveServerStr()) return;

		_path = new NavMeshPath();
		me = this;
		NavMeshSurface = GetComponentInChildren<NavMeshSurface>();
		EnableNavMesh(true);
	}

	public Vector3[] GetAgentPath(Vector3 point, NavMeshAgent agent, int countCalls = 0)
	{
		if (!agent || !agent.isOnNavMesh) return null;

		agent.CalculatePath(point, _path);
		agent.enabled = false;
		agent.enabled = true;
		DrawAgentPath(_path.corners);

		// No corners means no path, so the target is resampled. countCalls rises on each round and
		// GetAgentPathToClosestNavMeshPoint returns null once it is above 4, so at most five
		// resamples happen.
		if (_path.corners.Length < 1)
			return GetAgentPathToClosestNavMeshPoint(point, agent, sampleNavMeshRadius, countCalls);
		
		return _path.corners;
	}

	public Vector3[] GetAgentPathToClosestNavMeshPoint(Vector3 origin, NavMeshAgent agent, float radius, int countCalls = 0)
	{
		if (countCalls > 4)
			return null;
		NavMeshHit hit;
		if (!NavMesh.SamplePosition(origin, out hit, radius, 1)) return null;
		return GetAgentPath(hit.position, agent, ++countCalls);
	}

	private void DrawAgentPath(IReadOnlyList<Vector3> corners)
	{
		if (corners == null || corners.Count < 1)
			return;

		var lastPoint = corners[0];
		for (int i = 1; i < corners.Count; i++)
		{
			Debug.DrawLine(lastPoint, corners[i], Color.magenta);
			lastPoint = corners[i];
		}
	}

	public bool CanDriveToNavMeshPoint(Vector3 point, NavMeshAgent agent, ref Vector3[] corners)
	{
		if (agent != null && agent.isOnNavMesh)
		{
			corners = GetAgentPath(point, agent);
			// GetAgentPath already retries on zero corners. This second fallback also covers a
			// one-corner result, because a drivable path needs at least two points.
			if (corners != null && corners.Length > 1)
				return true;
			
			corners = GetAgentPathToClosestNavMeshPoint(point, agent, sampleNavMeshRadius);
			return (corners != null && corners.Length > 1); 
		}

		return false;
	}

	public void EnableNavMesh(bool needEnable)
	{
		if (!NavMeshSurface)
			return;
		if (!needEnable)
		{
			if (NavMeshSurface.navMeshData == null)
				return;
			
			Resources.UnloadAsset(NavMeshSurface.navMeshData);
			NavMeshSurface.navMeshData = null;
			NavMeshSurface.OnDisable();
			return;
		}
		
		if (NavMeshSurface.navMeshData != null)
			return;
		
		StartCoroutine(LoadNavMeshAsync());
	}

	private IEnumerator LoadNavMeshAsync()
	{
		var request = Resources.LoadAsync<NavMeshData>("AI/NavMesh-GeneratedNavMesh");
		while (!request.isDone)
			yield return null;

		NavMeshSurface.navMeshData = request.asset as NavMeshData;
		if(!NavMeshSurface.navMeshData)
			yield break;

		// Cycling OnDisable and then OnEnable makes the surface take up the newly assigned data.
		NavMeshSurface.OnDisable();
		NavMeshSurface.OnEnable();
	}
	
	private static bool IsLoadedNavMesh()
	{
		return NavMeshSurface.navMeshData;
	}
}
