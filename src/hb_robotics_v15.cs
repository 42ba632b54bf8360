using UnityEngine;
using System.Collections;
using System.Collections.Generic; 

public class hb_motor : MonoBehaviour
{
	public Transform onoff_indicator;
	
	public bool manual=true;
	public float[] gear_ratio;
	public float global_gear_ratio;
	public float min_shift_time=2;
	public float min_rpm=100;
	public float max_rpm=5000;
	public float min_gear_rpm=1000;//low
	public float max_gear_rpm=3000;//high
	public float torque=50;
	
	//our wheels this is connected to ... very important this has to be set with ApplyComponent call from block Script
	public List<WheelCollider> wheels;
	
	public AudioSource loop_audio;
	public AudioSource oneshot_audio;
	public AudioClip motor_activate_sound;
	public AudioClip motor_deactivate_sound;
	public AudioClip motor_nopower_sound;
	public AudioClip motor_loop_sound;
	public AudioClip motor_gearup_sound;
	public AudioClip motor_geardown_sound;
	public AudioClip motor_gearnutral_sound;
	public AudioClip motor_outofpower_sound;
	public AudioClip motor_overpower_sound;
	public float max_audio_pitch=5;
	public float max_audio_volume=5;
	
	/**for Energy Usage **/
	//our batteries that we will use our power from
	public List<hb_battery> batteries;
	//for how rapidly we can consume power
	public float input_volt=12; //we are expecting 12 volts from the batteries
	//to indicate if we are getting any power
	public bool have_power=false;
	//the higher this is the more energy we use overall when we use this machine (overall used)
	public float power_consumption=1;
	//we can handle a tad bit over our input volt, (if our hydrolic_tanks has more volt then we'd like, it will cause an overheat failure with this settings)
	public float overheat_volt=144;
	
	
	//private variables, DO NOT CHANGE
	public 	bool is_broke=false;
	
	public bool is_on=false;
	public float cur_rpm=0;
	public int cur_gear=0; //all the way neutral (0 = neutral, -1=reverse,positive to number of gears in increasing numbers)
	private float smooth_rpm_sound=0;
	private float power_factor=1;
	private float last_gear_shift_time=0;
	//for input
	private Transform input_controler;
	private bool use_input=false;
	private eInput input;
	private int activation_input=-1;
	private int throttle_input=-1;
	private int gear_up=-1;
	private int gear_down=-1;
	
	// Use this for initialization
	void Start ()
	{
		//input system
		gameObject.AddComponent<finder_hb>();
		// Requires an object tagged "persistant" that carries eInput.
		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		
		// An empty ratio array becomes the single ratio 1, so gear_ratio[0] is always valid and
		// gearing logic is skipped.
		if(gear_ratio.Length==0){
			gear_ratio=new float[1];
			gear_ratio[0]=1;	
		}
		
		StartCoroutine(UpdateCheckPower());
		SetActiveRecursively( onoff_indicator.gameObject, false ); //turn off indicator	
	}
	
	public void SetInputControler(Transform ic)
	{
		input_controler=ic;
	}
	public void ActivateInput(Transform seat)
	{
		if(input_controler==seat){
			use_input=true;	
		}
	}
	public void DeactivateInput(Transform seat)
	{
		if(input_controler==seat){
			use_input=false;	
		}	
	}
	//requried for eInput system
	public void SetInputFor(string inp, string input_for)
	{
		switch(input_for)
		{
			case "activation_input"://requires boolean
				activation_input=input.FindButtonIndex(inp);
				break;
			case "throttle_input"://requires controller
				throttle_input=input.FindButtonIndex(inp);
				break;
			case "gear_up"://requires boolean
				gear_up=input.FindButtonIndex(inp);
				break;
			case "gear_down"://requires boolean
				gear_down=input.FindButtonIndex(inp);
				break;
				
		}
	}
	
	
	public void ClearBatteries()
	{
		batteries.Clear();	
	}
	public void AddBattery(hb_battery bb)
	{
		if(!batteries.Contains(bb)){
			batteries.Add(bb);	
		}	
	}
	
