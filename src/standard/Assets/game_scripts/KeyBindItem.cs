/*
 * Holds one input button with its key-bind item transform and an adv flag.
 */
using UnityEngine;

internal class KeyBindItem {
	public eInputButton button;
	public Transform keybind_item;
	public bool adv;
}
