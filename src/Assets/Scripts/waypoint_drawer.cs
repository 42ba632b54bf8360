using UnityEngine;

// keeps its icon (a GUI sprite) at the screen position of its object while enabled
public class waypoint_drawer : MonoBehaviour {
	public Transform icon;
	
	void LateUpdate () {
		if (!icon || !Camera.main) return;
		Vector3 screen_pos = Camera.main.WorldToScreenPoint(transform.position);
		icon.localPosition = new Vector3(screen_pos.x - Screen.width * 0.5f, screen_pos.y - Screen.height * 0.5f, 0);
	}
}
