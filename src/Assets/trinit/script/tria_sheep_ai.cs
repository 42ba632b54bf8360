/*
 * Flies an enemy straight ahead. It swaps its waypoint icon once it is within 1000 horizontal
 * units of its target, and within 100 it charges for three seconds, damages the target and dies.
 * If the target disappears, it dies at once.
 */
using UnityEngine;
using System.Collections;

public class tria_sheep_ai : MonoBehaviour 
{
	public Transform die_prefab;
	public Transform blow_effect;
	public Transform charge_effect;
	
	public Transform waypoint_a;
	public Transform waypoint_b;
	
	public Transform target;
	
	public float speed = 20;
	
	private bool waypoint_upgraded;
	
	private bool is_dead;
	
	bool blowing_up;
	
	void Update () 
	{
		if (!blowing_up)
		{
			transform.Translate(transform.forward * speed * Time.deltaTime, Space.World);
			
			if (target)
			{
				Vector3 s1 = target.position;
				Vector3 s2 = transform.position;
				
				s1.y = 0;
				s2.y = 0;
				if (!waypoint_upgraded && Vector3.Distance(s1, s2) < 1000)
				{
					GetComponent<waypoint_drawer>().icon = waypoint_b;
					waypoint_upgraded = true;
				}
				
				if (Vector3.Distance(s1, s2) < 100)
				{
					StartCoroutine(BlowUp(true));
					blowing_up = true;
				}
			}
			else
				OnKineticDie(Vector3.zero);
		}
	}
	
	IEnumerator BlowUp(bool destroy_target)
	{
		Instantiate(charge_effect, transform.position, transform.rotation);
		yield return new WaitForSeconds(3);
		
		// The blow effect faces the target but tilts sharply down. With the target straight ahead
		// along z, the direction is (0, -2, 1).
		if (destroy_target && target)
			target.SendMessage("Damage");
		
		if (target)
			Instantiate(blow_effect, transform.position, Quaternion.LookRotation((target.position - transform.position).normalized + Vector3.up * -2));
		Die();
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		// Guards against a second death from repeated hits.
		if (is_dead)
			return;
		is_dead = true;
		Die();
	}
	
	void Die()
	{
		Instantiate(die_prefab, transform.position, transform.rotation);
		Destroy(gameObject);
	}
}
