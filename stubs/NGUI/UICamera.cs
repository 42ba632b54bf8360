// Stand-in for NGUI's UICamera: who the pointer is over and which object has the keyboard focus.
using UnityEngine;

// No pointer is traced here: the host and the tests set hoveredObject and send OnClick themselves.
public class UICamera : MonoBehaviour {
	static GameObject mSelected;

	// The object under the mouse, or null when the mouse is over the game world.
	public static GameObject hoveredObject;

	// The object that gets the typed text; changing it sends OnSelect(false) to the old one and OnSelect(true) to the new one.
	public static GameObject selectedObject {
		get { return mSelected; }
		set {
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null) old.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			if (mSelected != null) mSelected.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	static UICamera () {
		Engine.Resetting += delegate { hoveredObject = null; mSelected = null; };
	}
}
