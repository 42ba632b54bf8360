/*
 * Drives a powered craft light that turns on and off from seat input or network calls and drains a
 * shared set of batteries while lit. Update reads whichever button scheme is bound, switches the
 * Light components and overlay renderers, plays a sound and mirrors the change to other peers. A
 * coroutine started in Start re-checks the batteries once a second, turns the light off when none
 * has charge, and rescales range and intensity by supplied voltage. Too much voltage, or a kinetic
 * or vaporize death, sets is_broke, which stops all later input handling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_light : MonoBehaviour
{
	public Light[] lights;
	public Transform[] light_overlays;
	public float light_range = 20;
	public float light_intensity = 1;
	public AudioClip light_activate_sound;
	public AudioClip light_deactivate_sound;
	public AudioClip light_overpower_sound;
	
	public float input_volt = 12f;
	public float overheat_volt = 144f;
	public float power_consumption = 1;
	private float power_factor = 1;
	public List<hb_battery> batteries = new List<hb_battery>();
	
	/// <summary>
	/// Button indices from eInput; -1 means the action is unbound.
	/// </summary>
	private int toggle_light = -1;
	private int light_on = -1;
	private int light_off = -1;
	private int light_down = -1;
	
	private bool is_broke = false;
	private bool is_on = false;
	private bool have_power = false;
	
	private Transform input_controler;
	private bool use_input = false;
	private eInput input;
	private static Dictionary<string, int> ha = new Dictionary<string,int>();
	
	void Start()
	{
		// The light is forced off at spawn, whatever its state in the scene, before the
		// once-a-second power loop begins.
		gameObject.AddComponent<finder_hb>();
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		TurnOffLight();
		
		StartCoroutine(UpdateCheckPower());
	}
	
	public void SetInputControler(Transform ic)
	{
		input_controler = ic;
	}
	
	/// <summary>
	/// Input is accepted only from the seat registered with SetInputControler; any other seat is
	/// ignored.
	/// </summary>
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
	/// Resolves a named action to a button index. An unknown input_for value changes nothing.
	/// </summary>
	public void SetInputFor(string inp, string input_for)
	{
		switch(input_for)
		{
			case "toggle_light":
				toggle_light = this.input.FindButtonIndex(inp);
			break;
			
			case "light_on":
				light_on = this.input.FindButtonIndex(inp);
			break;
			
			case "light_off":
				light_off = this.input.FindButtonIndex(inp);
			break;
			
			case "light_down":
				light_down = this.input.FindButtonIndex(inp);
				break;
		}
	}
	
	public void ClearBatteries()
	{
		batteries.Clear();
	}
	
	/// <summary>
	/// Duplicates are rejected so a battery is not drained twice per frame or counted twice in the
	/// voltage sum.
	/// </summary>
	public void AddBattery(hb_battery bb)
	{
		if(!batteries.Contains(bb))
			batteries.Add(bb);
	}
	
	void Update()
	{
		if(is_broke)
			return;
		
		if(use_input && input_controler!= null)
		{
			// Only one scheme is used: a toggle button wins over a hold-to-light button, which
			// wins over separate on and off buttons.
			if(toggle_light != -1)
			{
				if(input.GetButtonDown(toggle_light))
				{
					is_on = !is_on;
					if(is_on)
					{
						if(have_power)
						{
							TurnOnLight();
							if(audio && light_activate_sound)
								audio.PlayOneShot(light_activate_sound);
							if(Network.isClient || Network.isServer)
							{
								// Only the owner of the network view sends the change. The RPC
								// handlers do not resend, so peers do not echo it back.
								if(networkView && networkView.isMine)
								{
									networkView.RPC("TurnOnLightNet", RPCMode.Others);
								}
							}
						}
					}
					else
					{
						TurnOffLight();
						if(audio && light_deactivate_sound)
							audio.PlayOneShot(light_deactivate_sound);
						if(Network.isClient || Network.isServer)
						{
							if(networkView && networkView.isMine)
							{
								networkView.RPC("TurnOffLightNet", RPCMode.Others);
							}
						}
					}
				}
			}
			else if(light_down != -1)
			{
				if(input.GetButton(light_down))
				{
					if(!is_on && have_power)
					{
						TurnOnLight();
						if(audio && light_activate_sound)
							audio.PlayOneShot(light_activate_sound);
						if(Network.isClient || Network.isServer)
						{
							if(networkView && networkView.isMine)
							{
								networkView.RPC("TurnOnLightNet", RPCMode.Others);
							}
						}
						is_on = true;
					}
				}
				else
				{
					if(is_on)
					{
						TurnOffLight();
						if(audio && light_deactivate_sound)
							audio.PlayOneShot(light_deactivate_sound);
						if(Network.isClient || Network.isServer)
						{
							if(networkView && networkView.isMine)
							{
								networkView.RPC("TurnOffLightNet", RPCMode.Others);
							}
						}
						is_on = false;
					}
				}
			}
			else
			{
				if(!is_on && have_power)
				{
					if(input.GetButtonDown(light_on))
					{
						TurnOnLight();
						if(audio && light_activate_sound)
							audio.PlayOneShot(light_activate_sound);
						if(Network.isClient || Network.isServer)
						{
							if(networkView && networkView.isMine)
							{
								networkView.RPC("TurnOnLightNet", RPCMode.Others);
							}
						}
						is_on = true;
					}
				}
				
				if(is_on)
				{
					if(input.GetButtonDown(light_off))
					{
						TurnOffLight();
						if(audio && light_deactivate_sound)
							audio.PlayOneShot(light_deactivate_sound);
						if(Network.isClient || Network.isServer)
						{
							if(networkView && networkView.isMine)
							{
								networkView.RPC("TurnOffLightNet", RPCMode.Others);
							}
						}
						is_on = false;
					}
				}
			}
		}
		
		if(is_on)
		{
			// Drain scales with frame time, so power_consumption is units per second.
			UsePower(power_consumption * Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Called on other peers. It applies the state without checking power or sending further RPCs.
	/// </summary>
	[RPC] void TurnOnLightNet()
	{
		if(audio && light_activate_sound)
			audio.PlayOneShot(light_activate_sound);
		TurnOnLight();
		is_on = true;
	}
	
	[RPC] void TurnOffLightNet()
	{
		if(audio && light_deactivate_sound)
			audio.PlayOneShot(light_deactivate_sound);
		TurnOffLight();
		is_on = false;
	}
	
	void TurnOnLight()
	{
		foreach(Light l in lights)
		{
			l.enabled = true;
		}
		
		foreach(Transform l in light_overlays)
		{
			l.renderer.enabled = true;
		}
		
		ApplyLightPower();
	}
	
	void TurnOffLight()
	{
		foreach(Light l in lights)
		{
			l.enabled = false;
		}
		
		foreach(Transform l in light_overlays)
		{
			l.renderer.enabled = false;
		}
	}
	
	/// <summary>
	/// Runs once a second and restarts itself at the end, so the check repeats for the object's
	/// lifetime.
	/// </summary>
	IEnumerator UpdateCheckPower()
	{
		yield return new WaitForSeconds(1);
		
		have_power = CheckPower();
		
		if(is_on)
		{
			if(!have_power)
			{
				TurnOffLight();
				is_on = false;
				if(audio && light_deactivate_sound)
					audio.PlayOneShot(light_deactivate_sound);
				if(Network.isClient || Network.isServer)
				{
					if(networkView && networkView.isMine)
					{
						networkView.RPC("TurnOffLightNet", RPCMode.Others);
					}
				}
			}
			
			float highest_volt = GetHighestVolt();
			if(highest_volt > overheat_volt)
			{
				OvervoltLight();
			}
			
			// For example, with input_volt 12 and two charged 12 V batteries, the factor is 24/12
			// = 2, so the defaults give range 40 and intensity 2.
			power_factor = highest_volt/input_volt;
			ApplyLightPower();
		}
		
		StartCoroutine(UpdateCheckPower());
	}
	
	/// <summary>
	/// Scales the configured range and intensity by the last computed power_factor, which starts at
	/// 1.
	/// </summary>
	void ApplyLightPower()
	{
		foreach(Light l in lights)
		{
			l.range = light_range * power_factor;
			l.intensity = light_intensity * power_factor;
		}
	}
	
	/// <summary>
	/// Returns true at the first battery with charge left. An empty list gives false, and null
	/// entries are logged and skipped.
	/// </summary>
	bool CheckPower()
	{
		if(batteries.Count == 0)
			return false;
		foreach(hb_battery hbb in batteries)
		{
			if(hbb!=null)
			{
				if(hbb.cur_power > 0)
					return true;
			}
			else
			{
				Debug.Log ("hb_battery could not be found when checking for power ... with :" + hbb);
			}
			
		}
		return false;
	}
	
	/// <summary>
	/// Breaks the light for good: once is_broke is set, Update returns at its start.
	/// </summary>
	void OvervoltLight()
	{
		TurnOffLight();
		if(audio && light_overpower_sound)
			audio.PlayOneShot(light_overpower_sound);
		is_broke = true;
	}
	
	/// <summary>
	/// Splits the amount evenly across batteries that still have charge. For example, 0.02 with two
	/// charged batteries takes 0.01 from each.
	/// </summary>
	void UsePower(float amount)
	{
		int have_power = 0;
		foreach(hb_battery hbb in batteries)
		{
			if(hbb!=null && hbb.cur_power > 0)
				have_power ++;
		}
		foreach(hb_battery hbb in batteries)
		{
			if(hbb!=null && hbb.cur_power > 0)
				hbb.cur_power -= amount/have_power;
		}
	}
	
	/// <summary>
	/// Adds up the volts of every charged battery, so batteries act as if in series. An empty list
	/// returns 1, which gives a power factor of 1/input_volt.
	/// </summary>
	float GetHighestVolt()
	{
		if(batteries.Count == 0)
			return 1f;
		
		float v = 0;
		foreach(hb_battery hbb in batteries)
		{
			if(hbb!=null && hbb.cur_power > 0)
				v += hbb.volt;
		}
		return v;
	}
	
	/// <summary>
	/// Death breaks the light and clears is_on, so the power loop stops draining or rescaling.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point)
	{
		is_broke = true;
		TurnOffLight();
		is_on = false;
	}
	
	public void OnVaporizeDie()
	{
		is_broke = true;
		TurnOffLight();
		is_on = false;
	}
}
