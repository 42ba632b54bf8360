// Stand-in for NGUI's UIRoot: scales the interface so that one unit is one pixel of the screen's height, plus this game's local UpdateResolutionExt(int).
using UnityEngine;

// PixelPerfect follows Screen.height, kept within minimumHeight..maximumHeight; FixedSize always uses
// manualHeight. Every frame the root's localScale is set to 2 / activeHeight.
public class UIRoot : MonoBehaviour {
	public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	// The height, in interface units, the screen is laid out for.
	public int activeHeight { get { return ActiveHeight(Screen.height); } }

	int ActiveHeight (int screenHeight) {
		// FixedSizeOnMobiles gives manualHeight everywhere in this stub; NGUI does so only on
		// mobiles.
		if (scalingStyle != Scaling.PixelPerfect) return manualHeight;
		int height = Mathf.Max(2, screenHeight);
		if (height < minimumHeight) return minimumHeight;
		if (height > maximumHeight) return maximumHeight;
		return height;
	}

	void Start () { Apply(Screen.height); }

	void Update () { Apply(Screen.height); }

	// The game's local addition: lays the interface out for a screen 'height' pixels high straight away, for when it
	// has just asked for a new resolution.
	public void UpdateResolutionExt (int height) { Apply(height); }

	void Apply (int screenHeight) {
		float size = 2f / ActiveHeight(screenHeight);
		transform.localScale = new Vector3(size, size, size);
	}
}
