/*
 * Drives a helicopter tail rotor. Each physics step it pushes sideways on the grandparent's
 * rigidbody at the blade: a constant counter-force scaled by cur_fac, plus a steering force from
 * the bound seat's axis. Each frame it spins either the solid or the blurred blade mesh and scales
 * the looping sound's pitch and volume with cur_fac. Once destroyed, both updates stop.
 */
using UnityEngine;
using PatixFlags;

public class hb_helicopter_back_rotor : MonoBehaviour {
	
	public Transform blade;
	public Transform blur_blade;
	public AudioSource loop_audio;
	public AudioClip tailrotor_loop_sound;
	
	public float compensation_force=100;
	public float effect_force=100;
	public float max_speed=50;
	public float max_rpm=5000;
	public float max_audio_pitch=3;
	public float max_audio_volume=3;
	public int invert=1;
	private bool is_broke=false;
	
	int tailblade_controle=-1;
	
	public float cur_fac;
	Rigidbody body;
	Transform input_controler;
	bool use_input=false;
	eInput input;
	
	void Start () {
		finder_hb lbg=gameObject.AddComponent<finder_hb>();
		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		// Assumes the rotor sits two levels below the body it pushes.
		body=transform.parent.parent.rigidbody;
		loop_audio.clip=tailrotor_loop_sound;
		loop_audio.loop=true;
		loop_audio.volume=0;
		loop_audio.Play();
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
		case "tailblade_controle":
			tailblade_controle=input.FindButtonIndex(inp);
			break;
		}
	}
	
	void FixedUpdate ()
	{
		if(!is_broke)
		{
			float compensation=cur_fac*compensation_force;
			float effect=0;
			if(input_controler!=null && use_input)
			{
				effect=-input.GetAxis(tailblade_controle)*effect_force*cur_fac;
			}
			// Example: cur_fac 0.5 with both forces 100 gives compensation 50, and a full axis
			// deflection of 1 gives effect -50, so the sideways force cancels to zero.
			body.AddForceAtPosition(transform.right*invert*(compensation+effect)*Time.deltaTime*1000,blade.position);
		}
	}
	
	void Update()
	{
		if(!is_broke)
		{		
			// -- ROTATION
			float angularVelocity=cur_fac*max_rpm;
			// Above 20% of max_rpm the blurred mesh replaces the solid one, so only one of them is
			// visible and rotated at a time.
			if(angularVelocity>max_rpm*0.2f)
			{
				blur_blade.renderer.enabled=true;			
				blade.renderer.enabled=false;				
			}else{
				blade.renderer.enabled=true;			
				blur_blade.renderer.enabled=false;
			}
			if(blade.renderer.enabled)
			{
				// Converts rpm to degrees: with cur_fac 1 and max_rpm 5000 this is 5000*360/60, or
				// 30000 degrees per second.
				blade.Rotate(new Vector3(-(angularVelocity*360*Time.deltaTime*(1/60f))*invert,0,0),Space.Self);
			}
			if(blur_blade.renderer.enabled)
			{
				blur_blade.Rotate(new Vector3(-(angularVelocity*360*Time.deltaTime*(1/60f))*invert,0,0),Space.Self);
			}
			
			// -- AUDIO
			loop_audio.pitch=cur_fac*max_audio_pitch;
			// Volume and pitch are not updated once broken, so the loop keeps its last setting.
			loop_audio.volume=cur_fac*max_audio_volume;
		}
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		is_broke=true;
	}
	
	public void OnVaporizeDie()
	{
		is_broke=true;
	}
}
