/*
 * Each frame shows the speed of a seat's grandparent rigidbody, taking the velocity from a
 * rigidbody_network_smoother instead when one is attached.
 */
using UnityEngine;

public class wd_seat_speed : MonoBehaviour {

	public UILabel label;
	private Rigidbody seat_body;

	public void SetWidgetTarget (Transform targ) {
		seat_body = targ.GetComponentInChildren<hb_seat>().transform.parent.parent.rigidbody;
	}	

	public void Update () {

		if( seat_body != null ){
			float knots = seat_body.velocity.magnitude;

			if( seat_body.GetComponent<rigidbody_network_smoother>() ){
				knots = seat_body.GetComponent<rigidbody_network_smoother>().velocity.magnitude;
			}

			// A magnitude of 10 shows as 33, since 10 * 3.36 = 33.6 is floored.
			label.text = Mathf.Floor(knots * 3.36f).ToString();
		}
	}

}
