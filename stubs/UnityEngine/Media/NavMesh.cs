// Stand-in for UnityEngine.AI's NavMesh, NavMeshAgent, NavMeshObstacle and NavMeshComponents' NavMeshSurface (straight-line paths).
namespace UnityEngine.AI
{
	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
	}

	public class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
	}

	public static class NavMesh
	{
		// Every point counts as on the mesh: the nearest mesh point is the point itself.
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition };
			return true;
		}
	}

	public class NavMeshData : Object { }

	public class NavMeshAgent : Behaviour
	{
		public float radius { get; set; } = 0.5f;
		public bool isOnNavMesh => isActiveAndEnabled;
		// A path is the straight line from the agent to the target.
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			if (!isOnNavMesh) return false;
			path.corners = new[] { transform.position, targetPosition };
			return true;
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		public float carvingMoveThreshold { get; set; } = 0.1f;
	}

	// NavMeshComponents' surface: keeps its data; building makes a (blank) data object.
	public class NavMeshSurface : MonoBehaviour
	{
		public NavMeshData navMeshData { get; set; }
		public void BuildNavMesh() { if (navMeshData == null) navMeshData = new NavMeshData(); }
		public void OnEnable() { }
		public void OnDisable() { }
	}
}
