// Stand-in for UnityEngine's Rigidbody and ForceMode (plain integration each fixed step; the solver's rules: solid static
// colliders stop the body's solid colliders (and put out a box they moved into), a body rests on another body's solid
// collider below it, and two bodies' boxes of like weight are pushed apart side-on).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1 }

	public class Rigidbody : Component
	{
		Vector3 v, w;
		Vector3 accel, dv, angAccel, angDv;	// world: per-second changes and instant changes of velocity
		Vector3 com;
		bool comSet, sleeping, hasExtent;
		Vector3 extentMid, extentSize;
		int extentStep = -1;
		float lowTime;

		public Rigidbody() => Physics.Hook();

		public float mass { get; set; } = 1f;
		internal float drag { get; set; }
		internal float angularDrag { get; set; } = 0.05f;
		bool gravityOn = true;
		// Gravity switched on wakes the body (a body that slept while it floated falls).
		public bool useGravity { get => gravityOn; set { if (value && !gravityOn) WakeUp(); gravityOn = value; } }
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		internal float maxAngularVelocity { get; set; } = 7f;
		internal float sleepThreshold { get; set; } = 0.005f;

		public Vector3 velocity { get => v; set { v = value; Wake(value); } }
		public Vector3 angularVelocity { get => w; set { w = value; Wake(value); } }
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		// Local centre of mass: the middle of the body's colliders unless set.
		public Vector3 centerOfMass
		{
			get => comSet ? com : Extent(out var c, out _) ? c : Vector3.zero;
			set { com = value; comSet = true; }
		}
		internal Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

		// Diagonal inertia of a solid box spanning the body's colliders (local frame), as Unity gives (1,1,1) without colliders.
		internal Vector3 inertiaTensor
		{
			get
			{
				if (!Extent(out _, out var s)) return Vector3.one;
				float k = mass / 12f;
				var t = new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
				return Vector3.Max(t, Vector3.one * 1e-4f);
			}
		}

		internal void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (force.sqrMagnitude == 0) return;
			if (mode == ForceMode.Force) accel += force / mass; else dv += force / mass;
			sleeping = false; lowTime = 0;
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (torque.sqrMagnitude == 0) return;
			Vector3 x = InverseInertia(torque);
			if (mode == ForceMode.Force) angAccel += x; else angDv += x;
			sleeping = false; lowTime = 0;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		// Pushes away from the explosion (lowered by upwardsModifier), fading to nothing at radius.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 c = worldCenterOfMass, d = c - (explosionPosition - Vector3.up * upwardsModifier);
			float dist = (c - explosionPosition).magnitude;
			float fade = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
			if (fade <= 0) return;
			AddForce((d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up) * (explosionForce * fade), mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) => v + Vector3.Cross(w, worldPoint - worldCenterOfMass);

		public bool IsSleeping() => sleeping;
		public void Sleep() { sleeping = true; v = w = Vector3.zero; lowTime = 0; }
		public void WakeUp() { sleeping = false; lowTime = 0; }

		void Wake(Vector3 value) { if (value.sqrMagnitude > 0) { sleeping = false; lowTime = 0; } }

		Vector3 InverseInertia(Vector3 worldTorque)
		{
			Quaternion r = transform.rotation;
			Vector3 l = Quaternion.Inverse(r) * worldTorque, i = inertiaTensor;
			return r * new Vector3(l.x / i.x, l.y / i.y, l.z / i.z);
		}

		// Centre and size of the body's solid colliders (triggers weigh nothing) in its (unscaled) local frame, kept for the current step.
		bool Extent(out Vector3 centre, out Vector3 size)
		{
			if (extentStep != Physics.steps)
			{
				extentStep = Physics.steps;
				hasExtent = false;
				Vector3 lo = Vector3.zero, hi = Vector3.zero, pos = transform.position;
				Quaternion inv = Quaternion.Inverse(transform.rotation);
				foreach (var col in GetComponentsInChildren<Collider>())
					if (col.enabled && !col.isTrigger && col.attachedRigidbody == this && col.GetShape(out var s)) s.Span(pos, inv, ref hasExtent, ref lo, ref hi);
				extentMid = (lo + hi) * 0.5f; extentSize = hi - lo;
			}
			centre = extentMid; size = extentSize;
			return hasExtent;
		}

		// The velocity that static colliders took away this step (the collision reports the impulse of it).
		internal Vector3 stopped;

		// The move d as far as solid static colliders (no Rigidbody) let the body's solid colliders go: up to the
		// first touch; along a surface it already touches, not into it. The velocity into the surface is lost.
		Vector3 Stop(Vector3 d)
		{
			if (!detectCollisions || d.sqrMagnitude < 1e-12f) return d;
			List<Shape> solid = Solid();
			if (solid.Count == 0) return d;
			foreach (var col in GetComponentsInChildren<Collider>())
			{
				if (!col.enabled || col.isTrigger || col.attachedRigidbody != this || !col.GetShape(out var s)) continue;
				foreach (var ts in solid)
				{
					float len = d.magnitude;
					if (len < 1e-6f) return d;
					if ((s.c - ts.c).magnitude > s.Reach + ts.Reach + len) continue;
					bool before = Shape.Overlap(s, ts);
					if (!before && !Shape.Overlap(s.Moved(d), ts)) continue;
					float at = 0;
					if (!before) Shape.Sweep(s, d / len, len, ts, out at);
					ts.Surface(s.Moved(d / len * at).c, out Vector3 n);
					float into = Vector3.Dot(v, n);
					if (at > 0) d = d / len * at;
					else if (Vector3.Dot(d, n) < 0) d -= n * Vector3.Dot(d, n);
					if (into < 0) { v -= n * into; stopped += n * into; }
				}
			}
			return d;
		}

		// A solid static collider that moved into the body's box (a swinging bar) puts it out across the shallowest of their
		// upright sides, and the body loses its velocity into it.
		void PushOut()
		{
			if (!detectCollisions) return;
			foreach (var col in GetComponentsInChildren<Collider>())
			{
				if (!col.enabled || col.isTrigger || col.attachedRigidbody != this || !col.GetShape(out var s) || !s.box) continue;
				foreach (var ts in Solid())
				{
					if ((s.c - ts.c).magnitude > s.Reach + ts.Reach || !Apart(s, ts, out Vector3 n, out float depth)) continue;
					transform.position += n * depth;
					s = s.Moved(n * depth);
					float into = Vector3.Dot(v, n);
					if (into < 0) { v -= n * into; stopped += n * into; }
				}
			}
		}

		// Resting contact, body on body: a solid collider of this body that has sunk into a solid collider of a body no
		// lighter from above, by less than half its own height, is put back on top of it (still touching), and the body
		// moves with the other (takes its velocity there and its turn about the vertical, as friction holds it). True
		// when it rests on one.
		bool Rest()
		{
			if (!detectCollisions) return false;
			bool rests = false;
			foreach (var col in GetComponentsInChildren<Collider>())
			{
				if (!col.enabled || col.isTrigger || col.attachedRigidbody != this || !col.GetShape(out var s)) continue;
				foreach (var other in Bodies())
				{
					Rigidbody rb = other.attachedRigidbody;
					if (rb == this || rb.mass < mass || !other.GetShape(out var ts) || !Shape.Overlap(s, ts)) continue;
					bool any = false;
					Vector3 lo = Vector3.zero, hi = Vector3.zero;
					s.Span(Vector3.zero, Quaternion.identity, ref any, ref lo, ref hi);
					float up = 0, clear = (hi.y - lo.y) * 0.5f;
					if (Shape.Overlap(s.Moved(Vector3.up * clear), ts)) continue;
					for (int i = 0; i < 24; i++)
					{
						float m = (up + clear) * 0.5f;
						if (Shape.Overlap(s.Moved(Vector3.up * m), ts)) up = m; else clear = m;
					}
					if (mass >= rb.mass * 0.1f && s.box && ts.box && Side(s, ts, out _) < clear) continue;
					transform.position += Vector3.up * up;
					s = s.Moved(Vector3.up * up);
					v = rb.GetPointVelocity(s.c);
					w = new Vector3(0, rb.angularVelocity.y, 0);
					rests = true;
				}
			}
			return rests;
		}

		// The shallowest way for box sa out of box sb across the boxes' upright sides (Side): its flat direction and length.
		// False unless they overlap with neither resting on the other (whose way out is up).
		static bool Apart(Shape sa, Shape sb, out Vector3 n, out float depth)
		{
			n = Vector3.zero;
			depth = float.MaxValue;
			if (!sa.box || !sb.box || !Shape.Overlap(sa, sb)) return false;
			if (!Shape.Overlap(sa.Moved(Vector3.up * sa.h.y), sb) || !Shape.Overlap(sb.Moved(Vector3.up * sb.h.y), sa)) return false;
			depth = Side(sa, sb, out n);
			return n != Vector3.zero;
		}

		// Body against body side-on, after the step (the solver's third rule, for boxes): two dynamic bodies of like weight
		// (neither under a tenth of the other: a car and a car; lighter loads are left to Rest) whose solid boxes overlap,
		// neither resting on the other, are pushed apart across the shallowest of the boxes' upright sides, each by the
		// other's share of the mass, and closing, both take their common speed across it (what each lost or was given,
		// it reports as stopped, as against a static collider).
		internal static void Separate()
		{
			var cols = Physics.Live<Collider>(c => c.enabled && !c.isTrigger && c.attachedRigidbody != null && c.attachedRigidbody.detectCollisions && !c.attachedRigidbody.isKinematic);
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Rigidbody ra = cols[i].attachedRigidbody, rb = cols[j].attachedRigidbody;
					if (ra == rb || ra.mass < rb.mass * 0.1f || rb.mass < ra.mass * 0.1f || Physics.GetIgnoreLayerCollision(cols[i].gameObject.layer, cols[j].gameObject.layer)) continue;
					if (!cols[i].GetShape(out var sa) || !cols[j].GetShape(out var sb) || !sa.box || !sb.box || !Shape.Overlap(sa, sb)) continue;
					float depth = Side(sa, sb, out Vector3 n);
					if (n == Vector3.zero || (rb.mass >= ra.mass && Lift(sa, sb) < depth) || (ra.mass >= rb.mass && Lift(sb, sa) < depth)) continue;
					float share = rb.mass / (ra.mass + rb.mass), va = Vector3.Dot(ra.v, n), vb = Vector3.Dot(rb.v, n);
					ra.transform.position += n * (depth * share);
					rb.transform.position -= n * (depth * (1 - share));
					if (va - vb >= 0) continue;
					float common = va * (1 - share) + vb * share;
					ra.v += n * (common - va); ra.stopped -= n * (common - va);
					rb.v += n * (common - vb); rb.stopped -= n * (common - vb);
					ra.WakeUp(); rb.WakeUp();
				}
		}

		// The shallowest way out of the other box across an upright side of either (its depth; n, away from the other).
		static float Side(Shape sa, Shape sb, out Vector3 n)
		{
			n = Vector3.zero;
			float depth = float.MaxValue;
			foreach (var axis in new[] { sa.ax, sa.az, sb.ax, sb.az })
			{
				Vector3 d = new Vector3(axis.x, 0, axis.z);
				if (d.sqrMagnitude < 1e-6f) continue;
				d = Vector3.Dot(d, sa.c - sb.c) < 0 ? -d.normalized : d.normalized;
				float lo = 0, hi = sa.Reach + sb.Reach;
				for (int k = 0; k < 24; k++)
				{
					float m = (lo + hi) * 0.5f;
					if (Shape.Overlap(sa.Moved(d * m), sb)) lo = m; else hi = m;
				}
				if (hi < depth) { depth = hi; n = d; }
			}
			return depth;
		}

		// How far up the box must go to clear the other, as Rest lifts it (no further than half its upright span).
		static float Lift(Shape s, Shape ts)
		{
			bool any = false;
			Vector3 lo = Vector3.zero, hi = Vector3.zero;
			s.Span(Vector3.zero, Quaternion.identity, ref any, ref lo, ref hi);
			float up = 0, clear = (hi.y - lo.y) * 0.5f;
			if (Shape.Overlap(s.Moved(Vector3.up * clear), ts)) return float.MaxValue;
			for (int i = 0; i < 24; i++)
			{
				float m = (up + clear) * 0.5f;
				if (Shape.Overlap(s.Moved(Vector3.up * m), ts)) up = m; else clear = m;
			}
			return clear;
		}

		// The solid colliders on bodies, once a step.
		static readonly List<Collider> bodyColliders = new List<Collider>();
		static int bodyStep = -1;
		static List<Collider> Bodies()
		{
			if (bodyStep == Physics.steps) return bodyColliders;
			bodyStep = Physics.steps;
			bodyColliders.Clear();
			bodyColliders.AddRange(Physics.Live<Collider>(c => c.enabled && !c.isTrigger && c.attachedRigidbody != null && c.attachedRigidbody.detectCollisions));
			return bodyColliders;
		}

		// The shapes of the solid colliders without a Rigidbody, once a step.
		static readonly List<Shape> solidShapes = new List<Shape>();
		static int solidStep = -1;
		static List<Shape> Solid()
		{
			if (solidStep == Physics.steps) return solidShapes;
			solidStep = Physics.steps;
			solidShapes.Clear();
			foreach (var c in Physics.Live<Collider>(c => c.enabled && !c.isTrigger && c.attachedRigidbody == null))
				if (c.GetShape(out var s)) solidShapes.Add(s);
			return solidShapes;
		}

		// One fixed step: forces, gravity, drag, then velocity into the transform.
		internal void Integrate(float dt)
		{
			stopped = Vector3.zero;
			if (sleeping && !isKinematic && Rest()) WakeUp();
			if (isKinematic || sleeping) { accel = dv = angAccel = angDv = Vector3.zero; return; }
			v += accel * dt + dv;
			if (useGravity) v += Physics.gravity * dt;
			w += angAccel * dt + angDv;
			accel = dv = angAccel = angDv = Vector3.zero;
			v *= Math.Max(0f, 1f - drag * dt);
			w *= Math.Max(0f, 1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;

			Transform t = transform;
			PushOut();
			Vector3 lc = centerOfMass;
			Quaternion rot = t.rotation;
			Vector3 c = t.position + rot * lc + Stop(v * dt);
			float ang = w.magnitude * dt;
			if (ang > 0) rot = (Quaternion.AngleAxis(ang * Mathf.Rad2Deg, w.normalized) * rot).normalized;
			t.rotation = rot;
			t.position = c - rot * lc;

			if (!Rest() && 0.5f * (v.sqrMagnitude + w.sqrMagnitude) < sleepThreshold) { lowTime += dt; if (lowTime >= 0.4f) Sleep(); }
			else lowTime = 0;
		}
	}
}
