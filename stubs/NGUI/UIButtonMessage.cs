// Stand-in for NGUI's UIButtonMessage: a button that sends a named message when it is clicked.
using UnityEngine;

// On its trigger (OnClick by default, a message the game's UICamera sends on a click; the host and tests send it)
// it sends functionName to target, or to its own object when target is null, with its own gameObject as the
// argument; with includeChildren the target's children get it too.
public class UIButtonMessage : MonoBehaviour {
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;

	void OnHover (bool isOver) {
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send();
	}

	void OnPress (bool isPressed) {
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	void OnClick () { if (enabled && trigger == Trigger.OnClick) Send(); }

	void OnDoubleClick () { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }

	void Send () {
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject receiver = target != null ? target : gameObject;
		if (includeChildren) {
			foreach (Transform t in receiver.GetComponentsInChildren<Transform>(true))
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