	public void ClearWheels()
	{
		wheels.Clear();	
	}
	public void AddWheel(WheelCollider wc)
	{
		if(!wheels.Contains(wc)){
			wheels.Add(wc);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		float wheel_rpm=0;
		if(wheels.Count>0){
			wheel_rpm=GetRpm();
		}
		
		if(is_on){
			//check if we want to turn off
			if(input_controler!=null && use_input && input.GetButtonDown(activation_input)){
				StopEngine();
				//audio
				if(oneshot_audio && motor_deactivate_sound){
					oneshot_audio.PlayOneShot(motor_deactivate_sound);
				}
			}
			//we are supposed to be on
			//do gearing
			if(gear_ratio.Length>1){
				HandleGearing(wheel_rpm);
			}
		}else{
			if(!is_broke && input_controler!=null && use_input && input.GetButtonDown(activation_input)){
				StartCoroutine(BeginEngine());
			}
		}
		
		//determine our global rpm and our wanted rpm (based upon gears, and based upon input)
		
		//globalize WRPM
		float global_rpm=Mathf.Abs(wheel_rpm)*gear_ratio[Mathf.Abs(cur_gear)]*global_gear_ratio;
		//our wanted rpm reading
		float user_rpm=0;
		
		if(input_controler!=null && use_input){
			// Only the throttle's magnitude counts, mapped onto min_rpm..max_rpm: 0.5 with the
			// defaults gives 100+4900*0.5 = 2550. Direction comes from cur_gear.
			user_rpm=min_rpm+(max_rpm-min_rpm)*Mathf.Max(0,Mathf.Abs(input.GetAxis(throttle_input)));
		}
		
		if(!is_on){
			user_rpm=0;
		}
		
		// cur_rpm mixes the wheel-derived rpm (the slowest wheel times the ratio at |cur_gear|, so
		// reverse reads gear_ratio[1]) with the throttle target. At 0.02 the wheels dominate:
		// global 1000 and user 3000 give 1040. In neutral with several ratios the throttle alone
		// sets the rpm.
		float lerp_use=0.02f;
		
		if(cur_gear==0 && gear_ratio.Length>1){
			lerp_use=1;	
		}
		
		cur_rpm=Mathf.Lerp(global_rpm,user_rpm,lerp_use); //if we are nutral just gentle lerp, if we are in a gear, well this is the power mechinism, which makes us lerp smooth on going into gear
		
		
		//power consumption
		if(is_on && input_controler!=null && use_input)
			UsePower(Mathf.Abs(input.GetAxis(throttle_input))*power_consumption*Time.deltaTime);
		
		
		//autogear if not manual
		if(!manual && cur_rpm>max_gear_rpm && cur_gear==0 && gear_ratio.Length>1){
			// In auto mode, leaving neutral happens here. In neutral cur_rpm equals the throttle
			// target, so throttling above max_gear_rpm engages gear 1.
			cur_gear=1;
		}
		
		//audio
		smooth_rpm_sound=Mathf.Lerp(smooth_rpm_sound,cur_rpm,0.2f);
		if(is_on && loop_audio){
			float p=smooth_rpm_sound/(max_rpm);
			loop_audio.pitch=Mathf.Clamp(p,0,1)*max_audio_pitch;
			// Volume is left unclamped here, while pitch is capped at max_audio_pitch. Half of
			// max_rpm gives 2.5 for both at the defaults.
			loop_audio.volume=p*max_audio_volume;	
			
		}
		
	}
	
	void FixedUpdate ()
	{
		// No torque at or above max_rpm, which acts as a rev limiter.
		if(is_on && cur_rpm<max_rpm && input_controler!=null && use_input){
			// Neutral cuts drive only when there are several ratios, so a single-ratio motor
			// always drives. Example torque: 50 * power_factor 1 * ratio 2 * global 1 * full
			// throttle * 0.02 * 10000 = 20000. Reverse uses gear_ratio[1] negated, and it is only
			// reachable with two or more ratios.
			if(!(cur_gear==0 && gear_ratio.Length>1)){
				
			 	//apply torque to wheel
				if(cur_gear>=0)
					SetTorque(torque*power_factor*gear_ratio[cur_gear]*global_gear_ratio*Mathf.Max(0,Mathf.Abs(input.GetAxis(throttle_input)))*0.02f*10000);
				else
					SetTorque(torque*power_factor*gear_ratio[1]*global_gear_ratio*Mathf.Max(0,Mathf.Abs(input.GetAxis(throttle_input)))*0.02f*10000*-1);//reverse
					
			}else{
				SetTorque(0);
			}
		}else{
			SetTorque(0);
		}
	}
	
	
	
	//give back the mothers rpm
	float GetRpm()
	{
		// Returns the slowest wheel's rpm. If every entry is null, the start value of 100000000
		// comes back.
		float val=100000000;
		foreach(WheelCollider wheel in wheels){
			if(wheel!=null){
			if(wheel.rpm<val)
				val=wheel.rpm;
			}
		}
		
		return val;
	}
	
	void SetTorque(float trq)
	{
		bool broke=false;
		foreach(WheelCollider wheel in wheels){
			if(wheel!=null){	
				// Adds to motorTorque rather than assigning it, so a call with 0 leaves the
				// wheel's current torque as it is. Each wheel gets trq divided by half the list
				// count, times 0.01, over its radius: 20000 across 4 wheels of radius 0.5 gives
				// 20000/2*0.01/0.5 = 200. Null entries still count toward the divisor.
				wheel.motorTorque+=trq/((float)wheels.Count/2)*0.01f/wheel.radius;
			}else{
				broke=true;
			}
		}
		//to detach a wheel
		if(broke){
			// A null wheel means one was detached. Broadcasting ApplyComponent to the parent asks
			// the blocks to rebuild the wheel list, and this repeats every physics step until no
			// null entries remain.
			transform.parent.BroadcastMessage("ApplyComponent"); //keep finding the freaking wheels!! AH!
			Debug.Log("engine lost wheelcollider so send to component apply to find it again");
		}
		
	}
	
	
	void HandleGearing(float wheel_rpm)
	{
		if(manual){
			if(input_controler!=null && use_input){
				if(input.GetButtonDown(gear_up)){
					cur_gear+=1;
					//handle sound
					if(cur_gear==0 && cur_gear >=-1 && cur_gear <gear_ratio.Length){
						if(oneshot_audio && motor_gearnutral_sound){
							oneshot_audio.PlayOneShot(motor_gearnutral_sound);
						}	
					}else{
						if(oneshot_audio && motor_gearup_sound){
							oneshot_audio.PlayOneShot(motor_gearup_sound);
						}
					}
				}
				if(input.GetButtonDown(gear_down)){
					cur_gear-=1;
					//handle sound
					if(cur_gear==0 && cur_gear >=-1 && cur_gear <gear_ratio.Length){
						if(oneshot_audio && motor_gearnutral_sound){
							oneshot_audio.PlayOneShot(motor_gearnutral_sound);
						}	
					}else{
						if(oneshot_audio && motor_geardown_sound){
							oneshot_audio.PlayOneShot(motor_geardown_sound);
						}
					}
				}
				
				// Applied after both button checks, so cur_gear stays within
				// -1..gear_ratio.Length-1. The shift sound is chosen before clamping.
				cur_gear=Mathf.Clamp(cur_gear,-1,gear_ratio.Length-1);
			}
					
		}else{
			
			// Forward throttle while in reverse returns to neutral, and Update then engages gear
			// 1.
			if(cur_gear==-1 && input.GetAxis(throttle_input)>0.1){
				cur_gear=0;		
			}
			
			if(cur_gear>=0){
				float rpm=wheel_rpm*gear_ratio[cur_gear]*global_gear_ratio;
				//auto gear up
				if(Time.time>last_gear_shift_time+min_shift_time && rpm>max_gear_rpm){
					for(int i=0;i<gear_ratio.Length;i++){
						if(wheel_rpm*gear_ratio[i]*global_gear_ratio<max_gear_rpm){
							cur_gear=i;
							last_gear_shift_time=Time.time;
							//handle sound
							if(cur_gear==0 && cur_gear >=-1 && cur_gear <gear_ratio.Length){
								if(oneshot_audio && motor_gearnutral_sound){
									oneshot_audio.PlayOneShot(motor_gearnutral_sound);
								}	
							}else{
								if(oneshot_audio && motor_gearup_sound){
									oneshot_audio.PlayOneShot(motor_gearup_sound);
								}
							}
							break;	
						}
					}
				}
				//auto gear down
				if(Time.time>last_gear_shift_time+min_shift_time && rpm<min_gear_rpm){
					// Scans from the top ratio down and stops before index 0, so a downshift never
					// lands in neutral.
					for(int i=gear_ratio.Length-1;i>0;i--){
						if(wheel_rpm*gear_ratio[i]*global_gear_ratio>min_gear_rpm){
							cur_gear=i;
							last_gear_shift_time=Time.time;
							if(cur_gear==0 && cur_gear >=-1 && cur_gear <gear_ratio.Length){
								if(oneshot_audio && motor_gearnutral_sound){
									oneshot_audio.PlayOneShot(motor_gearnutral_sound);
								}	
							}else{
								if(oneshot_audio && motor_geardown_sound){
									oneshot_audio.PlayOneShot(motor_geardown_sound);
								}
							}
							break;	
						}
					}
				}
			}
			
			// Pulling the throttle back past -0.1 selects reverse at once, without waiting for the
			// shift timer.
			if(input.GetAxis(throttle_input)<-0.1){
				cur_gear=-1;	
			}
		}
	}
	
	
	IEnumerator UpdateCheckPower()
	{
		// Each pass starts a fresh coroutine instead of looping, which gives one check per second
		// for the object's lifetime.
		yield return new WaitForSeconds(1.0f);//update every second
		
		bool pw=CheckPower();	
		have_power=pw;
		
		if(is_on){
			if(!pw){//no power so stop engine
				StopEngine();
				if(oneshot_audio && motor_outofpower_sound){
					oneshot_audio.PlayOneShot(motor_outofpower_sound);
				}
			}else{
				//calculate power factor and set
				float hvolt=GetHighestVolt();
				// GetHighestVolt sums every live battery, so two 12 V batteries give 24/12 = 2 and
				// double the torque.
				power_factor=hvolt/input_volt;
				//check if we are overheating
				if(hvolt>overheat_volt){
					OvervoltEngine();	
				}
			}
		}
		
		//update again
		StartCoroutine(UpdateCheckPower());
		
	}
	
	//check for power	
	bool CheckPower()
	{
		if(batteries.Count==0)
			return false;
		
		foreach(hb_battery hbb in batteries){
			if(hbb!=null){
				if(hbb.cur_power>0){
					return true;
				}	
			}else{
				Debug.Log("hb_battery could not be found when checking for power ... with :"+hbb);
			}
		
		}
		return false;
	}
	
	//engine on,off	
	IEnumerator BeginEngine()
	{
		yield return new WaitForEndOfFrame();
			
		// Power is checked only here at start. Afterwards UpdateCheckPower stops the engine within
		// a second of the batteries running dry.
		if(CheckPower()){
			is_on=true;
			//audio
			if(oneshot_audio && motor_activate_sound){
				oneshot_audio.PlayOneShot(motor_activate_sound);
			}
			if(loop_audio){
				//start engine audio
				loop_audio.clip=motor_loop_sound;
				loop_audio.loop=true;
				loop_audio.volume=0;
				loop_audio.pitch=0;
				loop_audio.Play();
			}
			
			SetActiveRecursively( onoff_indicator.gameObject, true ); //turn on indicator
			
		}else{
			//audio
			if(oneshot_audio && motor_nopower_sound){
				oneshot_audio.PlayOneShot(motor_nopower_sound);
			}
			
		}
	}
	void StopEngine()
	{
		SetActiveRecursively( onoff_indicator.gameObject, false ); //turn off indicator
		if(loop_audio){
			loop_audio.Stop();
		}
		is_on=false;
		
		
	}
	
	
	void OvervoltEngine()
	{
		//audio
		if(oneshot_audio && motor_overpower_sound){
			oneshot_audio.PlayOneShot(motor_overpower_sound);
		}
		
		StopEngine();			
	}
	
	
	//for power useage
	
	//add drain to our cYcLE
	void UsePower(float amount)
	{	
		int how_many_live=0;
		foreach(hb_battery bb in batteries){
			if(bb!=null && bb.cur_power>0){
				how_many_live++;
			}
		}
		foreach(hb_battery bb in batteries){
			if(bb!=null && bb.cur_power>0){
				// The drain is split evenly among batteries that still hold power: 0.3 across
				// three gives 0.1 each. With none live, this loop never runs.
				bb.cur_power-=amount/how_many_live;
			
			}
		}
	}
	
	//check for highest volt
	float GetHighestVolt()
	{
		// Returns 1 for an empty list. A list whose batteries are all drained sums to 0.
		if(batteries.Count==0)
			return 1;
		
		float a=0;
		foreach(hb_battery bb in batteries){
			if(bb!=null && bb.cur_power>0){
				a+=bb.volt;
			}
		}
		
		return a;
	}
	
	
	public void OnKineticDie(Vector3 hit_point) {
		// is_broke blocks every later start, and no code here clears it.
		is_broke=true; //GET OUT!
		StopEngine();
	}
	
	public void OnVaporizeDie() {
		is_broke=true; //GET OUT!
		StopEngine();
	}
	
	/// <summary>
	/// Toggles the whole subtree, so indicator children follow the parent.
	/// </summary>
	void SetActiveRecursively (GameObject obj, bool bl) {
		obj.SetActive(bl);
		foreach (Transform child in obj.transform) {
			SetActiveRecursively(child.gameObject, bl);
		}
	}
}





public class hb_parachutte : MonoBehaviour
{
	public float deploy_time=3;
	public float force_fac=20;
	
