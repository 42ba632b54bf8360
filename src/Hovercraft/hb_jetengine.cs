/*
 * Simulates a jet engine that pushes the rigidbody two levels above it. Once the seat matching the
 * stored input controller is activated, player input moves a target rpm. Update eases the current
 * rpm toward that target, burns fuel from the attached tanks in proportion to rpm, switches the
 * afterburner, and drives audio and animation. FixedUpdate turns the rpm into a forward force,
 * scaled by fuel power and by how far the craft is below max_speed. A self-restarting coroutine
 * rechecks fuel each second, and in networked play the owning side mirrors starts, stops, throttle
 * and afterburner to other peers by RPC.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_jetengine : MonoBehaviour {
	public bool start_as_running;
	public float startup_time = 2.0f;
	public float throttle_effect = 800.0f;
	public float idle_rpm = 500.0f;
	public float max_rpm = 50000.0f;
	public float rpm_accel = 800.0f;
	public float max_force = 200.0f;
	public float fuel_consumption_rate = 0.1f;
	/// <summary>
	/// Mean fuel_power_factor of the non-empty tanks, refreshed once per second by UpdateCheckFuel
	/// and used as a multiplier on thrust.
	/// </summary>
	private float avg_fuel_power = 1.0f;
	public float max_speed = 600.0f;
	public float max_audio_pitch = 5.0f;
	public float max_audio_volume = 5.0f;
	
	public AudioSource oneshot_audio;
	public AudioSource loop_audio;
	public AudioSource burner_loop_audio;
	public AudioClip engine_startup_sound;
	public AudioClip engine_nofuel_sound;
	public AudioClip engine_loop_sound;
	public AudioClip afterburner_loop_sound;
	public AudioClip engine_end_sound;
	public AudioClip engine_outoffuel_sound;
	
	public Transform afterburner_effect;
	
	public Transform kinetic_die_effect;
	public Transform kinetic_damage_effect;
	
	public Transform vaporize_die_effect;
	
	private bool is_broke;
	
	/// <summary>
	/// Target rpm, set by throttle input, by engine start (idle_rpm) and by StopEngine (0);
	/// throttling keeps it within idle_rpm..max_rpm.
	/// </summary>
	private float rpm_to;
	/// <summary>
	/// Current rpm; it rises toward rpm_to at rpm_accel per second, falls 1.5 times as fast, and is
	/// clamped to 0..max_rpm.
	/// </summary>
	public float cur_rpm;
	private bool is_running;
	private bool is_starting;
	
	private Rigidbody body;
	private float cur_force;
	/// <summary>
	/// 1 minus forward speed over max_speed; FixedUpdate floors it at 0, so thrust fades out as the
	/// craft reaches max_speed.
	/// </summary>
	private float speed_fac;
	
	/// <summary>
	/// Button indices from eInput, filled by SetInputFor; each stays -1 until assigned.
	/// </summary>
	private int activation_input = -1;
	private int increase_throttle = -1;
	private int decrease_throttle = -1;
	private int afterburner_input = -1;
	private bool afterburner = false;
	private float afterburner_fac = 0.0f;
	
	public List<hb_fuel_tank> fueltanks;
	
	private Transform input_controler;
	private bool use_input;
	
	private eInput input;
	
	void Start() {
		gameObject.AddComponent<finder_hb>();
		
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		
		// The rigidbody that receives thrust is on this transform's grandparent, so the engine
		// must sit two levels below the craft body.
		body = transform.parent.parent.rigidbody;
		
		if (start_as_running==true) {StartCoroutine( BeginEngine() );}
		
		// The animation is never played forward: its speed is zeroed and Update scrubs its time to
		// show the burner flame level.
		if (animation) {
			animation[animation.clip.name].speed = 0;
			animation.Play();
		}
		afterburner_effect.SendMessage("PlayNotime",false);
		// Deactivates the effect and all its children, then reactivates only the root, so the root
		// stays active while its children are hidden until the afterburner lights.
		SetActiveRecursively(afterburner_effect.gameObject,false);
		afterburner_effect.gameObject.SetActive(true);
		
		is_running = false;
		
		// Starts the once-per-second fuel check loop, which keeps running for the component's
		// lifetime.
		StartCoroutine( UpdateCheckFuel() );
	}
	
	public void SetInputControler(Transform ic) {
		input_controler = ic;
	}
	/// <summary>
	/// Input only takes effect when the seat passed in is the same transform given to
	/// SetInputControler.
	/// </summary>
	public void ActivateInput(Transform seat) {
		if (input_controler == seat) {use_input = true;}
	}
	public void DeactivateInput(Transform seat) {
		if (input_controler == seat) {use_input = false;}
	}
	
	/// <summary>
	/// Maps a named role to a button index; unknown role names are ignored.
	/// </summary>
	public void SetInputFor(string inp, string input_for) {
		switch(input_for) {
			case "activation_input": activation_input = input.FindButtonIndex(inp); break;
			case "increase_throttle": increase_throttle = input.FindButtonIndex(inp); break;
			case "decrease_throttle": decrease_throttle = input.FindButtonIndex(inp); break;
			case "afterburner_input": afterburner_input = input.FindButtonIndex(inp); break;
		}
	}
	
	public void ClearFuelTanks() {
		fueltanks.Clear();
	}
	/// <summary>
	/// A tank already in the list is not added again, so UseFuel and GetAvgFeulPower never count it
	/// twice.
	/// </summary>
	public void AddFuelTank(hb_fuel_tank ft) {
		if (fueltanks.Contains(ft)==false) {fueltanks.Add(ft);}
	}
	
	void Update () {
		if (is_running==true) {
			// Holding throttle moves rpm_to by throttle_effect per second; with the default 800,
			// one second raises the target from 500 to 1300.
			if ( input_controler != null && use_input && input.GetButton( increase_throttle ) ) {
					rpm_to += throttle_effect * Time.deltaTime;
					rpm_to = Mathf.Clamp(rpm_to, idle_rpm, max_rpm);
					// Only the owner of the network view broadcasts the new target; other peers
					// apply it through SetRPMTo.
					if ( Network.isClient || Network.isServer ) {
						if ( networkView && networkView.isMine ) {
							networkView.RPC( "SetRPMTo", RPCMode.Others, rpm_to );
						}
					}
			}
			if ( input_controler != null && use_input && input.GetButton( decrease_throttle ) ) {
					rpm_to -= throttle_effect * Time.deltaTime;
					rpm_to = Mathf.Clamp(rpm_to, idle_rpm, max_rpm);
					if ( Network.isClient || Network.isServer ) {
						if ( networkView && networkView.isMine ) {
							networkView.RPC( "SetRPMTo", RPCMode.Others, rpm_to );
						}
					}
			}
			if ( input_controler != null && use_input && input.GetButtonDown( activation_input ) ) {
				StopEngine();
				if ( oneshot_audio && engine_end_sound ) {oneshot_audio.PlayOneShot(engine_end_sound);}
				if ( Network.isClient || Network.isServer ) {
					if ( networkView && networkView.isMine ) {
						networkView.RPC( "StopEngineTurnOff", RPCMode.Others );
					}
				}
			}
		}else{
			// is_starting blocks a second start press during the startup delay, and is_broke
			// blocks restarts after destruction.
			if ( is_broke==false && input_controler != null && use_input && is_starting==false && input.GetButtonDown( activation_input ) ) {
				StartCoroutine( BeginEngine() );
				if ( Network.isClient || Network.isServer ) {
					if ( networkView && networkView.isMine ) {
						networkView.RPC( "BeginEngine", RPCMode.Others );
					}
				}
			}
		}
		
		if (rpm_to < cur_rpm) {
			// Example with rpm_accel 800 and a 0.01 s frame: the step is min(gap, 8), times 1.5
			// when falling, so rpm drops 12 per frame but rises only 8. A falling gap under 8 is
			// crossed by half again, and the rise branch pulls it back on the next frame.
			cur_rpm -= Mathf.Min( cur_rpm - rpm_to, rpm_accel*Time.deltaTime )*1.5f;
		}
		if (rpm_to > cur_rpm) {
			cur_rpm += Mathf.Min( rpm_to - cur_rpm, rpm_accel*Time.deltaTime );
		}
		cur_rpm = Mathf.Clamp(cur_rpm, 0.0f, max_rpm);
		
		// Base burn is fuel_consumption_rate per second at max_rpm, shared across the non-empty
		// tanks; it continues while rpm winds down after a stop.
		UseFuel(fuel_consumption_rate * (cur_rpm/max_rpm) * Time.deltaTime);
		
		if (is_running==true) {
			if (input_controler != null && use_input) {
				// The afterburner only lights above 30% of max_rpm and burns an extra twice the
				// base rate, e.g. 0.2 per second at full rpm with the default rate.
				if ( input.GetButton( afterburner_input ) && (cur_rpm/max_rpm) > 0.3f ) {
					UseFuel(fuel_consumption_rate * 2.0f * (cur_rpm/max_rpm) * Time.deltaTime);
					if (afterburner==false) {
						afterburner = true;
						// Lighting multiplies both the speed cap and the force cap by 1.5, and
						// each unlit path divides them back, so the flag and these two values
						// change together.
						max_speed *= 1.5f;
						max_force *= 1.5f;
						afterburner_effect.SendMessage("Play",true);
						SetActiveRecursively(afterburner_effect.gameObject,true);
						
						burner_loop_audio.clip = afterburner_loop_sound;
						burner_loop_audio.loop = true;
						burner_loop_audio.Play();
						
						if ( Network.isClient || Network.isServer ) {
							if ( networkView && networkView.isMine ) {
								networkView.RPC( "StartAfterburner", RPCMode.Others );
							}
						}
					}
				}else{
					if (afterburner==true) {
						afterburner = false;
						max_speed /= 1.5f;
						max_force /= 1.5f;
						afterburner_effect.SendMessage("Play",false);
						SetActiveRecursively(afterburner_effect.gameObject,false);
						afterburner_effect.gameObject.SetActive(true);
						
						burner_loop_audio.Stop();
						
						if ( Network.isClient || Network.isServer ) {
							if ( networkView && networkView.isMine ) {
								networkView.RPC( "StopAfterburner", RPCMode.Others );
							}
						}
					}
				}
			}
		}else{
			// An engine that stops with the afterburner lit unlights it locally; no RPC is sent on
			// this path.
			if (afterburner==true) {
					afterburner = false;
					max_speed /= 1.5f;
					max_force /= 1.5f;
					afterburner_effect.SendMessage("Play",false);
					SetActiveRecursively(afterburner_effect.gameObject,false);
					afterburner_effect.gameObject.SetActive(true);
					
					burner_loop_audio.Stop();
			}
		}
		
		// Forward speed along the body's local z axis, scaled by 3.36 before comparison with
		// max_speed. With max_speed 600, a cur_speed of 300 gives speed_fac 0.5; with the
		// afterburner lit, max_speed is 900 and the same speed gives about 0.67.
		float cur_speed = body.transform.InverseTransformDirection(body.velocity).z * 3.36f;
			speed_fac = 1.0f - (cur_speed/max_speed);
		
		float cur_rpm_fac = cur_rpm/max_rpm;
		
		cur_force = cur_rpm_fac * max_force;
		
		// Pitch grows linearly with the rpm fraction, and volume is that pitch times
		// max_audio_volume; at half rpm with the defaults, pitch is 2.5.
		float audio_fac = cur_rpm_fac * max_audio_pitch;
			loop_audio.pitch = audio_fac;
			loop_audio.volume = audio_fac * max_audio_volume;
			
		if (is_running==true) {
			if (afterburner==true) {
				burner_loop_audio.volume = 1.0f;
			}else{
				// While running and unlit, the burner loop loses 20% of its remaining volume each
				// frame and is cut to silence once below 0.5.
				burner_loop_audio.volume = Mathf.Lerp(burner_loop_audio.volume, 0.0f, 0.2f);
				if (burner_loop_audio.volume < 0.5f) {burner_loop_audio.volume = 0.0f;}
			}
		}
		
			
		if (animation) {
			// Unlit, the target flame position is 90% of the rpm fraction with up to ±10% relative
			// flicker. Lit, it is 20% of the rpm fraction plus an absolute flicker of ±0.1. The
			// result is smoothed by 20% per frame and mapped onto the clip length.
			float tar_burner_fac = 0.0f;
			
			if (afterburner==false) {
				tar_burner_fac = cur_rpm_fac * 0.9f;
				tar_burner_fac += (-0.1f + Random.value*0.2f) * cur_rpm_fac;
			}else{
				tar_burner_fac = cur_rpm_fac * 0.2f;
				tar_burner_fac += (-0.1f + Random.value*0.2f);
			}
			
			afterburner_fac = Mathf.Lerp(afterburner_fac, tar_burner_fac, 0.2f);
			animation[animation.clip.name].time = afterburner_fac * animation[animation.clip.name].length;
		}
	}
	
	void FixedUpdate () {
		if (body!=null) {
			// Thrust is applied at the engine's own position along its forward axis, so an engine
			// placed off the centre of mass also turns the body.
			body.AddForceAtPosition( transform.forward * avg_fuel_power * cur_force * Mathf.Max(0.0f,speed_fac) * Time.deltaTime * 10000.0f, transform.position );
		}
	}
	
	/// <summary>
	/// Startup coroutine, also invoked remotely by RPC. It starts the loop sound silent, targets
	/// idle_rpm, waits startup_time, and only then checks fuel to decide between running and
	/// stopping.
	/// </summary>
	[RPC] IEnumerator BeginEngine( ) {
		if ( oneshot_audio && engine_startup_sound ) {oneshot_audio.PlayOneShot(engine_startup_sound);}
		
		loop_audio.clip = engine_loop_sound;
		loop_audio.loop = true;
		loop_audio.volume = 0.0f;
		loop_audio.pitch = 0.0f;
		loop_audio.Play();
		is_starting = true;
		
		rpm_to = idle_rpm;
		yield return new WaitForSeconds (startup_time);
		
		// Keeps any rpm already above idle, so restarting a spinning engine does not lower its
		// target.
		if (cur_rpm>rpm_to) {rpm_to = cur_rpm;}
		
		if ( CheckFuel() == true ) {
			is_running = true;
		}else{
			StopEngine();
			if ( oneshot_audio && engine_nofuel_sound ) {oneshot_audio.PlayOneShot(engine_nofuel_sound);}
			if ( Network.isClient || Network.isServer ) {
				if ( networkView && networkView.isMine ) {
					networkView.RPC( "StopEngineNoFuel", RPCMode.Others );
				}
			}
		}
		is_starting = false;
	}
	
	/// <summary>
	/// The three RPC stop variants differ only in the sound they play before StopEngine.
	/// </summary>
	[RPC] void StopEngineNoFuel( ) {
		if ( oneshot_audio && engine_nofuel_sound ) {oneshot_audio.PlayOneShot(engine_nofuel_sound);}
		
		StopEngine();
	}
	
	[RPC] void StopEngineOutOfFuel( ) {
		if ( oneshot_audio && engine_outoffuel_sound ) {oneshot_audio.PlayOneShot(engine_outoffuel_sound);}
		
		StopEngine();
	}
	
	[RPC] void StopEngineTurnOff( ) {
		
		if ( oneshot_audio && engine_end_sound ) {oneshot_audio.PlayOneShot(engine_end_sound);}
		
		StopEngine();
	}
	
	/// <summary>
	/// Stopping only zeroes the target; cur_rpm, thrust and fuel burn then decay through Update's
	/// ramp instead of cutting off at once.
	/// </summary>
	void StopEngine () {
		rpm_to = 0.0f;
		is_running = false;
	}
	
	[RPC] void SetRPMTo ( float rpmt ) { rpm_to = rpmt; }
	
	/// <summary>
	/// Remote counterpart of lighting the afterburner in Update, with the same 1.5 scaling but
	/// without rebroadcasting.
	/// </summary>
	[RPC] void StartAfterburner ( ) {
		afterburner = true;
		max_speed *= 1.5f;
		max_force *= 1.5f;
		afterburner_effect.SendMessage("Play",true);
		SetActiveRecursively(afterburner_effect.gameObject,true);
		
		burner_loop_audio.clip = afterburner_loop_sound;
		burner_loop_audio.loop = true;
		burner_loop_audio.Play();
	}
	[RPC] void StopAfterburner ( ) {
		afterburner = false;
		max_speed /= 1.5f;
		max_force /= 1.5f;
		afterburner_effect.SendMessage("Play",false);
		SetActiveRecursively(afterburner_effect.gameObject,false);
		afterburner_effect.gameObject.SetActive(true);
		
		burner_loop_audio.Stop();
	}
	
	/// <summary>
	/// Waits one second, stops a running engine whose tanks are all empty, and refreshes
	/// avg_fuel_power. It then starts a new copy of itself to repeat.
	/// </summary>
	IEnumerator UpdateCheckFuel() {
		yield return new WaitForSeconds (1);
		
		if ( is_running == true && CheckFuel() == false ) {
			StopEngine();
			if ( oneshot_audio && engine_outoffuel_sound ) {oneshot_audio.PlayOneShot(engine_outoffuel_sound);}
			if ( Network.isClient || Network.isServer ) {
				if ( networkView && networkView.isMine ) {
					networkView.RPC( "StopEngineOutOfFuel", RPCMode.Others );
				}
			}
		}
		
		avg_fuel_power = GetAvgFeulPower();
		
		StartCoroutine( UpdateCheckFuel() );
	}
	
	/// <summary>
	/// Returns true as soon as any tank holds fuel; returns false for an empty list or when every
	/// tank is null or empty.
	/// </summary>
	bool CheckFuel () {
		if (fueltanks.Count==0) {return false;}
		foreach (hb_fuel_tank cur_ft in fueltanks) {
			if (cur_ft!=null) {
				if (cur_ft.cur_fuel>0.0f) {return true;}
			}else{
				Debug.Log("hb_fuel_tank could not be found when checking for fuel ... with :" + cur_ft.ToString() );
			}
		}
		return false;
	}
	/// <summary>
	/// Splits the amount evenly over the tanks with fuel left; 0.3 across three non-empty tanks
	/// takes 0.1 from each. A tank can end up below zero by at most one share.
	/// </summary>
	void UseFuel ( float amount ) {
		int num_not_empty = 0;
		foreach (hb_fuel_tank cur_ft in fueltanks) {
			if (cur_ft!=null && cur_ft.cur_fuel>0.0f) {num_not_empty++;}
		}
		foreach (hb_fuel_tank cur_ft in fueltanks) {
			if (cur_ft!=null && cur_ft.cur_fuel>0.0f) {
				cur_ft.cur_fuel -= amount/num_not_empty;
			}
		}
	}
	/// <summary>
	/// With no tanks the multiplier is 1; if every tank is empty or null it is 0, which removes
	/// thrust. Factors of 1.0 and 0.5 in two non-empty tanks average to 0.75.
	/// </summary>
	float GetAvgFeulPower () {
		if (fueltanks.Count==0) {return 1.0f;}
		int num_not_empty = 0;
		float tot_power = 0.0f;
		foreach (hb_fuel_tank cur_ft in fueltanks) {
			if (cur_ft!=null && cur_ft.cur_fuel>0.0f) {tot_power += cur_ft.fuel_power_factor;num_not_empty++;}
		}
		if (num_not_empty>0) {tot_power /= num_not_empty;}
		return tot_power;
	}
	
	/// <summary>
	/// Applies SetActive depth-first to the object and every descendant.
	/// </summary>
	void SetActiveRecursively (GameObject obj, bool bl) {
		obj.SetActive(bl);
		foreach (Transform child in obj.transform) {
			SetActiveRecursively(child.gameObject,bl);
		}
	}
	
	/// <summary>
	/// Marks the engine broken so it can no longer be started, and lets the rpm run down.
	/// </summary>
	public void OnKineticDie ( Vector3 hit_point ) {
		is_broke = true;
		StopEngine();
	}
	public void OnVaporizeDie ( ) {
		is_broke = true;
		StopEngine();
	}
}
