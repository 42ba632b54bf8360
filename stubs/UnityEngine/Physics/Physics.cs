// Stand-in for UnityEngine.Physics: gravity, ray and overlap queries, and the fixed step that moves bodies and reports contacts.
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Every query and every step gathers the scene's colliders afresh. Step moves the rigidbodies
	/// of active objects, then Contacts tests each pair that has at least one dynamic body, pushes
	/// overlapping bodies apart, and sends OnCollisionEnter or OnCollisionStay by comparing the
	/// pairs with those touching in the previous step. It sends OnCollisionExit for pairs that no
	/// longer touch. Unlike PhysX in Unity, contacts come only from sphere centres and radii,
	/// closest points, terrain heights and axis-aligned bounds.
	/// </summary>
	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		/// <summary>
		/// The step never reads this value, whereas in Unity it sets how many solver iterations the
		/// physics engine runs.
		/// </summary>
		public static int solverIterationCount = 6;

		static Physics () { Engine.Resetting += ResetState; }
		static void ResetState () {
			gravity = new Vector3(0f, -9.81f, 0f);
			solverIterationCount = 6;
			ignored.Clear();
			System.Array.Clear(ignored_layers, 0, 32);
			touching.Clear();
		}

		// ---- rays ----
		public static bool Raycast (Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit hit;
			return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
		}
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
		}
		public static bool Raycast (Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit hit;
			return Raycast(ray, out hit, distance, layerMask);
		}
		public static bool Raycast (Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit h in Cast(ray, distance, layerMask))
				if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
			return found;
		}
		public static RaycastHit[] RaycastAll (Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			List<RaycastHit> hits = Cast(ray, distance, layerMask);
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll (Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return RaycastAll(new Ray(origin, direction), distance, layerMask);
		}
		public static bool Linecast (Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) {
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask);
		}
		public static bool Linecast (Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) {
			Vector3 d = end - start;
			if (d.sqrMagnitude == 0f) { hitInfo = new RaycastHit(); return false; }
			return Raycast(new Ray(start, d), out hitInfo, d.magnitude, layerMask);
		}
		// The nearest solid collider not of the given body (for wheels).
		internal static bool RaycastFrom (Ray ray, float distance, Rigidbody own, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit h in Cast(ray, distance, DefaultRaycastLayers)) {
				if (h.collider.isTrigger || (own != null && h.rigidbody == own)) continue;
				if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
			}
			return found;
		}
		// Every collider the ray enters from outside (one hit each); triggers too.
		static List<RaycastHit> Cast (Ray ray, float distance, int layerMask) {
			List<RaycastHit> hits = new List<RaycastHit>();
			if (ray.direction.sqrMagnitude < 0.5f || distance < 0f) return hits;
			foreach (Collider c in Colliders(layerMask)) {
				float t; Vector3 n;
				if (!c.Cast(ray, distance, out t, out n)) continue;
				hits.Add(new RaycastHit { m_point = ray.GetPoint(t), m_normal = n, m_distance = t, m_collider = c });
			}
			return hits;
		}

		// ---- overlaps ----
		public static bool CheckSphere (Vector3 position, float radius, int layerMask = DefaultRaycastLayers) {
			foreach (Collider c in Colliders(layerMask))
				if ((c.ClosestPoint(position) - position).magnitude <= radius) return true;
			return false;
		}
		// Like Unity 4, tests the colliders' bounding boxes.
		public static Collider[] OverlapSphere (Vector3 position, float radius, int layerMask = AllLayers) {
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Colliders(layerMask))
				if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
			return found.ToArray();
		}

		// Enabled colliders with a shape on live objects whose layer is in the mask.
		static List<Collider> Colliders (int layerMask) {
			List<Collider> found = new List<Collider>();
			foreach (GameObject go in Engine.SceneObjects()) {
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component c in go.components) {
					Collider col = c as Collider;
					if (col != null && col.enabled && col.HasShape) found.Add(col);
				}
			}
			return found;
		}

		// ---- pairs that never touch ----
		static readonly HashSet<long> ignored = new HashSet<long>();
		static long PairKey (Object a, Object b) {
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}
		public static void IgnoreCollision (Collider collider1, Collider collider2, bool ignore = true) {
			if (collider1 == null || collider2 == null) return;
			if (ignore) ignored.Add(PairKey(collider1, collider2)); else ignored.Remove(PairKey(collider1, collider2));
		}
		// The layer collision matrix (the project's physics settings): bit b of ignored_layers[a] set when a and b never touch.
		static readonly int[] ignored_layers = new int[32];
		public static void IgnoreLayerCollision (int layer1, int layer2, bool ignoreLayerCollision = true) {
			if (ignoreLayerCollision) { ignored_layers[layer1] |= 1 << layer2; ignored_layers[layer2] |= 1 << layer1; }
			else { ignored_layers[layer1] &= ~(1 << layer2); ignored_layers[layer2] &= ~(1 << layer1); }
		}

		// ---- the fixed step ----
		const float skin = 0.005f;
		internal static void Step (float dt) {
			List<Rigidbody> bodies = new List<Rigidbody>();
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in Engine.SceneObjects()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (c.destroyed) continue;
					if (c is Rigidbody) bodies.Add((Rigidbody)c);
					if (c is WheelCollider) ((WheelCollider)c).Record();
					Collider col = c as Collider;
					// Triggers are left out of the contact pass, so no OnTriggerEnter,
					// OnTriggerStay or OnTriggerExit is ever sent, unlike Unity.
					if (col != null && col.enabled && !col.isTrigger && col.HasShape) colliders.Add(col);
				}
			}
			foreach (Rigidbody rb in bodies) rb.Integrate(dt);
			Contacts(colliders);
		}

		// Contacts between two actors (a body, or a collider without one), gathered over their colliders.
		class Touch {
			public Component actor_a, actor_b;
			public Collider first_a, first_b;
			public List<ContactPoint> contacts = new List<ContactPoint>();
			public Vector3 relative_velocity;
		}
		static Dictionary<long, Touch> touching = new Dictionary<long, Touch>();

		static void Contacts (List<Collider> colliders) {
			int n = colliders.Count;
			Rigidbody[] body = new Rigidbody[n];
			Bounds[] box = new Bounds[n];
			for (int i = 0; i < n; i++) { body[i] = colliders[i].attachedRigidbody; box[i] = colliders[i].bounds; box[i].Expand(0.1f); }
			Dictionary<long, Touch> now = new Dictionary<long, Touch>();
			for (int i = 0; i < n; i++) for (int j = i + 1; j < n; j++) {
				Rigidbody ra = body[i], rb = body[j];
				if ((object)ra == rb && ra != null) continue;
				if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
				bool dyn_a = ra != null && !ra.isKinematic, dyn_b = rb != null && !rb.isKinematic;
				if (!dyn_a && !dyn_b) continue;
				if (!box[i].Intersects(box[j])) continue;
				Collider a = colliders[i], b = colliders[j];
				if (ignored.Contains(PairKey(a, b)) || (ignored_layers[a.gameObject.layer] & (1 << b.gameObject.layer)) != 0) continue;
				Vector3 normal, point; float depth;
				if (!Contact(a, b, out normal, out depth, out point) || depth < -skin) continue;

				Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
				Component actor_a = ra != null ? (Component)ra : a, actor_b = rb != null ? (Component)rb : b;
				long key = PairKey(actor_a, actor_b);
				Touch touch;
				if (!now.TryGetValue(key, out touch)) {
					touch = new Touch { actor_a = actor_a, actor_b = actor_b, first_a = a, first_b = b, relative_velocity = vb - va };
					now[key] = touch;
				}
				bool flipped = (object)touch.actor_a != actor_a;
				touch.contacts.Add(new ContactPoint { m_point = point, m_normal = flipped ? -normal : normal, m_this = flipped ? b : a, m_other = flipped ? a : b });
				if (depth > 0f) Resolve(dyn_a ? ra : null, dyn_b ? rb : null, normal, depth);
			}
			Dictionary<long, Touch> before = touching;
			touching = now;
			foreach (KeyValuePair<long, Touch> kv in now) Report(kv.Value, before.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter");
			foreach (KeyValuePair<long, Touch> kv in before) {
				if (now.ContainsKey(kv.Key) || kv.Value.actor_a == null || kv.Value.actor_b == null) continue;
				kv.Value.contacts.Clear();
				Rigidbody ra = kv.Value.actor_a as Rigidbody, rb = kv.Value.actor_b as Rigidbody;
				kv.Value.relative_velocity = (rb != null ? rb.velocity : Vector3.zero) - (ra != null ? ra.velocity : Vector3.zero);
				Report(kv.Value, "OnCollisionExit");
			}
		}

		// Pushes the dynamic side(s) apart along normal (which points from b to a) and takes away their closing speed.
		static void Resolve (Rigidbody a, Rigidbody b, Vector3 normal, float depth) {
			float inv_a = a != null ? 1f / Mathf.Max(a.mass, 1e-6f) : 0f, inv_b = b != null ? 1f / Mathf.Max(b.mass, 1e-6f) : 0f;
			float sum = inv_a + inv_b;
			if (sum <= 0f) return;
			if (a != null) a.transform.position += normal * (depth * inv_a / sum);
			if (b != null) b.transform.position -= normal * (depth * inv_b / sum);
			Vector3 va = a != null ? a.velocity : Vector3.zero, vb = b != null ? b.velocity : Vector3.zero;
			float closing = Vector3.Dot(va - vb, normal);
			if (closing >= 0f) return;
			// Only the closing speed along the normal is removed, so there is no bounce and no
			// friction from physic materials as there is in Unity.
			float j = -closing / sum;
			if (a != null) a.velocity += normal * (j * inv_a);
			if (b != null) b.velocity -= normal * (j * inv_b);
		}

		static void Report (Touch t, string message) {
			ContactPoint[] for_a = t.contacts.ToArray();
			ContactPoint[] for_b = new ContactPoint[for_a.Length];
			for (int i = 0; i < for_a.Length; i++) {
				ContactPoint c = for_a[i];
				for_b[i] = new ContactPoint { m_point = c.m_point, m_normal = -c.m_normal, m_this = c.m_other, m_other = c.m_this };
			}
			Collision seen_by_a = new Collision { m_collider = t.first_b, m_contacts = for_a, m_relative_velocity = t.relative_velocity };
			Collision seen_by_b = new Collision { m_collider = t.first_a, m_contacts = for_b, m_relative_velocity = -t.relative_velocity };
			if (t.actor_a != null) t.actor_a.gameObject.SendMessage(message, seen_by_a, SendMessageOptions.DontRequireReceiver);
			if (t.actor_b != null) t.actor_b.gameObject.SendMessage(message, seen_by_b, SendMessageOptions.DontRequireReceiver);
		}

		// How far a and b overlap (negative: apart), the normal from b toward a, and a point on the contact.
		static bool Contact (Collider a, Collider b, out Vector3 normal, out float depth, out Vector3 point) {
			if (b is TerrainCollider) return Ground((TerrainCollider)b, a, out normal, out depth, out point);
			if (a is TerrainCollider) {
				bool hit = Ground((TerrainCollider)a, b, out normal, out depth, out point);
				normal = -normal;
				return hit;
			}
			SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
			if (sa != null && sb != null) {
				Vector3 d = sa.WorldCenter - sb.WorldCenter;
				float dist = d.magnitude;
				normal = dist > 1e-6f ? d / dist : Vector3.up;
				depth = sa.WorldRadius + sb.WorldRadius - dist;
				point = sb.WorldCenter + normal * sb.WorldRadius;
				return true;
			}
			if (sa != null && SphereAgainst(sa, b, out normal, out depth, out point)) return true;
			if (sb != null && SphereAgainst(sb, a, out normal, out depth, out point)) { normal = -normal; return true; }
			return Boxes(a.bounds, b.bounds, out normal, out depth, out point);
		}
		// A sphere against any shape, as long as the sphere's centre is outside it.
		static bool SphereAgainst (SphereCollider s, Collider other, out Vector3 normal, out float depth, out Vector3 point) {
			Vector3 c = s.WorldCenter;
			point = other.ClosestPoint(c);
			Vector3 d = c - point;
			float dist = d.magnitude;
			normal = Vector3.up; depth = 0f;
			if (dist < 1e-6f) return false;
			normal = d / dist;
			depth = s.WorldRadius - dist;
			return true;
		}
		// Axis-aligned boxes, pushed apart along the axis where they overlap least.
		static bool Boxes (Bounds a, Bounds b, out Vector3 normal, out float depth, out Vector3 point) {
			Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max);
			int axis = 0;
			depth = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float overlap = hi[i] - lo[i];
				if (overlap < depth) { depth = overlap; axis = i; }
			}
			normal = Vector3.zero;
			normal[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
			point = (lo + hi) * 0.5f;
			point[axis] = normal[axis] > 0f ? b.max[axis] : b.min[axis];
			return true;
		}
		// Any shape against the ground of a terrain: depth below its height under the shape, normal up.
		static bool Ground (TerrainCollider ground, Collider other, out Vector3 normal, out float depth, out Vector3 point) {
			normal = Vector3.up; depth = 0f; point = Vector3.zero;
			Bounds b = other.bounds;
			float bottom = b.min.y;
			Vector3 at = b.center;
			SphereCollider s = other as SphereCollider;
			if (s != null) { at = s.WorldCenter; bottom = at.y - s.WorldRadius; }
			float h = float.NegativeInfinity, y;
			if (ground.HeightAt(at, out y)) h = y;
			for (int i = 0; i < 4 && s == null; i++) {
				Vector3 corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, 0f, (i & 2) == 0 ? b.min.z : b.max.z);
				if (ground.HeightAt(corner, out y) && y > h) h = y;
			}
			if (float.IsNegativeInfinity(h)) return false;
			depth = h - bottom;
			point = new Vector3(at.x, h, at.z);
			return true;
		}
	}
}
