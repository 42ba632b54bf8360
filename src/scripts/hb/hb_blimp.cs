/*
 * Lifts the rigidbody two levels up with a force applied at this collider's center, shifted along
 * forward by center_shift. Each hit removes hole_lift_force, and the lift then heals back toward
 * lift_force at heal_speed per second. With an audio source present, a random altitude sound plays
 * whenever the object descends through one of the altitudes thresholds.
 */
using UnityEngine;

public class hb_blimp : MonoBehaviour {

	public float lift_force = 300;
	public int hole_lift_force = 50;
	public float[] altitudes;
	float pre_altitude;
	public float heal_speed = 3;

	public AudioClip[] blimp_altitude_sounds;
	public AudioClip blimp_hit_sound;
	public Transform lose_air_effect;
	
	public float cur_lift_force;
	
	private Rigidbody body;
	
	public float center_shift;
	
	// Use this for initialization
	void Start () {
		// Requires a grandparent that holds a Rigidbody.
		body = transform.parent.parent.rigidbody;
		body.angularDrag = 1;
		
		cur_lift_force = lift_force;
	}
	
	void FixedUpdate()
	{
		if(cur_lift_force < lift_force){
			cur_lift_force = Mathf.MoveTowards(cur_lift_force, lift_force, heal_speed * Time.deltaTime);
		}
		
		Vector3 shift = transform.forward * center_shift;
		// Scaled by 1000 and deltaTime, so a lift of 300 at 0.02 s steps applies 6000 per step.
		body.AddForceAtPosition(Vector3.up * cur_lift_force * 1000 * Time.deltaTime, collider.bounds.center + shift);
		
		if(audio){
			
			Vector3 pos = transform.position;
			float altitude = pos.y;
	
			for(int i=0; i < altitudes.Length; i++){
				// Fires only on a downward crossing: the previous height was above the threshold
				// and the current one is at or below it.
				if(pre_altitude > altitudes[i] && altitude <= altitudes[i]){
					audio.PlayOneShot(blimp_altitude_sounds[(int)(Mathf.Floor(Random.value * blimp_altitude_sounds.Length))]);
				}
			}
			
			pre_altitude = altitude;
		}
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		cur_lift_force -= hole_lift_force;
		// The clamp keeps the lift from going below zero when hits outnumber the remaining lift.
		cur_lift_force = Mathf.Clamp(cur_lift_force, 0, lift_force);
		
		if (audio && blimp_hit_sound)
            audio.PlayOneShot(blimp_hit_sound);
		
		if(lose_air_effect){
			Transform impulse_effect = Instantiate(lose_air_effect, hit_point, Quaternion.identity) as Transform;
			impulse_effect.parent = transform;
		}
	}
	
	public void OnVaporizeDie()
	{
		
	}
}
