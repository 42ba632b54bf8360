/*
 * Drives a propeller engine on the rigidbody two parents up. Update reads throttle input from the
 * seat set through SetInputControler and ActivateInput, eases cur_rpm toward rpm_to, burns fuel
 * and turns rpm into force and counter-torque, which FixedUpdate then applies. Starting runs the
 * BeginEngine coroutine, which waits startup_time and checks for fuel before the engine counts as
 * running. A coroutine that restarts itself rechecks fuel every second, stops a dry engine and
 * refreshes avg_fuel_power. Throttle changes, starts and stops are sent to other peers by RPC, and
 * only from the network view that is mine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_propellor_engine:MonoBehaviour {
	
	public Transform blade;
	public Transform blur_blade;
	public bool start_as_running=false;
	public AudioSource oneshot_audio;
	public AudioSource loop_audio;
	public AudioClip engine_startup_sound;
	public AudioClip engine_nofuel_sound;
	public AudioClip engine_loop_sound;
	public AudioClip engine_end_sound;
	public AudioClip engine_outoffuel_sound;
	public ParticleSystem[] engine_exhausts;
	
	public float startup_time = 2;
	public float throttle_effect = 500;
	public float idle_rpm = 500;
	public float max_rpm=5000;
	/// <summary>
	/// rpm gained per second while speeding up; running down uses 1.5 times this rate.
	/// </summary>
	public float rpm_accel=300;		// rpm accel
	
	public float max_force=500;		// amount of force
	public float max_speed=800;
	public float max_anti_torque=100;
	public float fuel_consumption_rate = 0.1f;
	/// <summary>
	/// flips both the blade spin direction and the sign of the counter-torque.
	/// </summary>
	public int invert=1;// -1 or 1
	
	public float max_audio_pitch=5.0f;
	public float max_audio_volume=5.0f;

	/// <summary>
	/// set by either die handler; while true, Update ignores the start button, and nothing shown
	/// clears it.
	/// </summary>
	private bool is_broke = false;
	/// <summary>
	/// target rpm that cur_rpm is eased toward each frame; StopEngine sets it to 0 so the blade
	/// spins down.
	/// </summary>
	private float rpm_to=0.0f;
	public float cur_rpm = 0.0f;	
	private bool is_running = false;
	private bool is_starting = false;
	
	private Rigidbody body;
	
	private float cur_force;		// amount of cuurent force
	private float cur_anti_torque;		// amount of cuurent anti torque
	private float speed_fac;		// the effect the speed has in the propellor
	
	// fuel related stuff
	public List<hb_fuel_tank> fueltanks;

	// input related stuff	
	private Transform input_controler;
	private bool use_input=false;
	private eInput input;
	/// <summary>
	/// button and axis indices from eInput; -1 means not assigned.
	/// </summary>
	private int activation_input=-1;
	private int throttle_axis_input=-1;
	private int increase_throttle=-1;
	private int decrease_throttle=-1;
	
	// fuel
	public float avg_fuel_power=1.0f;

	void Start() {
		
		// the component is added by type name.
		this.gameObject.AddComponent("finder_hb");
		
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>() as eInput;
		
		// assumes the engine sits two levels below the vehicle's rigidbody.
		body = this.transform.parent.parent.rigidbody;
		
		if(start_as_running) {
			StartCoroutine(BeginEngine());
		}

		StartCoroutine(this.UpdateCheckFuel());
		
		// this does not cancel a start begun above, because BeginEngine only sets is_running after
		// its wait.
		is_running=false;
		
		foreach(ParticleSystem ps in engine_exhausts) {
			ps.enableEmission = false;
		}
	}
	
	// input stuff
	
	public void SetInputControler(Transform ic) {
		this.input_controler=ic;
	}

	public void ActivateInput(Transform seat) {
		// only the seat registered as input_controler can hand control to this engine.
		if(input_controler==seat) {
			use_input=true;
		}
	}
	
	public void DeactivateInput(Transform seat) {
		if(input_controler==seat) {
			use_input=false;
		}
	}

	public void SetInputFor(string inp, string input_for){
		// an unknown input_for is ignored.
		switch(input_for){
		case "activation_input":
			activation_input=input.FindButtonIndex(inp);
			break;
		case "increase_throttle":
			increase_throttle=input.FindButtonIndex(inp);
			break;
		case "decrease_throttle":
			decrease_throttle=input.FindButtonIndex(inp);
			break;
		case "throttle_axis_input":
			throttle_axis_input=input.FindButtonIndex(inp);
			break;
		}
	}
	
	//-------------------------------------------------------------------------------------
	// fuel stuff
	
	public void ClearFuelTanks() {
		fueltanks.Clear();
	}
	
	public void AddFuelTank(hb_fuel_tank ft){
		// duplicates are skipped so UseFuel never drains one tank twice per frame.
		if(!fueltanks.Contains(ft)) {fueltanks.Add(ft);}
	}
	
	void Update() {
		
		if(is_running) {
						
			if(throttle_axis_input!=-1) {
				if(input_controler!=null && use_input) {
					// maps the axis onto the idle..max range, e.g. axis 0.5 with idle 500 and max
					// 5000 gives 500+0.5*4500 = 2750.
					float new_rpm_to = idle_rpm+input.GetAxis(throttle_axis_input)*(max_rpm-idle_rpm);
					new_rpm_to = Mathf.Clamp(new_rpm_to,idle_rpm,max_rpm);
					// the RPC is sent only when the target actually changes, which saves network
					// traffic while the axis is held still.
					if(new_rpm_to != rpm_to) {
						rpm_to = new_rpm_to;
						if(Network.isClient || Network.isServer) {
							if(networkView && networkView.isMine) { networkView.RPC ("SetRPMTo", RPCMode.Others, rpm_to); }
						}
					}
				}
			}
			else {
				// without an axis, the buttons nudge rpm_to by throttle_effect per second;
				// clamping keeps a running engine at idle or above.
				if(input_controler!=null && use_input && input.GetButton(increase_throttle)) {
					rpm_to += throttle_effect*Time.deltaTime;
					rpm_to = Mathf.Clamp(rpm_to,idle_rpm,max_rpm);
					if(Network.isClient || Network.isServer) {
						if(networkView && networkView.isMine) { networkView.RPC ("SetRPMTo", RPCMode.Others, rpm_to); }
					}
				}
				if(input_controler!=null && use_input && input.GetButton(decrease_throttle)) {
					rpm_to -= throttle_effect*Time.deltaTime;
					rpm_to = Mathf.Clamp(rpm_to,idle_rpm,max_rpm);
					if(Network.isClient || Network.isServer) {
						if(networkView && networkView.isMine) { networkView.RPC ("SetRPMTo", RPCMode.Others, rpm_to); }
					}
				}
			} // throttle_axis_input!=-1
			
			// the activation button toggles a running engine off; the else branch below uses the
			// same button to start it.
			if( input_controler!=null && use_input && input.GetButtonDown(activation_input)) {
				StopEngine();
				if(oneshot_audio && engine_end_sound) {
					oneshot_audio.PlayOneShot(engine_end_sound);
				}
				if(Network.isClient || Network.isServer) {
					if(networkView && networkView.isMine) { networkView.RPC ("StopEngineTurnOff", RPCMode.Others); }
				}
			}
		} // if is_running: engine is running so use input to set rpm
		else {
			if(!is_broke) {
				// is_starting blocks a second BeginEngine while the startup wait is still in
				// progress.
				if( input_controler!=null && use_input && !is_starting && input.GetButtonDown(activation_input)) {
					StartCoroutine(BeginEngine());
					if(Network.isClient || Network.isServer) {
						if(networkView && networkView.isMine) { networkView.RPC ("BeginEngine", RPCMode.Others); }
					}
				}
			}
		}
		
		if(rpm_to<cur_rpm) {	// engine running down
			// the step is capped at the gap before the 1.5 factor is applied, e.g. rpm_accel 300
			// at dt 0.02 gives a step of 6*1.5 = 9 rpm per frame.
			cur_rpm -= (Mathf.Min(cur_rpm-rpm_to, rpm_accel*Time.deltaTime)*1.5f); // subtract some rpm;
		}
		
		if(rpm_to>cur_rpm) {	// engine speeding up
			cur_rpm += Mathf.Min(rpm_to-cur_rpm, rpm_accel*Time.deltaTime); // add some rpm
		}
		cur_rpm = Mathf.Clamp(cur_rpm, 0.0f, max_rpm);

		// fuel burn scales with rpm fraction, so an engine spun down to 0 uses none.
		this.UseFuel( fuel_consumption_rate * (cur_rpm/max_rpm) * Time.deltaTime );
		
		// forward velocity in the body's local space times 3.36; speed_fac is 1 at rest and 0.5 at
		// half of max_speed. It goes negative above max_speed, and FixedUpdate clamps that with
		// Max(0).
		float speed = (body.transform.InverseTransformDirection(body.velocity).z*3.36f); // engine fades with speed
		speed_fac = (1f-speed/max_speed);
		
		float rpm_factor = cur_rpm/max_rpm;
		cur_force = rpm_factor * max_force;
		// counter-torque grows linearly with rpm, with its sign taken from invert.
		cur_anti_torque = rpm_factor * max_anti_torque * invert;
		
		// update propellor
		if(cur_rpm > (max_rpm*(1.0f/5.0f))) { blur_blade.renderer.enabled=true; blade.renderer.enabled=false; } else { blade.renderer.enabled=true; blur_blade.renderer.enabled=false; }
		// rpm/60 turns per second times 360 degrees, e.g. 600 rpm spins 3600 degrees per second.
		if(blade.renderer.enabled) blade.Rotate(new Vector3(0.0f,0.0f,-cur_rpm*360.0f*Time.deltaTime*(1.0f/60.0f)*invert),Space.Self);
		if(blur_blade.renderer.enabled) blur_blade.Rotate(new Vector3(0.0f,0.0f,-cur_rpm*360.0f*Time.deltaTime*(1.0f/60.0f)*invert),Space.Self);
		
		// handle sound
		loop_audio.pitch = rpm_factor*max_audio_pitch;
		loop_audio.volume = rpm_factor*max_audio_volume;
	}
	
	void FixedUpdate() {
		if(body!=null) {
			// force along the engine's forward axis, applied at its position, scaled by fuel
			// quality, speed fade and the 10000 factor.
			body.AddForceAtPosition(this.transform.forward * avg_fuel_power * cur_force * Mathf.Max(0.0f,speed_fac) * Time.deltaTime * 10000, this.transform.position );
			// torque about the forward axis in the opposite direction, which counters the
			// propeller spin.
			body.AddTorque(this.transform.forward * avg_fuel_power * cur_anti_torque * Mathf.Max(0.0f,speed_fac) * Time.deltaTime * 10000 * -1.0f);
		}
	}
	
	/// <summary>
	/// as an RPC, peers start their copy by name, which replays the same sounds and timing.
	/// </summary>
	[RPC()]
	IEnumerator BeginEngine() {
		
		if(oneshot_audio && engine_startup_sound) {
			oneshot_audio.PlayOneShot(engine_startup_sound);
		}
		
		loop_audio.clip = engine_loop_sound;
		loop_audio.loop = true;
		loop_audio.volume = 0.0f;
		loop_audio.pitch = 1.0f;
		loop_audio.Play();
		
		is_starting = true;
		
		// during the wait, Update already eases cur_rpm toward idle even though is_running is
		// still false.
		rpm_to = idle_rpm;
		yield return new WaitForSeconds(startup_time);
		
		// if cur_rpm is already above idle at this point, rpm_to keeps that value instead of
		// dropping back.
		if(cur_rpm > rpm_to) {
			rpm_to = cur_rpm;	// cause the engine is reving!
		}
		
		// with no fuel the start fails: the no-fuel sound plays and rpm is sent back toward 0.
		if(CheckFuel()) {
			foreach(ParticleSystem ps in engine_exhausts) {
				ps.enableEmission = true;
			}
			is_running = true;
		}
		else {
			if(oneshot_audio && engine_nofuel_sound) {
				oneshot_audio.PlayOneShot(engine_nofuel_sound);
			}
			StopEngine();
			if(Network.isClient || Network.isServer) {
				if(networkView && networkView.isMine) { networkView.RPC ("StopEngineNoFuel", RPCMode.Others); }
			}
		}
		is_starting = false;
	}
	
	[RPC()]
	void StopEngineNoFuel() {
		if(oneshot_audio && engine_nofuel_sound) {
			oneshot_audio.PlayOneShot(engine_nofuel_sound);
		}
		this.StopEngine();
	}
	
	[RPC()]
	void StopEngineOutOfFuel() {
		if(oneshot_audio && engine_outoffuel_sound) {
			oneshot_audio.PlayOneShot(engine_outoffuel_sound);
		}
		this.StopEngine();
	}

	[RPC()]
	void StopEngineTurnOff() {
		if(oneshot_audio && engine_end_sound) {
			oneshot_audio.PlayOneShot(engine_end_sound);
		}
		this.StopEngine();
	}

	[RPC()]
	void SetRPMTo(float rpmt) {
		rpm_to = rpmt;
	}
	
	void StopEngine() {
		rpm_to = 0.0f;		
		is_running = false;
		foreach(ParticleSystem ps in engine_exhausts) {
			ps.enableEmission = false;
		}
	}
	
	/// <summary>
	/// waits one second and starts a fresh copy of itself, giving a one-second polling loop that
	/// lasts as long as the component runs coroutines.
	/// </summary>
	IEnumerator UpdateCheckFuel() {
		yield return new WaitForSeconds(1.0f);
		if(is_running) {
			if(!this.CheckFuel()) {
				StopEngine();
				if(oneshot_audio && engine_outoffuel_sound) {
					oneshot_audio.PlayOneShot(engine_outoffuel_sound);
				}
				if(Network.isClient || Network.isServer) {
					if(networkView && networkView.isMine) { networkView.RPC ("StopEngineOutOfFuel", RPCMode.Others); }
				}
			}
		}
		
		avg_fuel_power=this.GetAvgFeulPower();
		
		StartCoroutine(this.UpdateCheckFuel());
	}
	
	private bool CheckFuel() {
		// an empty list means no fuel; null entries are logged and skipped, and the first tank
		// with fuel returns true.
		if(fueltanks.Count==0) {
			return false;
		}
		foreach(hb_fuel_tank ft in fueltanks) {
			if(ft!=null) {
				if(ft.cur_fuel>0) {
					return true;
				}
			}
			else {
				Debug.Log("hb_fuel_tank could not be found when checking for fuel ... with :"+ft);
			}
		}
		return false;
	} // CheckFuel
	
	/// <summary>
	/// splits the amount evenly over the tanks that still hold fuel, e.g. 0.1 over two tanks takes
	/// 0.05 from each; with none left, nothing is taken.
	/// </summary>
	private void UseFuel(float amount) {
		int fuel_tanks_available = 0;
		foreach(hb_fuel_tank ft in fueltanks) {
			if(ft!=null && ft.cur_fuel>0) {
				fuel_tanks_available++;
			}
		}
		foreach(hb_fuel_tank ft in fueltanks) {
			if(ft!=null && ft.cur_fuel>0) {
				ft.cur_fuel -= amount/fuel_tanks_available;
			}
		}
	}
	
	/// <summary>
	/// the mean fuel_power_factor of non-empty tanks. With no tanks it returns 1, but with tanks
	/// that are all empty it returns 0, which zeroes the force.
	/// </summary>
	private float GetAvgFeulPower() {
		if(fueltanks.Count==0) {
			return 1.0f;
		}
		int tank_count=0;
		float avg_fuel_power=0.0f;
		foreach(hb_fuel_tank ft in fueltanks) {
			if(ft!=null && ft.cur_fuel>0) {
				avg_fuel_power += ft.fuel_power_factor;
				tank_count++;
			}
		}
		if(tank_count > 0) {
			avg_fuel_power /= tank_count;
		}
		return avg_fuel_power;
	}
	
	
	// things for vehicles health system
	public void OnKineticDie(Vector3 hit_point) {
		is_broke=true;
		this.StopEngine();
	}
	
	public void OnVaporizeDie() {
		is_broke=true;
		StopEngine();
	}
	
	
} // hb_propellor_engine
