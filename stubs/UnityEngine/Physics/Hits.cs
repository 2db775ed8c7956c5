// Stand-in for UnityEngine's RaycastHit, Collision and ContactPoint (plain data filled by the stand-in physics).
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider col;
		internal int tri;

		internal Vector3 p, n;
		internal float d;

		public Vector3 point => p;
		public Vector3 normal => n;
		public float distance => d;
		public Collider collider => col;
		public Rigidbody rigidbody => col != null ? col.attachedRigidbody : null;
		public Transform transform
		{
			get { var rb = rigidbody; return rb != null ? rb.transform : col != null ? col.transform : null; }
		}
		// -1 off meshes; a mesh collider (its bounds box here) answers 0.
		public int triangleIndex => col == null ? -1 : tri;
	}

	public struct ContactPoint
	{
		internal Vector3 p, n;
		internal Collider other;

		public Vector3 point => p;
		public Vector3 normal => n;
		public Collider otherCollider => other;
	}

	// What one side of a touching pair is told about the other.
	public class Collision
	{
		internal Collider other;
		internal ContactPoint[] points;
		internal Vector3 relVel, imp;

		public Collider collider => other;
		public GameObject gameObject => other != null ? other.gameObject : null;
		public Transform transform
		{
			get { var rb = other != null ? other.attachedRigidbody : null; return rb != null ? rb.transform : other != null ? other.transform : null; }
		}
		public ContactPoint[] contacts => (ContactPoint[])points.Clone();
		public Vector3 relativeVelocity => relVel;
		public Vector3 impulse => imp;
	}
}
