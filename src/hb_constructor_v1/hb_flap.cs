/*
 * Rotates a control surface from a seated player's axis input, easing the angle toward its target
 * each frame and applying it around local X, or local Y for vertical wings. Remote copies receive
 * cur_angle through the network view's serialization and apply it the same way, while damage
 * callbacks spawn effects and freeze the surface.
 */
using UnityEngine;

public class hb_flap : MonoBehaviour {

	public bool is_vertical_wing = false;
	
	public float max_angle = 30;
	
	/// <summary>
	/// Sign applied to both the input target and offset_angle.
	/// </summary>
	public int invert = 1;
	
	public float offset_angle = 0;
	
	public bool only_positive = false;
	
	public Transform kinetic_die_effect;
	public Transform kinetic_damage_effect;
	public Transform vaporize_die_effect;
	
	private float cur_angle = 0;
	
	private bool is_broke = false;

	private Transform input_controler;
	private bool use_input = false;
	
	private int flap_input = -1;
	private eInput input;
	
	private void Start(){
		
		gameObject.AddComponent<finder_hb>();
		
		input = (eInput)GameObject.FindGameObjectWithTag("persistant").GetComponent("eInput");
	}
	
	// making networkview observe self
	public void OnNetworkViewAdded(){
		networkView.observed = this;
	}
	
	public void SetInputControler(Transform ic){
		input_controler = ic;
	}
	
	public void ActivateInput(Transform seat){
		if(input_controler == seat){
			use_input = true;
		}
	}
	
	public void DeactivateInput(Transform seat){
		if(input_controler == seat){
			use_input = false;
		}
	}
	
	public void SetInputFor(string inp, string input_for){
		
		switch(input_for){
		case "flap_input":
			flap_input = input.FindButtonIndex(inp);
			break;
		}
		
	}
	
	private void Update(){
		
		if (!is_broke) {
			
			if ((input_controler != null) && (use_input)){
				// Eases 20% per frame toward the target; axis 0.5, max_angle 30 and invert 1 give
				// a target of -15.
				cur_angle = Mathf.Lerp(cur_angle, -input.GetAxis(flap_input) * max_angle * invert, 0.2f);
			}
			
			// Clamping after the lerp means negative input holds the flap at 0 when only_positive
			// is set.
			if (only_positive) {
				cur_angle = Mathf.Clamp(cur_angle, 0, max_angle);
			}
			
			if (!is_vertical_wing) {
				transform.localEulerAngles = new Vector3(cur_angle + (offset_angle * invert), 0, 0);
			}
			else {
				transform.localEulerAngles = new Vector3(0, cur_angle + (offset_angle * invert), 0);
			}
			
		}
		
	}
	
	/// <summary>
	/// is_broke stops Update from moving the flap, so it keeps its last angle.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point) {
		is_broke = true;
		if (kinetic_die_effect) {
			Instantiate(kinetic_die_effect, hit_point, Quaternion.identity);
		}
	}
	
	public void OnKineticDamage(Vector3 hit_point){	
		if(kinetic_damage_effect){
			Instantiate(kinetic_damage_effect, hit_point, Quaternion.identity);
		}
	}
	
	public void OnVaporizeDie() {
		is_broke = true;
		if (vaporize_die_effect) {
			Instantiate(vaporize_die_effect, transform.position, Quaternion.identity);
		}
	}
	
	// used for networkview
	private void OnSerializeNetworkView(BitStream stream){
		float temp_ca = 0;
		// The owner writes cur_angle and other peers read it into cur_angle, which Update then
		// applies.
		if(stream.isWriting){
			temp_ca = cur_angle;
			stream.Serialize(ref temp_ca);
		}else{
			stream.Serialize(ref temp_ca);
			cur_angle = temp_ca;
		}
	}
}