	public Vector3 parachutte_surface_area;
	
	//private variables		
	private Rigidbody target_body;
	private Vector3 pre_pos=Vector3.zero;
	private float d_fac=0;
	
	// Use this for initialization
	void Start ()
	{
		target_body=GetBody();
		pre_pos=transform.position;
	}
	//hunt for body
	Rigidbody GetBody()
	{
		// Searches this object and up to three ancestors for a body, nearest first.
		if(this.transform.rigidbody!=null){
			return this.transform.rigidbody;
		}
		if(this.transform.parent!=null && this.transform.parent.rigidbody!=null){
			return this.transform.parent.rigidbody;
		}
		if(this.transform.parent.parent!=null && this.transform.parent.parent.rigidbody!=null){
			return this.transform.parent.parent.rigidbody;
		}
		if(this.transform.parent.parent.parent!=null && this.transform.parent.parent.parent.rigidbody!=null){
			return this.transform.parent.parent.parent.rigidbody;
		}
		
		Debug.Log("wing could not find rigidbody to act force upon");
		
		return null;
	}
	
	void FixedUpdate ()
	{
		//deployment
		if(d_fac<1){
			// d_fac ramps from 0 to about 1 over deploy_time seconds, fading the drag in. It can
			// end slightly above 1.
			d_fac+=Time.deltaTime/deploy_time;
		}
		
		// v is the displacement since the last physics step. On the first step it is zero, so no
		// force is applied.
		Vector3 v=(transform.position-pre_pos);
		Vector3 dir=(transform.InverseTransformDirection(v)).normalized;
		// Displacement times deltaTime: 0.2 m over a 0.02 s step gives 0.004.
		float par=v.magnitude*Time.deltaTime;//calculate speed...duh!

		// Each local axis opposes the motion direction, weighted by that axis's surface area. The
		// result is turned into world space before being applied.
		Vector3 force=new Vector3(
			-dir.x*parachutte_surface_area.x,
			-dir.y*parachutte_surface_area.y,
			-dir.z*parachutte_surface_area.z);
		force=force*par*force_fac*d_fac*10000;

		target_body.AddForceAtPosition(transform.TransformDirection(force),transform.position);
		
		pre_pos=transform.position;
	}
}


public class hb_parachutte_popper : MonoBehaviour
{
	public Transform parachutte;
	public float reload_time=20;
	
