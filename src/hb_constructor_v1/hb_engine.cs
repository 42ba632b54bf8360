/*
 * Simulates a vehicle engine that turns a seated player's throttle, clutch and gear input into
 * motor torque on registered WheelColliders, while burning fuel from registered tanks and driving
 * loop audio and exhaust particles. Each LateUpdate reads wheel rpm, handles start and stop,
 * gearing and clutch, blends wheel-driven and throttle-driven rpm by cur_ambri, then burns fuel
 * and pushes torque. BeginEngine holds is_starting for startup_time before checking fuel, and a
 * self-repeating coroutine stops an empty engine and refreshes the fuel power factor. The
 * network-view owner mirrors state changes to other peers through RPCs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_engine : MonoBehaviour {
	
	public bool start_as_running = false;
	/// <summary>
	/// When true the clutch follows the clutch axis; when false HandleAmbri engages it
	/// automatically from throttle.
	/// </summary>
	public bool manual_ambri = false;
	
	/// <summary>
	/// Indexed by cur_gear: gear 0 is treated as neutral, positive gears index directly, and
	/// reverse (-1) borrows slot 1 with the torque sign flipped, so reverse needs at least two
	/// entries.
	/// </summary>
	public float[] gear_ratio;
	public float global_gear_ratio = 1;
	
	public AudioSource loop_audio;
	public AudioSource oneshot_audio;
	
	public AudioClip engine_startup_sound;
	public AudioClip engine_loop_sound;
	public AudioClip engine_end_sound;
	public AudioClip engine_outoffuel_sound;
	
	public AudioClip engine_gearup_sound;
	public AudioClip engine_geardown_sound;
	public AudioClip engine_gearnutral_sound;
	
	public ParticleSystem[] engine_exhausts;
		
	public float startup_time = 2.0f;
	public float min_rpm = 100;
	public float max_rpm = 5000;
	/// <summary>
	/// Engine rpm band that automatic shifting tries to keep the current gear inside.
	/// </summary>
	public float min_gear_rpm = 1000;
	public float max_gear_rpm = 3000;
	public float torque = 50;
	/// <summary>
	/// Selects button-driven gear changes (true) or automatic shifting in HandleGearing (false).
	/// </summary>
	public bool manual = true;
	
	/// <summary>
	/// Minimum seconds between two automatic shifts.
	/// </summary>
	public float min_shift_time = 2.0f;
	
	public float fuel_consumption_rate = 0.1f;
	
	public float max_audio_pitch = 5.0f;
	public float max_audio_volume = 5.0f;
	
	private bool is_broke = false;
	
	private bool is_running = false;
	private bool is_starting = false;
	
	public int cur_gear = 0;
	public float cur_rpm = 0;
	
	/// <summary>
	/// Blend factor in 0..1: 1 lets rpm follow the throttle and sends no torque, 0 ties rpm to the
	/// wheels and sends full torque.
	/// </summary>
	public float cur_ambri = 1.0f;
		
	/// <summary>
	/// Torque multiplier refreshed each second from the tanks; stays 1 until the first refresh.
	/// </summary>
	private float avg_fuel_power = 1;
	
	private float smooth_rpm_sound = 0;
	
	private float last_gear_shift_time = 0;
	
	private float cur_throttle_input = 0.0f;
	private float cur_clutch_input = 0.0f;
	
	public List<WheelCollider> wheels = new List<WheelCollider>();
	
	public List<hb_fuel_tank> fueltanks = new List<hb_fuel_tank>();
	
	private Transform input_controler;
	private bool use_input = false;
	
	/// <summary>
	/// Indices returned by eInput.FindButtonIndex; stay -1 until SetInputFor assigns them.
	/// </summary>
	private int activation_input = -1;
	private int throttle_input = -1;
	private int clutch_input = -1;
	private int gear_up = -1;
	private int gear_down = -1;
	private eInput input;
	
	/// <summary>
	/// With start_as_running, is_running is set at once and BeginEngine still runs, its fuel check
	/// bypassed by the same flag; only the other branch starts the repeating fuel check. Exhausts
	/// start off either way and BeginEngine turns them on after startup_time.
	/// </summary>
	private void Start(){
		
		gameObject.AddComponent<finder_hb>();
		
		input = (eInput)GameObject.FindGameObjectWithTag("persistant").GetComponent("eInput");
		
		if (start_as_running) {
			StartCoroutine(BeginEngine());
			is_running = true;
		}
		else{
			StartCoroutine(UpdateCheckFuel());
			is_running = false;
		}
		
		foreach(ParticleSystem ps in engine_exhausts){
			ps.enableEmission = false;
		}
		
	}
	
	public void SetInputControler(Transform ic){
		input_controler = ic;
	}
	
	/// <summary>
	/// Only the seat previously registered through SetInputControler can enable input; any other
	/// seat is ignored.
	/// </summary>
	public void ActivateInput(Transform seat){
		if(input_controler == seat){
			use_input = true;
		}
	}
	
	public void DeactivateInput(Transform seat){
		if(input_controler == seat){
			use_input = false;
			// Zeroing and broadcasting the throttle keeps remote copies from holding the last
			// throttle value after the driver leaves.
			cur_throttle_input = 0.0f;
			if(Network.isClient || Network.isServer){
				if (networkView && networkView.isMine) {
					networkView.RPC("SetThrottleInput", RPCMode.Others, cur_throttle_input);
				}
			}
		}
	}
	
	/// <summary>
	/// Maps a role name to an eInput index; names not listed leave every index unchanged.
	/// </summary>
	public void SetInputFor(string inp, string input_for){
		
		switch(input_for){
		case "activation_input":
			activation_input = input.FindButtonIndex(inp);
			break;
		case "throttle_input":
			throttle_input = input.FindButtonIndex(inp);
			break;
		case "gear_up":
			gear_up = input.FindButtonIndex(inp);
			break;
		case "gear_down":
			gear_down = input.FindButtonIndex(inp);
			break;
		case "clutch_input":
			clutch_input = input.FindButtonIndex(inp);
			break;
		}
		
	}
	
	#region hb_fuel_tank
	#region add + remove
	public void ClearFuelTanks(){
		fueltanks.Clear();
	}
	
	/// <summary>
	/// Duplicates are skipped so each tank is counted once when fuel is split.
	/// </summary>
	public void AddFuelTank(hb_fuel_tank ft){
		if(!fueltanks.Contains(ft)){
			fueltanks.Add(ft);	
		}
	}
	#endregion
	#endregion hb_fuel_tank
	
	#region hb_suspension_wheel
	#region add + remove
	
	public void ClearWheels(){
		wheels.Clear();
	}
	
	/// <summary>
	/// Duplicate colliders are skipped because SetTorque divides torque by the wheel count.
	/// </summary>
	public void AddWheel(WheelCollider wc){
		if(!wheels.Contains(wc)){
			wheels.Add(wc);
		}
	}
	
	#endregion
	#endregion hb_suspension_wheel
	
	#region engine methods
	
	private void LateUpdate() {
		
		// With no wheels registered this stays 0, so needed_rpm is 0 and rpm depends only on the
		// throttle target.
		float wheel_rpm = 0;
		
		if (wheels.Count > 0){
			wheel_rpm = GetRpm();
		}
		
		if (is_running) {
			
			if ((input_controler != null) && (use_input)) {
				// check for stop
				if(input.GetButtonDown(activation_input)){
					StopEngine();
					if (oneshot_audio && engine_end_sound) {
						oneshot_audio.PlayOneShot(engine_end_sound);
					}
					if(Network.isClient || Network.isServer){
						if (networkView && networkView.isMine) {
							networkView.RPC("StopEngineTurnOff", RPCMode.Others);
						}
					}
				}
				// get throttle
				cur_throttle_input = input.GetAxis(throttle_input);
				
				// The owner broadcasts throttle every frame while driving, not only when it
				// changes.
				if(Network.isClient || Network.isServer){
					if (networkView && networkView.isMine) {
						networkView.RPC("SetThrottleInput", RPCMode.Others, cur_throttle_input);
					}
				}
				
			}
			
			// Gearing runs before HandleAmbri so the clutch rule sees this frame's gear.
			HandleGearing(wheel_rpm);
			HandleAmbri();
			
		}
		else {
			// is_starting blocks a second BeginEngine during startup, and is_broke blocks
			// restarting after destruction.
			if (!is_broke && (input_controler != null) && (use_input) && (!is_starting)) {
				if (input.GetButtonDown(activation_input)) {
					StartCoroutine(BeginEngine());
					if(Network.isClient || Network.isServer){
						if (networkView && networkView.isMine) {
							networkView.RPC("BeginEngine", RPCMode.Others);
						}
					}
				}
			}
		}
		
		// Rpm the engine would turn at if fully coupled; Abs on cur_gear makes reverse use slot 1.
		// Example: wheel rpm 200, ratio 3, global 1 gives 600.
		float needed_rpm = Mathf.Abs(wheel_rpm) * gear_ratio[Mathf.Abs(cur_gear)] * global_gear_ratio;
		
		float desired_rpm = 0;
		
		// Throttle target: min_rpm 100, max_rpm 5000 and throttle 0.5 give 100 + 4900 × 0.5 =
		// 2550; negative throttle counts by magnitude.
		desired_rpm = min_rpm + ((max_rpm - min_rpm) * Mathf.Max(0, Mathf.Abs(cur_throttle_input)));
		
		if (!is_running) {
			desired_rpm = 0;
		}
		
		// Applied last, so during startup the engine idles at min_rpm whatever the throttle.
		if (is_starting) {
			desired_rpm = min_rpm;
		}
		
		// cur_ambri 1 gives the throttle target, 0 gives wheel rpm nudged 1% toward it by the 0.01
		// floor. With needed 600, desired 2550 and cur_ambri 0.5 the result is 1575.
		cur_rpm = Mathf.Lerp(needed_rpm, desired_rpm, Mathf.Max(0.01f, cur_ambri));
		
		// Burn scales with rpm fraction and throttle magnitude: rate 0.1, 2500 of 5000 rpm, full
		// throttle and a 0.02 s frame burn 0.001.
		UseFuel(fuel_consumption_rate * (cur_rpm / max_rpm) * Mathf.Abs(cur_throttle_input) * Time.deltaTime);
		
		
		// Automatic mode moves out of neutral into first gear once rpm exceeds max_gear_rpm.
		if (!manual)
			if ((cur_rpm > max_gear_rpm) && (cur_gear == 0))
				cur_gear = 1;
		
		// Moves 20% of the way toward cur_rpm each frame, so pitch and volume lag sudden rpm
		// jumps.
		smooth_rpm_sound = Mathf.Lerp(smooth_rpm_sound, cur_rpm, 0.2f);
		
		if (is_running && loop_audio) {
			// Example: smoothed 2500 of max 5000 gives 0.5, scaled by max_audio_pitch and
			// max_audio_volume.
			float audio_pitch = smooth_rpm_sound / max_rpm;
			loop_audio.pitch = Mathf.Clamp(audio_pitch, 0.0f, 1.0f) * max_audio_pitch;
			loop_audio.volume = Mathf.Clamp(audio_pitch, 0.0f, 1.0f) * max_audio_volume;
		}
		
		// At or above max_rpm no new torque is fed, acting as a limiter.
		if (is_running && cur_rpm < max_rpm) {
			// Torque 50, fuel factor 1, ratio 2, global 1, full throttle and cur_ambri 0 give 50 ×
			// 2 × 0.02 × 10000 = 20000 before SetTorque spreads it.
			if ( cur_gear >= 0 )
				// powering torque
				SetTorque((torque * avg_fuel_power) * gear_ratio[cur_gear] * global_gear_ratio * Mathf.Max(0, Mathf.Abs(cur_throttle_input)) * 0.02f * (1.0f - cur_ambri) * 10000);
			else
				// powering torque
				SetTorque((torque * avg_fuel_power) * gear_ratio[1] * global_gear_ratio * Mathf.Max(0, Mathf.Abs(cur_throttle_input)) * 0.02f * (1.0f - cur_ambri) * 10000 * -1);

		}
		else {
			// neutral torque
			SetTorque(0);
		}
		
	}
	
	private void FixedUpdate() {
	}
	
	/// <summary>
	/// Manual mode steps the gear on button presses and clamps to -1..last slot; automatic mode
	/// leaves reverse for neutral on forward throttle, shifts to keep rpm inside the gear band, and
	/// selects reverse when throttle drops below -0.1.
	/// </summary>
	private void HandleGearing(float wheel_rpm) {
		
		if (manual) {
			
			if ((input_controler != null) && (use_input)) {
			
				if (input.GetButtonDown(gear_up)) {
					cur_gear++;
					
					// Landing on gear 0 plays the neutral clip; any other gear plays the shift
					// clip.
					if ((cur_gear == 0) && (cur_gear >= -1 ) && cur_gear < gear_ratio.Length) {
						if (oneshot_audio && engine_gearnutral_sound) {
							oneshot_audio.PlayOneShot(engine_gearnutral_sound);
						}
					}
					else {
						if (oneshot_audio && engine_gearup_sound) {
							oneshot_audio.PlayOneShot(engine_gearup_sound);
						}
					}
					
					if(Network.isClient || Network.isServer){
						if (networkView && networkView.isMine) {
							networkView.RPC("GearUp", RPCMode.Others);
						}
					}
					
				}

				if (input.GetButtonDown(gear_down)) {
					cur_gear--;
					
					if ((cur_gear == 0) && (cur_gear >= -1 ) && cur_gear < gear_ratio.Length) {
						if (oneshot_audio && engine_gearnutral_sound) {
							oneshot_audio.PlayOneShot(engine_gearnutral_sound);
						}
					}
					else {
						if (oneshot_audio && engine_geardown_sound) {
							oneshot_audio.PlayOneShot(engine_geardown_sound);
						}
					}
					
					if(Network.isClient || Network.isServer){
						if (networkView && networkView.isMine) {
							networkView.RPC("GearDown", RPCMode.Others);
						}
					}
					
					
				}
				
				// Remote copies apply the same clamp themselves in GearUp and GearDown.
				cur_gear = Mathf.Clamp(cur_gear, -1, gear_ratio.Length - 1);
			
			}
			
		}
		else {
		
		if ((cur_gear == -1) && (cur_throttle_input > 0.1f))
			cur_gear = 0;
		
		if(cur_gear >= 0){
			
			float engine_rpm = wheel_rpm * gear_ratio[cur_gear] * global_gear_ratio;
			
			// Upshift picks the lowest forward gear under max_gear_rpm. Example: wheel rpm 500,
			// ratios {0,4,2,1}, max 1500: gear 1 gives 2000, gear 2 gives 1000, so gear 2 is
			// chosen.
			if (((Time.time > (last_gear_shift_time + min_shift_time)) && (engine_rpm > max_gear_rpm))) {
				for (int i = 1; i < gear_ratio.Length; i++) {
					if (wheel_rpm * gear_ratio[i] * global_gear_ratio < max_gear_rpm) {
						cur_gear = i;
						
						last_gear_shift_time = Time.time;
						
						if ((cur_gear == 0) && (cur_gear >= -1 ) && cur_gear < gear_ratio.Length) {
							if (oneshot_audio && engine_gearnutral_sound) {
								oneshot_audio.PlayOneShot(engine_gearnutral_sound);
							}
						}
						else {
							if (oneshot_audio && engine_gearup_sound) {
								oneshot_audio.PlayOneShot(engine_gearup_sound);
							}
						}
						
						break;
					}
				}
			}
			
			// Scans from the highest gear down and takes the first above min_gear_rpm; an upshift
			// earlier in this call resets the timer, which blocks this check.
			if (((Time.time > (last_gear_shift_time + min_shift_time)) && (engine_rpm < min_gear_rpm))) {
				for (int i = (gear_ratio.Length - 1); i > 0; i--) {
					if (wheel_rpm * gear_ratio[i] * global_gear_ratio > min_gear_rpm) {
						cur_gear = i;
						
						last_gear_shift_time = Time.time;
						
						if ((cur_gear == 0) && (cur_gear >= -1 ) && cur_gear < gear_ratio.Length) {
							if (oneshot_audio && engine_gearnutral_sound) {
								oneshot_audio.PlayOneShot(engine_gearnutral_sound);
							}
						}
						else {
							if (oneshot_audio && engine_geardown_sound) {
								oneshot_audio.PlayOneShot(engine_geardown_sound);
							}
						}
						
						break;
					}
				}
			}
		}
		// Reverse is chosen from any gear as soon as throttle falls below -0.1, without waiting
		// for min_shift_time.
		if ((cur_throttle_input < -0.1f))
			cur_gear = -1;
		
	}
	}
	
	/// <summary>
	/// Mirror of a manual upshift run on remote copies, with the same sound choice and clamp as the
	/// local path.
	/// </summary>
	[RPC]
	private void GearUp() {
		cur_gear++;
		
		if ((cur_gear == 0) && (cur_gear >= -1 ) && cur_gear < gear_ratio.Length) {
			if (oneshot_audio && engine_gearnutral_sound) {
				oneshot_audio.PlayOneShot(engine_gearnutral_sound);
			}
		}
		else {
			if (oneshot_audio && engine_gearup_sound) {
				oneshot_audio.PlayOneShot(engine_gearup_sound);
			}
		}
		
		cur_gear = Mathf.Clamp(cur_gear, -1, gear_ratio.Length - 1);
	}
	
	[RPC]
	private void GearDown() {
		cur_gear--;
					
		if ((cur_gear == 0) && (cur_gear >= -1 ) && cur_gear < gear_ratio.Length) {
			if (oneshot_audio && engine_gearnutral_sound) {
				oneshot_audio.PlayOneShot(engine_gearnutral_sound);
			}
		}
		else {
			if (oneshot_audio && engine_geardown_sound) {
				oneshot_audio.PlayOneShot(engine_geardown_sound);
			}
		}
						
		cur_gear = Mathf.Clamp(cur_gear, -1, gear_ratio.Length - 1);
	}
	
	/// <summary>
	/// Manual clutch uses the clutch axis magnitude, forced to 1 when stopped or in neutral.
	/// Automatic clutch snaps to 1 on near-zero throttle and otherwise eases toward 0 at 1 per
	/// second, so full engagement from open takes one second.
	/// </summary>
	private void HandleAmbri() {
		
		if (manual_ambri) {
			if ((input_controler != null) && (use_input)) cur_clutch_input = input.GetAxis(clutch_input);
			
			if((Network.isClient || Network.isServer) && (input_controler != null) && (use_input)){
				if (networkView && networkView.isMine) {
					networkView.RPC("SetClutchInput", RPCMode.Others, cur_clutch_input);
				}
			}
			
			if(!is_running || cur_gear == 0){
				cur_ambri = 1.0f;
			}
			else{
				cur_ambri = Mathf.Abs(cur_clutch_input);
			}
		}
		else {
		
			if(!is_running || cur_gear == 0 || Mathf.Abs(cur_throttle_input) < 0.1f){
				cur_ambri = 1.0f;
			}
			else{
				cur_ambri = Mathf.MoveTowards(cur_ambri, 0.0f, Time.deltaTime);
			}
		}
	}
	
	/// <summary>
	/// Returns the smallest signed rpm among non-null wheels, so reversing wheels give negative
	/// values; if every entry is null the 100000000 start value is returned.
	/// </summary>
	private float GetRpm(){
		float res = 100000000.0f;
		foreach(WheelCollider wc in wheels){
			if(wc != null){
				if(wc.rpm < res){
					res = wc.rpm;
				}
			}
		}
		return res;
	}
	
	/// <summary>
	/// Adds to each collider's motorTorque rather than assigning it, after dividing by half the
	/// wheel count, scaling by frame time and dividing by radius. Example: 20000 with 4 wheels
	/// gives 10000, × 0.02 s × 0.4 = 80, ÷ radius 0.5 = 160 added; an argument of 0 leaves
	/// motorTorque unchanged.
	/// </summary>
	private void SetTorque(float trq){
		bool call_apply = false;
		foreach(WheelCollider wc in wheels){
			if(wc != null){
				wc.motorTorque += ((trq / (wheels.Count / 2f)) * Time.deltaTime * 0.4f) / wc.radius; // (0.4 = fudge)
			}else{
				call_apply = true;
			}
		}
		if(call_apply){
			// may have broken some objects need to refind them
			transform.parent.BroadcastMessage("ApplyComponent");
			Debug.Log("engine lost wheelcollider so send to component apply to find it again");
		}
	}
	
	/// <summary>
	/// Receives the owner's throttle so remote copies compute the same rpm, fuel use and torque.
	/// </summary>
	[RPC]
	private void SetThrottleInput(float ti){
		cur_throttle_input = ti;
	}
	
	[RPC]
	private void SetClutchInput(float cl){
		cur_clutch_input = cl;
	}
	
	#endregion engine methods
	
	#region starts + stops the engine
	
	/// <summary>
	/// Holds is_starting for startup_time, then either engages (loop audio reset to pitch and
	/// volume 1, clutch opened, exhausts on) or stops with the out-of-fuel sound and tells peers.
	/// </summary>
	[RPC]
	private IEnumerator BeginEngine() {
		
		if (oneshot_audio && engine_startup_sound) {
			oneshot_audio.PlayOneShot(engine_startup_sound);
		}
		
		is_starting = true;
		
		yield return new WaitForSeconds(startup_time);
		
		// start_as_running bypasses the fuel check, so such an engine engages even with no tanks.
		if (CheckFuel() || start_as_running) {
			if (loop_audio && engine_loop_sound) {
				loop_audio.clip = engine_loop_sound;
				loop_audio.volume = 1.0f;
				loop_audio.pitch = 1.0f;
				loop_audio.loop = true;
				loop_audio.Play();
			}
			cur_ambri = 1.0f;
			is_running = true;
			foreach(ParticleSystem ps in engine_exhausts){
				ps.enableEmission = true;
			}
		}
		else {
			StopEngine();
			if (oneshot_audio && engine_outoffuel_sound) {
				oneshot_audio.PlayOneShot(engine_outoffuel_sound);
			}
			if(Network.isClient || Network.isServer){
				if (networkView && networkView.isMine) {
					networkView.RPC("StopEngineOutOfFuel", RPCMode.Others);
				}
			}
		}
		
		is_starting = false;
	}
	
	/// <summary>
	/// Remote counterparts of StopEngine, each adding the matching sound.
	/// </summary>
	[RPC]
	private void StopEngineOutOfFuel() {
		if (oneshot_audio && engine_outoffuel_sound) {
			oneshot_audio.PlayOneShot(engine_outoffuel_sound);
		}
		if (loop_audio) {
				loop_audio.Stop();
		}
		is_running = false;
		foreach(ParticleSystem ps in engine_exhausts){
			ps.enableEmission = false;
		}
	}
	
	[RPC]
	private void StopEngineTurnOff() {
		if (oneshot_audio && engine_end_sound) {
			oneshot_audio.PlayOneShot(engine_end_sound);
		}
		if (loop_audio) {
				loop_audio.Stop();
		}
		is_running = false;
		foreach(ParticleSystem ps in engine_exhausts){
			ps.enableEmission = false;
		}
	}
	
	/// <summary>
	/// Gear, rpm and throttle are left as they are; LateUpdate then drives desired rpm to 0.
	/// </summary>
	private void StopEngine() {
		if (loop_audio) {
				loop_audio.Stop();
		}
		is_running = false;
		foreach(ParticleSystem ps in engine_exhausts){
			ps.enableEmission = false;
		}
	}
	
	#endregion starts + stops the engine
	
	#region fuel handling
	/// <summary>
	/// Starts itself again after every one-second wait, so it loops for the component's lifetime;
	/// once is_broke is set it keeps looping but does nothing.
	/// </summary>
	private IEnumerator UpdateCheckFuel() {
		yield return new WaitForSeconds(1);
		if (!is_broke) {
			if (is_running && !CheckFuel()) {
				StopEngine();
				if (oneshot_audio && engine_outoffuel_sound) {
					oneshot_audio.PlayOneShot(engine_outoffuel_sound);
				}
				if(Network.isClient || Network.isServer){
					if (networkView && networkView.isMine) {
						networkView.RPC("StopEngineOutOfFuel", RPCMode.Others);
					}
				}
			}
			avg_fuel_power = GetAvgFeulPower();
		}
		StartCoroutine(UpdateCheckFuel());
	}
	
	/// <summary>
	/// True as soon as any present tank has fuel; no tanks, or only empty or null ones, give false.
	/// </summary>
	private bool CheckFuel() {
		if (fueltanks.Count == 0) {
			return false;
		}
		foreach (hb_fuel_tank ft in fueltanks) {
			if ((ft) != null) {
				if (ft.cur_fuel > 0) {
					return true;
				}
			}else{
				Debug.Log("hb_fuel_tank could not be found when checking for fuel ... with :" + ft);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Splits the amount evenly among tanks still holding fuel, e.g. 0.3 over three tanks takes 0.1
	/// each; with none, both loops skip so the zero count is never divided by.
	/// </summary>
	private void UseFuel(float amount) {
		int ft_count = 0;
		foreach (hb_fuel_tank ft in fueltanks) {
			if (ft != null && ft.cur_fuel > 0) {
				ft_count++;
			}
		}
		foreach (hb_fuel_tank ft in fueltanks) {
			if (ft != null && ft.cur_fuel > 0) {
				ft.cur_fuel -= (amount / ft_count);
			}
		}
	}
	
	/// <summary>
	/// No tanks gives 1, but tanks that are all empty or null give 0, which zeroes torque. Example:
	/// factors 1.0 and 1.5 average to 1.25.
	/// </summary>
	private float GetAvgFeulPower() {
		if (fueltanks.Count == 0) {
			return 1;
		}
		int active_tanks = 0;
		float avg_power = 0;
		foreach (hb_fuel_tank ft in fueltanks) {
			if (ft != null && ft.cur_fuel > 0) {
				avg_power += ft.fuel_power_factor;
				active_tanks++;
			}
		}
		if (active_tanks > 0) {
			avg_power /= active_tanks;	
		}
		return avg_power;
	}
	#endregion fuel handling
	
	/// <summary>
	/// is_broke blocks restarts and halts the fuel check's work; hit_point is not used.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point) {
		StopEngine();
		is_broke = true;
	}
	
	public void OnVaporizeDie() {
		StopEngine();
		is_broke = true;
	}
}
