/*
 * Runs an unpowered gun turret. The seated controller toggles it with the activation button, it
 * becomes active after startup_time, and each shot pushes the vehicle's rigidbody back along the
 * barrel. Angles start at the offset angles and are clamped every frame, then written to one
 * combined pivot or split between yaw and pitch pivots. Nothing in this class changes them except
 * Start and ResetOffsetAngles. Networked peers mirror start, stop and shots through RPCs sent only
 * by the owning view.
 */
using UnityEngine;
using System.Collections;

public class hb_canon : MonoBehaviour {

	public Transform head_pivot, head2_pivot, barrel_pivot;
	public float offset_pitch_angle, offset_yaw_angle;
	public float startup_time = 2, shoot_delay = 0.5f, shoot_shockback_force = 1;
	/// <summary>
	/// min_xangle and max_xangle default to 0, so pitch stays clamped at 0 unless both are set.
	/// </summary>
	public float min_yangle = 0, max_yangle = 0, min_xangle, max_xangle;
	public AudioSource oneshot_audio;
	public AudioClip canon_activate_sound, canon_deactivate_sound;
	public AudioClip canon_die_sound, canon_vaporize_sound;
	public Transform kinetic_die_effect, vaporize_die_effect;
	public bool is_running, is_starting;
	
	private Rigidbody target_body;
	private float cur_xangle, cur_yangle;
	private float shoot_time;
	public bool is_broke;
	
	private Transform input_controler;
	public bool use_input;
	private eInput input;
	/// <summary>
	/// Each stays -1 until SetInputFor assigns a button index.
	/// </summary>
	public int activation_input = -1, fire_input = -1;
	
	// Use this for initialization
	void Start () {
		gameObject.AddComponent<finder_hb>();
		
		// Needs an object tagged persistant that carries eInput, which SetInputFor depends on.
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		
		target_body = GetBody();
		cur_yangle = offset_yaw_angle;
		cur_xangle = offset_pitch_angle;
	}
	
	public void ResetOffsetAngles()
	{
		cur_yangle = offset_yaw_angle;
		cur_xangle = offset_pitch_angle;
	}
	
	Rigidbody GetBody()
	{
		if(transform.rigidbody != null)
			return transform.rigidbody;
		if(transform.parent != null && transform.parent.rigidbody != null)
			return transform.parent.rigidbody;
		if(transform.parent.parent != null && transform.parent.parent.rigidbody != null)
			return transform.parent.parent.rigidbody;
		if(transform.parent.parent.parent != null && transform.parent.parent.parent.rigidbody != null)
			return transform.parent.parent.parent.rigidbody;
		Debug.Log("wing could not find rigidbody to act force upon");
		return null;
	}
	
	public void SetInputControler(Transform ic)
	{
		input_controler = ic;
	}
	
	/// <summary>
	/// Only the seat registered through SetInputControler can enable or disable input.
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
	
	public void SetInputFor(string inp, string input_for)
	{
		switch(input_for){
			case "activation_input":
				activation_input = input.FindButtonIndex(inp);
				break;
			case "fire_input":
				fire_input = input.FindButtonIndex(inp);
				break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		if(is_running && !is_broke){
			// Pressing activation while running turns the turret off locally and, from the owning
			// view only, on all other peers.
			if(input_controler != null && use_input && input.GetButtonDown(activation_input)){
				StopCanon();
				if(oneshot_audio && canon_deactivate_sound)
                	oneshot_audio.PlayOneShot(canon_deactivate_sound);
				
				if(Network.isClient || Network.isServer){
		            if(networkView && networkView.isMine){
		                networkView.RPC("StopCanonTurnOff", RPCMode.Others);
		            }
		        }
			}
			if(input_controler != null && use_input && input.GetButton(fire_input) && Time.time > shoot_time){
				transform.SendMessage("Shoot");
				// Pushes the body with 15000 times shoot_shockback_force along the barrel on each
				// shot, so target_body must have been found.
				target_body.AddForce(barrel_pivot.forward * 15000 * shoot_shockback_force);
				shoot_time = Time.time + shoot_delay;
				if(Network.isClient || Network.isServer){
		            if(networkView && networkView.isMine){
		                networkView.RPC("ShootCanon", RPCMode.Others);
		            }
		        }
			}
		}else{
			// Broken turrets ignore activation, and is_starting blocks a repeat start during
			// startup.
			if(!is_broke && input_controler != null && use_input && !is_starting && input.GetButtonDown(activation_input)){
				StartCoroutine(BeginCanon());
				if(Network.isClient || Network.isServer){
		            if(networkView && networkView.isMine){
		                networkView.RPC("BeginCanon", RPCMode.Others);
		            }
		        }
			}
		}
	
		// A plain Mathf.Clamp with no wrapping, so an angle of 350 is treated as 350, not -10;
		// limits of 0 and 0 skip yaw clamping.
		if(Mathf.Abs(max_yangle) > 0 || Mathf.Abs(min_yangle) > 0)
			cur_yangle = Mathf.Clamp(cur_yangle, min_yangle, max_yangle);
		
		cur_xangle = Mathf.Clamp(cur_xangle, min_xangle, max_xangle);
		
		if(head_pivot == head2_pivot){
			head_pivot.localEulerAngles = new Vector3(cur_xangle, cur_yangle, 0);
		}else{
			head_pivot.localEulerAngles = new Vector3(0, cur_yangle, 0);
			head2_pivot.localEulerAngles = new Vector3(cur_xangle, 0, 0);
		}
	}
	
	[RPC]
	void ShootCanon()
	{
		transform.SendMessage("Shoot");
	}
	
	/// <summary>
	/// Unlike the powered version, runs after startup_time with no power check.
	/// </summary>
	[RPC]
	IEnumerator BeginCanon()
	{
		if(oneshot_audio && canon_activate_sound)
        	oneshot_audio.PlayOneShot(canon_activate_sound);
		
		is_starting = true;
		yield return new WaitForSeconds(startup_time);
		is_running = true;
		is_starting = false;
	}
	
	[RPC]
	void StopCanonTurnOff()
	{
		if(oneshot_audio && canon_deactivate_sound)
        	oneshot_audio.PlayOneShot(canon_deactivate_sound);
		StopCanon();
	}
	
	void StopCanon()
	{
		is_running = false;
	}
	
	/// <summary>
	/// Breaking sets is_broke, which Update checks before any start or shot.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point)
	{
		is_broke = true;
		StopCanon();
		
		if (oneshot_audio && canon_die_sound)
            oneshot_audio.PlayOneShot(canon_die_sound);
		if(kinetic_die_effect)
			Instantiate(kinetic_die_effect, hit_point, Quaternion.identity);
	}
	public void OnVaporizeDie()
	{
		is_broke = true;
		StopCanon();
		
         if (oneshot_audio && canon_vaporize_sound)
            oneshot_audio.PlayOneShot(canon_vaporize_sound);
		if(vaporize_die_effect)
			Instantiate(vaporize_die_effect, transform.position, Quaternion.identity);
	}
}
