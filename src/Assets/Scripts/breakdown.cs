/*
 * Plays a death sound and spawns a death effect, placed at the hit point for kinetic deaths or at
 * the object's own position for vaporization.
 */
using UnityEngine;

public class breakdown : MonoBehaviour {

	public AudioClip kinetic_die_sound;
	public AudioClip vaporize_die_sound;

	public Transform kinetic_die_effect;
	public Transform vaporize_die_effect;

	public void OnKineticDie(Vector3 hit_point){
		audio.PlayOneShot(kinetic_die_sound);
		Instantiate(kinetic_die_effect, hit_point, transform.rotation);
	}

	public void OnVaporizeDie(){
		audio.PlayOneShot(vaporize_die_sound);
		Instantiate(vaporize_die_effect, transform.position, transform.rotation);
	}

}
