/*
 * Toggles a seat-control flag when button 14 is pressed while the workshop camera's script reports
 * this object as the hovered physical part, and sends the target the new state through a
 * ControleSeatWorkshop message.
 */
using UnityEngine;

public class controleseat_button : MonoBehaviour {

	public Transform target;
	private workshop_controler workshop_scr;
	private Transform pers;
	private eInput input;
	private bool have_controle;

	void Start () {
		pers = GameObject.FindGameObjectWithTag("persistant").transform;
		input = pers.GetComponent<eInput>();

		workshop_scr = Camera.main.transform.GetComponent<workshop_controler>();
	}
	
	void Update () {	
		Transform c_hover = workshop_scr.GetHoverPhyPart();
		// The null check comes first, so nothing toggles while no part is hovered.
		if( c_hover != null && c_hover == this.transform && input.GetButtonDown(14) ){
			have_controle = !have_controle;
			if( have_controle ){
				target.SendMessage("ControleSeatWorkshop", true);
			}else{
				target.SendMessage("ControleSeatWorkshop", false);
			}

		}
	}
}
