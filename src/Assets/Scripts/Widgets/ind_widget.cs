/*
 * Stores a widget's target transform and a target variable id string, read back by getters.
 */
using UnityEngine;

public class ind_widget : MonoBehaviour {

	private Transform target;

	private string target_var_id;

	public void SetWidgetTarget( Transform targ ){
		target = targ;
	}
	public Transform GetWidgetTarget(){
		return target;
	}
	public void SetWidgetTargetVarId( string var_id ){
		target_var_id = var_id;
	}
	public string GetWidgetTargetVarId(){
		return target_var_id;
	}
}
