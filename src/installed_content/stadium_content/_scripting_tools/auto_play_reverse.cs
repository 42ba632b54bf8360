/*
 * Waits delay seconds, then re-sends Play with the stored value when asked for the other
 * direction.
 */
using UnityEngine;
using System.Collections;

public class auto_play_reverse : MonoBehaviour {
	public bool play = false;
	public float delay = 1f;
	
	public IEnumerator Play(bool bb) {
		if (bb != play) {
			yield return new WaitForSeconds(delay);
			transform.SendMessage("Play", play);
		}
	}
}
