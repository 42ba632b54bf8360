using UnityEngine;

// eInput button indices by the face button they stand for
public static class eButton {
	public static int X = 20; // Activate1, default key "x"
}
