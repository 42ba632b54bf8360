/*
 * On a kinetic death, spawns the death prefab, then one orb picked by random rolls, then destroys
 * itself.
 */
using UnityEngine;

public class sand_crystal_die : MonoBehaviour {

	public Transform orbA;
	public Transform orbB;
	public Transform orbC;

	public Transform die_prefab;

	public void OnKineticDie(Vector3 hit_point){
		Die();
	}

	private void Die(){

		// die
		Instantiate(die_prefab, transform.position, transform.rotation);

		// random create orb
		if(Mathf.Floor(Random.value*60.0f) == 1){
			Instantiate(orbA, transform.position, transform.rotation);
			Destroy(gameObject);
		} else if(Mathf.Floor(Random.value*30.0f) == 1){
			Instantiate(orbB, transform.position, transform.rotation);
			Destroy(gameObject);
		} else {
			Instantiate(orbC, transform.position, transform.rotation);
			Destroy(gameObject);
		}

	}

}
