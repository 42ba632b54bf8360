/*
 * Drives a jet thruster whose push follows an AnimationCurve over forward speed and is applied
 * each FixedUpdate to the rigidbody two parents up. Throttle comes either from a button that eases
 * it toward 1 or 0, or straight from an axis. An afterburner effect switches on and off as
 * throttle crosses 0.1. Fuel is polled every second by a self-restarting coroutine. Throttle and
 * have_fuel are synced to peers through OnSerializeNetworkView.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_ramjet:MonoBehaviour {
	
	public AnimationCurve force_over_speed;
	
	public float max_speed=7200;	
	public float max_force=850;
	
	public Transform afterburner_effect;
	public AudioClip ramjet_loop_sound;
	public float max_sound_volume=3.0f;
	public float fuel_consumption_rate = 0.1f;
	
	private Rigidbody body;

	private bool is_broke=false;
	private float throttle=0.0f;
	private float cur_force = 0.0f;		// amount of cuurent force
	private float speed_fac;		// the effect the speed has in the propellor
	
	/// <summary>
	/// refreshed once per second; while false, throttle is forced to 0.
	/// </summary>
	private bool have_fuel;
	private bool is_throtteling;

	// fuel related stuff
	public List<hb_fuel_tank> fueltanks;
	private float avg_fuel_power=1.0f;

	// input related stuff	
	public Transform input_controler;
	public bool use_input=false;
	private eInput input;
	private int throttle_button_input=-1;
	private int throttle_axis_input=-1;

	void Start () {
		
		this.gameObject.AddComponent("finder_hb");
		
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>() as eInput;
		
		body = this.transform.parent.parent.rigidbody;
		// the effect starts stopped, its whole hierarchy is switched off and then only its root is
		// turned back on, so it stays reachable by SendMessage.
		afterburner_effect.SendMessage("PlayNotime",false);
		SetActiveRecursively(afterburner_effect.gameObject,false);
		afterburner_effect.gameObject.SetActive(true);
		
		StartCoroutine(this.UpdateCheckFuel());
		
		// set here as well so the first frames do not wait a second for the coroutine.
		have_fuel=CheckFuel();
		
		this.audio.clip=ramjet_loop_sound;
		this.audio.loop = true;
		this.audio.volume=0.0f;
		this.audio.pitch=1.0f;
		this.audio.Play();
	}
	
	public void OnNetworkViewAdded() {
		// makes the network view serialize this component through OnSerializeNetworkView.
		networkView.observed=this;
	}
	
	// input stuff
	
	public void SetInputControler(Transform ic) {
		this.input_controler=ic;
	}
	
	public void ActivateInput(Transform seat) {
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
		switch(input_for){
		case "throttle_button_input":
			throttle_button_input=input.FindButtonIndex(inp);
			break;
		case "throttle_axis_input":
			throttle_axis_input=input.FindButtonIndex(inp);
			break;
		}
	}
	
	// fuel stuff
	//-------------------------------------------------------------------------------------
	
	public void ClearFuelTanks() {
		fueltanks.Clear();
	}
	
	public void AddFuelTank(hb_fuel_tank ft){
		if(!fueltanks.Contains(ft)) {fueltanks.Add(ft);}
	}
	
	void Update () {
		
		if(!is_broke && have_fuel) {
			
			if(input_controler!=null && use_input) {
				
				// the button wins when both inputs are assigned.
				if(throttle_button_input!=-1) {
					if(input.GetButton(throttle_button_input)) {
						// a frame-rate dependent ease, e.g. from 0 it reaches 0.1 after one frame
						// and 0.19 after two, so the afterburner lights on the second frame.
						throttle=Mathf.Lerp(throttle,1.0f,0.1f);
					}
					else {
						throttle=Mathf.Lerp(throttle,0.0f,0.1f);
					}
				}
				else if(throttle_axis_input!=-1) {
					throttle = input.GetAxis(throttle_axis_input);
				}
				
			}
		}
		else {
			// a broken or dry engine zeroes throttle every frame, overriding any synced value.
			throttle=0.0f;
		}
		
		// fuel burns in proportion to throttle only while the afterburner is lit.
		if(throttle>0.1f) {
			if(!is_throtteling) {
				afterburner_effect.SendMessage("Play",true);
				SetActiveRecursively(afterburner_effect.gameObject,true);
				is_throtteling=true;
			}
			this.UseFuel( throttle*fuel_consumption_rate * Time.deltaTime );
		}
		else {
			if(is_throtteling) {
				afterburner_effect.SendMessage("Play",false);
				SetActiveRecursively(afterburner_effect.gameObject,false);
				afterburner_effect.gameObject.SetActive(true);
				is_throtteling=false;
			}
		}
		
		float speed = (body.transform.InverseTransformDirection(body.velocity).z*3.36f); // engine fades with speed
		speed_fac = (1f-speed/max_speed);
		// the curve is sampled at speed/max_speed times its key count. For example, with 4 keys at
		// half max_speed it samples time 2, and the result is then scaled by speed_fac 0.5.
		cur_force = force_over_speed.Evaluate(speed/max_speed*force_over_speed.length)*max_force*throttle*speed_fac;

		this.audio.volume=throttle*max_sound_volume;
		
	} // Update
	
	void FixedUpdate() {
		if(body!=null) {
			body.AddForceAtPosition(this.transform.forward * avg_fuel_power * cur_force * Time.deltaTime*10000, this.transform.position );
		}
	}
	
	// fuel stuff
	//-------------------------------------------------------------------------------------
	
	IEnumerator UpdateCheckFuel() {
		yield return new WaitForSeconds(1.0f);
		have_fuel=this.CheckFuel();
		avg_fuel_power=this.GetAvgFeulPower();
		StartCoroutine(this.UpdateCheckFuel());
	}
	
	private bool CheckFuel() {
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
	}
	
	public void OnVaporizeDie() {
		is_broke=true;
	}
	
	/// <summary>
	/// SetActive on the parent alone does not change the children's own active flags, so each child
	/// is walked explicitly.
	/// </summary>
	void SetActiveRecursively(GameObject obj,bool bl) {
		obj.SetActive(bl);
		foreach(Transform c in obj.transform) {
			SetActiveRecursively(c.gameObject,bl);
		}
	}
	
	/// <summary>
	/// the writer and reader must keep the same order, float throttle first and then the fuel flag.
	/// </summary>
	void OnSerializeNetworkView( BitStream stream ) {
		float entry_float=0.0f;
		bool entry_bool=false;
		if(stream.isWriting) {
			entry_float = throttle;
			entry_bool = have_fuel;
			stream.Serialize(ref entry_float);
			stream.Serialize(ref entry_bool);
		}
		else {
			stream.Serialize(ref entry_float);
			stream.Serialize(ref entry_bool);
			throttle = entry_float;
			have_fuel = entry_bool;
		}
		
	}
	
} // hb_ramjet
