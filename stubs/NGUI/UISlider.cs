// Stand-in for NGUI's UISlider: a 0..1 value that tells its eventReceiver when it changes.
using UnityEngine;

// With numberOfSteps above 1 the value snaps to that many evenly spaced steps.
// A change sends functionName with the new value to eventReceiver.
public class UISlider : MonoBehaviour {
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public int numberOfSteps = 0;

	// The slider whose change is being sent.
	public static UISlider current;

	[SerializeField] float rawValue = 1f;
	float mStepValue = 1f;

	public float sliderValue {
		get { return Stepped(rawValue); }
		set { Set(value, false); }
	}

	void Start () { Set(rawValue, true); }

	float Stepped (float v) {
		v = Mathf.Clamp01(v);
		if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
		return v;
	}

	void Set (float input, bool force) {
		rawValue = Mathf.Clamp01(input);
		float v = Stepped(rawValue);
		if (!force && v == mStepValue) return;
		mStepValue = v;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
			current = this;
			eventReceiver.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
			current = null;
		}
	}
}
