/*
 * Flies the sheep straight at target_position until it is within 100 units of it, then takes the
 * nearest live entry of targets and flies at that. Once it is within 100 units of the target on
 * the ground plane, it starts BlowUp, which waits 3 seconds, sends Damage to the target if it
 * still exists, and destroys the sheep. The blowing_up flag keeps Update from starting a second
 * countdown, and is_dead keeps OnKineticDie from dying twice.
 */
using UnityEngine;
using System.Collections;

// big sheep: flies to its target_position, then picks one of its targets and blows up at it like tria_sheep_ai
public class tria_bigsheep_ai : MonoBehaviour 
{
	public Transform die_prefab;
	public Transform blow_effect;
	public Transform charge_effect;
	
	public Transform target;
	public Transform[] targets;
	public Vector3 target_position;
	
	public float speed = 15;
	
	private bool is_dead;
	
	bool blowing_up;
	
	void Update () 
	{
		if (blowing_up)
			return;
		if (!target)
		{
			Vector3 to_position = target_position - transform.position;
			if (to_position.magnitude > 100)
			{
				transform.rotation = Quaternion.LookRotation(to_position);
				transform.Translate(Vector3.forward * speed * Time.deltaTime);
				return;
			}
			target = ClosestTarget();
			// No entry of targets still exists, so the sheep dies on the spot with a zero hit
			// point.
			if (!target)
			{
				OnKineticDie(Vector3.zero);
				return;
			}
		}
		
		Vector3 s1 = target.position;
		Vector3 s2 = transform.position;
		// Heights are zeroed so only the horizontal distance decides when the countdown starts.
		s1.y = 0;
		s2.y = 0;
		if (Vector3.Distance(s1, s2) < 100)
		{
			StartCoroutine(BlowUp());
			blowing_up = true;
			return;
		}
		transform.rotation = Quaternion.LookRotation(target.position - transform.position);
		transform.Translate(Vector3.forward * speed * Time.deltaTime);
	}
	
	Transform ClosestTarget()
	{
		Transform closest = null;
		float dist = Mathf.Infinity;
		foreach (Transform t in targets)
		{
			if (t && Vector3.Distance(t.position, transform.position) < dist)
			{
				closest = t;
				dist = Vector3.Distance(t.position, transform.position);
			}
		}
		return closest;
	}
	
	IEnumerator BlowUp()
	{
		if (charge_effect)
			Instantiate(charge_effect, transform.position, transform.rotation);
		yield return new WaitForSeconds(3);
		
		if (target)
		{
			target.SendMessage("Damage");
			// The effect points toward the target and is tilted sharply downward by the -2 up
			// offset.
			if (blow_effect)
				Instantiate(blow_effect, transform.position, Quaternion.LookRotation((target.position - transform.position).normalized + Vector3.up * -2));
		}
		Die();
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		if (is_dead)
			return;
		is_dead = true;
		Die();
	}
	
	void Die()
	{
		if (die_prefab)
			Instantiate(die_prefab, transform.position, transform.rotation);
		Destroy(gameObject);
	}
}
