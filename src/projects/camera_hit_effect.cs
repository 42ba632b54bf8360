/*
 * Each call to Hit spawns a copy of hit_widget, centred and scaled 32 times, under the player's
 * menu-camera widget panel.
 */
using UnityEngine;

public class camera_hit_effect : MonoBehaviour {

	public Transform hit_widget;
	Transform par;
	
	// Use this for initialization
	void Start () {
		par = GameObject.FindGameObjectWithTag("Player").GetComponent<player_controler>().menu_camera.Find("WidgetPanel/Center/Panel");
	
	}
	public void Hit()
	{
		Transform blood = Instantiate(hit_widget) as Transform;
		
		blood.parent = par;
		blood.localPosition = Vector3.zero;
		blood.localScale = Vector3.one*32;
		
	}
	
}
