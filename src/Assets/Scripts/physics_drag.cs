/*
 * Drags non-kinematic rigidbodies with the mouse by pushing the grabbed point toward the cursor
 * each physics step while button 14 is held. The grabbed point is kept in the body's local space
 * and the target lies on a camera-facing plane through the body's start position. Two marker
 * spheres show both points and are parked far below the scene when idle.
 */
using UnityEngine;

public class physics_drag : MonoBehaviour {
	

	public Transform drag_from_sphere;
	public Transform drag_to_sphere;
	private workshop_controler workshop_scr;
	
	private Transform drag_obj;
	private Vector3 drag_from;
	private Vector3 drag_offset;
	private bool dragging;
	private Transform cur_from_sphere;
	private Transform cur_to_sphere;
	private eInput input;

	public float force_fac = 100;

	private Vector3 drag_mp = Vector3.zero;

	// Use this for initialization
	void Start () {
		workshop_scr = Camera.main.GetComponent<workshop_controler>();
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();

		cur_from_sphere = Instantiate(drag_from_sphere) as Transform;
		cur_to_sphere = Instantiate(drag_to_sphere) as Transform;

		cur_from_sphere.position = new Vector3(0, -1000, 0);
		cur_to_sphere.position = new Vector3(0, -1000, 0);
	}
	
	void FixedUpdate () {
		if(workshop_scr && !workshop_scr.MouseIngame()) {
			return;
		}
		if(!dragging && input.GetButton(14)) {
			
			drag_obj = GetDraggable();
			
		if(drag_obj != null) {
				drag_mp = Input.mousePosition;
				drag_offset = drag_obj.InverseTransformPoint(GetDraggableHitPoint());
				drag_from = drag_obj.position;
				dragging = true;

			}
		}
		if(dragging && input.GetButton(14)) {
			Vector3 ff = drag_obj.TransformPoint(drag_offset);
			Vector3 tt = CalcDragToPos(drag_from);
			// Force only applies once the mouse is more than 10 pixels from where the drag began.
			if(Vector3.Distance(Input.mousePosition, drag_mp) > 10) {
				cur_from_sphere.position = ff;
				cur_to_sphere.position = tt;
				// A spring with velocity damping: with force_fac 100 the scale is 1, so a 2 unit
				// gap at zero velocity gives a force of 2 at the grabbed point.
				drag_obj.rigidbody.AddForceAtPosition((tt - ff - drag_obj.rigidbody.velocity*0.05f) * force_fac * .01f, drag_obj.TransformPoint(drag_offset));
			}
		}
		if(dragging && !input.GetButton(14)) {
			cur_from_sphere.position = new Vector3(0, -1000, 0);
			cur_to_sphere.position = new Vector3(0, -1000, 0);
			dragging = false;
		}
		
	}
	
	/// <summary>
	/// Intersects the mouse ray with the camera-facing plane through the drag start; a distance of
	/// zero yields the world origin.
	/// </summary>
	Vector3 CalcDragToPos(Vector3 ff) {
		Plane dd = new Plane(Camera.main.transform.forward, ff);
		
		Ray rr = Camera.main.ScreenPointToRay(Input.mousePosition);
		float rayd = 0;
		dd.Raycast(rr, out rayd);
		Vector3 ret = rr.origin + rr.direction * rayd;
		if(rayd == 0) {
			return Vector3.zero;
		}
		return ret;
	}
	
	Transform GetDraggable() {
		Ray rr = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		RaycastHit ghit;
		if(Physics.Raycast(rr, out ghit, 200)) {
			if(ghit.rigidbody != null && !ghit.rigidbody.isKinematic) {
				return ghit.transform;
			}
			else {
				return null;
			}
		}
		return null;
	}
	
	Vector3 GetDraggableHitPoint() {
		Ray rr = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		RaycastHit ghit;
		if(Physics.Raycast(rr, out ghit, 200)) {
			if(ghit.rigidbody != null && !ghit.rigidbody.isKinematic) {
				return ghit.point;
			}
			else {
				return Vector3.zero;
			}
		}
		return Vector3.zero;
	}
	
}
