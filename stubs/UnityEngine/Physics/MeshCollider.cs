// Stand-in for UnityEngine.MeshCollider: the box of its mesh's bounds; without a mesh it meets nothing.
namespace UnityEngine {
	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		public bool convex;

		// Like Unity, a mesh collider added beside a MeshFilter takes its mesh.
		void Awake () {
			if (sharedMesh != null) return;
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter != null) sharedMesh = filter.sharedMesh;
		}

		internal override bool HasShape { get { return sharedMesh != null; } }
		public override Bounds bounds {
			get { return sharedMesh == null ? base.bounds : Shapes.BoxBounds(transform, sharedMesh.bounds.center, sharedMesh.bounds.size); }
		}
		internal override bool Cast (Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.zero;
			return sharedMesh != null && Shapes.CastBox(transform, sharedMesh.bounds.center, sharedMesh.bounds.size, ray, maxDistance, out distance, out normal);
		}
		internal override Vector3 ClosestPoint (Vector3 p) {
			return sharedMesh == null ? base.ClosestPoint(p) : Shapes.BoxClosestPoint(transform, sharedMesh.bounds.center, sharedMesh.bounds.size, p);
		}
	}
}
