/*
 * Each physics step casts a ray along the path moved since the previous step. On hitting an
 * orb-layer object, it sends AddOrb to the player with 0, 1 or 2 by tag, plays the camera's pickup
 * sound and destroys the orb.
 */
using UnityEngine;

public class orb_picker : MonoBehaviour {

	public LayerMask orb_layer;

	private Vector3 pre_pos;
	private Transform player;

	// Use this for initialization
	void Start () {
		pre_pos = transform.position;
		player = GameObject.FindGameObjectWithTag("Player").transform;
	}

	//This scrip is executed often
	void FixedUpdate () {
		RaycastHit hit;
			
		if(Physics.Raycast(pre_pos, transform.position-pre_pos, out hit, Vector3.Distance(transform.position, pre_pos), orb_layer)){
			if(hit.transform.gameObject.tag == "orb_A"){
				player.SendMessage("AddOrb", (object)0);
			}
			if(hit.transform.gameObject.tag == "orb_B"){
				player.SendMessage("AddOrb", 1);
			}
			if(hit.transform.gameObject.tag == "orb_C"){
				player.SendMessage("AddOrb", 2);
			}

			Camera.main.transform.Find("pickup_orb_source").audio.Play();

			Destroy(hit.transform.gameObject);
		}

		pre_pos = transform.position;
	}


}
