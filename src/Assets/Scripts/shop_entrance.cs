/*
 * Registers an action button on the player at Start; running the action sends the player
 * OpenShopMenu.
 */
using UnityEngine;

public class shop_entrance : MonoBehaviour {

	public string actionbutton_text;
	public AudioClip entrance_sound;

	private Transform player;

	void Start(){
		player = GameObject.FindGameObjectWithTag("Player").transform;
		player.GetComponent<player_controler>().AddActionButton(actionbutton_text, transform, entrance_sound);
	}

	public void ExecuteAction(){
		player.SendMessage("OpenShopMenu");
	}

}
