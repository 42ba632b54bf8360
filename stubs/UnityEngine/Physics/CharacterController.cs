// Stand-in for UnityEngine.CharacterController: an upright capsule collider (the game only refers to the type).
namespace UnityEngine {
	public class CharacterController : Collider {
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;

		void Segment (out Vector3 p0, out Vector3 p1, out float r) {
			Shapes.CapsuleSegment(this, center, radius, height, 1, out p0, out p1, out r);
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
}
