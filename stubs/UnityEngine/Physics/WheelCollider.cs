// Stand-in for UnityEngine.WheelCollider, WheelHit and WheelFrictionCurve: wheel settings held as set; the ground is found by a ray down.
namespace UnityEngine {
	public struct WheelFrictionCurve {
		public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
	}

	public struct WheelHit {
		public Vector3 point, normal, forwardDir, sidewaysDir;
		public float force, forwardSlip, sidewaysSlip;
		public Collider collider;
	}

	public class WheelCollider : Collider {
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float suspensionDistance = 0.3f;
		public float motorTorque, brakeTorque, steerAngle;
		// ---- host-facing: the torques the wheel held when the last fixed step ran (what the physics would turn it by) ----
		public float lastMotorTorque, lastBrakeTorque;
		internal void Record () { lastMotorTorque = enabled ? motorTorque : 0f; lastBrakeTorque = enabled ? brakeTorque : 0f; }
		public WheelFrictionCurve forwardFriction = Curve();
		public WheelFrictionCurve sidewaysFriction = Curve();
		// Nothing spins the wheel: rpm holds what the host or a test sets.
		public float rpm { get; set; }

		static WheelFrictionCurve Curve () {
			return new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
		}

		// A wheel meets the ground only through GetGroundHit: it is no shape for rays or contacts.
		internal override bool HasShape { get { return false; } }
		float WorldRadius { get { Vector3 s = AbsScale(); return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); } }
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); } }

		// The ground under the wheel: a ray down its suspension, at most suspensionDistance + radius long.
		public bool GetGroundHit (out WheelHit hit) {
			hit = new WheelHit();
			Vector3 down = -transform.up;
			RaycastHit ray_hit;
			float reach = suspensionDistance * AbsScale().y + WorldRadius;
			if (!Physics.RaycastFrom(new Ray(transform.TransformPoint(center), down), reach, attachedRigidbody, out ray_hit)) return false;
			Vector3 forward = transform.rotation * (Quaternion.Euler(0f, steerAngle, 0f) * Vector3.forward);
			forward = Vector3.ProjectOnPlane(forward, ray_hit.normal).normalized;
			hit.point = ray_hit.point;
			hit.normal = ray_hit.normal;
			hit.forwardDir = forward;
			hit.sidewaysDir = Vector3.Cross(ray_hit.normal, forward);
			hit.collider = ray_hit.collider;
			return true;
		}
	}
}
