/*
 * A pickup that, once the tagged player is within range, turns kinematic, drops its collider and
 * arcs toward the player each frame. When close enough it sends its amount to the player and
 * destroys itself.
 */
using UnityEngine;
using System.Collections;

public class easytoobtainium : MonoBehaviour {

	public int amount = 1;

	public float range = 8;
	public float pickup_time = 2;
	public float pickup_range = 2;

	private Vector3 from_pos = Vector3.zero;
	private float t;

	public AnimationCurve height_curve;

	private bool fly_to_player = false;
	private Transform player;

	void Start(){
		player = GameObject.FindGameObjectWithTag("Player").transform;

		// Randomly shortens the flight by up to half a second: the default 2 becomes something
		// between 1.5 and 2 seconds.
		pickup_time -= Random.value*0.5f;

		transform.localEulerAngles = new Vector3(0, Random.value*360, 0);

		StartCoroutine(UpdatePickup());
	}
	
	/// <summary>
	/// Checks once per second. Each run starts a fresh coroutine rather than looping, so checking
	/// continues even after the flight has begun.
	/// </summary>
	IEnumerator UpdatePickup(){
		yield return new WaitForSeconds(1);

		if(!fly_to_player && Vector3.Distance(player.position, transform.position) < range){
			fly_to_player = true;

			from_pos = transform.position;
			rigidbody.isKinematic = true;
			
			Destroy(collider);
		}

		StartCoroutine(UpdatePickup());
	}

	void Update () {
		if(fly_to_player){
			t += Time.deltaTime/pickup_time;

			transform.Rotate(new Vector3(90, 90, 90)*Time.deltaTime, Space.Self);

			// Lerps from the start toward a point that itself slides from the curve-lifted start
			// to the player, so t = 0 sits at from_pos and t = 1 lands on the player.
			transform.position = Vector3.Lerp(from_pos, Vector3.Lerp(from_pos+Vector3.up*height_curve.Evaluate(t), player.position, t), t);

			if(Vector3.Distance(player.position, transform.position) < pickup_range){
				player.SendMessage("PickupEasytoobtainium", amount);
				Destroy(gameObject);
			}
		}
	}
}
