// Stand-in for Unity's joints (hinge, fixed, spring, character, configurable) and their settings: they hold values; nothing solves them.
namespace UnityEngine {
	public enum JointDriveMode { None = 0, Position = 1, Velocity = 2, PositionAndVelocity = 3 }
	public enum JointProjectionMode { None = 0, PositionAndRotation = 1, PositionOnly = 2 }
	public enum RotationDriveMode { XYAndZ = 0, Slerp = 1 }
	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

	public struct JointSpring { public float spring, damper, targetPosition; }
	public struct JointMotor { public float targetVelocity, force; public bool freeSpin; }
	public struct JointLimits { public float min, minBounce, max, maxBounce; }
	public struct SoftJointLimit { public float limit, spring, damper, bounciness; }
	public struct JointDrive {
		public JointDriveMode mode;
		public float positionSpring, positionDamper, maximumForce;
	}

	/// <summary>
	/// Unity's joints break when pushed past breakForce or breakTorque and then send OnJointBreak;
	/// this stub has neither field, so a joint here never breaks.
	/// </summary>
	public class Joint : Component {
		public Rigidbody connectedBody;
		public Vector3 anchor = Vector3.zero;
		public Vector3 axis = Vector3.right;
	}

	public class FixedJoint : Joint {}

	/// <summary>
	/// Unity's HingeJoint also reports its current angle and velocity; this stub has neither
	/// property, so only the settings set on it can be read back.
	/// </summary>
	public class HingeJoint : Joint {
		public bool useSpring, useMotor, useLimits;
		public JointSpring spring;
		public JointMotor motor;
		public JointLimits limits;
	}

	public class SpringJoint : Joint {
		public float spring = 2f;
		public float damper = 0.2f;
		public float minDistance, maxDistance;
	}

	public class CharacterJoint : Joint {
		public Vector3 swingAxis = Vector3.up;
		public SoftJointLimit lowTwistLimit = new SoftJointLimit { limit = -20f };
		public SoftJointLimit highTwistLimit = new SoftJointLimit { limit = 70f };
		public SoftJointLimit swing1Limit = new SoftJointLimit { limit = 40f };
		public SoftJointLimit swing2Limit = new SoftJointLimit { limit = 40f };
	}

	public class ConfigurableJoint : Joint {
		static JointDrive Drive () { return new JointDrive { mode = JointDriveMode.Position, maximumForce = float.MaxValue }; }

		public Vector3 secondaryAxis = Vector3.up;
		public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free, angularZMotion = ConfigurableJointMotion.Free;
		public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit, angularYLimit, angularZLimit;
		public Vector3 targetPosition, targetVelocity, targetAngularVelocity;
		public Quaternion targetRotation = Quaternion.identity;
		public JointDrive xDrive = Drive(), yDrive = Drive(), zDrive = Drive();
		public JointDrive angularXDrive = Drive(), angularYZDrive = Drive(), slerpDrive = Drive();
		public RotationDriveMode rotationDriveMode;
		public JointProjectionMode projectionMode;
	}
}