	public AudioClip para_pop_sound;
	public AudioClip para_release_sound;
	public AudioClip para_reload_sound;
	
	//private variables
	Transform cur_para;
	float last_released_time=0;
	/// <summary>
	/// pop true means no chute is out. The button alternates between popping and releasing, and a
	/// pop also waits for the reload to finish.
	/// </summary>
	bool pop=true;
	bool reload=false;
	//input
	//for input
	private Transform input_controler;
	private bool use_input=false;
	private eInput input;
	private int pop_parachutte_input=-1;
	
	// Use this for initialization
	void Start ()
	{
		//input system
		gameObject.AddComponent<finder_hb>();
		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
	
	}
	
	public void SetInputControler(Transform ic)
	{
		input_controler=ic;
	}
	public void ActivateInput(Transform seat)
	{
		if(input_controler==seat){
			use_input=true;	
		}
	}
	public void DeactivateInput(Transform seat)
	{
		if(input_controler==seat){
			use_input=false;	
		}	
	}
	//requried for eInput system
	public void SetInputFor(string inp, string input_for)
	{
		switch(input_for)
		{
			case "pop_parachutte":
				pop_parachutte_input=input.FindButtonIndex(inp);
				break;
				
		}
	}

	
	// Update is called once per frame
	void Update ()
	{
		if(input_controler==null){return;}
		if(!use_input){return;}
		
		if(input.GetButtonDown(pop_parachutte_input)){
			//the main part of this machine
			if(!pop){
						
				ReleaseParachutte();
				pop=true;//cant pop..
				//send NET RPC call
		if(Network.isClient || Network.isServer){
			// Only the owning view broadcasts. The Net* handlers replay the spawn or release
			// without touching pop, reload or the timer on other peers.
			if(networkView && networkView.isMine){//our object
				networkView.RPC("NetReleaseParachutte", RPCMode.Others);
			}
		}
			}else{if(!reload){
						
				PopParachutte();
				pop=false;
				//send NET RPC call
		if(Network.isClient || Network.isServer){
			if(networkView && networkView.isMine){//our object
				networkView.RPC("NetPopParachutte", RPCMode.Others);
			}
		}
			}}
		}
		
		
		//reloader
		if(reload && Time.time>last_released_time+reload_time){
			// Popping is blocked until reload_time seconds after the last release.
			reload=false;	
		}
		
	}
	
