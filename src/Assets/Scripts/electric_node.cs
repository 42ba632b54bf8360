/*
 * Forwards power through linked nodes with a hop count; a node is powered only while its
 * decremented count stays positive.
 */
using UnityEngine;

public class electric_node : MonoBehaviour {

	public bool have_power = false;
	public Transform[] target_nodes;

	public void PassPower(int cc){

		cc--;
		if(cc > 0){
			have_power = true;
		}else{
			have_power = false;
			return;
		}

		foreach(Transform tar in target_nodes){
			tar.SendMessage("PassPower", cc);
		}
	}

}
