// Stand-in for UnityEngine.Plane: the points p with Dot(normal, p) + distance == 0.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Plane {
		Vector3 m_normal;
		float m_distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) {
			m_normal = inNormal.normalized;
			m_distance = -Vector3.Dot(m_normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d) {
			m_normal = inNormal.normalized;
			m_distance = d;
		}

		public Plane(Vector3 a, Vector3 b, Vector3 c) {
			m_normal = Vector3.Cross(b - a, c - a).normalized;
			m_distance = -Vector3.Dot(m_normal, a);
		}

		public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
		public float distance { get { return m_distance; } set { m_distance = value; } }

		// True when the ray meets the plane ahead of its origin; enter is the distance along the ray
		// (negative when the plane is behind, 0 when the ray runs parallel).
		public bool Raycast(Ray ray, out float enter) {
			float along = Vector3.Dot(ray.direction, m_normal);
			float to_plane = -Vector3.Dot(ray.origin, m_normal) - m_distance;
			if (Mathf.Approximately(along, 0f)) {
				enter = 0f;
				return false;
			}
			enter = to_plane / along;
			return enter > 0f;
		}

		/// <summary>
		/// Numbers follow the current culture here, unlike Unity, which formats invariantly.
		/// </summary>
		public override string ToString() {
			return string.Format(CultureInfo.CurrentCulture, "(normal:{0}, distance:{1:F1})", m_normal, m_distance);
		}
	}
}
