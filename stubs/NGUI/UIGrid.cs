// Stand-in for NGUI's UIGrid: lays its children out in cells.
using System.Collections.Generic;
using UnityEngine;

// Reposition() puts the children in rows (Horizontal) or columns (Vertical) of maxPerLine cells (0 = one line),
// cellWidth apart to the right and cellHeight apart downward, keeping each child's z. With sorted they go in
// name order, with hideInactive inactive children are skipped. repositionNow asks for it on the next Update.
public class UIGrid : MonoBehaviour {
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;
	public bool sorted = false;
	public bool hideInactive = true;

	void Start () { Reposition(); }

	void Update () {
		if (repositionNow) {
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition () {
		List<Transform> list = new List<Transform>();
		foreach (Transform child in transform)
			if (child && (!hideInactive || child.gameObject.activeSelf)) list.Add(child);
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		int x = 0, y = 0;
		foreach (Transform t in list) {
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}
