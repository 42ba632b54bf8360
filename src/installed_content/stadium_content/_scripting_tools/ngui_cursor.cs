/*
 * Draws a sprite at the mouse position and hides it while the cursor is locked.
 */
using UnityEngine;

public class ngui_cursor : MonoBehaviour {
	private bool vis = true;
	
	void Start () {
		
	}
	
	void Update () {
		
		if (vis && Screen.lockCursor) {
			transform.GetComponent<UISprite>().enabled = false;
			vis = false;
		}
		if (!vis && !Screen.lockCursor) {
			transform.GetComponent<UISprite>().enabled = true;
			vis = true;
		}
		
		
		if (vis) {
			Vector3 v3 = Input.mousePosition;
        	// Shifts y so the top screen edge is 0; a mouse y of 700 on a screen 768 tall gives
        	// -68.
        	v3.y -= Screen.height;
        	transform.localPosition = v3;
		}
	}
}
