/*
 * Each frame shows the height of a seat's grandparent rigidbody, offset by 1500 and floored.
 */
using UnityEngine;

public class wd_seat_altitude : MonoBehaviour {

	public UILabel label;
	private Rigidbody seat_body;
	private Vector3 pos;

	public void SetWidgetTarget (Transform targ) {
		seat_body = targ.GetComponentInChildren<hb_seat>().transform.parent.parent.rigidbody;
	}
	

	public void Update () {
		if( seat_body != null ){
			
			pos = seat_body.position;
			// For example, y = 12.7 shows as 1512.
			label.text = Mathf.Floor(pos.y+1500f).ToString();
		}
	}

}
