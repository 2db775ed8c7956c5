// Stand-in for the physics engine's geometry: world boxes and capsules, overlap, ray and sweep tests.
using System;

namespace UnityEngine
{
	// A collider's shape in world space: an oriented box, or a capsule (segment a-b, radius r; a == b is a sphere).
	internal struct Shape
	{
		public bool box;
		public Vector3 c, h;
		public Vector3 ax, ay, az;
		public Vector3 a, b;
		public float r;

		public static Shape Box(Vector3 c, Quaternion rot, Vector3 half)
		{
			return new Shape { box = true, c = c, h = Abs(half), ax = rot * Vector3.right, ay = rot * Vector3.up, az = rot * Vector3.forward };
		}
		public static Shape Capsule(Vector3 a, Vector3 b, float r)
		{
			return new Shape { c = (a + b) * 0.5f, a = a, b = b, r = Math.Abs(r) };
		}

		internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;

		// Bounding sphere radius around c.
		public float Reach => box ? h.magnitude : (b - a).magnitude * 0.5f + r;

		// Grows lo..hi to hold the shape, seen in the frame (pos, inv rotation).
		public void Span(Vector3 pos, Quaternion inv, ref bool any, ref Vector3 lo, ref Vector3 hi)
		{
			Vector3 ext = box ? Vector3.zero : Vector3.one * r;
			for (int i = 0; i < (box ? 8 : 2); i++)
			{
				Vector3 p = box ? c + ax * ((i & 1) == 0 ? -h.x : h.x) + ay * ((i & 2) == 0 ? -h.y : h.y) + az * ((i & 4) == 0 ? -h.z : h.z) : i == 0 ? a : b;
				Vector3 l = inv * (p - pos);
				lo = any ? Vector3.Min(lo, l - ext) : l - ext;
				hi = any ? Vector3.Max(hi, l + ext) : l + ext;
				any = true;
			}
		}

		public Shape Moved(Vector3 d) { var s = this; s.c += d; s.a += d; s.b += d; return s; }
		public Shape Grown(float e) { var s = this; if (box) s.h += Vector3.one * e; else s.r += e; return s; }

		// Closest point of the solid shape to p (p itself when inside).
		public Vector3 Closest(Vector3 p)
		{
			if (!box)
			{
				Vector3 q = OnSegment(a, b, p), d = p - q;
				float m = d.magnitude;
				return m <= r ? p : q + d * (r / m);
			}
			Vector3 l = p - c, res = c;
			for (int i = 0; i < 3; i++) res += Axis(i) * Mathf.Clamp(Vector3.Dot(l, Axis(i)), -h[i], h[i]);
			return res;
		}

		public float Distance(Vector3 p) => (p - Closest(p)).magnitude;

		// Nearest point on the surface and the outward normal there, also from inside.
		public Vector3 Surface(Vector3 p, out Vector3 n)
		{
			if (!box)
			{
				Vector3 q = OnSegment(a, b, p), d = p - q;
				n = d.sqrMagnitude > 1e-12f ? d.normalized : Perpendicular(b - a);
				return q + n * r;
			}
			Vector3 l = p - c;
			float best = float.MaxValue;
			int bi = 1;
			bool inside = true;
			for (int i = 0; i < 3; i++)
			{
				float x = Vector3.Dot(l, Axis(i)), gap = h[i] - Math.Abs(x);
				if (gap < 0) inside = false;
				if (gap < best) { best = gap; bi = i; }
			}
			if (!inside)
			{
				Vector3 q = Closest(p);
				n = (p - q).normalized;
				return q;
			}
			float s = Vector3.Dot(l, Axis(bi)) >= 0 ? 1f : -1f;
			n = Axis(bi) * s;
			return p + n * best;
		}

		static Vector3 Perpendicular(Vector3 v)
		{
			Vector3 p = Vector3.Cross(v, Vector3.right);
			if (p.sqrMagnitude < 1e-8f) p = Vector3.Cross(v, Vector3.forward);
			return p.sqrMagnitude < 1e-8f ? Vector3.up : p.normalized;
		}

		internal static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len = ab.sqrMagnitude;
			if (len < 1e-12f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
		}

		// Least of a convex function along segment a-b (ternary search).
		static float MinAlong(Vector3 a, Vector3 b, Func<Vector3, float> f)
		{
			float lo = 0, hi = 1;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
				if (f(Vector3.LerpUnclamped(a, b, m1)) < f(Vector3.LerpUnclamped(a, b, m2))) hi = m2; else lo = m1;
			}
			return f(Vector3.LerpUnclamped(a, b, (lo + hi) * 0.5f));
		}

		public static bool Overlap(Shape s, Shape t)
		{
			float reach = s.Reach + t.Reach;
			if ((s.c - t.c).sqrMagnitude > reach * reach) return false;
			if (s.box && t.box) return BoxBox(s, t);
			if (!s.box && !t.box)
			{
				Shape u = t;
				// Capsule distances come from a 40-step ternary search along one segment, not from
				// a closed-form segment–segment or segment–box distance. Distance to a convex
				// solid is convex along a segment, so the search converges, keeping (2/3)^40 ≈
				// 1e-7 of the segment's length.
				return MinAlong(s.a, s.b, p => (p - OnSegment(u.a, u.b, p)).magnitude) <= s.r + t.r;
			}
			Shape bx = s.box ? s : t, cp = s.box ? t : s;
			return MinAlong(cp.a, cp.b, p => bx.Distance(p)) <= cp.r;
		}

