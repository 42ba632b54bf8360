/*
 * Points a clock hand at the current minute or hour, and re-aims it every 60 seconds by restarting
 * its own coroutine.
 */
using UnityEngine;
using System.Collections;

public class clock_rotator : MonoBehaviour {
	public bool is_minute = true;
	public float offset_angle = -90f;
	
	void Start () {
		StartCoroutine(UpdateMinute());
	}
	
	private IEnumerator UpdateMinute() {
		float angle = offset_angle;
		if (is_minute) {
			angle -= 6 * System.DateTime.Now.Minute;
		}
		else {
			// The hour hand moves 30 degrees per hour plus a share for the minutes; at 14:30 the
			// angle is -90 - 435 = -525.
			angle -= 30 * System.DateTime.Now.Hour + 30 * (System.DateTime.Now.Minute / 60f);
		}
		transform.localEulerAngles = new Vector3(0, 0, angle);
		
		yield return new WaitForSeconds(60);
		StartCoroutine(UpdateMinute());
	}
}
