/*
 * Turns this object to show axis_transform's orientation as seen from the main camera. On a left
 * mouse release over one of its child handles, it tells target_controler which way to move.
 */
using UnityEngine;

public class axis_mover : MonoBehaviour {
	
	public Transform axis_transform;
	public Transform target_controler;
	public Transform menu_camera;
	public LayerMask menu_layer;
	
	
	void Update () {
		HandleRotation();
		
		if (Input.GetMouseButtonUp(0)) {
			Ray ray = menu_camera.camera.ScreenPointToRay(Input.mousePosition);
			
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 100f, menu_layer) && hit.transform.parent == transform) {
				// The direction sent is the hit handle's negated forward, in this object's local
				// space.
				target_controler.SendMessage("MovePart", -transform.InverseTransformDirection(hit.transform.forward));
			}
		}
	}
	
	private void HandleRotation() {
		// Only yaw and pitch are used; an axis yaw of 90 and a camera yaw of 30 give a 60 degree
		// turn.
		Vector3 target_angles = -Camera.main.transform.eulerAngles;
		target_angles += axis_transform.eulerAngles;
		transform.rotation = Quaternion.identity;
		transform.Rotate(Vector3.up, target_angles.y);
		transform.Rotate(Vector3.right, target_angles.x);
	}
	
	public void SetTargetControler(Transform controler) {
		target_controler = controler;
	}
	
	public void SetAxisTransform(Transform axis) {
		axis_transform = axis;
	}
	
}
