/*
 * Forwards a button press to its target through SendMessage and, when a clip is set, plays that
 * clip on the target's audio source.
 */
using UnityEngine;

public class ActionButton {
	
	public string button_text = string.Empty;
	public Transform button_target;
	public Transform widget;
	public AudioClip button_sound;
	
	public ActionButton() {
		
	}
	
	public void ExecuteAction() {
		button_target.SendMessage("ExecuteAction");
		
		if(button_sound != null) {
			button_target.audio.PlayOneShot(button_sound);
		}
		
	}
	
}
