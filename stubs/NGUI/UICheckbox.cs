// Stand-in for NGUI's UICheckbox: an on/off box that tells its eventReceiver when it changes.
using UnityEngine;

// A click (OnClick) toggles it. Once started, a change sends functionName with the new state to eventReceiver.
// Boxes under the same radioButtonRoot act as one group: checking one unchecks the others.
public class UICheckbox : MonoBehaviour {
	public bool startsChecked = true;
	public Transform radioButtonRoot;
	public bool optionCanBeNone = false;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";

	// The box whose change is being sent.
	public static UICheckbox current;

	bool mChecked = true;
	bool mStarted = false;

	public bool isChecked {
		get { return mStarted ? mChecked : startsChecked; }
		set { if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value); }
	}

	void Start () {
		mChecked = startsChecked;
		mStarted = true;
	}

	void OnClick () { if (enabled) isChecked = !isChecked; }

	void Set (bool state) {
		if (!mStarted) { startsChecked = state; mChecked = state; return; }
		if (mChecked == state) return;
		if (radioButtonRoot != null && state) {
			foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				if (other != this && other.radioButtonRoot == radioButtonRoot) other.Set(false);
		}
		mChecked = state;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
			current = this;
			eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
			current = null;
		}
	}
}
