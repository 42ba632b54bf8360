// Stand-in for UnityEngine.Bounds: an axis-aligned box given by its center and extents (half its size).
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Bounds {
		Vector3 m_center;
		Vector3 m_extents;

		public Bounds(Vector3 center, Vector3 size) {
			m_center = center;
			m_extents = size * 0.5f;
		}

		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
		public Vector3 size { get { return m_extents * 2f; } set { m_extents = value * 0.5f; } }

		public Vector3 min {
			get { return m_center - m_extents; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max {
			get { return m_center + m_extents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max) {
			m_extents = (max - min) * 0.5f;
			m_center = min + m_extents;
		}

		public void Encapsulate(Vector3 point) {
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds) {
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		public void Expand(float amount) {
			amount *= 0.5f;
			m_extents += new Vector3(amount, amount, amount);
		}

		public void Expand(Vector3 amount) {
			m_extents += amount * 0.5f;
		}

		public bool Contains(Vector3 point) {
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds bounds) {
			Vector3 lo = min, hi = max, olo = bounds.min, ohi = bounds.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}

		// The point of the box nearest to point (point itself when inside).
		public Vector3 ClosestPoint(Vector3 point) {
			return Vector3.Max(min, Vector3.Min(max, point));
		}

		// Squared distance from point to the box, 0 inside.
		public float SqrDistance(Vector3 point) {
			return (ClosestPoint(point) - point).sqrMagnitude;
		}

		public bool IntersectRay(Ray ray) {
			float distance;
			return IntersectRay(ray, out distance);
		}

		// Slab test; distance is where the ray enters the box (0 when it starts inside, negative never).
		public bool IntersectRay(Ray ray, out float distance) {
			Vector3 lo = min;
			Vector3 hi = max;
			float t_near = 0f;
			float t_far = float.PositiveInfinity;
			distance = 0f;
			for (int i = 0; i < 3; i++) {
				float o = ray.origin[i];
				float d = ray.direction[i];
				if (MathF.Abs(d) < 1e-12f) {
					if (o < lo[i] || o > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o) / d;
				float t2 = (hi[i] - o) / d;
				if (t1 > t2) {
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
				}
				if (t1 > t_near) t_near = t1;
				if (t2 < t_far) t_far = t2;
				if (t_near > t_far) return false;
			}
			distance = t_near;
			return true;
		}

		public static bool operator ==(Bounds a, Bounds b) {
			return a.m_center == b.m_center && a.m_extents == b.m_extents;
		}

		public static bool operator !=(Bounds a, Bounds b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			if (!(other is Bounds)) return false;
			Bounds b = (Bounds)other;
			return m_center.Equals(b.m_center) && m_extents.Equals(b.m_extents);
		}

		public override int GetHashCode() {
			return m_center.GetHashCode() ^ (m_extents.GetHashCode() << 2);
		}

		public override string ToString() {
			return string.Format(CultureInfo.CurrentCulture, "Center: {0}, Extents: {1}", m_center, m_extents);
		}
	}
}