		// Separating axis test of two oriented boxes.
		static bool BoxBox(Shape A, Shape B)
		{
			Vector3 d = B.c - A.c;
			for (int i = 0; i < 3; i++)
			{
				if (Apart(A, B, d, A.Axis(i)) || Apart(A, B, d, B.Axis(i))) return false;
				for (int j = 0; j < 3; j++) if (Apart(A, B, d, Vector3.Cross(A.Axis(i), B.Axis(j)))) return false;
			}
			return true;
		}

		static bool Apart(Shape A, Shape B, Vector3 d, Vector3 L)
		{
			if (L.sqrMagnitude < 1e-10f) return false;
			float ra = 0, rb = 0;
			for (int i = 0; i < 3; i++)
			{
				ra += Math.Abs(Vector3.Dot(A.Axis(i), L)) * A.h[i];
				rb += Math.Abs(Vector3.Dot(B.Axis(i), L)) * B.h[i];
			}
			return Math.Abs(Vector3.Dot(d, L)) > ra + rb;
		}

		// Ray (unit dir) against the shape from outside; false when it misses or starts inside.
		public bool Ray(Vector3 o, Vector3 dir, float max, out float t, out Vector3 n)
		{
			t = 0; n = Vector3.zero;
			Vector3 oc = c - o;
			float reach = Reach, along = Math.Min(Math.Max(Vector3.Dot(oc, dir), 0f), max);
			if ((oc - dir * along).sqrMagnitude > reach * reach || Distance(o) <= 0f) return false;
			if (box)
			{
				float tmin = float.MinValue, tmax = float.MaxValue;
				Vector3 l = o - c;
				for (int i = 0; i < 3; i++)
				{
					Vector3 A = Axis(i);
					float p = Vector3.Dot(l, A), dd = Vector3.Dot(dir, A);
					if (Math.Abs(dd) < 1e-9f) { if (Math.Abs(p) > h[i]) return false; continue; }
					float t1 = (-h[i] - p) / dd, t2 = (h[i] - p) / dd;
					if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
					if (t1 > tmin) { tmin = t1; n = dd > 0 ? -A : A; }
					if (t2 < tmax) tmax = t2;
					if (tmin > tmax) return false;
				}
				if (tmin < 0 || tmin > max) return false;
				t = tmin;
				return true;
			}
			float best = float.MaxValue;
			Sphere(o, dir, a, ref best);
			Sphere(o, dir, b, ref best);
			Vector3 ba = b - a, oa = o - a;
			float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa);
			float k2 = baba - bard * bard;
			if (k2 > 1e-9f)
			{
				float k1 = baba * Vector3.Dot(oa, dir) - baoa * bard;
				float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
				float disc = k1 * k1 - k2 * k0;
				if (disc >= 0)
				{
					float tc = (-k1 - (float)Math.Sqrt(disc)) / k2, y = baoa + tc * bard;
					if (tc >= 0 && y > 0 && y < baba && tc < best) best = tc;
				}
			}
			if (best > max) return false;
			t = best;
			Vector3 hit = o + dir * t;
			n = (hit - OnSegment(a, b, hit)).normalized;
			return true;
		}

		void Sphere(Vector3 o, Vector3 dir, Vector3 centre, ref float best)
		{
			Vector3 oc = o - centre;
			float bb = Vector3.Dot(oc, dir), cc = oc.sqrMagnitude - r * r, disc = bb * bb - cc;
			if (disc < 0) return;
			float t = -bb - (float)Math.Sqrt(disc);
			if (t >= 0 && t < best) best = t;
		}

		// Moves `cast` along dir up to max; the first distance where it touches `target` (0 when it starts touching).
		public static bool Sweep(Shape cast, Vector3 dir, float max, Shape target, out float t)
		{
			t = 0;
			if (Overlap(cast, target)) return true;
			float R = cast.Reach + target.Reach;
			Vector3 oc = cast.c - target.c;
			float bb = Vector3.Dot(oc, dir), disc = bb * bb - (oc.sqrMagnitude - R * R);
			if (disc < 0) return false;
			float sq = (float)Math.Sqrt(disc), t0 = Math.Max(0f, -bb - sq), t1 = Math.Min(max, -bb + sq);
			if (t0 > t1) return false;
			// The contact distance is found numerically, unlike Unity's physics, which computes
			// sweeps in closed form. The loop tests 33 evenly spaced offsets between where the two
			// bounding spheres start and stop meeting, then halves the gap 24 times between the
			// last clear offset and the first touching one. Example: with t0 = 0 and t1 = 3.2, the
			// samples are 0.1 apart, and t is within 0.1/2^24 of the first touching offset.
			const int steps = 32;
			float prev = t0;
			for (int i = 0; i <= steps; i++)
			{
				float x = t0 + (t1 - t0) * i / steps;
				if (!Overlap(cast.Moved(dir * x), target)) { prev = x; continue; }
				float lo = prev, hi = x;
				for (int k = 0; k < 24; k++)
				{
					float m = (lo + hi) * 0.5f;
					if (Overlap(cast.Moved(dir * m), target)) hi = m; else lo = m;
				}
				t = hi;
				return true;
			}
			return false;
		}
	}
}
