// Stand-in for the geometry behind Unity's physics queries: ray, closest-point and bounds tests of the collider shapes.
using System.Collections.Generic;

namespace UnityEngine {
	internal static class Shapes {
		// ---- oriented box given in a transform's local space ----
		internal static Bounds BoxBounds (Transform t, Vector3 center, Vector3 size) {
			Vector3 h = size * 0.5f;
			Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
			return b;
		}
		internal static bool CastBox (Transform t, Vector3 center, Vector3 size, Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 h = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)) * 0.5f;
			Vector3 lo = center - h, hi = center + h;
			const float skin = 1e-4f;   // a ray starting on the surface (a previous hit point) hits it at distance 0
			if (o.x > lo.x + skin && o.x < hi.x - skin && o.y > lo.y + skin && o.y < hi.y - skin && o.z > lo.z + skin && o.z < hi.z - skin) return false;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++) {
				if (Mathf.Abs(d[i]) < 1e-9f) {
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > near) { near = t1; axis = i; }
				if (t2 < far) far = t2;
				if (near > far) return false;
			}
			if (axis < 0 || far < 0f || near < -skin || near > maxDistance) return false;
			if (near < 0f) near = 0f;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			Vector3 s = t.lossyScale;
			for (int i = 0; i < 3; i++) if (s[i] != 0f) n[i] /= s[i];
			distance = near;
			normal = (t.rotation * n).normalized;
			return true;
		}
		internal static Vector3 BoxClosestPoint (Transform t, Vector3 center, Vector3 size, Vector3 p) {
			Vector3 h = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)) * 0.5f;
			Vector3 l = t.InverseTransformPoint(p);
			Vector3 c = Vector3.Max(center - h, Vector3.Min(center + h, l));
			return c == l ? p : t.TransformPoint(c);
		}

		// ---- sphere ----
		internal static bool CastSphere (Vector3 c, float r, Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			Vector3 m = ray.origin - c;
			float b = Vector3.Dot(m, ray.direction);
			float cc = Vector3.Dot(m, m) - r * r;
			if (cc <= 0f || b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			float t = -b - Mathf.Sqrt(disc);
			if (t < 0f || t > maxDistance) return false;
			distance = t;
			normal = (ray.GetPoint(t) - c).normalized;
			return true;
		}

		// ---- capsule: a segment a..b grown by r ----
		internal static void CapsuleSegment (Collider c, Vector3 center, float radius, float height, int direction, out Vector3 p0, out Vector3 p1, out float r) {
			Vector3 s = c.AbsScale();
			int dir = direction < 0 || direction > 2 ? 1 : direction;
			float radial = Mathf.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
			r = radius * radial;
			float half = Mathf.Max(0f, height * s[dir] * 0.5f - r);
			Vector3 unit = Vector3.zero;
			unit[dir] = 1f;
			Vector3 a = (c.transform.rotation * unit).normalized;
			Vector3 wc = c.transform.TransformPoint(center);
			p0 = wc - a * half;
			p1 = wc + a * half;
		}
		internal static Bounds SegmentBounds (Vector3 a, Vector3 b, float r) {
			Bounds bounds = new Bounds();
			bounds.SetMinMax(Vector3.Min(a, b) - Vector3.one * r, Vector3.Max(a, b) + Vector3.one * r);
			return bounds;
		}
		internal static Vector3 SegmentPoint (Vector3 a, Vector3 b, Vector3 p) {
			Vector3 ab = b - a;
			float len2 = ab.sqrMagnitude;
			if (len2 < 1e-12f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
		}
		internal static Vector3 SegmentClosestPoint (Vector3 a, Vector3 b, float r, Vector3 p) {
			Vector3 q = SegmentPoint(a, b, p), d = p - q;
			return d.magnitude <= r ? p : q + d.normalized * r;
		}
		internal static bool CastCapsule (Vector3 a, Vector3 b, float r, Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			if ((ray.origin - SegmentPoint(a, b, ray.origin)).magnitude <= r) return false;
			float best = float.PositiveInfinity, t;
			Vector3 n;
			if (CastSphere(a, r, ray, maxDistance, out t, out n) && t < best) best = t;
			if (CastSphere(b, r, ray, maxDistance, out t, out n) && t < best) best = t;
			Vector3 ab = b - a;
			float len = ab.magnitude;
			if (len > 1e-6f) {
				Vector3 axis = ab / len;
				Vector3 m = ray.origin - a, d = ray.direction;
				Vector3 mp = m - axis * Vector3.Dot(m, axis), dp = d - axis * Vector3.Dot(d, axis);
				float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - r * r;
				float disc = qb * qb - 4f * qa * qc;
				if (qa > 1e-12f && disc >= 0f) {
					t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
					float along = Vector3.Dot(m + d * t, axis);
					if (t >= 0f && t <= maxDistance && along >= 0f && along <= len && t < best) best = t;
				}
			}
			if (float.IsPositiveInfinity(best)) return false;
			distance = best;
			Vector3 hit = ray.GetPoint(best);
			normal = (hit - SegmentPoint(a, b, hit)).normalized;
			return true;
		}

		// ---- the solid colliders a body carries ----
		internal static Collider[] BodyColliders (Rigidbody rb) {
			List<Collider> found = new List<Collider>();
			foreach (Collider c in rb.GetComponentsInChildren<Collider>())
				if (c.enabled && !c.isTrigger && c.HasShape && c.attachedRigidbody == rb) found.Add(c);
			return found.ToArray();
		}
	}
}
