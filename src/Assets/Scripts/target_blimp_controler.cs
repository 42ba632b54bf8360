/*
 * Moves forward toward a target given by SetTarget until within 20 units; on a kinetic death,
 * spawns a death prefab and destroys itself once.
 */
using UnityEngine;

public class target_blimp_controler : MonoBehaviour {

	public Transform target;

	public Transform blimp_die_prefab;

	private bool is_dead = false;
	
	void Update () {

		if(target && Vector3.Distance(target.position, transform.position) > 20.0f){
			transform.Translate(transform.forward*speed*Time.deltaTime, Space.World);
		}

	}

	public float speed = 2.0f;
	public float rotation_speed = 2.0f;
	private bool waypoint_enabled = false;

	public void SetTarget(Transform targ){
		target = targ;
		// Aims only at assignment; Update keeps moving along this forward and does not turn.
		transform.rotation = Quaternion.LookRotation( target.position - transform.position );
	}

	public void OnKineticDamage(Vector3 hit_point){

	}

	public void OnKineticDie(Vector3 hit_point){

		// Blocks a second death in the same frame, before the deferred Destroy takes effect.
		if(!is_dead){
			
			Instantiate(blimp_die_prefab, transform.position, transform.rotation);
			
			Destroy(gameObject);
			
			is_dead = true;
			
		}

	}

}
