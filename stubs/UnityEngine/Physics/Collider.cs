// Stand-in for UnityEngine.Collider and the primitive colliders (box, sphere, capsule): shapes that rays and bodies meet.
namespace UnityEngine {
	public class Collider : Component {
		/// <summary>
		/// Bounds here ignore enabled, while Unity gives an empty box for a disabled collider or an
		/// inactive object.
		/// </summary>
		public bool enabled = true;
		public bool isTrigger;

		// The Rigidbody on this object or its nearest parent that has one.
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		// World axis-aligned box around the shape.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// ---- what Physics asks of every shape (world space) ----
		internal virtual bool HasShape { get { return true; } }
		// Where a ray starting outside the shape enters it, within maxDistance.
		internal virtual bool Cast (Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			return false;
		}
		// The point of the shape nearest p (p itself when inside).
		internal virtual Vector3 ClosestPoint (Vector3 p) { return bounds.ClosestPoint(p); }

		// Scale helpers for shapes given in local units.
		internal Vector3 AbsScale () {
			Vector3 s = transform.lossyScale;
			return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return Shapes.BoxBounds(transform, center, size); } }
		internal override bool Cast (Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			return Shapes.CastBox(transform, center, size, ray, maxDistance, out distance, out normal);
		}
		internal override Vector3 ClosestPoint (Vector3 p) { return Shapes.BoxClosestPoint(transform, center, size, p); }
	}

	public class SphereCollider : Collider {
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal float WorldRadius {
			get { Vector3 s = AbsScale(); return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); }
		}
		public override Bounds bounds { get { return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius)); } }
		internal override bool Cast (Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			return Shapes.CastSphere(WorldCenter, WorldRadius, ray, maxDistance, out distance, out normal);
		}
		internal override Vector3 ClosestPoint (Vector3 p) {
			Vector3 c = WorldCenter, d = p - c;
			float r = WorldRadius;
			return d.magnitude <= r ? p : c + d.normalized * r;
		}
	}

	// The capsule shape that CapsuleCollider and CharacterController share (not Unity's: nothing outside derives from it).
	public abstract class CapsuleShape : Collider {
		internal CapsuleShape () {}
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		internal abstract int axis { get; }

		// The capsule as a world segment p0..p1 with a world radius.
		internal void Segment (out Vector3 p0, out Vector3 p1, out float r) {
			Shapes.CapsuleSegment(this, center, radius, height, axis, out p0, out p1, out r);
		}
		public override Bounds bounds { get { Vector3 a, b; float r; Segment(out a, out b, out r); return Shapes.SegmentBounds(a, b, r); } }
		internal override bool Cast (Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			Vector3 a, b; float r; Segment(out a, out b, out r);
			return Shapes.CastCapsule(a, b, r, ray, maxDistance, out distance, out normal);
		}
		internal override Vector3 ClosestPoint (Vector3 p) {
			Vector3 a, b; float r; Segment(out a, out b, out r);
			return Shapes.SegmentClosestPoint(a, b, r, p);
		}
	}

	public class CapsuleCollider : CapsuleShape {
		// 0 = x, 1 = y, 2 = z.
		public int direction = 1;
		internal override int axis { get { return direction; } }
	}
}
