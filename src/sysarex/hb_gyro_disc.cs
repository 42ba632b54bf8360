/*
 * Models a gyro that, while running, raises the angular drag of the nearest rigidbody and drains
 * its listed batteries. A bound seat's button starts or stops it, and the owning network view
 * mirrors each start and stop to other peers by RPC. A coroutine rechecks power every second and
 * stops the gyro when no battery has charge or the summed voltage exceeds overheat_volt. The drag
 * added at start is remembered so StopGyro can remove exactly that amount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PatixFlags;

public class hb_gyro_disc : MonoBehaviour {
	
	public Transform disc;
	public float input_volt=12;
	public float overheat_volt=144;
	public float power_consumption=1;
	public float max_drag;
	public AudioSource oneshot_audio;
	public AudioClip gyro_activate_sound;
	public AudioClip gyro_nopower_sound;
	public AudioClip gyro_end_sound;
	public AudioClip gyro_overpower_sound;
	
	public bool is_broke=false;
	public bool have_power=false;
	public bool is_on=false;
	public float cur_rpm=0;
	float power_factor=1;
	public List<hb_battery> batteries;
	Transform input_controler;
	bool use_input=false;
	eInput input;
	
	float last_drag;
	
	int activation_input=-1;
	
	Rigidbody target_body;
	
	void Start () {
		// The local variable is never read; only the component's presence on this object matters.
		finder_hb lbg=gameObject.AddComponent<finder_hb>();
		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		StartCoroutine(UpdateCheckPower());
		target_body=GetBody();
	}
	
	/// <summary>
	/// Returns the first rigidbody found on this object or on up to three ancestors in turn.
	/// Otherwise it logs and returns null.
	/// </summary>
	Rigidbody GetBody()
	{
		if(transform.rigidbody!=null)
		{
			return transform.rigidbody;
		}else if(transform.parent!=null && transform.parent.rigidbody!=null)
		{
			return transform.parent.rigidbody;
		}else if(transform.parent.parent!=null && transform.parent.parent.rigidbody!=null)
		{
			return transform.parent.parent.rigidbody;
		}else if(transform.parent.parent.parent!=null && transform.parent.parent.parent.rigidbody!=null)
		{
			return transform.parent.parent.parent.rigidbody;
		}else{
			Debug.Log("wing could not find rigidbody to act force upon");
		}
		return null;
	}
	
	public void SetInputControler(Transform ic)
	{
		input_controler=ic;
	}
	
	public void ActivateInput(Transform seat)
	{
		if(input_controler==seat)
		{
			use_input=true;
		}
	}
	
	public void DeactivateInput(Transform seat)
	{
		if(input_controler==seat)
		{
			use_input=false;
		}
	}
	
	public void SetInputFor(string inp,string input_for)
	{
		switch(input_for)
		{
		case "activation_input":
			activation_input=input.FindButtonIndex(inp);
			break;
		}
	}
	
	public void ClearBatteries()
	{
		batteries.Clear();
	}
	
	public void AddBattery(hb_battery bb)
	{
		if(!batteries.Contains(bb))
		{
			batteries.Add(bb);
		}
	}
	
	void Update () {
		if(is_on)
		{
			// Stopping does not check is_broke or power, so a running gyro can always be switched
			// off.
			if(input_controler!=null && use_input && input.GetButtonDown(activation_input))
			{
				if(oneshot_audio && gyro_end_sound)oneshot_audio.PlayOneShot(gyro_end_sound);
				StopGyro();
				if(Network.isClient || Network.isServer)
				{
					if(networkView && networkView.isMine)
					{
						networkView.RPC("StopGyroTurnOff",RPCMode.Others);
					}
				}
			}
			// Turns the disc a fixed 180 degrees every frame, independent of frame time.
			disc.Rotate(0,180,0);
			UsePower(power_consumption*Time.deltaTime);
		}else{
			// Starting needs an intact gyro and have_power, which is refreshed only once per
			// second by UpdateCheckPower.
			if(!is_broke && input_controler!=null && use_input && have_power && input.GetButtonDown(activation_input))
			{
				StartCoroutine(BeginGyro());
				if(Network.isClient || Network.isServer)
				{
					if(networkView && networkView.isMine)
					{
						networkView.RPC("BeginGyro",RPCMode.Others);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs once a second by starting a fresh copy of itself at the end rather than looping.
	/// power_factor is recomputed here, but drag already applied keeps the value taken at start.
	/// </summary>
	IEnumerator UpdateCheckPower()
	{
		yield return new WaitForSeconds(1);
		have_power=CheckPower();
		if(is_on)
		{
			if(!have_power)
			{
				if(oneshot_audio && gyro_end_sound)
					oneshot_audio.PlayOneShot(gyro_end_sound);
				StopGyro();
				if(Network.isClient || Network.isServer)
				{
					if(networkView && networkView.isMine)
					{
						networkView.RPC("StopGyroOutOfPower",RPCMode.Others);
					}
				}
			}
			float highest_volt=GetHighestVolt();
			if(highest_volt>overheat_volt)
			{
				OvervoltGyro();
			}
			// Example: two charged 12 V batteries give highest_volt 24, and with input_volt 12 the
			// factor is 2.
			power_factor=highest_volt/input_volt;
		}
		StartCoroutine(UpdateCheckPower());
	}
	
	[RPC]
	IEnumerator BeginGyro()
	{
		if(CheckPower())
		{
			float highest_volt=GetHighestVolt();
			if(highest_volt>overheat_volt)
			{
				OvervoltGyro();
			}else{
				power_factor=highest_volt/input_volt;
				if(oneshot_audio && gyro_activate_sound)oneshot_audio.PlayOneShot(gyro_activate_sound);
					// With factor 2 and max_drag 5, angular drag rises by 10, and last_drag
					// records 10 for later removal.
					target_body.angularDrag+=max_drag*power_factor;
					last_drag=max_drag*power_factor;
					is_on=true;
			}
		}else{
			if(oneshot_audio && gyro_nopower_sound)oneshot_audio.PlayOneShot(gyro_nopower_sound);
			if(Network.isClient || Network.isServer)
			{
				if(networkView && networkView.isMine)
				{
					networkView.RPC("StopGyroNoPower",RPCMode.Others);
				}
			}
		}
		yield return new WaitForEndOfFrame();
	}
	
	[RPC]
	void StopGyroNoPower()
	{
		if(oneshot_audio && gyro_nopower_sound)oneshot_audio.PlayOneShot(gyro_nopower_sound);
		StopGyro();
	}
	
	[RPC]
	void StopGyroOutOfPower()
	{
		if(oneshot_audio && gyro_end_sound)oneshot_audio.PlayOneShot(gyro_end_sound);
		StopGyro();
	}
	
	[RPC]
	void StopGyroTurnOff()
	{
		if(oneshot_audio && gyro_end_sound)oneshot_audio.PlayOneShot(gyro_end_sound);
		StopGyro();
	}
	
	/// <summary>
	/// Subtracts only the recorded drag and then clears it, so stopping an already stopped gyro
	/// leaves the body's drag unchanged.
	/// </summary>
	void StopGyro()
	{
		target_body.angularDrag-=last_drag;
		last_drag=0;
		is_on=false;
	}
	
	void OvervoltGyro()
	{
		if(oneshot_audio && gyro_overpower_sound)oneshot_audio.PlayOneShot(gyro_overpower_sound);
		StopGyro();
	}
	
	/// <summary>
	/// Splits the amount evenly across batteries that still have charge. For example, 0.02 across
	/// two charged batteries takes 0.01 from each. With none charged, nothing is drawn.
	/// </summary>
	void UsePower(float amount)
	{
		int using_batteries=0;
		foreach(hb_battery bat in batteries)
		{
			if(bat!=null && bat.cur_power>0)
			{
				using_batteries++;
			}
		}
		foreach(hb_battery bat in batteries)
		{
			if(bat!=null && bat.cur_power>0)
			{
				bat.cur_power-=amount/using_batteries;
			}
		}
	}
	
	/// <summary>
	/// Returns true if any non-null battery has charge. An empty list gives false.
	/// </summary>
	bool CheckPower()
	{
		if(batteries.Count==0)return false;
		foreach(hb_battery bat in batteries)
		{
			if(bat!=null)
			{
				if(bat.cur_power>0)
				{
					return true;
				}
			}else{
				Debug.Log("hb_battery could not be found when checking for power ... with :"+bat);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Despite the name, sums the voltages of every charged battery. An empty list returns 1.
	/// </summary>
	float GetHighestVolt()
	{
		if(batteries.Count==0)return 1;
		float highest_volt=0;
		foreach(hb_battery bat in batteries)
		{
			if(bat!=null && bat.cur_power>0)
			{
				highest_volt+=bat.volt;
			}
		}
		return highest_volt;	
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		is_broke=true;
		StopGyro();
	}
	
	public void OnVaporizeDie()
	{
		is_broke=true;
		StopGyro();
	}
}
