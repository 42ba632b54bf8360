/*
 * Drives a powered, aimable gun turret. It starts up on an activation button, draws charge from
 * linked batteries while aiming by stick, fires with a recoil push on its rigidbody, and breaks
 * for good on overvoltage or damage. Update either reads axes from the shared eInput or, when
 * aimers are linked, points the head along the first aimer's camera, then clamps the angles and
 * writes them to one or two pivots. A coroutine that restarts itself checks the batteries every
 * second. Start must run before SetInputFor, which uses the eInput found there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_autocanon : MonoBehaviour {

	/// <summary>
	/// head_pivot carries yaw and head2_pivot carries pitch, or head_pivot carries both when they
	/// are the same transform; auto_aim_transform is a helper rotated only to derive angles toward
	/// an aimer's view.
	/// </summary>
	public Transform head_pivot, head2_pivot, barrel_pivot, auto_aim_transform;
	public float offset_pitch_angle, offset_yaw_angle;
	public float startup_time = 2, shoot_delay = 0.5f, shoot_shockback_force = 1;
	/// <summary>
	/// Yaw limits of 0 and 0 leave yaw unclamped, while pitch is clamped on every frame.
	/// </summary>
	public float min_yangle = 0, max_yangle = 0, min_xangle = -10, max_xangle = 10;
	public float input_volt = 12;
	/// <summary>
	/// The turret breaks when the summed volt of its charged batteries exceeds this; twelve 12 V
	/// batteries give 144, which is not above it, but thirteen give 156.
	/// </summary>
	public float overheat_volt = 144;
	/// <summary>
	/// Charge drained per second at full average stick deflection, shared across the charged
	/// batteries.
	/// </summary>
	public float power_consumption = 1;
	public float input_pressure = 3;
	public float overblow_pressure = 10;
	public float pressure_consumption = 1;
	public float yangle_speed = 20, xangle_speed = 20;
	public AudioSource oneshot_audio, rot_loop_audio;
	public AudioClip canon_activate_sound, canon_deactivate_sound, canon_rotation_sound;
	public AudioClip canon_out_of_power_sound, canon_overpower_sound;
	public AudioClip canon_die_sound, canon_vaporize_sound;
	public Transform kinetic_die_effect, vaporize_die_effect, overpower_die_effect, overpressure_die_effect;
	public bool is_running, is_starting;
	
	private Rigidbody target_body;
	/// <summary>
	/// Multiplier on manual rotation speed; nothing in this class changes it from 1.
	/// </summary>
	private float power_factor = 1;
	private float cur_xangle, cur_yangle;
	private float shoot_time;
	private bool is_broke;
	/// <summary>
	/// Filled through AddBattery and AddAimer. A non-empty aimers list switches aiming from stick
	/// input to following the first aimer's camera.
	/// </summary>
	public List<hb_battery> batteries;
	public List<hb_seat> aimers;
	/// <summary>
	/// Only this seat's ActivateInput and DeactivateInput calls toggle use_input; calls from any
	/// other seat are ignored.
	/// </summary>
	private Transform input_controler;
	private bool use_input;
	private eInput input;
	/// <summary>
	/// Button indices from eInput.FindButtonIndex; each stays -1 until SetInputFor assigns it.
	/// </summary>
	private int activation_input = -1, fire_input = -1, horizontal_input = -1, vertical_input = -1;
	
	// Use this for initialization
	void Start () {
		gameObject.AddComponent<finder_hb>();
		
		// Requires an object tagged persistant that carries eInput, or this line throws.
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		
		// Starts the once-per-second power watchdog for the object's lifetime.
		StartCoroutine(UpdateCheckPower());
		is_running = false;
		cur_yangle = offset_yaw_angle;
		cur_xangle = offset_pitch_angle;
		// Looked up once; the recoil in Update relies on it.
		target_body = GetBody();
	}
	
	/// <summary>
	/// Makes the NetworkView sync this component through OnSerializeNetworkView.
	/// </summary>
	public void OnNetworkViewAdded()
	{
		networkView.observed = this;
	}
	
	public void ResetOffsetAngles()
	{
		cur_yangle = offset_yaw_angle;
		cur_xangle = offset_pitch_angle;
	}
	
	/// <summary>
	/// Returns the first Rigidbody found on this object or up to three ancestors, nearest first,
	/// else null.
	/// </summary>
	Rigidbody GetBody()
	{
		if(transform.rigidbody != null)
			return transform.rigidbody;
		if(transform.parent != null && transform.parent.rigidbody != null)
			return transform.parent.rigidbody;
		if(transform.parent.parent != null && transform.parent.parent.rigidbody != null)
			return transform.parent.parent.rigidbody;
		if(transform.parent.parent.parent != null && transform.parent.parent.parent.rigidbody != null)
			return transform.parent.parent.parent.rigidbody;
		return null;
	}
	
	public void SetInputControler(Transform ic)
	{
		input_controler = ic;
	}
	
	public void ActivateInput(Transform seat)
	{
		if(input_controler == seat)
			use_input = true;
	}
	
	public void DeactivateInput(Transform seat)
	{
		if(input_controler == seat)
			use_input = false;
	}
	
	/// <summary>
	/// input_for names the binding to set; any other name leaves every binding unchanged.
	/// </summary>
	public void SetInputFor(string inp, string input_for)
	{
		switch(input_for){
			case "activation_input":
				activation_input = input.FindButtonIndex(inp);
				break;
			case "fire_input":
				fire_input = input.FindButtonIndex(inp);
				break;
			case "horizontal_input":
				horizontal_input = input.FindButtonIndex(inp);
				break;
			case "vertical_input":
				vertical_input = input.FindButtonIndex(inp);
				break;
		}
	}
	
	public void ClearBatteries()
	{
		batteries.Clear();
	}
	
	/// <summary>
	/// The Contains check keeps each battery listed once, so UsePower drains it only once per
	/// frame.
	/// </summary>
	public void AddBattery(hb_battery bb)
	{
		if(!batteries.Contains(bb))
			batteries.Add(bb);
	}
	
	public void ClearAimers()
	{
		aimers.Clear();
	}
	
	public void AddAimer(hb_seat seat)
	{
		if(!aimers.Contains(seat))
			aimers.Add(seat);
	}
	
	// Update is called once per frame
	void Update () {
		
		if(is_running && !is_broke){
			
			// use_factor stays 0 in camera-follow mode, so that mode draws no power and keeps the
			// rotation sound at zero volume.
			float use_factor = 0;
			if(aimers.Count == 0){
				if(input_controler != null && use_input){
					cur_yangle += input.GetAxis(horizontal_input) * Time.deltaTime * yangle_speed * power_factor;
					cur_xangle += input.GetAxis(vertical_input) * Time.deltaTime * xangle_speed * power_factor;
					// Average absolute deflection of the two axes; for example, axes of 1 and -0.5
					// give 0.75.
					use_factor = (Mathf.Abs(input.GetAxis(horizontal_input)) + Mathf.Abs(input.GetAxis(vertical_input)))/2;
				}
			}else{
				if(input_controler != null && use_input && aimers[0].GetComponentInChildren<Camera>()){
					Transform cam = aimers[0].GetComponentInChildren<Camera>().transform;
					if(cam){
						
						// Looks toward a point 1000 units behind the camera, along its negative
						// forward. The helper's local Euler angles then become the new yaw and
						// pitch.
						auto_aim_transform.rotation = Quaternion.LookRotation((cam.position + (cam.forward * -1000)) - transform.position);
						Vector3 euler = auto_aim_transform.localEulerAngles;
						
						cur_yangle = euler.y;
						cur_xangle = euler.x;
					}
				}
			}
			
			if(rot_loop_audio){
				rot_loop_audio.volume = use_factor;
			}
			
			// For example, use_factor 0.75 with power_consumption 1 at 60 fps drains about 0.0125
			// this frame.
			UsePower(power_consumption * use_factor * Time.deltaTime);
			
			// Pressing activation while running turns the turret off locally; only the owning view
			// tells the other peers.
			if(input_controler != null && use_input && input.GetButtonDown(activation_input)){
				StopCanon();
				if(oneshot_audio && canon_deactivate_sound)
                	oneshot_audio.PlayOneShot(canon_deactivate_sound);
				
				if(Network.isClient || Network.isServer){
		            if(networkView && networkView.isMine){
		                networkView.RPC("StopCanonTurnOff", RPCMode.Others);
		            }
		        }
			}
			if(input_controler != null && use_input && input.GetButton(fire_input) && Time.time > shoot_time){
				transform.SendMessage("Shoot");
				// Recoil: a single AddForce of 15000 times shoot_shockback_force along the
				// barrel's forward for each shot.
				target_body.AddForce(barrel_pivot.forward * 15000 * shoot_shockback_force);
				// Blocks the next shot until shoot_delay has passed; a shot at 10.0 s with a 0.5 s
				// delay blocks firing until after 10.5 s.
				shoot_time = Time.time + shoot_delay;
				if(Network.isClient || Network.isServer){
		            if(networkView && networkView.isMine){
		                networkView.RPC("ShootCanon", RPCMode.Others);
		            }
		        }
			}
		}else{
			// is_starting stops a second start while the startup coroutine is still waiting.
			if(!is_broke && input_controler != null && use_input && !is_starting && input.GetButtonDown(activation_input)){
				StartCoroutine(BeginCanon());
				if(Network.isClient || Network.isServer){
		            if(networkView && networkView.isMine){
		                networkView.RPC("BeginCanon", RPCMode.Others);
		            }
		        }
			}
		}
	
		if(Mathf.Abs(max_yangle) > 0 || Mathf.Abs(min_yangle) > 0)
			cur_yangle = ClampAngle(cur_yangle, min_yangle, max_yangle);
		
		cur_xangle = ClampAngle(cur_xangle, min_xangle, max_xangle);
		
		// A single pivot takes both angles; two separate pivots split yaw and pitch between them.
		if(head_pivot == head2_pivot){
			head_pivot.localEulerAngles = new Vector3(cur_xangle, cur_yangle, 0);
		}else{
			head_pivot.localEulerAngles = new Vector3(0, cur_yangle, 0);
			head2_pivot.localEulerAngles = new Vector3(cur_xangle, 0, 0);
		}
	}
	
	/// <summary>
	/// Remote copies only forward Shoot; recoil and cooldown are applied by the owner alone.
	/// </summary>
	[RPC]
	void ShootCanon()
	{
		transform.SendMessage("Shoot");
	}
	
	/// <summary>
	/// Runs as a local coroutine and as an RPC target. After startup_time it runs only if some
	/// battery has charge, and otherwise shuts down with the out-of-power sound.
	/// </summary>
	[RPC]
	IEnumerator BeginCanon()
	{
		if(oneshot_audio && canon_activate_sound)
        	oneshot_audio.PlayOneShot(canon_activate_sound);
		
		is_starting = true;
		yield return new WaitForSeconds(startup_time);
		if(CheckPower()){
			if(rot_loop_audio){
				rot_loop_audio.clip = canon_rotation_sound;
				rot_loop_audio.loop = true;
				rot_loop_audio.volume = 0;
			}
			is_running = true;
		}else{
			StopCanon();
			if(oneshot_audio && canon_out_of_power_sound)
       			oneshot_audio.PlayOneShot(canon_out_of_power_sound);
		}
		is_starting = false;
	}
	
	/// <summary>
	/// Remote mirror of a turn-off: plays the sound, then stops.
	/// </summary>
	[RPC]
	void StopCanonTurnOff()
	{
		if(oneshot_audio && canon_deactivate_sound)
        	oneshot_audio.PlayOneShot(canon_deactivate_sound);
		StopCanon();
	}
	
	void StopCanon()
	{
		if(rot_loop_audio)
			rot_loop_audio.Stop();
		is_running = false;
	}
	
	/// <summary>
	/// Starts a fresh copy of itself after each pass, so it keeps running even after the turret
	/// breaks, though it then does nothing.
	/// </summary>
	IEnumerator UpdateCheckPower()
	{
		yield return new WaitForSeconds(1f);
		
		if(!is_broke){
			if(is_running && !CheckPower()){
				StopCanon();
				if(oneshot_audio && canon_out_of_power_sound)
       				oneshot_audio.PlayOneShot(canon_out_of_power_sound);
			}
			
			// The overvolt check also runs while the turret is off, so overcharged batteries break
			// an idle turret.
			float highest_volt = GetHighestVolt();
			
			if(highest_volt > overheat_volt){
				OvervoltCanon();
			}
		}
		
		StartCoroutine(UpdateCheckPower());
	}
	
	/// <summary>
	/// True if any listed battery has charge above zero; an empty list gives false.
	/// </summary>
	bool CheckPower()
	{	
		if(batteries.Count == 0){
			return false;
		}
		foreach(hb_battery bat in batteries){
			if(bat != null){
				if(bat.cur_power > 0){
					return true;
				}
			}else{
				Debug.Log("hb_battery could not be found when checking for power ... with :"+bat.ToString());
			}
		}
		return false;
	}
	
	void OvervoltCanon()
	{
		is_broke = true;
		StopCanon();
		
         if (oneshot_audio && canon_overpower_sound)
            oneshot_audio.PlayOneShot(canon_overpower_sound);
		if(overpower_die_effect)
			Instantiate(overpower_die_effect, transform.position, Quaternion.identity);
	}
	
	/// <summary>
	/// Splits the amount evenly over the charged batteries; 0.3 over three gives 0.1 each. With
	/// none charged, the second loop skips every battery, so the division never runs.
	/// </summary>
	void UsePower(float amount)
	{
		int active_batteries = 0;
		foreach(hb_battery bat in batteries){
			if(bat!=null && bat.cur_power > 0)
				active_batteries ++;
		}
		foreach(hb_battery bat in batteries){
			if(bat!=null && bat.cur_power > 0)
				bat.cur_power -= amount/active_batteries;
		}
	}
	
	/// <summary>
	/// Sums the volts of the charged batteries, so 12 V plus 12 V gives 24; an empty list returns
	/// 1.
	/// </summary>
	float GetHighestVolt()
	{
		if(batteries.Count == 0){
			return 1;
		}
		float highest_volt = 0;
		foreach(hb_battery bat in batteries){
			if(bat!=null && bat.cur_power > 0)
				highest_volt += bat.volt;
		}
		
		return highest_volt;
	}

	/// <summary>
	/// Breaks the turret for good, since nothing here clears is_broke, then plays the death sound
	/// and effect at the hit point.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point)
	{
		is_broke = true;
		StopCanon();
		if (oneshot_audio && canon_die_sound)
            oneshot_audio.PlayOneShot(canon_die_sound);
		if(kinetic_die_effect)
			Instantiate(kinetic_die_effect, hit_point, Quaternion.identity);
	}
	
	public void OnVaporizeDie()
	{
		is_broke = true;
		StopCanon();
		
		if (oneshot_audio && canon_vaporize_sound)
            oneshot_audio.PlayOneShot(canon_vaporize_sound);
		if(vaporize_die_effect)
			Instantiate(vaporize_die_effect, transform.position, Quaternion.identity);		
	}
	
	
	/// <summary>
	/// The owner writes pitch then yaw, and receivers read them in the same order into their own
	/// angles, which Update then clamps and applies.
	/// </summary>
	void OnSerializeNetworkView(BitStream stream)
	{
		float synced_xrotation = 0;
		float synced_yrotation = 0;
		if(stream.isWriting){
			synced_xrotation = cur_xangle;
			synced_yrotation = cur_yangle;
			
			stream.Serialize(ref synced_xrotation);
			stream.Serialize(ref synced_yrotation);
		}else{
			stream.Serialize(ref synced_xrotation);
			stream.Serialize(ref synced_yrotation);
			
			cur_xangle = synced_xrotation;
			cur_yangle = synced_yrotation;
		}
	}
	
	/// <summary>
	/// Wraps by at most one turn, then clamps: 200 becomes -160 and -400 becomes -40, while values
	/// from -360 to 180 pass straight to the clamp.
	/// </summary>
	float ClampAngle(float angle, float min, float max) {
		if (angle < -360)
			angle += 360;
		if (angle > 180)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}
}
