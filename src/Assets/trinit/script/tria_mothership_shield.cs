/*
 * On its first kinetic death, takes one shield off its mothership and swaps itself for a death
 * prefab.
 */
using UnityEngine;

public class tria_mothership_shield : MonoBehaviour 
{
	public tria_mothership_ai mothership;
	public Transform die_prefab;
	
	private bool is_dead;
	
	public void OnKineticDie(Vector3 hit_pos)
	{
		if (is_dead)
			return;
		is_dead = true;
		mothership.Damage();
		
		Instantiate(die_prefab, transform.position, transform.rotation);
		Destroy(gameObject);
	}
}
