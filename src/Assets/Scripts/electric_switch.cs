/*
 * Registers a "Pull" action with the player at start; when triggered, sends ExecuteAction to every
 * target, but only while its power node has power.
 */
using UnityEngine;

public class electric_switch : MonoBehaviour {

	public electric_node power_source;
	public AudioClip switch_sound;

	public Transform[] targets;

	// Use this for initialization
	void Start () {
		GameObject.FindGameObjectWithTag("Player").GetComponent<player_controler>().AddActionButton("Pull", transform, switch_sound);
	}

	public void ExecuteAction(){
		if(power_source.have_power){
			foreach(Transform target in targets){
				target.SendMessage("ExecuteAction");
			}
		}
	}

}
