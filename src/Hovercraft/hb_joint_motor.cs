/*
 * Drives a joint with hydraulic power. While running, the control axis applies opposing force
 * pairs about the joint axis to both joined rigidbodies, and uses tank pressure in proportion to
 * how far the axis is pushed. A coroutine rechecks the tanks every second: it stops the motor when
 * power runs out, breaks it permanently when the highest tank pressure exceeds overblow_pressure,
 * and otherwise sets power_factor from that pressure. Audio and exhaust particles follow the axis
 * input and power_factor, and a rotation loop sound follows the relative spin of the two bodies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_joint_motor : MonoBehaviour {
	
	public bool free_spin;
	public float motor_speed;
	public Joint joint;
	
	private bool is_broke;
	
	public AudioSource oneshot_audio;
	public AudioSource loop_audio;
	public AudioSource rot_loop_audio;
	public AudioClip engine_activate_sound;
	public AudioClip engine_no_pressure_sound;
	public AudioClip engine_pressure_sound;
	public AudioClip engine_low_pressure_sound;
	public AudioClip engine_rotate_sound;
	public AudioClip engine_end_sound;
	public AudioClip engine_overpressure_sound;
	
	public ParticleSystem engine_pressure_exhaust;
	
	public float motor_force = 500.0f;
	public float input_pressure = 3.0f;
	public float overblow_pressure = 10.0f;
	public float pressure_consumption_rate = 1.0f;
	/// <summary>
	/// Highest tank pressure divided by input_pressure, refreshed only while running and 1 until
	/// the first check; with the default 3, a tank at 1.5 gives 0.5.
	/// </summary>
	private float power_factor = 1.0f;
	private bool is_running;
	
	private int activation_input = -1;
	private int controle_input = -1;
	
	public List<hb_hydrolic_tank> hydrolic_tanks;
	
	private Transform input_controler;
	private bool use_input;
	
	private eInput input;
	
	private Vector3 pre_dir;
	
	void Start() {
		gameObject.AddComponent<finder_hb>();
		
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		
		StartCoroutine( UpdateCheckHydrolicPower() );
		
		engine_pressure_exhaust.Emit(0);
	}
	
	
	public void SetInputControler(Transform ic) {
		input_controler = ic;
	}
	public void ActivateInput(Transform seat) {
		if (input_controler == seat) {use_input = true;}
	}
	public void DeactivateInput(Transform seat) {
		if (input_controler == seat) {use_input = false;}
	}
	
	public void SetInputFor(string inp, string input_for) {
		switch(input_for) {
			case "activation_input": activation_input = input.FindButtonIndex(inp); break;
			case "controle_input": controle_input = input.FindButtonIndex(inp); break;
		}
	}
	
	public void ClearHydrolicTanks() {
		hydrolic_tanks.Clear();
	}
	public void AddHydrolicTank(hb_hydrolic_tank ht) {
		if (hydrolic_tanks.Contains(ht)==false) {hydrolic_tanks.Add(ht);}
	}
	
	public void SetHingeJoint(Joint jj) {
		joint = jj;
	}
	
	void Update () {
		if (is_broke==false) {
			if (is_running==true) {
				// Pressure use is the rate times |axis| per second, so a running motor with no
				// input, or with no active seat, uses none.
				UsePressure (pressure_consumption_rate * Time.deltaTime * ((input_controler != null && use_input) ? Mathf.Abs(input.GetAxis(controle_input)) : 0.0f) );
				if ( input_controler != null && use_input && input.GetButtonDown( activation_input ) ) {
					StopMotor ();
					if ( oneshot_audio && engine_end_sound ) {oneshot_audio.PlayOneShot(engine_end_sound);}
				}
			}else{
				// Starting takes a single press; the coroutine decides after a frame whether there
				// is pressure.
				if ( is_broke==false && input_controler != null && use_input && input.GetButtonDown( activation_input ) ) {
					StartCoroutine( BeginMotor() );
				}
			}
		}
	}
	
	void FixedUpdate () {
		if (is_broke==false && is_running==true && joint) {
			
			float axis = 0;
			if (input_controler != null && use_input) {axis = input.GetAxis( controle_input );}
			
			float dist = 1.0f;
			
			// Builds a frame at the world-space joint anchor with its z axis along the joint axis.
			// Its local x gives two lever points one unit either side, and its local y gives the
			// push direction.
			Vector3 anchor = joint.transform.TransformPoint( joint.anchor );
			Vector3 axis2 = joint.transform.TransformDirection( joint.axis );
			Matrix4x4 axis_trans = Matrix4x4.TRS( anchor, Quaternion.LookRotation(axis2), Vector3.one );
			
			Vector3 point_connect_a = axis_trans.MultiplyPoint3x4( Vector3.right * dist);
			Vector3 point_connect_b = axis_trans.MultiplyPoint3x4( Vector3.right * -dist);
			
			Vector3 force_dir = axis_trans.MultiplyVector( Vector3.up );
			Vector3 force_dir_opposite = axis_trans.MultiplyVector( Vector3.up * -1 );
			
			// Each body gets opposite pushes at opposite lever points, a couple that turns it
			// about the joint axis, and the other body receives the reverse couple. With axis 1,
			// power_factor 1, motor_force 500 and a 0.02 s step, each force is 500 × 0.02 × 10000
			// = 100000.
			if (free_spin==true) {
				if (is_running==true) {
					joint.connectedBody.AddForceAtPosition(force_dir * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_a, ForceMode.Force);
					joint.connectedBody.AddForceAtPosition(force_dir_opposite * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_b, ForceMode.Force);
					
					joint.rigidbody.AddForceAtPosition(-force_dir * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_a, ForceMode.Force);
					joint.rigidbody.AddForceAtPosition(-force_dir_opposite * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_b, ForceMode.Force);
				}
			}else{
				joint.connectedBody.AddForceAtPosition(force_dir * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_a, ForceMode.Force);
				joint.connectedBody.AddForceAtPosition(force_dir_opposite * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_b, ForceMode.Force);
				
				joint.rigidbody.AddForceAtPosition(-force_dir * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_a, ForceMode.Force);
				joint.rigidbody.AddForceAtPosition(-force_dir_opposite * axis * power_factor * motor_force * Time.deltaTime * 10000.0f, point_connect_b, ForceMode.Force);
			}
			
			if (loop_audio) {
				// Volume follows input strength and drops to half at zero pressure. Below
				// power_factor 0.2 the clip switches to the low-pressure sound, and back again
				// above it.
				loop_audio.volume = Mathf.Abs(axis) * (0.5f+power_factor*0.5f);
				if (power_factor<0.2f) {
					if (loop_audio.clip == engine_pressure_sound) {loop_audio.clip = engine_low_pressure_sound;}
				}else{
					if (loop_audio.clip == engine_low_pressure_sound) {loop_audio.clip = engine_pressure_sound;}
				}
			}
			
			// At full input and power_factor 1 this emits 10 particles per physics step.
			engine_pressure_exhaust.Emit( (int)(Mathf.Abs(axis) * 10.0f * power_factor) );
			
		}
		
		if (rot_loop_audio && joint) {
			// The rotation sound's volume and pitch both equal the relative angular speed of the
			// two bodies, capped at 1; this runs even when the motor is off.
			float vol = Mathf.Min( 1.0f, Mathf.Abs( (joint.connectedBody.angularVelocity - joint.rigidbody.angularVelocity).magnitude ) );
			rot_loop_audio.volume = vol;
			rot_loop_audio.pitch = vol;
		}
	}
	
	/// <summary>
	/// Stops the loop sound and clears the running flag; setting is_broke is left to the caller.
	/// </summary>
	void StopMotor () {
		if (loop_audio) {loop_audio.Stop();}
		engine_pressure_exhaust.Emit(0);
		is_running = false;
	}
	
	/// <summary>
	/// Waits until the end of the frame, then starts only if a tank has power; the loop clip is
	/// chosen from the power_factor left by the last check.
	/// </summary>
	IEnumerator BeginMotor( ) {
	yield return new WaitForEndOfFrame ();
		if ( CheckHydrolicPower() == true ) {
			is_running = true;
			if ( oneshot_audio && engine_activate_sound ) {oneshot_audio.PlayOneShot(engine_activate_sound);}
			if (loop_audio) {
				if (power_factor<0.2f) {
					loop_audio.clip = engine_low_pressure_sound;
				}else{
					loop_audio.clip = engine_pressure_sound;
				}
				loop_audio.loop = true;
				loop_audio.volume = 0.0f;
				loop_audio.Play();
			}
			if (rot_loop_audio) {
				rot_loop_audio.clip = engine_rotate_sound;
				rot_loop_audio.loop = true;
				rot_loop_audio.volume = 0.0f;
				rot_loop_audio.Play();
			}
		}else{
			StopMotor();
			if ( oneshot_audio && engine_no_pressure_sound ) {oneshot_audio.PlayOneShot(engine_no_pressure_sound);}
		}
	}
	
	/// <summary>
	/// Overpressure breaks the motor for good: is_broke stops Update and FixedUpdate from driving
	/// or restarting it.
	/// </summary>
	void OverBlowMotor () {
		is_broke = true;
		if ( oneshot_audio && engine_overpressure_sound ) {oneshot_audio.PlayOneShot(engine_overpressure_sound);}
		StopMotor();
	}
	
	/// <summary>
	/// Splits the demand evenly over the tanks with power left; empty or null tanks are skipped.
	/// </summary>
	void UsePressure ( float amount ) {
		int num_not_empty = 0;
		foreach (hb_hydrolic_tank cur_ht in hydrolic_tanks) {
			if (cur_ht!=null && cur_ht.cur_power>0.0f) {num_not_empty++;}
		}
		foreach (hb_hydrolic_tank cur_ht in hydrolic_tanks) {
			if (cur_ht!=null && cur_ht.cur_power>0.0f) {
				cur_ht.cur_power -= amount/num_not_empty;
			}
		}
	}
	
	/// <summary>
	/// Repeats once per second by starting a fresh copy of itself. The pressure limit is still
	/// checked in the same pass that stops the motor for lack of power.
	/// </summary>
	IEnumerator UpdateCheckHydrolicPower() {
		yield return new WaitForSeconds (1);
		
		if ( is_running == true && is_broke==false) {
			if ( CheckHydrolicPower() == false ) {
				StopMotor();
				if ( oneshot_audio && engine_end_sound ) {oneshot_audio.PlayOneShot(engine_end_sound);}
			}
			float high_pressure = GetHighestPressure();
			if ( high_pressure > overblow_pressure ) {
				OverBlowMotor();
			}
			power_factor = high_pressure/input_pressure;
		}
		
		StartCoroutine( UpdateCheckHydrolicPower() );
	}
	
	/// <summary>
	/// Returns true as soon as one tank has power left; returns false for an empty list or when no
	/// tank is usable.
	/// </summary>
	bool CheckHydrolicPower () {
		if (hydrolic_tanks.Count==0) {return false;}
		foreach (hb_hydrolic_tank cur_ht in hydrolic_tanks) {
			if (cur_ht!=null) {
				if (cur_ht.cur_power>0.0f) {return true;}
			}else{
				Debug.Log("hb_hydrolic_tank could not be found when checking for power ... with :" + cur_ht );
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns 1 for an empty list; otherwise returns the largest cur_pressure among the tanks, or
	/// 0 if none is positive.
	/// </summary>
	float GetHighestPressure ( ) {
		if (hydrolic_tanks.Count==0) {return 1.0f;}
		float high_pressure = 0.0f;
		foreach (hb_hydrolic_tank cur_ht in hydrolic_tanks) {
			if (cur_ht!=null && cur_ht.cur_pressure>high_pressure) {high_pressure = cur_ht.cur_pressure;}
		}
		return high_pressure;
	}
	
	/// <summary>
	/// A broken motor stops and ignores all input afterwards.
	/// </summary>
	public void OnKineticDie ( Vector3 hit_point ) {
		is_broke = true;
		StopMotor();
	}
	public void OnVaporizeDie ( ) {
		is_broke = true;
		StopMotor();
	}
}
