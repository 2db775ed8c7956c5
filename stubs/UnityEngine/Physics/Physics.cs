// Stand-in for UnityEngine's Physics: settings (with the layer collision matrix), the fixed step, and ray, box-cast and overlap queries against the scene's colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);
		const int AllLayers = -1;

		internal static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool autoSimulation { get; set; } = true;
		public static bool autoSyncTransforms { get; set; }

		internal static int steps;

		// The layer collision matrix (project settings): bit b of ignored[a] set, layers a and b do not meet.
		static readonly int[] ignored = new int[32];

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) { ignored[layer1] |= 1 << layer2; ignored[layer2] |= 1 << layer1; }
			else { ignored[layer1] &= ~(1 << layer2); ignored[layer2] &= ~(1 << layer1); }
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignored[layer1] & (1 << layer2)) != 0;

		// Makes sure the fixed step is hooked (once) into the player loop.
		internal static void Hook()
		{
			EngineLoop.FixedStepped -= OnFixedStep;
			EngineLoop.FixedStepped += OnFixedStep;
		}

		static void OnFixedStep(float dt)
		{
			if (autoSimulation) Simulate(dt);
		}

		// One step: bodies move, then trigger and collision messages.
		public static void Simulate(float step)
		{
			steps++;
			foreach (var rb in Live<Rigidbody>(null)) rb.Integrate(step);
			Rigidbody.Separate();
			Contacts.Step();
		}

		// Components of a type on active scene objects, in scene order.
		internal static List<T> Live<T>(Func<T, bool> keep) where T : Component
		{
			var list = new List<T>();
			foreach (var g in GameObject.all)
				if (!g.destroyed && g.live)
					foreach (var c in g.components)
						if (c is T t && !c.destroyed && (keep == null || keep(t))) list.Add(t);
			return list;
		}

		// Live colliders on layers of the mask, with their world shapes.
		static IEnumerable<(Collider col, Shape s)> Targets(int layerMask)
		{
			foreach (var col in Live<Collider>(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0))
				if (col.GetShape(out var s)) yield return (col, s);
		}

		// ---- rays ----
		static List<RaycastHit> RayHits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f) return hits;
			Vector3 dir = direction.normalized;
			foreach (var (col, s) in Targets(layerMask))
				if (s.Ray(origin, dir, maxDistance, out float t, out Vector3 n))
					hits.Add(new RaycastHit { col = col, tri = col is MeshCollider ? 0 : -1, p = origin + dir * t, n = n, d = t });
			hits.Sort((a, b) => a.d.CompareTo(b.d));
			return hits;
		}

		static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : default;
			return hits.Count > 0;
		}

		static int Fill(List<RaycastHit> hits, RaycastHit[] results)
		{
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> First(RayHits(origin, direction, maxDistance, layerMask), out hitInfo);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> First(RayHits(ray.origin, ray.direction, maxDistance, layerMask), out hitInfo);

		/// <summary>
		/// Results come nearest first and stop at the array's length, so the nearest hits are the
		/// ones kept; Unity gives the hits of its RaycastNonAlloc in no set order.
		/// </summary>
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> Fill(RayHits(ray.origin, ray.direction, maxDistance, layerMask), results);
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> Fill(RayHits(origin, direction, maxDistance, layerMask), results);

		// ---- box casts (a box swept along the direction; colliders it starts in answer distance 0) ----
		static List<RaycastHit> BoxHits(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			Vector3 dir = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector3.zero;
			Shape cast = Shape.Box(center, orientation, halfExtents);
			foreach (var (col, s) in Targets(layerMask))
			{
				if (!Shape.Sweep(cast, dir, maxDistance, s, out float t)) continue;
				var hit = new RaycastHit { col = col, tri = col is MeshCollider ? 0 : -1, d = t, n = -dir };
				if (t > 0)
				{
					Vector3 at = center + dir * t, p = s.Closest(at);
					hit.p = p;
					if ((at - p).sqrMagnitude > 1e-12f) hit.n = (at - p).normalized;
				}
				hits.Add(hit);
			}
			hits.Sort((a, b) => a.d.CompareTo(b.d));
			return hits;
		}

		/// <summary>
		/// The hits come sorted by distance here, where Unity's BoxCastAll and BoxCastNonAlloc give
		/// them in no set order.
		/// </summary>
		public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> BoxHits(center, halfExtents, direction, orientation, maxDistance, layerMask).ToArray();
		public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
			=> Fill(BoxHits(center, halfExtents, direction, orientation, maxDistance, layerMask), results);

		// ---- overlaps ----
		static int Overlaps(Shape q, Collider[] results, int layerMask)
		{
			int n = 0;
			foreach (var (col, s) in Targets(layerMask))
			{
				if (n >= results.Length) break;
				if (Shape.Overlap(q, s)) results[n++] = col;
			}
			return n;
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers)
			=> Overlaps(Shape.Box(center, orientation, halfExtents), new Collider[1], layerMask) > 0;
		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers)
			=> Overlaps(Shape.Box(center, orientation, halfExtents), results, mask);
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
			=> Overlaps(Shape.Capsule(position, position, radius), results, layerMask);
	}
}
