// Stand-in for NGUI's tweens: UITweener (the timing) and TweenPosition (moves localPosition from 'from' to 'to').
using UnityEngine;

// A tween has a factor going 0..1 over duration seconds (real time unless ignoreTimeScale is off), eased by method.
// An enabled tween plays: Play(true) runs it forward (towards 'to'), Play(false) backward (towards 'from'), from
// wherever the factor is. Style Once stops at the end, disables the tween and sends callWhenFinished (with the
// tween) to eventReceiver; Loop starts over, PingPong turns round. Reset() puts the factor back at the start of
// the current direction and applies it. Note: like NGUI, a tween left enabled when its object goes live starts
// playing forward; a scene that only plays it on demand leaves it disabled.
public abstract class UITweener : MonoBehaviour {
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mFactor = 0f;
	float mDirection = 1f;
	float mLastReal = -1f;

	void OnEnable () { mLastReal = Time.realtimeSinceStartup; }

	void Update () {
		float now = Time.realtimeSinceStartup;
		float delta = ignoreTimeScale ? now - (mLastReal < 0f ? now : mLastReal) : Time.deltaTime;
		mLastReal = now;
		mFactor += (duration > 0f ? delta / duration : 2f) * mDirection;
		if (style == Style.Loop) {
			if (mFactor > 1f || mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong) {
			if (mFactor > 1f) { mFactor = 1f - (mFactor - 1f); mDirection = -1f; }
			else if (mFactor < 0f) { mFactor = -mFactor; mDirection = 1f; }
		}
		if (style == Style.Once && (mFactor > 1f || mFactor < 0f)) {
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
		else Sample(mFactor, false);
	}

	// Plays the tween towards 'to' (forward) or back towards 'from'.
	public void Play (bool forward) {
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	// Back to the start of the current direction ('from' going forward, 'to' going back).
	public void Reset () {
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	void Sample (float factor, bool isFinished) {
		float f = Mathf.Clamp01(factor);
		switch (method) {
			case Method.EaseIn: f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f)); break;
			case Method.EaseOut: f = Mathf.Sin(0.5f * Mathf.PI * f); break;
			case Method.EaseInOut: f = f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI); break;
		}
		OnUpdate(f, isFinished);
	}

	// Applies the eased factor to what the tween moves.
	protected abstract void OnUpdate (float factor, bool isFinished);
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate (float factor, bool isFinished) { transform.localPosition = from * (1f - factor) + to * factor; }
}
