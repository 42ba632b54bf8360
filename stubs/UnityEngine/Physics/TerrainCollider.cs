// Stand-in for UnityEngine.TerrainCollider: the ground as the height of its terrain data (its own, or the Terrain's beside it); a flat plane at the object's height without data.
namespace UnityEngine {
	public class TerrainCollider : Collider {
		public TerrainData terrainData;
		const float far = 100000f;

		TerrainData Data {
			get {
				if (terrainData != null) return terrainData;
				Terrain terrain = GetComponent<Terrain>();
				return terrain != null ? terrain.terrainData : null;
			}
		}
		// The world height of the ground under p; false off the terrain's edges.
		internal bool HeightAt (Vector3 p, out float height) {
			Vector3 origin = transform.position;
			height = origin.y;
			TerrainData data = Data;
			if (data == null) return true;
			Vector3 local = p - origin, size = data.size;
			if (local.x < 0f || local.z < 0f || local.x > size.x || local.z > size.z) return false;
			height += data.GetInterpolatedHeight(size.x > 0f ? local.x / size.x : 0f, size.z > 0f ? local.z / size.z : 0f);
			return true;
		}

		public override Bounds bounds {
			get {
				Vector3 p = transform.position;
				TerrainData data = Data;
				if (data == null) return new Bounds(p, new Vector3(2f * far, 0f, 2f * far));
				return new Bounds(p + data.size * 0.5f, data.size);
			}
		}
		internal override Vector3 ClosestPoint (Vector3 p) {
			float h;
			if (!HeightAt(p, out h)) return bounds.ClosestPoint(p);
			return p.y <= h ? p : new Vector3(p.x, h, p.z);
		}
		// A plane is met where the ray crosses it; a heightmap by walking the ray across its box and narrowing the crossing down.
		internal override bool Cast (Ray ray, float maxDistance, out float distance, out Vector3 normal) {
			distance = 0f; normal = Vector3.up;
			float h;
			bool on = HeightAt(ray.origin, out h);
			if (on && ray.origin.y <= h) return false;
			if (Data == null) {
				if (ray.direction.y >= 0f) return false;
				distance = (ray.origin.y - h) / -ray.direction.y;
				return distance <= maxDistance;
			}
			Bounds box = bounds;
			box.Expand(0.01f);
			float enter, leave;
			if (!box.IntersectRay(ray, out enter)) return false;
			Ray back = new Ray(ray.GetPoint(enter) + ray.direction * (box.size.magnitude + 1f), -ray.direction);
			if (!box.IntersectRay(back, out leave)) return false;
			leave = enter + box.size.magnitude + 1f - leave;
			leave = Mathf.Min(leave, maxDistance);
			// The ray is sampled at least every 0.05 along its length, so a ridge narrower than
			// one step can be missed, while Unity's heightfield hit is exact.
			float step = Mathf.Max(0.05f, (leave - enter) / 4000f), prev = enter;
			for (float t = enter; t <= leave + step * 0.5f; t += step) {
				float at = Mathf.Min(t, leave);
				Vector3 p = ray.GetPoint(at);
				if (HeightAt(p, out h) && p.y <= h) {
					float lo = prev, hi = at;
					for (int i = 0; i < 24; i++) {
						float mid = (lo + hi) * 0.5f;
						Vector3 m = ray.GetPoint(mid);
						if (HeightAt(m, out h) && m.y <= h) hi = mid; else lo = mid;
					}
					distance = hi;
					normal = Normal(ray.GetPoint(hi));
					return true;
				}
				prev = at;
			}
			return false;
		}
		Vector3 Normal (Vector3 p) {
			float h0, hx, hz;
			if (!HeightAt(p, out h0) || !HeightAt(p + Vector3.right * 0.1f, out hx) || !HeightAt(p + Vector3.forward * 0.1f, out hz)) return Vector3.up;
			return new Vector3(h0 - hx, 0.1f, h0 - hz).normalized;
		}
	}
}
