/*
 * Stores a battery's charge, capped at power by Recharge, and its volt rating, which turrets read
 * directly. Update plays the empty sound once each time charge reaches zero, re-arming once charge
 * returns.
 */
using UnityEngine;

public class hb_battery : MonoBehaviour {

	public float power = 60;
	public AudioClip no_power_sound;
	public float cur_power = 60;
	public float volt = 12;
	private bool no_power;
	
	// Update is called once per frame
	void Update () {
	
		if(cur_power <= 0 && audio && no_power_sound && !no_power){
			audio.PlayOneShot(no_power_sound);
			no_power = true;
		}
		if(cur_power > 0)
			no_power = false;
	}
	
	public void Recharge(float amount)
	{
		cur_power += amount; 
		
		cur_power = Mathf.Clamp(cur_power, 0, power);
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		// Damage empties the battery completely.
		cur_power = 0;	
	}
	
	public void OnVaporizeDie()
	{
		cur_power = 0;
	}
}
