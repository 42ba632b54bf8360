/*
 * Throws a vehicle cube from the throw pivot when Fire is called and use is enabled. A new cube is
 * allowed only when none exists, or, online, when the current one is waiting to die; an object
 * tagged qq_disabler blocks throwing in the scene. The thrown cube gets the player's current
 * vehicle name, and the stored vehicles are cleared.
 */
using UnityEngine;

public class quantum_cube_controler : MonoBehaviour {
	
	public player_controler player_code;
	
	public Transform throw_pivot;
	public float throw_force;
	
	public Transform throwable_quantum_cube;
	
	public bool can_throw = true;
	
	public bool can_use = false;
	
	public float last_use_time = 0f;
	
	public Transform cur_cube;
	
	public bool may_not_use_here = false;

	private persistant pers;
	
	public void Start() {
		
		pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
		
		if(GameObject.FindGameObjectWithTag("qq_disabler")) {
			may_not_use_here = true;
		}
		
		
	}
	
	public void Fire() {
		
		if(can_use) {
			
			
			//fire
			if((cur_cube == null) || ((Network.isClient || Network.isServer) && (cur_cube != null && cur_cube.GetComponent<quantum_cube>().waiting_to_die))) {
				
				
				if(!may_not_use_here) {
				
					Vector3 curangle = Camera.main.transform.localEulerAngles;
					
					// Uses the camera's pitch minus 10 degrees, so the throw leaves slightly above
					// the view line.
					throw_pivot.localEulerAngles = new Vector3(curangle.x-10, 0, 0);
					
					
					Transform quant_inst = null;
					if(Network.isClient || Network.isServer) {
						quant_inst = Network.Instantiate(throwable_quantum_cube, throw_pivot.position, throw_pivot.rotation, 0) as Transform;
					}
					else {
						quant_inst = GameObject.Instantiate(throwable_quantum_cube, throw_pivot.position, throw_pivot.rotation) as Transform;
					}
					// The force is applied once, in the default force mode.
					quant_inst.rigidbody.AddForce(throw_pivot.forward*throw_force);
					
	
				
					quantum_cube qc = quant_inst.GetComponent<quantum_cube>();
					
					
					qc.vehicle_name = player_code.current_vehicle_name;
					
					
					cur_cube = quant_inst;
					
					
					pers.ClearVehicles();
					
				
				}
				
				
				
			}
		}
		
	}
	
	
	public void EnableUse() {
		can_use = true;
		
	}
	
	public void DisableUse() {
		can_use = false;
		
		
	}
	
}
