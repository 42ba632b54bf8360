/*
 * Fires one projectile from pivot per Shoot call. It plays a random or fixed sound, marks the shot
 * as the local player's, adds optional spread, and passes the carrier's velocity to the
 * projectile. Start must find that carrier rigidbody before Shoot runs.
 */
using UnityEngine;

public class shooter : MonoBehaviour {

	public Transform projectile;
	public Transform effect;
	public Transform muzzle;
	public float randomnes = 1.0f;

	public bool randomize = false;

	public Transform pivot;

	public AudioClip sound;
	public AudioClip[] sounds;

	private Rigidbody body;

	/// <summary>
	/// Used only outside networked play; in networked play ownership comes from networkView.isMine.
	/// </summary>
	private bool set_mybullet = false;

	public void Start(){
		body = GetBody();
	}

	public void MyVehicle(bool mv){
		set_mybullet = mv;
	}

	/// <summary>
	/// Checks this transform, then its parent, grandparent and great-grandparent, and returns the
	/// first rigidbody found.
	/// </summary>
	private Rigidbody GetBody(){
		if(transform.rigidbody != null){
			return transform.rigidbody;
		} else if(transform.parent != null && transform.parent.rigidbody != null){
			return transform.parent.rigidbody;
		} else if(transform.parent.parent != null && transform.parent.parent.rigidbody != null){
			return transform.parent.parent.rigidbody;
		} else if(transform.parent.parent.parent != null && transform.parent.parent.parent.rigidbody != null){
			return transform.parent.parent.parent.rigidbody;
		} else {
			Debug.Log("wing could not find rigidbody to act force upon");
			return null;
		}
	}

	public void Shoot(){

		if(sounds.Length > 0){
			// Floor(value*n) gives an index from 0 to n-1.
			audio.PlayOneShot( sounds[ (int)Mathf.Floor(Random.value*sounds.Length) ] );
		} else {
			audio.PlayOneShot( sound );
		}

		Transform tr = (Instantiate(this.projectile, pivot.position, pivot.rotation) as Transform);

		if(Network.isClient || Network.isServer){
			// bullets shot by player
			if(networkView && networkView.isMine){
				tr.GetComponent<projectile>().my_bullet = true;
			}
		} else if(set_mybullet){
			// bullets shot by player
			tr.GetComponent<projectile>().my_bullet = true;
		}

		if(randomize){
			tr.Rotate(Random.insideUnitSphere*randomnes);
		}

		// Uses the smoother's velocity instead when the body has a rigidbody_network_smoother.
		Vector3 velocity = body.velocity;

		// correct velocity for networking
		if(body.GetComponent<rigidbody_network_smoother>()){
			velocity = body.GetComponent<rigidbody_network_smoother>().velocity;
		}

		// add speed to bullet
		tr.GetComponent<projectile>().Push(velocity);

		if(effect != null){
			Instantiate(effect, pivot.position, pivot.rotation);
		}

		if(muzzle != null){
			Transform tr_muzzle = (Instantiate(muzzle, pivot.position, pivot.rotation) as Transform);
			tr_muzzle.parent = pivot;
			// Parented to pivot so the flash follows the gun, with a random roll so repeated
			// flashes differ.
			tr_muzzle.localEulerAngles = new Vector3(0.0f, 0.0f, Random.value*360.0f);
		}

	}

}
