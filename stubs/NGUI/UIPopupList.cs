// Stand-in for NGUI's UIPopupList: a drop-down list of strings with one selected, plus this game's local Open() and Cleanup().
using System.Collections.Generic;
using UnityEngine;

// A change of selection shows it on textLabel and sends functionName with the new selection to eventReceiver.
// On start the first item is chosen when nothing is. No list is drawn: Open() marks the list open, picking an item
// is setting selection (which closes it, as a click on an item does). Cleanup() takes the popup away: the list
// closes and the popup object is destroyed (advanced_popup instantiates popups, calls Cleanup() and forgets them).
public class UIPopupList : MonoBehaviour {
	public List<string> items = new List<string>();
	public UILabel textLabel;
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	// The list whose change is being sent.
	public static UIPopupList current;

	[SerializeField] string mSelectedItem;
	bool mOpen;

	public bool isOpen { get { return mOpen; } }

	public string selection {
		get { return mSelectedItem; }
		set {
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			mOpen = false;
			if (mSelectedItem == null) return;
			if (textLabel != null) textLabel.text = mSelectedItem;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
				current = this;
				eventReceiver.SendMessage(functionName, mSelectedItem, SendMessageOptions.DontRequireReceiver);
				current = null;
			}
		}
	}

	// Choosing the first item at start is no click on an item: a list already opened stays open.
	void Start () {
		bool open = mOpen;
		if (string.IsNullOrEmpty(mSelectedItem)) {
			if (items.Count > 0) selection = items[0];
		}
		else {
			string s = mSelectedItem;
			mSelectedItem = null;
			selection = s;
		}
		mOpen = open;
	}

	// Opens the list of items below the popup (a click on the popup does the same).
	public void Open () { if (enabled && items.Count > 0) mOpen = true; }

	// Closes the list and removes the popup.
	public void Cleanup () {
		mOpen = false;
		Destroy(gameObject);
	}

	void OnClick () { if (mOpen) mOpen = false; else Open(); }
}
