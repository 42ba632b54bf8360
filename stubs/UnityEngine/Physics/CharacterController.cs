// Stand-in for UnityEngine.CharacterController: an upright capsule collider (the game only refers to the type).
namespace UnityEngine {
	public class CharacterController : CapsuleShape {
		internal override int axis { get { return 1; } }
	}
}
