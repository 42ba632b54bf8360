/*
 * Opens a fixed website address in the system's default browser.
 */
using UnityEngine;

public class open_website : MonoBehaviour {
	public void OpenWebsite () {
		Application.OpenURL("www.game-site.example");
	}
}
