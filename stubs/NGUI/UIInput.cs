// Stand-in for NGUI's UIInput: a text field that takes the typed text while it has the focus.
using UnityEngine;

// While selected, the text typed this frame (Input.inputString) reaches the object as OnInput(string), as NGUI's
// UICamera sends it: "\b" removes the last character, "\n" or "\r" submits (functionName with the text to
// eventReceiver, or to this object) and drops the focus, other control characters are ignored.
public class UIInput : MonoBehaviour {
	public UILabel label;
	public int maxChars = 0;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public bool useLabelTextAtStart = false;

	// The input whose submit event is being sent.
	public static UIInput current;

	[SerializeField] string mText = "";
	string mDefaultText = "";
	bool mDoInit = true;

	// What the user typed (the label's own text is shown while this is empty).
	public string text {
		get { Init(); return mText; }
		set { Init(); mText = value ?? ""; UpdateLabel(); }
	}

	// Whether the input has the keyboard focus; only one object has it at a time.
	public bool selected {
		get { return UICamera.selectedObject == gameObject; }
		set {
			if (!value && UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
			else if (value) UICamera.selectedObject = gameObject;
		}
	}

	void Init () {
		if (!mDoInit) return;
		mDoInit = false;
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null) {
			if (useLabelTextAtStart) mText = label.text;
			mDefaultText = label.text;
		}
	}

	void Start () { Init(); UpdateLabel(); }

	void Update () {
		if (!selected) return;
		string typed = Input.inputString;
		if (!string.IsNullOrEmpty(typed)) gameObject.SendMessage("OnInput", typed, SendMessageOptions.DontRequireReceiver);
	}

	void OnSelect (bool isSelected) { UpdateLabel(); }

	void OnDisable () { if (selected) selected = false; }

	void OnInput (string input) {
		if (!selected || !enabled) return;
		Init();
		foreach (char c in input) {
			if (c == '\b') {
				if (mText.Length > 0) mText = mText.Substring(0, mText.Length - 1);
			}
			else if (c == '\n' || c == '\r') {
				UpdateLabel();
				current = this;
				GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
				receiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
				current = null;
				selected = false;
				return;
			}
			else if (c >= ' ' && (maxChars <= 0 || mText.Length < maxChars)) mText += c;
		}
		UpdateLabel();
	}

	void UpdateLabel () {
		if (label == null) return;
		label.text = (mText.Length == 0 && !selected) ? mDefaultText : mText;
	}
}
