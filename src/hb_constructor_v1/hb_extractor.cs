/*
 * Runs a battery-powered beam device that a seated player toggles with one button. Update handles
 * toggling and, while on, calls HandleExtraction at most once per second; BeginExtractor waits to
 * the end of the frame and only switches on if a registered battery has charge. A self-repeating
 * one-second coroutine refreshes have_power and, while on, stops the device when power runs out or
 * when the summed battery voltage exceeds overheat_volt. The beam's object tree is hidden at start
 * and on every stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_extractor : MonoBehaviour {
	
	public LayerMask extract_layer;
	
	public float extraction_power = 1.0f;
	
	public float extraction_distance = 3.0f;
	
	public Transform extraction_beam;
	
	public AudioSource loop_audio;
	public AudioSource oneshot_audio;
	
	public AudioClip extractor_activate_sound;
	public AudioClip extractor_deactivate_sound;
	public AudioClip extractor_nopower_sound;
	public AudioClip extractor_loop_sound;
	public AudioClip extractor_outofpower_sound;
	public AudioClip extractor_overpower_sound;
	
	public float max_audio_pitch = 5.0f;
	public float max_audio_volume = 5.0f;
	
	public bool is_broke = false;
	
	public bool have_power = false;
	
	public bool is_on = false;
	
	/// <summary>
	/// input_volt is the reference for power_factor; overheat_volt is the summed voltage that trips
	/// OvervoltExtractor.
	/// </summary>
	public float input_volt = 12;
	public float overheat_volt = 144;
	public float power_consumption = 1.0f;
	
	private float power_factor = 1.0f;

	private float extract_time = 0;
	
	public List<hb_battery> batteries = new List<hb_battery>();
	 
	private Transform input_controler;
	private bool use_input = false;
	
	private int activation_input = -1;	
	private eInput input;
	
	private void Start() {
		input = (eInput)GameObject.FindGameObjectWithTag("persistant").GetComponent("eInput");
		StartCoroutine(UpdateCheckPower());
		// extraction_beam must be assigned, since its gameObject is read directly here and on
		// every stop.
		SetActiveRecursively(extraction_beam.gameObject, false);
	}
	
	public void SetInputControler(Transform ic){
		input_controler = ic;
	}
	
	/// <summary>
	/// Only the seat registered through SetInputControler can enable input.
	/// </summary>
	public void ActivateInput(Transform seat){
		if(input_controler == seat){
			use_input = true;
		}
	}
	
	public void DeactivateInput(Transform seat){
		if(input_controler == seat){
			use_input = false;
		}
	}
	
	public void SetInputFor(string inp, string input_for){
		
		switch(input_for){
		case "activation_input":
			activation_input = input.FindButtonIndex(inp);
			break;
		}
		
	}
	
	#region hb_battery
	#region add + remove
	public void ClearBatteries(){
		batteries.Clear();
	}
	
	public void AddBattery(hb_battery bb){
		if(!batteries.Contains(bb)){
			batteries.Add(bb);	
		}
	}
	#endregion
	#endregion hb_battery
	
	#region extractor methods
	
	private void Update() {
				
		if (is_on) {
			
			if ((input_controler != null) && (use_input)) {
				// check for stop
				if (input.GetButtonDown(activation_input)) {
					StopExtractor();
					if (oneshot_audio && extractor_deactivate_sound) {
						oneshot_audio.PlayOneShot(extractor_deactivate_sound);
					}
				}
			}
			
			// extract_time limits HandleExtraction to once per second while on.
			if (Time.time > (extract_time + 1)) {
				HandleExtraction();
				extract_time = Time.time;
			}
		}
		else {
			if (!is_broke && (input_controler != null) && (use_input)) {
				if (input.GetButtonDown(activation_input)) {
					StartCoroutine(BeginExtractor());
				}
			}
		}
		
	}
	
	private void HandleExtraction() {
	
	
	}
	
	#endregion extractor methods
	
	#region power handling
	
	/// <summary>
	/// Example: two charged 12 V batteries sum to 24, giving power_factor 2 against input_volt 12;
	/// a sum above 144 trips the overvolt stop.
	/// </summary>
	private IEnumerator UpdateCheckPower() {
		yield return new WaitForSeconds(1);
		have_power = CheckPower();
		if (is_on) {
			if (!have_power) {
				StopExtractor();
				if (oneshot_audio && extractor_outofpower_sound) {
					oneshot_audio.PlayOneShot(extractor_outofpower_sound);
				}
			}
			else {
				float high_volt = GetHighestVolt();
				power_factor = (high_volt / input_volt);
				if (high_volt > overheat_volt) {
					OvervoltExtractor();
				}
			}
		}
		StartCoroutine(UpdateCheckPower());
	}
	
	/// <summary>
	/// True as soon as any present battery has charge; no batteries, or only empty or null ones,
	/// give false.
	/// </summary>
	private bool CheckPower() {
		if (batteries.Count == 0) {
			return false;
		}
		foreach (hb_battery bb in batteries) {
			if ((bb) != null) {
				if (bb.cur_power > 0) {
					return true;
				}
			}else{
				Debug.Log("hb_battery could not be found when checking for power ... with :" + bb);
			}
		}
		return false;
	}
	
	
	#endregion power handling
	
	#region starts + stops the extractor
	
	/// <summary>
	/// Loop audio starts at volume and pitch 0.
	/// </summary>
	private IEnumerator BeginExtractor() {
		yield return new WaitForEndOfFrame();
		if (CheckPower()) {
			is_on = true;
			if (oneshot_audio && extractor_activate_sound) {
				oneshot_audio.PlayOneShot(extractor_activate_sound);
			}
			if (loop_audio) {
				loop_audio.clip = extractor_loop_sound;
				loop_audio.loop = true;
				loop_audio.volume = 0.0f;
				loop_audio.pitch = 0.0f;
				loop_audio.Play();
			}
			SetActiveRecursively(extraction_beam.gameObject, true);
		}
		else {
			if (oneshot_audio && extractor_nopower_sound) {
				oneshot_audio.PlayOneShot(extractor_nopower_sound);
			}
		}
	}
	
	private void StopExtractor() {
		SetActiveRecursively(extraction_beam.gameObject, false);
		if (loop_audio) {
				loop_audio.Stop();
		}
		is_on = false;
	}
	
	private void OvervoltExtractor() {
		if (oneshot_audio && extractor_overpower_sound) {
			oneshot_audio.PlayOneShot(extractor_overpower_sound);
		}
		StopExtractor();
	}
	
	#endregion starts + stops the extractor
	
	private void UsePower(float amount) {
		int bat_count = 0;
		foreach (hb_battery bb in batteries) {
			if (bb != null && bb.cur_power > 0) {
				bat_count++;
			}
		}
		foreach (hb_battery bb in batteries) {
			if (bb != null && bb.cur_power > 0) {
				bb.cur_power -= (amount / bat_count);
			}
		}
	}
	
	/// <summary>
	/// Returns the sum of volt over charged batteries, not a maximum; no batteries gives 1, while
	/// batteries that are all empty give 0.
	/// </summary>
	private float GetHighestVolt() {
		if (batteries.Count == 0) {
			return 1;
		}
		float high_volt = 0;
		foreach (hb_battery bb in batteries) {
			if ((bb != null) && (bb.cur_power > 0)) {
				high_volt += bb.volt;
			}
		}
		return high_volt;
	}
	
	/// <summary>
	/// Setting is_broke first blocks Update from reactivating; StopExtractor hides the beam and
	/// stops the loop.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point) {
		is_broke = true;
		StopExtractor();
	}
	
	public void OnVaporizeDie() {
		is_broke = true;
		StopExtractor();
	}
	
	// recursively set activation
	private void SetActiveRecursively(GameObject obj, bool bl){
		// Sets the whole hierarchy depth-first, each object directly.
		obj.SetActive(bl);
		foreach (Transform child in obj.transform) {
			SetActiveRecursively(child.gameObject, bl);
		}
	}
	
}
