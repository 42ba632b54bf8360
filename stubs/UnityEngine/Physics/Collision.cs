// Stand-in for UnityEngine.Collision, ContactPoint and RaycastHit: what contacts and ray queries report.
namespace UnityEngine {
	public struct ContactPoint {
		internal Vector3 m_point, m_normal;
		internal Collider m_this, m_other;
		public Vector3 point { get { return m_point; } }
		// Points away from the other collider, toward thisCollider.
		public Vector3 normal { get { return m_normal; } }
		/// <summary>
		/// Unity's ContactPoint also has otherCollider; this stub stores m_other but has no getter
		/// for it.
		/// </summary>
		public Collider thisCollider { get { return m_this; } }
	}

	// One side's view of a contact: the other collider and its body (gameObject and transform are the body's when it has one).
	public class Collision {
		internal Collider m_collider;
		internal ContactPoint[] m_contacts = new ContactPoint[0];
		internal Vector3 m_relative_velocity;

		public Collider collider { get { return m_collider; } }
		public Rigidbody rigidbody { get { return m_collider != null ? m_collider.attachedRigidbody : null; } }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : m_collider != null ? m_collider.transform : null; } }
		public GameObject gameObject { get { return transform != null ? transform.gameObject : null; } }
		public ContactPoint[] contacts { get { return m_contacts; } }
		// The other body's velocity minus this one's, when the contact was found.
		public Vector3 relativeVelocity { get { return m_relative_velocity; } }
	}

	public struct RaycastHit {
		internal Vector3 m_point, m_normal;
		internal float m_distance;
		internal Collider m_collider;

		public Vector3 point { get { return m_point; } set { m_point = value; } }
		public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
		public float distance { get { return m_distance; } set { m_distance = value; } }
		public Collider collider { get { return m_collider; } }
		public Rigidbody rigidbody { get { return m_collider != null ? m_collider.attachedRigidbody : null; } }
		public Transform transform {
			get {
				if (m_collider == null) return null;
				Rigidbody rb = m_collider.attachedRigidbody;
				return rb != null ? rb.transform : m_collider.transform;
			}
		}
	}
}
