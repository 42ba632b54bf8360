/*
 * On Start, registers button_text, this transform and button_sound with the tagged player's
 * player_controler; ExecuteAction sends the method named in function to target.
 */
using UnityEngine;

public class action_button : MonoBehaviour {
	public string button_text;
	public AudioClip button_sound;
	public Transform target;
	public string function;

	void Start() {
		Transform player = GameObject.FindGameObjectWithTag("Player").transform;
		player.GetComponent<player_controler>().AddActionButton(button_text, transform, button_sound);
	}

	public void ExecuteAction() {
		target.SendMessage(function);
	}
}