	public void ReleaseParachutte()
	{
		last_released_time=Time.time;
		reload=true;
		//audio
		if(audio && para_release_sound){
			audio.PlayOneShot(para_release_sound);
		}
		//phyisics+effects..if we have em next
		if(cur_para!=null)
			Destroy(cur_para.gameObject);
	}
	
	public void PopParachutte()
	{
		//audio
		if(audio && para_pop_sound){
			audio.PlayOneShot(para_pop_sound);
		}
		cur_para=Instantiate(parachutte) as Transform;
		cur_para.parent=transform;
		cur_para.localPosition=Vector3.zero;
		cur_para.localEulerAngles=Vector3.zero;
		// The new chute starts with the velocity of the grandparent's body, which must exist, and
		// the prefab needs a Rigidbody in its children.
		cur_para.GetComponentInChildren<Rigidbody>().velocity=transform.parent.parent.rigidbody.velocity;
	}
	

	[RPC]
	void NetReleaseParachutte()
	{
		//audio
		if(audio && para_release_sound){
			audio.PlayOneShot(para_release_sound);
		}
		//phyisics+effects..if we have em next
		if(cur_para!=null)
			Destroy(cur_para.gameObject);
	}
	
	[RPC]
	void NetPopParachutte()
	{
		//audio
		if(audio && para_pop_sound){
			audio.PlayOneShot(para_pop_sound);
		}
		cur_para=Instantiate(parachutte) as Transform;
		cur_para.parent=transform;
		cur_para.localPosition=Vector3.zero;
		cur_para.localEulerAngles=Vector3.zero;
		cur_para.GetComponentInChildren<Rigidbody>().velocity=transform.parent.parent.rigidbody.velocity;
	}

}



//pressure pump
public class hb_pressure_pump : MonoBehaviour
{
	public AudioClip engine_loop;
	
