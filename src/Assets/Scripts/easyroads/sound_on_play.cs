/*
 * Plays the assigned clip once through the attached audio source, but only when Play receives
 * false.
 */
using UnityEngine;

public class sound_on_play : MonoBehaviour {

	public AudioClip sound;

	public void Play(bool bb)
	{
		if(!bb){
			audio.PlayOneShot(sound);
		}
	}
}
