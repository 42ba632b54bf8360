/*
 * Holds a tank's fuel amount and lets the bound seat's button toggle it on and off. While the tank
 * is off, the amount is kept in a private field and cur_fuel reads zero. Being destroyed zeroes
 * cur_fuel.
 */
using UnityEngine;

public class hb_fuel_tank : MonoBehaviour {
	
	public float fuel;
	public float cur_fuel;
	public float fuel_power_factor=1;
	public AudioClip tank_activate_sound;
	public AudioClip tank_deactivate_sound;
	bool is_on=false;
	float last_active_fuel;
	Transform input_controler;
	bool use_input=false;
	eInput input;
	
	public int activation_input=-1;
	
	void Start () {
		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		cur_fuel=fuel;
		// In this level the tank starts with an effectively unlimited amount.
		if(Application.loadedLevelName=="orkshop_hangar")
			cur_fuel=1000000000000f;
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
			// Binding the button switches the tank off, so the fuel stays parked until the first
			// press.
			last_active_fuel=cur_fuel;
			cur_fuel=0;
			break;
		}
	}
	
	public void Update()
	{
		// GetButtonDown fires once per press, so each press flips the state exactly once.
		if(activation_input!=-1 && use_input && input_controler!=null && input.GetButtonDown(activation_input))
		{
			is_on=!is_on;
			if(is_on)
			{
				if(audio && tank_activate_sound)
				{
					audio.PlayOneShot(tank_activate_sound);
				}
				// Restores the amount saved when the tank was switched off.
				cur_fuel=last_active_fuel;
			}else{
				if(audio && tank_deactivate_sound)
				{
					audio.PlayOneShot(tank_deactivate_sound);
				}
				last_active_fuel=cur_fuel;
				cur_fuel=0;
			}
		}
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		cur_fuel=0;
	}
	
	public void OnVaporizeDie()
	{
		cur_fuel=0;
	}
}
