/*
 * Opens a panel by sending Play(false), and closes it with Play(true) once timeout seconds have
 * passed and the pointer is over no NGUI object. While locked is set, both are blocked.
 */
using UnityEngine;
using System.Collections;

public class panel_hider : MonoBehaviour {
	public Transform locker;
	public bool locked;
	public int timeout = 3;
	
	private float tt;
	private bool open;
	
	void Update () {
		if (open) {
			if (Time.time > tt) {
				if (UICamera.hoveredObject == null) {
					Close();
				}
			}
		}
	}
	
	public void ToggleLocked() {
		locked = !locked;
		
		if (locker != null) {
			StartCoroutine(RefreshLocker());
		}
	}
	
	public void SetLocked(bool bl) {
		locked = bl;
		
		if (locker != null) {
			StartCoroutine(RefreshLocker());
		}
	}
	
	/// <summary>
	/// Waits for the frame end, then sets the locker sprite to "locked" or "unlocked".
	/// </summary>
	private IEnumerator RefreshLocker() {
		yield return new WaitForEndOfFrame();
		if (locked) {
			locker.GetComponent<UISlicedSprite>().spriteName = "locked";
		}
		else {
			locker.GetComponent<UISlicedSprite>().spriteName = "unlocked";
		}
	}
	
	
	public void Open() {
		if (locked || open) {
			return;
		}
		transform.SendMessage("Play", false);
		// Deadline after which Update may close the panel.
		tt = Time.time + timeout;
		
		open = true;
	}
	
	private void Close() {
		if (locked) {
			return;
		}
		transform.SendMessage("Play", true);
		open = false;
	}
}
