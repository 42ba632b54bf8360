/*
 * Fires one projectile at a target: it plays a sound, spawns the projectile at the pivot aimed
 * from this object toward the target, can jitter its heading, and adds optional effect and
 * muzzle-flash spawns.
 */
using UnityEngine;

public class ai_shooter : MonoBehaviour 
{
	public Transform projectile;
	public Transform effect;
	public Transform muzzle;
	
	public bool randomize;
	public Transform pivot;
	
	public AudioClip sound;
	public AudioClip[] sounds;
	
	private bool set_mybullet;
	
	public float randomnes = 1;
	
	public void Shoot(Transform target)
	{
		if (sounds.Length > 0)
			audio.PlayOneShot(sounds[(int)Mathf.Floor(Random.value * sounds.Length)]);
		else
			audio.PlayOneShot(sound);
		
		Transform clone = Instantiate(projectile, pivot.position, pivot.rotation) as Transform;
		
		
		// The aim uses this object's position as origin, not the pivot's.
		clone.rotation = Quaternion.LookRotation(target.position - transform.position);
		
		if (set_mybullet)
			clone.GetComponent<projectile>().my_bullet = true;
			
		if (randomize)
			clone.Rotate(Random.insideUnitSphere * randomnes);
		
		if (effect != null)
			Instantiate(effect, pivot.position, pivot.rotation);
		
		if (muzzle != null)
		{
			Transform mf = Instantiate(muzzle, pivot.position, pivot.rotation) as Transform;
			mf.parent = pivot;
			mf.localEulerAngles = new Vector3(0 , 0, Random.value * 360);
		}
	}
}
