/*
 * Every half second while intact, casts a ray from each array piece toward the light and charges
 * batteries in proportion to the pieces that block_layer does not block. The charge per tick is
 * max_recharge_rate times the unblocked fraction, split equally among the batteries that are not
 * full. The death handlers set is_broke, which stops charging, and spawn their effects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_solarpower_array : MonoBehaviour {

	public LayerMask block_layer;
	public Transform[] array_pieces;

	public float recharge_rate;
	public float max_recharge_rate=1;

	private Transform light_source;

  private bool is_broke=false;
  
	//batteries
	public List<hb_battery> batteries;
  public Transform kinetic_die_effect;
  public Transform kinetic_damage_effect;
  public Transform vaporize_die_effect;
// Use this for initialization
	void Start () {
		if(GameObject.FindGameObjectWithTag("Player")!=null){
			// The light comes from game_controler when a Player-tagged object exists, otherwise
			// from workshop_controler on the main camera.
			light_source=Camera.main.GetComponent<game_controler>().main_light_source;
		}else{
			light_source=Camera.main.GetComponent<workshop_controler>().main_light_source;
		}
		
		StartCoroutine(UpdateCheckLight());
	}

	public void ClearBatteries(){
		batteries.Clear();
	}
  	public void AddBattery(hb_battery bb){
		if(!batteries.Contains(bb)){
			batteries.Add(bb);
		}
	}

	IEnumerator UpdateCheckLight () {
		if(!is_broke && light_source){//is sending out light
			float fac=0;
			foreach(Transform ap in array_pieces){
				// The ray points opposite the light's forward direction, toward the light, and
				// reaches up to 5000 units. Example: 3 of 4 pieces clear give 0.75, so with
				// max_recharge_rate 1 each tick adds 0.75.
				if(!Physics.Raycast(ap.position, -light_source.forward, 5000f, block_layer)){
					fac++;
				}
			}
			fac /= array_pieces.Length;
			
			recharge_rate=max_recharge_rate*fac;
			
			ChargeBatteries(recharge_rate);
		}
		yield return new WaitForSeconds(.5f);
		StartCoroutine(UpdateCheckLight());
	}

	//splits the charge evenly over the batteries that are not full
	void ChargeBatteries (float amount) {
		// The amount is split over the batteries that are not full; for example, 0.75 over three
		// batteries gives 0.25 each.
		int active_tanks=0;
		foreach(hb_battery hbb in batteries){
			if(hbb!=null && hbb.cur_power<hbb.power){
				active_tanks++;
			}
		}
		//charge it!
		foreach(hb_battery hbb in batteries){
			if(hbb!=null && hbb.cur_power<hbb.power){
				hbb.Recharge(amount/active_tanks);	
			}
		}
	}

	public void OnKineticDie (Vector3 hit_point) {
		is_broke=true;
		if(kinetic_die_effect){
			Instantiate(kinetic_die_effect,hit_point,Quaternion.identity);
		}
	}
	public void OnKineticDamage (Vector3 hit_point) {
		if(kinetic_damage_effect){
			Instantiate(kinetic_damage_effect,hit_point,Quaternion.identity);
		}
	}
	public void OnVaporizeDie () {
		is_broke=true;
		if(vaporize_die_effect){
			Instantiate(vaporize_die_effect,transform.position,Quaternion.identity);
		}
	}
}