	//hydrolic_tanks
	public List<hb_hydrolic_tank> hydrolic_tanks;
	
	//batteries
	public List<hb_battery> batteries;
	
	//of public
	public bool auto_pressurize=true; //if it will focus on pumping if pressure is low in that ht, or if its more of setting on if it uses power to do other stuffs, so this lets us burn power just for our hydrolic tanks essentiailly
	public float max_pressure=10;//gauge units
	public float pressurize_speed=1; //per second for now!
	
	//motor stuffies
	public float max_rpm=5000;
	public float max_audio_pitch=5;
	public float max_audio_volume=5;
	
	//power handling
	public bool have_power=false;
	
	//of private due to controll scripting outside of component system
	public bool is_on=false;
	public float cur_rpm=0;
	
	//private stuff
	float smooth_rpm_sound=0;
	bool checking_for_auto_repressurize=false;
	bool pressurize=false;
	//for input
	private Transform input_controler;
	private bool use_input=false;
	private eInput input;
	private int activation_input=-1;
	private int pressurize_input=-1;
	
	// Use this for initialization
	void Start ()
	{
		//input system
		gameObject.AddComponent<finder_hb>();
		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
	
		
		StartCoroutine(UpdateCheckPower());
		
		//for auto pressurize
		if(auto_pressurize){
			StartCoroutine(UpdateCheckPressure());
			checking_for_auto_repressurize=true;
		}
	
	}
	
