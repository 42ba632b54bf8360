/*
 * Destroys its own object on release of the left mouse, the joystick button or Escape.
 */
using UnityEngine;

public class grid_popup : MonoBehaviour {
	void Update () {
		if (Input.GetButtonUp("LeftMouseButtonJoystick") || Input.GetMouseButtonUp(0) || Input.GetButtonUp("Escape"))
		{
			Destroy(gameObject);
		}
	}
}
