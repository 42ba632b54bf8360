/*
 * Drives a free-flying camera: holding button 15 locks the cursor and turns yaw and pitch from
 * look axes, while FixedUpdate pushes the Rigidbody along the camera's local axes. Both loops run
 * only while can_controle is true. EnableControle and DisableControle switch that flag.
 */
using UnityEngine;

public class free_cam_controler : MonoBehaviour {
	
	private float settings_looksensitivity;

	public float look_sensitivity = 5f;

	private bool can_controle = true;

	public float rotation_x;
	public float rotation_y;

	private eInput input;

	//
	//  INIT
	//
	void Start () {
		GameObject pers = GameObject.FindGameObjectWithTag("persistant");
		input = pers.GetComponent<eInput>();		
		
		// Maps the stored sensitivity setting to a multiplier, so a setting of 0 gives 0.05 and a
		// setting of 1 gives 1.85.
		settings_looksensitivity = 0.05f + (pers.GetComponent<persistant>().settings_looksensitivity * 1.8f);
	}
    public void UpdateSettings()
    {
        GameObject pers = GameObject.FindGameObjectWithTag("persistant");
        // Re-reads the same setting as Start with the same formula, so a changed setting applies
        // without a restart.
        settings_looksensitivity = 0.05f + (pers.GetComponent<persistant>().settings_looksensitivity * 1.8f);
    }

	void Update () {
		if( can_controle ){
			if( input.GetButtonDown(15) ){
				Screen.lockCursor = true;
			}
			if( input.GetButton(15) ){
				rotation_y += input.GetAxis(2) * look_sensitivity * settings_looksensitivity * Time.deltaTime * 100f;
				// Pitch is held within 85 degrees either side of level.
				rotation_y = ClampAngle(rotation_y, -85, 85);
				Quaternion yQuaternion = Quaternion.AngleAxis(rotation_y, -Vector3.right);
				
				rotation_x += input.GetAxis(1) * look_sensitivity * settings_looksensitivity * Time.deltaTime * 100f;
				rotation_x = ClampAngle(rotation_x, -360, 360);
				Quaternion xQuaternion = Quaternion.AngleAxis(rotation_x, Vector3.up);
				
				// Yaw about world up is applied before pitch about local right, so pitch does not
				// tilt the yaw axis.
				transform.rotation = Quaternion.identity * xQuaternion * yQuaternion;
			}

			if( input.GetButtonUp(15) ){
				Screen.lockCursor = false;
			}
		}
	}

	void FixedUpdate() {
		if( can_controle ){
			float set_y = 0;

			if( Input.GetKey(KeyCode.Space) ){
				set_y = 1;
			}
			
			// Axis 4 drives sideways force, Space drives upward force and axis 3 drives forward
			// force, each turned into world space and scaled by 800.
			GetComponent<Rigidbody>().AddForce( transform.TransformDirection ( new Vector3( input.GetAxis(4), set_y, input.GetAxis(3) ) ) * 800 );
		}
	}

	//
	//  Enable controle
	//
	public void EnableControle(){
		can_controle = true;
	}
	//
	//  Disable controle
	//
	public void DisableControle(){
		can_controle = false;
	}
	//
	//	Clamp angle of view
	//
	private float ClampAngle(float angle, float min, float max) {
		// Wraps by one turn only, so 400 becomes 40, but 800 is still out of range until
		// Mathf.Clamp limits it.
		if (angle < -360)
		{
			angle += 360;
		}
		if (angle > 360)
		{
			angle -= 360;
		}
		return Mathf.Clamp (angle, min, max);
	}
}