	public void SetInputControler(Transform ic)
	{
		input_controler=ic;
	}
	public void ActivateInput(Transform seat)
	{
		if(input_controler==seat){
			use_input=true;	
		}
	}
	public void DeactivateInput(Transform seat)
	{
		if(input_controler==seat){
			use_input=false;	
		}	
	}
	//requried for eInput system
	public void SetInputFor(string inp, string input_for)
	{
		switch(input_for)
		{
			case "activation_input":
				activation_input=input.FindButtonIndex(inp);
				break;
			case "pressurize_input":
				pressurize_input=input.FindButtonIndex(inp);
				break;
				
		}
	}
	
	
	
	public void ClearBatteries()
	{
		batteries.Clear();	
	}
	public void AddBattery(hb_battery bb)
	{
		if(!batteries.Contains(bb)){
			batteries.Add(bb);	
		}	
	}
	
	public void ClearHydrolicTanks()
	{
		hydrolic_tanks.Clear();	
	}
	public void AddHydrolicTank(hb_hydrolic_tank ht)
	{
		if(!hydrolic_tanks.Contains(ht))
			hydrolic_tanks.Add(ht);
	}
	

	
	// Update is called once per frame
	void Update ()
	{
		// Reset every frame and raised only while pressurizing. cur_rpm moves toward it at
		// max_rpm/2 per second, so 0 to 5000 takes two seconds.
		float wanted_rpm=0;
		
		//a check on
		if(is_on){
			
			//check if we want to turn off
			if(input_controler!=null && use_input && input.GetButtonDown(activation_input)){
				StopEngine();
				
			}if(!checking_for_auto_repressurize && auto_pressurize){
				// Starts the pressure check if auto_pressurize was off in Start. The flag is never
				// cleared, so only one loop runs.
				StartCoroutine(UpdateCheckPressure());
				checking_for_auto_repressurize=true;
			}
			
			
			//repressurize stuff
			if(pressurize || input.GetButton(pressurize_input)){
				// Stops once any single tank reaches max_pressure. With no tanks the highest
				// pressure is 0, so the pump keeps running.
				if(GetHighestPressure()<max_pressure)
				{
					AddPressure(pressurize_speed);
					wanted_rpm=max_rpm;
				}else{
					// Holds 20% rpm while the pump is asked to pressurize but is already full.
					wanted_rpm=max_rpm*0.2f;//while pressurized to idle so to speak
				}
			}
			
		}else{
			//check turn on
			if(input_controler!=null && use_input && have_power){
				// Starting depends on have_power, which is refreshed once a second, rather than on
				// its own power check.
				if(input.GetButtonDown(activation_input)){
					StartCoroutine(BeginEngine());
				}
			}
		}
		//rpm stuff.. .
		
		cur_rpm=Mathf.MoveTowards(cur_rpm,wanted_rpm,Time.deltaTime*(max_rpm/2));//due to power draw ... slower we return to base from lowest to highest
		
		//audio
		smooth_rpm_sound=Mathf.Lerp(smooth_rpm_sound,cur_rpm,0.2f);
		if(is_on){
			float p=smooth_rpm_sound/(max_rpm);
			audio.pitch=p*max_audio_pitch;
			audio.volume=p*max_audio_volume;	
			
		}
	}
	
	
	void AddPressure(float p)
	{
		foreach(hb_hydrolic_tank hbht in hydrolic_tanks){
			// Tanks at or above max_pressure are skipped. Scaling by deltaTime makes
			// pressurize_speed a per-second rate.
			if(hbht!=null && hbht.cur_pressure<max_pressure){
				hbht.cur_power+=p*Time.deltaTime;
			}
		}
		
	}
	
	
	//power stuffs
	//check to see how much power out pump can use
	IEnumerator UpdateCheckPower()
	{
		yield return new WaitForSeconds(1.0f);//update every second
		
		bool pw=CheckPower();	
		have_power=pw;
	
		//stop if are out of power
		if(!CheckPower()){//no power so stop engine
			StopEngine();
		}
			
		//update again
		StartCoroutine(UpdateCheckPower());
		
	}
	
