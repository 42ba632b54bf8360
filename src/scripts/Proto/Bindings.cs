using UnityEngine;

// eInput button indices the main creator reads
public static class Bindings {
	public const int Select = 14; // LeftClick
	public const int Add = 17; // Shift
	public const int Deselect = 18; // Control
}
