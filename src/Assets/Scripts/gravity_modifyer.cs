using UnityEngine;

public class gravity_modifyer : MonoBehaviour {

	public Vector3 grav;

	// Use this for initialization
	void Start () {
		// This sets gravity for every rigidbody in the scene, not just this object.
		Physics.gravity = grav;
	}
}
