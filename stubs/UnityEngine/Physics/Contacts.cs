// Stand-in for the physics engine's contact reports: OnTrigger/OnCollision Enter, Stay and Exit messages from shape overlaps
// of layers that meet in the layer collision matrix.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Contacts
	{
		class Pair { public Collider a, b; public bool trigger; }

		static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();
		static List<Pair> order = new List<Pair>();

		// Finds the touching pairs (at least one with a Rigidbody, as Unity asks) and tells both sides.
		internal static void Step()
		{
			var cols = new List<(Collider col, Shape s, Rigidbody rb)>();
			foreach (var col in Physics.Live<Collider>(c => c.enabled))
			{
				var rb = col.attachedRigidbody;
				if ((rb == null || rb.detectCollisions) && col.GetShape(out var s)) cols.Add((col, s, rb));
			}
			var now = new Dictionary<long, Pair>();
			var nowOrder = new List<Pair>();
			for (int i = 0; i < cols.Count; i++)
			{
				var (a, sa, ra) = cols[i];
				if (ra == null) continue;
				for (int j = 0; j < cols.Count; j++)
				{
					var (b, sb, rbb) = cols[j];
					if (ra == rbb || rbb != null && j < i) continue;	// each pair once, seen from a side with a body
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !Dynamic(ra) && !Dynamic(rbb)) continue;
					if (Physics.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
					if (!Shape.Overlap(trigger ? sa : sa.Grown(Offset), trigger ? sb : sb.Grown(Offset))) continue;
					var p = new Pair { a = a, b = b, trigger = trigger };
					now[Key(a, b)] = p;
					nowOrder.Add(p);
				}
			}
			var before = touching;
			var beforeOrder = order;
			touching = now; order = nowOrder;
			foreach (var p in nowOrder)
			{
				bool stay = before.TryGetValue(Key(p.a, p.b), out var old) && old.trigger == p.trigger;
				Tell(p, stay ? "Stay" : "Enter");
			}
			foreach (var p in beforeOrder)
			{
				if (now.TryGetValue(Key(p.a, p.b), out var cur) && cur.trigger == p.trigger) continue;
				if (p.a.Live && p.b.Live) Tell(p, "Exit");
			}
		}

		// Unity's default contact offset: solid colliders this near each other (each side's) touch, so that a body resting on
		// one keeps its contact as it bobs; a contact that has not met yet has taken no impulse but what was stopped.
		const float Offset = 0.01f;

		static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

		static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
		}

		static void Tell(Pair p, string when)
		{
			if (p.trigger)
			{
				Send(p.a, "OnTrigger" + when, p.b);
				Send(p.b, "OnTrigger" + when, p.a);
				return;
			}
			var (ca, cb) = Describe(p.a, p.b);
			Send(p.a, "OnCollision" + when, ca);
			Send(p.b, "OnCollision" + when, cb);
		}

		// To the collider's object, and to its Rigidbody's object when that is another one.
		static void Send(Collider to, string message, object arg)
		{
			if (!to) return;
			GameObject g = to.gameObject;
			var rb = to.attachedRigidbody;
			g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != g) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// One contact: the point on the larger shape nearest the smaller one's centre; normals point at each receiver.
		static (Collision, Collision) Describe(Collider a, Collider b)
		{
			a.GetShape(out var sa); b.GetShape(out var sb);
			Vector3 p, n;	// n points from b towards a
			if (sa.Reach <= sb.Reach) p = sb.Surface(sa.c, out n);
			else { p = sa.Surface(sb.c, out n); n = -n; }
			Rigidbody ra = a.attachedRigidbody, rbb = b.attachedRigidbody;
			Vector3 va = ra != null ? ra.GetPointVelocity(p) + ra.stopped : Vector3.zero, vb = rbb != null ? rbb.GetPointVelocity(p) + rbb.stopped : Vector3.zero;
			float inv = InverseMass(ra) + InverseMass(rbb);
			float closing = Mathf.Max(0f, Vector3.Dot(Shape.Overlap(sa, sb) ? vb - va : (rbb != null ? rbb.stopped : Vector3.zero) - (ra != null ? ra.stopped : Vector3.zero), n));
			Vector3 imp = inv > 0 ? n * (closing / inv) : Vector3.zero;
			var ca = new Collision { other = b, relVel = vb - va, imp = imp, points = new[] { new ContactPoint { p = p, n = n, other = b } } };
			var cb = new Collision { other = a, relVel = va - vb, imp = -imp, points = new[] { new ContactPoint { p = p, n = -n, other = a } } };
			return (ca, cb);
		}

		static float InverseMass(Rigidbody rb) => rb != null && !rb.isKinematic && rb.mass > 0 ? 1f / rb.mass : 0f;
	}
}
