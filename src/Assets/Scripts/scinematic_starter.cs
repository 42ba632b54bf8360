/*
 * Plays a cutscene by sending the player IntoScinematic and enabling its own camera, listener and
 * animation, and reverses this in EndScinematic after a fade. Start needs a Player-tagged object
 * with player_controler, because it reads the menu camera from it.
 */
using UnityEngine;
using System.Collections;

public class scinematic_starter : MonoBehaviour {

	public bool start_on_awake = false;

	public bool destroy_on_end = true;

	public bool next_mission_on_end = false;
	public string next_mission = string.Empty;

	public Camera scinematic_camera;
	private Transform player;

	private Transform menu_camera;

	void Start(){
		player = GameObject.FindGameObjectWithTag("Player").transform;
		menu_camera = player.GetComponent<player_controler>().menu_camera;
		if(start_on_awake){
			StartScinematic();
		}
	}

	void StartScinematic(){

		player.SendMessage("IntoScinematic");

		scinematic_camera.enabled = true;
		scinematic_camera.GetComponent<AudioListener>().enabled = true;

		animation.Play();

	}

	public IEnumerator EndScinematic(){

		menu_camera.SendMessage("FadeToBlack");

		// The cameras, animation and player state are switched back only after four seconds
		// following the fade-to-black message.
		yield return new WaitForSeconds(4.0f);

		menu_camera.SendMessage("FadeFromBlack");

		animation.Stop();
		scinematic_camera.GetComponent<AudioListener>().enabled = false;
		player.SendMessage("OutOfScinematic");
		scinematic_camera.enabled = false;

		if(next_mission_on_end){
			// Requires the parent to carry storyline_controler, which marks the current mission
			// complete and sets up next_mission.
			transform.parent.GetComponent<storyline_controler>().NextMission( next_mission );
		}

		if(destroy_on_end){
			Destroy(gameObject);
		}

	}

}