	//check for power	
	bool CheckPower()
	{
		if(batteries.Count==0)
			return false;
		
		foreach(hb_battery hbb in batteries){
			if(hbb!=null){
				if(hbb.cur_power>0){
					return true;
				}	
			}else{
				Debug.Log("hb_battery could not be found when checking for power ... with :"+hbb);
			}
		
		}
		return false;
	}
	
	//hydrolic in use
	//for auto pressurize, check every second
	IEnumerator UpdateCheckPressure()
	{
		yield return new WaitForSeconds(1);
		
		float c_p=GetHighestPressure();
		
		// With auto_pressurize off, pressurize keeps whatever value it last had.
		if(auto_pressurize){
			if(c_p<max_pressure){
				pressurize=true;
			}else{
				pressurize=false;
			}		
		}
		
		StartCoroutine(UpdateCheckPressure());
	}

	//get the HIGHEST gauge pressure
	float GetHighestPressure()
	{
		float a=0;
		foreach(hb_hydrolic_tank hbht in hydrolic_tanks){
			if(hbht!=null && hbht.cur_pressure>a){
				a=hbht.cur_pressure;
			}
		}
		
		return a;
	}	
	
	
	
	
	//engine on,off	
	IEnumerator BeginEngine()
	{
		yield return new WaitForEndOfFrame();
			
		// Requires an AudioSource on this object. Unlike the motor, pitch here is not clamped.
		audio.clip=engine_loop;
		audio.loop=true;
		audio.Play();
		is_on=true;
				
	}
	void StopEngine()
	{
		audio.loop=false;
		audio.Stop();
		is_on=false;	
	}

}
