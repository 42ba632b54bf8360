/*
 * Pushes the rigidbody two levels above this part with thrust scaled by throttle, tank power and
 * max_force, once the controlling seat has activated input. The activation button starts
 * BeginEngine, which waits startup_time and sets is_running only if a tank still holds fuel; the
 * same button stops a running engine. While running, Update sets cur_force from the button or the
 * axis, shows or hides the afterburner and drains the tanks, and FixedUpdate turns cur_force into
 * force. A coroutine that repeats every second stops the engine when the fuel runs out and
 * refreshes avg_fuel_power. Start and stop are mirrored to other peers by RPC, and cur_force is
 * streamed through the network view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_rocketengine : MonoBehaviour {

	public float startup_time = 2f;

	public float max_force = 850f;

	public float max_throttle_effect=1.0f;

	public float fuel_consumption_rate=.1f;

	public Transform afterburner_effect;

	public AudioSource oneshot_audio;
	public AudioSource loop_audio;
	public AudioClip engine_startup_sound;
	public AudioClip engine_nofuel_sound;
	public AudioClip engine_loop_sound;
	public AudioClip engine_end_sound;
	public AudioClip engine_outoffuel_sound;
	
	public float max_audio_pitch = 5f;
	public float max_audio_volume = 5f;

	/// <summary>
	/// Set in Start from transform.parent.parent; while it is null, FixedUpdate adds no force.
	/// </summary>
	private Rigidbody body;
	/// <summary>
	/// Set by either death handler; once it is true, the activation button can no longer start the
	/// engine.
	/// </summary>
	private bool is_broke=false;
	private bool is_running=false;
	/// <summary>
	/// True only during BeginEngine's startup wait, so repeated presses do not launch a second
	/// startup.
	/// </summary>
	private bool is_starting=false;
	/// <summary>
	/// Throttle fraction that drives thrust, the loop audio and the afterburner; on remote copies
	/// it is overwritten by network reads.
	/// </summary>
	private float cur_force;
	/// <summary>
	/// Mean fuel_power_factor of the tanks that hold fuel, refreshed every second; it starts at 1,
	/// so thrust is unscaled before the first refresh.
	/// </summary>
	private float avg_fuel_power=1;

	//fuel stuff
	public List<hb_fuel_tank> fueltanks;

	//input controles
	public Transform input_controler;
	/// <summary>
	/// Indices returned by input.FindButtonIndex; -1 means SetInputFor never assigned that slot.
	/// </summary>
	private int activation_input=-1;
	private int throttle_axis_input=-1;
	private int throttle_button_input=-1;
	public bool use_input=false;

  	private eInput input;

// Use this for initialization
	void Start () {
  		gameObject.AddComponent<finder_hb>();
		
  		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		body = transform.parent.parent.rigidbody;
		afterburner_effect.SendMessage("PlayNotime",false);
		// Hides the whole effect tree, and the next call re-enables only its root, so the children
		// stay inactive until Update reactivates the tree recursively.
		SetActiveRecursively(afterburner_effect.gameObject,false);
		afterburner_effect.gameObject.SetActive(true);

		// The coroutine starts a fresh copy of itself at its end, so this one call keeps the fuel
		// checks running.
		StartCoroutine(UpdateCheckFuel());
	}
	
	void OnNetworkViewAdded () {
		networkView.observed=this;
	}
	
	public void SetInputControler(Transform ic){
		input_controler=ic;
	}
	public void ActivateInput(Transform seat){
		if(input_controler==seat){
			use_input=true;
		}
	}
	public void DeactivateInput(Transform seat){
		if(input_controler==seat){
			use_input=false;
		}
	}
  	/// <summary>
  	/// Maps a binding name to an input index for one of three slots; an unrecognised input_for
  	/// changes nothing.
  	/// </summary>
  	public void SetInputFor(string inp, string input_for){
    		switch(input_for){
      			case "activation_input":
				activation_input=input.FindButtonIndex(inp);
				break;
			case "throttle_axis_input":
				throttle_axis_input=input.FindButtonIndex(inp);
				break;
			case "throttle_button_input":
				throttle_button_input=input.FindButtonIndex(inp);
				break;
    		}
	}
	
	public void ClearFuelTanks(){
		fueltanks.Clear();
	}
	public void AddFuelTank(hb_fuel_tank ft){
		if(!fueltanks.Contains(ft)){
			fueltanks.Add(ft);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(is_running){
			// A button binding takes priority over an axis binding. Holding the button eases
			// cur_force a tenth of the way toward 1 each frame, then scales it by
			// max_throttle_effect clamped to 0–1. With that factor at 1, starting from 0 the
			// values are 0.1, 0.19 and 0.271; releasing the button decays cur_force toward 0 in
			// the same way.
			if(throttle_button_input!=-1){
				if(input_controler!=null && use_input && input.GetButton(throttle_button_input)){
					cur_force=Mathf.Lerp(cur_force, 1f, .1f)*Mathf.Clamp(max_throttle_effect,0f,1f);
				}else{
					cur_force=Mathf.Lerp(cur_force, 0f, .1f)*Mathf.Clamp(max_throttle_effect,0f,1f);
				}
			}else if(throttle_axis_input!=-1){
				if(input_controler!=null && use_input){
					cur_force=Mathf.Max(0f, input.GetAxis(throttle_axis_input))*Mathf.Clamp(max_throttle_effect,0f,1f);
				}
			}

			// The button that starts the engine also stops it here; the stop sound plays locally,
			// and the owner tells other peers through StopEngineTurnOff.
			if(input_controler!=null && use_input && input.GetButtonDown(activation_input)){
				if(oneshot_audio && engine_end_sound){
					oneshot_audio.PlayOneShot(engine_end_sound);
				}
				StopEngine();
        if(Network.isClient||Network.isServer){
          if(networkView && networkView.isMine){
					  networkView.RPC("StopEngineTurnOff", RPCMode.Others);
          }
        }
			}
			
			// The small threshold hides the afterburner while the eased throttle decays toward 0
			// without reaching it.
			if(cur_force>0.02f){
				if(!afterburner_effect.gameObject.activeInHierarchy){
					SetActiveRecursively(afterburner_effect.gameObject,true);
					afterburner_effect.SendMessage("Play",true);
				}
			}else{
				if(afterburner_effect.gameObject.activeInHierarchy){
					afterburner_effect.SendMessage("Play",false);
					SetActiveRecursively(afterburner_effect.gameObject,false);
				}
			}
			
			//update fueltanks
			UseFuel(fuel_consumption_rate*cur_force*Time.deltaTime);
		}else{
			//start
			if(!is_broke && input_controler!=null && use_input && !is_starting && input.GetButtonDown(activation_input)){
				// Starting requires an intact engine, active input from the controlling seat and
				// no startup already under way; the owner also runs BeginEngine on other peers by
				// RPC.
				StartCoroutine(BeginEngine());
        if(Network.isClient||Network.isServer){
          if(networkView && networkView.isMine){
					  networkView.RPC("BeginEngine", RPCMode.Others);
          }
        }
			}
			cur_force=0;
			if(afterburner_effect.gameObject.activeInHierarchy){
					SetActiveRecursively(afterburner_effect.gameObject,false);
			}
		}

		// Loop audio follows the throttle, so it stays silent at cur_force 0 even after
		// BeginEngine has started the loop.
		loop_audio.pitch=cur_force*max_audio_pitch;
		loop_audio.volume=cur_force*max_audio_volume;
	}
	
	void FixedUpdate () {
		if(body!=null){
			// Example: tank power 1, cur_force 0.5, max_force 850 and a 0.02 s step give 0.5 × 850
			// × 0.02 × 10000 = 85000 along the part's forward axis. The force is applied at the
			// part's position, so an engine placed off centre also adds torque.
			body.AddForceAtPosition(transform.forward*avg_fuel_power*cur_force*max_force*Time.deltaTime*10000, transform.position);
		}
	}

	/// <summary>
	/// Runs locally as a coroutine or on other peers as an RPC. It plays the startup sound, starts
	/// the loop at volume 0, waits startup_time, then runs the engine if any tank has fuel;
	/// otherwise it stops, plays the no-fuel sound and, on the owner, relays StopEngineNoFuel.
	/// </summary>
	[RPC]
	IEnumerator BeginEngine () {
		if(oneshot_audio && engine_startup_sound){
			oneshot_audio.PlayOneShot(engine_startup_sound);
		}
		loop_audio.clip=engine_loop_sound;
		loop_audio.loop=true;
		loop_audio.volume=0;
		loop_audio.pitch=1;
		loop_audio.Play();
		is_starting=true;
		yield return new WaitForSeconds(startup_time);
		if(CheckFuel()){
			is_running=true;
		}else{
			StopEngine();
			if(oneshot_audio && engine_nofuel_sound){
				oneshot_audio.PlayOneShot(engine_nofuel_sound);
			}
      if(Network.isClient||Network.isServer){
        if(networkView && networkView.isMine){
          networkView.RPC("StopEngineNoFuel", RPCMode.Others);
        }
      }
		}
		is_starting=false;
	}

	/// <summary>
	/// Each of these RPC targets plays its own sound on the receiving peer and then stops the
	/// engine.
	/// </summary>
	[RPC]
	void StopEngineNoFuel () {
		if(oneshot_audio && engine_nofuel_sound){
			oneshot_audio.PlayOneShot(engine_nofuel_sound);
		}
		StopEngine();
	}
	[RPC]
	void StopEngineOutOfFuel () {
		if(oneshot_audio && engine_outoffuel_sound){
			oneshot_audio.PlayOneShot(engine_outoffuel_sound);
		}
		StopEngine();
	}
	[RPC]
	void StopEngineTurnOff () {
		if(oneshot_audio && engine_end_sound){
			oneshot_audio.PlayOneShot(engine_end_sound);
		}
		StopEngine();
	}
	
	/// <summary>
	/// Only stops the loop and clears is_running; the next Update, in its stopped branch, zeroes
	/// cur_force.
	/// </summary>
	void StopEngine(){
		loop_audio.Stop();
		is_running=false;
	}

	/// <summary>
	/// Each pass stops a running engine whose tanks are all empty, plays the out-of-fuel sound,
	/// relays the stop if this peer is the owner, and refreshes avg_fuel_power.
	/// </summary>
	IEnumerator UpdateCheckFuel () {
    yield return new WaitForSeconds(1);
		if(is_running && !CheckFuel()){
			StopEngine();
			if(oneshot_audio && engine_outoffuel_sound){
				oneshot_audio.PlayOneShot(engine_outoffuel_sound);
			}
      if(Network.isClient||Network.isServer){
        if(networkView && networkView.isMine){
          networkView.RPC("StopEngineOutOfFuel", RPCMode.Others);
        }
      }
		}
		avg_fuel_power=GetAvgFeulPower();

		StartCoroutine(UpdateCheckFuel());
	}
	
	/// <summary>
	/// Returns false for an empty list or when no non-null tank has fuel above 0; null entries are
	/// logged and skipped.
	/// </summary>
	bool CheckFuel () {
		if(fueltanks.Count==0){
			return false;
		}
		foreach(hb_fuel_tank hbf in fueltanks){
			if(hbf!=null){
				if(hbf.cur_fuel>0){
					return true;
				}
			}else{ Debug.Log("hb_fuel_tank could not be found when checking for fuel ... with :"+hbf);}
		}
		return false;
	}
	
	//totals up the active fuel tanks and drains it by the number of active tanks
	void UseFuel (float amount) {
		// Usage per frame is rate × throttle × frame time, for example 0.1 × 1 × 0.02 = 0.002, and
		// each fueled tank loses an equal share, 0.002 / 2 = 0.001 with two tanks. When no tank
		// has fuel, the second loop drains nothing.
		int active_tanks=0;
		foreach(hb_fuel_tank hbf in fueltanks){
			if(hbf!=null && hbf.cur_fuel>0){
				active_tanks++;
			}
		}
		//drain it!
		foreach(hb_fuel_tank hbf in fueltanks){
			if(hbf!=null && hbf.cur_fuel>0){
				hbf.cur_fuel-=amount/active_tanks;	
			}
		}
	}
	
	//gets the avg power based on active tanks
	float GetAvgFeulPower () {
		// With no tanks at all the power is 1, but tanks that are all empty give 0 and therefore
		// no thrust. Example: fueled tanks with factors 1 and 2 average to 1.5.
		if(fueltanks.Count==0){
			return 1;
		}
		int active_tanks=0;
		float amount=0;
		foreach(hb_fuel_tank hbf in fueltanks){
			if(hbf!=null && hbf.cur_fuel>0){
				amount+=hbf.fuel_power_factor;
				active_tanks++;
			}
		}
		if(active_tanks>0){
			amount/=active_tanks;
		}
		
		return amount;
	}

	public void OnKineticDie (Vector3 hit_point) {
		is_broke=true;
		StopEngine();
	}
	public void OnVaporizeDie () {
		is_broke=true;
		StopEngine();
	}

	/// <summary>
	/// Sets the flag on the object and on every descendant, so each child's own active state
	/// matches.
	/// </summary>
	void SetActiveRecursively(GameObject obj, bool bl){
		obj.SetActive(bl);
		foreach(Transform t in obj.transform){
			SetActiveRecursively(t.gameObject,bl);
		}
	}

	/// <summary>
	/// The owner writes cur_force and other peers overwrite theirs with it, so remote copies use
	/// the owner's throttle for force, audio and the afterburner.
	/// </summary>
	void OnSerializeNetworkView (BitStream stream) {
		float push=0;
		if(stream.isWriting){
			push=cur_force;
			stream.Serialize(ref push);
		}else{//reading
			stream.Serialize(ref push);
			cur_force=push;
		}
	}
}
