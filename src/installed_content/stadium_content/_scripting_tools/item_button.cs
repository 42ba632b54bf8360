/*
 * On click, sends its child Label transform to target as an ItemButton message.
 */
using UnityEngine;

public class item_button : MonoBehaviour {
	
	public Transform target;
	
	public void OnClick() {
		target.SendMessage("ItemButton", transform.Find("Label"));
	}
	
	public void SetTarget(Transform targ) {
		target = targ;
	}
}
