/*
 * Runs a helicopter missile launcher. The seated player turns it on (only while batteries report
 * power), fires one or all loaded missile slots, and all slots reload after every one is spent. A
 * slot counts as loaded while its GameObject is active; firing spawns missile_prefab at the slot,
 * gives it the shared target_controler and hides the slot. A self-restarting one-second coroutine
 * refreshes have_power, turns the launcher off when batteries drain, and breaks it for good when
 * summed battery voltage exceeds overheat_volt. While on, power drains each frame, split across
 * charged batteries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class hb_hellfire_missile_launsher : MonoBehaviour {
	
	//objects
	public Transform missile_prefab;
	public Transform[] missiles;
	public Transform laser_pivot;
	
	//sounds
	public AudioSource fire_audio;
	public AudioClip launsher_activate_sound;
	public AudioClip launsher_deactivate_sound;
	public AudioClip launsher_set_target_sound;
	public AudioClip launsher_fail_target_sound;
	public AudioClip launsher_overpower_sound;
	public AudioClip launsher_outofpower_sound;
	public AudioClip launsher_reload_sound;
	public AudioClip launsher_fire_sound;
	
	//Effects
	public Transform kinetic_die_effect;
	public Transform vaporize_die_effect;
	public Transform overpower_die_effect;
	
	//Params
	public bool is_broke;
	/// <summary>
	/// Refreshed only by UpdateCheckPower, so it can lag real battery state by up to a second.
	/// </summary>
	public bool have_power;
	public bool is_on;
	public bool reloading;
	public float input_volt=12;
	public float overheat_volt=144;
	public float power_consumption=1;
	public float reload_time=20;
	
	//Operation
	Transform target;
	public List<hb_battery> batteries;
	
	//Inputsss
	Transform input_controler;
	bool use_input;
	eInput input;
	/// <summary>
	/// Handed to every spawned missile through SetTargetControler.
	/// </summary>
	target_controler tc;
	private int activation_input=-1;
	private int fire_all_input=-1;
	private int fire_input=-1;
	private int set_target_input=-1;
	
	// Use this for initialization
	void Start () {
		gameObject.AddComponent<finder_hb>();
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		tc = GameObject.FindGameObjectWithTag("persistant").GetComponent<target_controler>();
		StartCoroutine(UpdateCheckPower());
	}


	#region input
	public void SetInputControler(Transform ic){
		input_controler = ic;
	}
	public void ActivateInput(Transform seat){
		if(input_controler == seat)
			use_input = true;
	}
	public void DeactivateInput(Transform seat){
		if(input_controler == seat)
			use_input = false;
	}
	public void SetInputFor(string inp, string input_for){
		switch(input_for){
		case "activation_input":
			activation_input = input.FindButtonIndex(inp);
			break;
		case "fire_all_input":
			fire_all_input = input.FindButtonIndex(inp);
			break;
		case "fire_input":
			fire_input = input.FindButtonIndex(inp);
			break;
		case "set_target_input":
			set_target_input = input.FindButtonIndex(inp);
			break;
		}
	}
	public void ClearBatteries(){
		batteries.Clear();
	}
	public void AddBattery(hb_battery bb){
		if(!batteries.Contains(bb))
			batteries.Add(bb);
	}
	#endregion
	
	// Update is called once per frame
	void Update () {
		if(is_on){
			if((input_controler != null) && use_input){
				// While on, the activation button turns the launcher off. Other peers play the
				// sound inside StopLaunsherTurnOff.
				if(input.GetButtonDown(activation_input)){
					StopLaunsher();
					if(audio && launsher_deactivate_sound){
						audio.PlayOneShot(launsher_deactivate_sound);
					}
					//networking call here
					if(Network.isClient || Network.isServer){
						if(networkView && networkView.isMine){
							networkView.RPC("StopLaunsherTurnOff",RPCMode.Others);
						}
					}
				}
			}
			if((input_controler != null) && use_input){
				if(input.GetButtonDown(fire_all_input)){					
					// Fires every loaded slot and sends one FireMissileNet per shot, so other
					// peers hear each launch.
					foreach(Transform mis in missiles){
						if(mis.gameObject.activeInHierarchy){
							FireMissile(mis);
							if(Network.isClient || Network.isServer){
								if(networkView && networkView.isMine){
									networkView.RPC("FireMissileNet",RPCMode.Others);
								}
							}
						}
					}
				}
				if(input.GetButtonDown(fire_input)){
					// Fires only the first loaded slot in array order, then stops.
					foreach(Transform mis in missiles){
						if(mis.gameObject.activeInHierarchy){
							FireMissile(mis);
							if(Network.isClient || Network.isServer){
								if(networkView && networkView.isMine){
									networkView.RPC("FireMissileNet",RPCMode.Others);
								}
							}
                            break;
						}
					}
				}
			}
			
			// True when no slot is active. The reloading flag keeps Reload from being started
			// again every frame during the wait.
			bool all_filed = true;
            foreach (Transform mis in missiles)
            {
				if(mis.gameObject.activeInHierarchy){
					all_filed = false;
					break;
				}             
            }
			if(all_filed && !reloading)
				StartCoroutine(Reload());
			
			// Power drains only while the launcher is on.
			UsePower(power_consumption * Time.deltaTime);
		}else if(!is_broke){
			if((input_controler != null) && use_input){
				if(have_power && input.GetButtonDown(activation_input)){
					StartCoroutine(BeginLaunsher());
					if(Network.isClient || Network.isServer){
						if(networkView && networkView.isMine){
							networkView.RPC("BeginLaunsher",RPCMode.Others);
						}
					}
				}
			}
		}
	}
	
	void FireMissile(Transform mis){
		if(fire_audio && launsher_fire_sound)
			fire_audio.PlayOneShot(launsher_fire_sound);
		if(Network.isServer || Network.isClient){
			// In a network session the missile is created through Network.Instantiate, so
			// FireMissileNet on other peers only plays the sound.
			Transform mob = Network.Instantiate(missile_prefab,mis.position,mis.rotation,0) as Transform;
			mob.GetComponent<hb_missile>().SetTargetControler(tc);
		}else{
			Transform mob = Instantiate(missile_prefab,mis.position,mis.rotation) as Transform;
			mob.GetComponent<hb_missile>().SetTargetControler(tc);
		}
		mis.gameObject.SetActive(false);
	}
	
	[RPC]
	void FireMissileNet(){
		if(fire_audio && launsher_fire_sound)
			fire_audio.PlayOneShot(launsher_fire_sound);
	}

    /// <summary>
    /// Waits 15 seconds and then reactivates every slot at once.
    /// </summary>
    IEnumerator Reload()
    {
		reloading = true;
        if (audio && launsher_reload_sound)
            audio.PlayOneShot(launsher_reload_sound);

        yield return new WaitForSeconds(15);
        foreach (Transform mis in missiles)
        {
			mis.gameObject.SetActive(true);
        }
		reloading = false;
    }

    IEnumerator UpdateCheckPower()
    {
        yield return new WaitForSeconds(1);
		// have_power is refreshed every pass, even when the launcher is off or broken, so Update
		// knows whether it may turn on.
		have_power = CheckPower();
        if(!is_broke){
	        if (is_on)
			{
				if(!CheckPower()){
					StopLaunsher();
					if(audio && launsher_outofpower_sound)
						audio.PlayOneShot(launsher_outofpower_sound);
					if(Network.isClient || Network.isServer){
						if(networkView && networkView.isMine){
							networkView.RPC("StopLaunsherOutOfPower",RPCMode.Others);
						}
					}
				}
			}
			// Despite the name, this is the sum of charged battery volts. Example: two charged
			// 12-volt batteries give 24, against overheat_volt 144.
			float highest_volt = GetHighestVolt();
			if(highest_volt > overheat_volt){
				OvervoltLaunsher();
			}
		}

        StartCoroutine(UpdateCheckPower());
    }

    bool CheckPower()
    {
        // An empty list gives false; null entries are logged and skipped.
        if (batteries.Count == 0)
            return false;
        foreach (hb_battery bb in batteries)
        {
            if (bb != null)
            {
                if (bb.cur_power > 0)
                {
                    return true;
                }
            }
            else
            {
                Debug.Log("hb_battery could not be found when checking for power ... with :" + bb);
            }
        }
        return false;
    }
	
	[RPC]
    IEnumerator BeginLaunsher()
    {
		
		// is_on only becomes true after this wait, at the end of the frame.
		yield return new WaitForEndOfFrame();
        SetActiveRecursively(laser_pivot.gameObject, true);
        if (audio && launsher_activate_sound)
            audio.PlayOneShot(launsher_activate_sound);
        is_on = true;
    }
	
	[RPC]
	void StopLaunsherTurnOff(){
		StopLaunsher();
		if(audio && launsher_deactivate_sound){
			audio.PlayOneShot(launsher_deactivate_sound);
		}
	}
	
	[RPC]
	void StopLaunsherOutOfPower(){
		StopLaunsher();
		if(audio && launsher_outofpower_sound)
			audio.PlayOneShot(launsher_outofpower_sound);
	}

    /// <summary>
    /// Hides the laser pivot and all of its children, and marks the launcher off.
    /// </summary>
    void StopLaunsher()
    {
        SetActiveRecursively(laser_pivot.gameObject, false);
        is_on = false;
    }
	
	void OvervoltLaunsher()
    {
		// Breaking is permanent, because Update only allows turning on while is_broke is false.
		is_broke = true;
        StopLaunsher();
        if (audio && launsher_overpower_sound)
            audio.PlayOneShot(launsher_overpower_sound);
    }

    void UsePower(float amount)
    {
        // Splits the amount evenly across charged batteries. Example: 0.03 over 3 batteries takes
        // 0.01 from each.
        int having_power = 0;
        foreach (hb_battery bb in batteries)
        {
            if (bb != null && bb.cur_power > 0)
            {
                having_power += 1;
            }
        }
        foreach (hb_battery bb in batteries)
        {
            if (bb != null && bb.cur_power > 0)
            {
                bb.cur_power -= (amount / having_power);
            }
        }
    }

    float GetHighestVolt()
    {
        // An empty list returns 1; otherwise the volts of charged batteries are summed, giving 0
        // when none are charged.
        if (batteries.Count == 0)
            return 1;
        float ret_val = 0;
        foreach (hb_battery bb in batteries)
        {
            if (bb != null && bb.cur_power > 0)
            {
                ret_val += bb.volt;
            }
        }
        return ret_val;
    }

    public void OnKineticDie(Vector3 hit_point)
    {
        is_broke = true;
        StopLaunsher();
    }

    public void OnVaporizeDie()
    {
        is_broke = true;
        StopLaunsher();
    }

    void SetActiveRecursively(GameObject obj, bool bl)
    {
        // Depth-first: sets the object itself, then each child's whole subtree.
        obj.SetActive(bl);
        foreach (Transform x in obj.transform)
        {
            SetActiveRecursively(x.gameObject, bl);
        }
    }
		
}
