/*
 * Switches the direct children of this object on or off, either only their own active flag or
 * their whole subtrees through SetActiveRecursively. When radio is set, Activate, the toggles and
 * their recursive forms then switch off the children of every sibling activator that also has
 * radio set. This makes those siblings act as a radio group with one shown at a time.
 */
using UnityEngine;

public class activator : MonoBehaviour {
	public bool radio;
	public void ToggleActive() {
		foreach(Transform child in transform) {
			// The toggle reads activeInHierarchy, so a child hidden only because an ancestor is
			// inactive counts as off and is set active.
			child.gameObject.SetActive(!child.gameObject.activeInHierarchy);
		}	
		if (radio) {
			DeactivateRadio();
		}
	}

	public void ToggleActiveRecursive() {
		foreach(Transform child in transform) {
			SetActiveRecursively(child.gameObject, !child.gameObject.activeInHierarchy);
		}	
		if (radio) {
			DeactivateRadioRecursive();
		}
	}

	public void Activate() {
		foreach(Transform child in transform) {
			child.gameObject.SetActive(true);
		}	
		if (radio) {
			DeactivateRadio();
		}
	}

	public void Activaterecursive() {
		foreach(Transform child in transform) {
			SetActiveRecursively(child.gameObject, true);
		}
		if (radio) {
			DeactivateRadioRecursive();
		}
	}

	public void Deactivate() {
		foreach(Transform child in transform) {
			child.gameObject.SetActive(false);
		}
	}

	public void DeactivateRecursive() {
		foreach(Transform child in transform) {
			SetActiveRecursively(child.gameObject, false);
		}
	}
	
	void DeactivateRadio() {
		foreach(Transform child in transform.parent) {
			if (child!=transform && child.GetComponent<activator>() && child.GetComponent<activator>().radio) {
				child.GetComponent<activator>().Deactivate();
			}
		}
	}

	void DeactivateRadioRecursive() {
		foreach(Transform child in transform.parent) {
			if (child!=transform && child.GetComponent<activator>() && child.GetComponent<activator>().radio) {
				child.GetComponent<activator>().DeactivateRecursive();
			}
		}
	}
	
	 void SetActiveRecursively(GameObject obj, bool bl) {
		obj.SetActive(bl);
		foreach(Transform child in obj.transform) {
			SetActiveRecursively(child.gameObject, bl);
		}
	}
	
}
