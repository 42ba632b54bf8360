// Stand-in for UnityEngine.Rigidbody: a body that Physics.Step moves by gravity, forces, torques and drag.
namespace UnityEngine {
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public enum RigidbodyConstraints {
		None = 0,
		FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component {
		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic = false;
		public bool detectCollisions = true;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public RigidbodyConstraints constraints;

		// ---- host-facing: what the body was given, as it was applied by the last fixed step ----
		// lastForce/lastTorque: Force and Acceleration modes (N, N·m; Acceleration times mass).
		// lastImpulse/lastAngularImpulse: Impulse and VelocityChange modes (N·s; VelocityChange times mass).
		// Gravity is not in them. Recorded for kinematic bodies too, which do not move by them.
		public Vector3 lastForce, lastTorque, lastImpulse, lastAngularImpulse;

		Vector3 force, torque, impulse, angular_impulse;
		Vector3 center_of_mass;
		bool center_of_mass_set;
		int shape_count = -1;
		Vector3 shape_center, shape_size;
		bool move_position_pending, move_rotation_pending;
		Vector3 move_position;
		Quaternion move_rotation;
		const float max_angular_velocity = 7f;

		public bool freezeRotation {
			get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set {
				if (value) constraints |= RigidbodyConstraints.FreezeRotation;
				else constraints &= ~RigidbodyConstraints.FreezeRotation;
			}
		}
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		// Local; unless set, the centre of the body's colliders.
		public Vector3 centerOfMass {
			get {
				if (center_of_mass_set) return center_of_mass;
				Shape();
				// Unity weighs each collider's volume to find this point; here it is only the
				// centre of the box around all of them.
				return shape_center;
			}
			set { center_of_mass = value; center_of_mass_set = true; }
		}
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public void AddForce (Vector3 force, ForceMode mode = ForceMode.Force) { Add(force, mode, false); }
		public void AddForce (float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce (Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
		public void AddTorque (Vector3 torque, ForceMode mode = ForceMode.Force) { Add(torque, mode, true); }
		public void AddTorque (float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
		public void AddRelativeTorque (Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }
		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
			Add(force, mode, false);
			Add(Vector3.Cross(position - worldCenterOfMass, force), mode, true);
		}
		void Add (Vector3 v, ForceMode mode, bool angular) {
			bool continuous = mode == ForceMode.Force || mode == ForceMode.Acceleration;
			if (mode == ForceMode.Acceleration || mode == ForceMode.VelocityChange) v *= mass;
			if (continuous) { if (angular) torque += v; else force += v; }
			else { if (angular) angular_impulse += v; else impulse += v; }
		}

		public Vector3 GetPointVelocity (Vector3 worldPoint) {
			return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
		}

		public void MovePosition (Vector3 position) { move_position = position; move_position_pending = true; }
		public void MoveRotation (Quaternion rot) { move_rotation = rot; move_rotation_pending = true; }

		// One fixed step of this body (called by Physics.Step).
		internal void Integrate (float dt) {
			lastForce = force; lastTorque = torque; lastImpulse = impulse; lastAngularImpulse = angular_impulse;
			force = torque = impulse = angular_impulse = Vector3.zero;
			if (move_position_pending) { transform.position = move_position; move_position_pending = false; }
			if (move_rotation_pending) { transform.rotation = move_rotation; move_rotation_pending = false; }
			if (isKinematic) return;

			float m = mass > 0f ? mass : 1f;
			velocity += (lastForce * dt + lastImpulse) / m;
			if (useGravity) velocity += Physics.gravity * dt;
			velocity *= 1f / (1f + drag * dt);

			Vector3 com = worldCenterOfMass;
			Quaternion rot = transform.rotation;
			Vector3 angular = Quaternion.Inverse(rot) * (lastTorque * dt + lastAngularImpulse);
			Vector3 inertia = Inertia(m);
			angularVelocity += rot * new Vector3(angular.x / inertia.x, angular.y / inertia.y, angular.z / inertia.z);
			angularVelocity *= 1f / (1f + angularDrag * dt);
			if (angularVelocity.magnitude > max_angular_velocity) angularVelocity = angularVelocity.normalized * max_angular_velocity;

			ApplyConstraints();
			Vector3 offset = transform.position - com;
			com += velocity * dt;
			float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
			if (angle > 0f) {
				Quaternion turn = Quaternion.AngleAxis(angle, angularVelocity);
				transform.rotation = turn * rot;
				offset = turn * offset;
			}
			transform.position = com + offset;
		}

		internal void ApplyConstraints () {
			RigidbodyConstraints c = constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
		}

		// The local box around the body's colliders (a unit box without any), measured again when their number changes.
		void Shape () {
			Collider[] colliders = Shapes.BodyColliders(this);
			// The box is measured again only when the number of colliders changes, so moving or
			// resizing a collider leaves the centre and inertia as they were.
			if (colliders.Length == shape_count) return;
			shape_count = colliders.Length;
			shape_center = Vector3.zero; shape_size = Vector3.one;
			for (int i = 0; i < colliders.Length; i++) {
				Bounds w = colliders[i].bounds;
				Bounds local = new Bounds(transform.InverseTransformPoint(w.center), Vector3.zero);
				for (int k = 0; k < 8; k++)
					local.Encapsulate(transform.InverseTransformPoint(new Vector3((k & 1) == 0 ? w.min.x : w.max.x, (k & 2) == 0 ? w.min.y : w.max.y, (k & 4) == 0 ? w.min.z : w.max.z)));
				if (i == 0) { shape_center = local.center; shape_size = local.size; continue; }
				Bounds all = new Bounds(shape_center, shape_size);
				all.Encapsulate(local);
				shape_center = all.center; shape_size = all.size;
			}
		}
		// A solid box the size of the body's colliders, in local axes.
		Vector3 Inertia (float m) {
			Shape();
			Vector3 s = shape_size;
			s = new Vector3(Mathf.Max(s.x, 0.1f), Mathf.Max(s.y, 0.1f), Mathf.Max(s.z, 0.1f));
			// Unity derives the inertia tensor from the real collider shapes; here it is that of a
			// solid box, with each side raised to at least 0.1: for sides 1, 2, 3 and mass 12 the
			// moments are 13, 10 and 5.
			return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (m / 12f);
		}
	}
}
