/*
 * Registers an action button that starts a level change: it shows the load screen, stores the
 * destination in persistant, waits, clears vehicles and loads levelname. Start needs objects
 * tagged Player and persistant.
 */
using UnityEngine;
using System.Collections;

public class traveler : MonoBehaviour {

	public string actionbutton_text = "Enter";

	public AudioClip travel_sound;

	public string levelname;
	public Vector3 location;

	public Texture2D loadscreen_image;

	private worldmenu_controler menu_controler;
	private persistant pers;

	private bool traveling = false;

	private Transform player;

	void Start(){

		player = GameObject.FindGameObjectWithTag("Player").transform;

		pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();

		menu_controler = player.GetComponent<player_controler>().menu_camera.GetComponent<worldmenu_controler>();

		player.GetComponent<player_controler>().AddActionButton(actionbutton_text, transform, travel_sound);

	}

	public IEnumerator ExecuteAction(){

		// traveling stops a second trigger from starting another load while this one waits.
		if(!traveling){

			player.GetComponent<player_controler>().RemoveActionButton(transform);

			traveling = true;

			menu_controler.OpenLoadScreen();

			pers.travel_location = location;

			yield return new WaitForSeconds(2.0f);

			// In networked play, waits frame by frame until no vehicle is spawning before clearing
			// vehicles.
			while((Network.isClient || Network.isServer) && pers.IsVehicleSpawning()){
				yield return new WaitForEndOfFrame();
			}

			// clear vehicles	
			pers.ClearVehicles();

			Application.LoadLevel(levelname);

		}

	}

}
