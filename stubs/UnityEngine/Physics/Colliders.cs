// Stand-in for UnityEngine's Collider, BoxCollider, CapsuleCollider, MeshCollider and PhysicMaterial (shapes kept, placed by the transform).
using System;

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
	}

	public class Collider : Component
	{
		public Collider() => Physics.Hook();

		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
		public Rigidbody attachedRigidbody => go?.GetComponentInParent<Rigidbody>();

		// Enabled, on an active object in the scene (not a prefab asset).
		internal bool Live => !destroyed && enabled && go != null && go.live;

		// The shape in world space; false when there is none (e.g. a MeshCollider without a mesh).
		internal virtual bool GetShape(out Shape s) { s = default; return false; }
	}

	public class BoxCollider : Collider
	{
		internal Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool GetShape(out Shape s)
		{
			Transform t = transform;
			s = Shape.Box(t.TransformPoint(center), t.rotation, Vector3.Scale(size, t.lossyScale) * 0.5f);
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		internal int direction { get; set; } = 1;

		internal override bool GetShape(out Shape s)
		{
			Transform t = transform;
			Vector3 sc = Shape.Abs(t.lossyScale), axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float along = sc[direction], across = 0;
			for (int i = 0; i < 3; i++) if (i != direction) across = Math.Max(across, sc[i]);
			float r = radius * across, half = Math.Max(0f, height * along * 0.5f - r);
			Vector3 c = t.TransformPoint(center), d = t.rotation * axis * half;
			s = Shape.Capsule(c - d, c + d, r);
			return true;
		}
	}

	// A mesh collider is taken as its mesh's bounding box.
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override bool GetShape(out Shape s)
		{
			s = default;
			if (sharedMesh == null) return false;
			Transform t = transform;
			Bounds b = sharedMesh.bounds;
			s = Shape.Box(t.TransformPoint(b.center), t.rotation, Vector3.Scale(b.extents, t.lossyScale));
			return true;
		}
	}
}
