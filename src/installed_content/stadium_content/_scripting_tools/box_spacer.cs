/*
 * Stacks items one after another, moving each by the summed space of the active spacer components
 * before it. It then stretches the sprites to the total length, along x when horizontal or down y
 * otherwise.
 */
using UnityEngine;

public class box_spacer : MonoBehaviour {
	public Transform[] sprites;
	public Transform[] items;
	
	public bool horizontal = false;
	public int max_length;
	
	private int cur_length;
	private Vector3[] start_poss;
	private Vector3[] start_scales;
	
	void Start () {
		Refresh();
	}
	
	void Onenable() {
		Refresh();
	}
	
	public void Refresh() {
		start_poss = new Vector3[items.Length];
		for (int i=0; i<items.Length; i++) {
			start_poss[i] = items[i].localPosition;
		}
		
		start_scales = new Vector3[sprites.Length];
		for (int i=0; i<sprites.Length; i++) {
			start_scales[i] = sprites[i].localScale;
		}
		
		cur_length = 0;
		
		// Vertical example: spaces of 30 and 40 put item 1 30 below its start and item 2 70 below,
		// and the sprites become 70 tall.
		for (int i=0; i<items.Length; i++) {
			spacer spr = items[i].GetComponent<spacer>();
			
			if (horizontal) {
				items[i].localPosition = new Vector3(start_poss[i].x + cur_length, start_poss[i].y, start_poss[i].z);
			}
			else {
				items[i].localPosition = new Vector3(start_poss[i].x, start_poss[i].y - cur_length, start_poss[i].z);
			}
			
			// An item without an active spacer is still placed but adds no length.
			if (spr != null && spr.act) {
				cur_length += spr.space;
			}
		}
		
		for (int i=0; i<sprites.Length; i++) {
			if (horizontal) {
				sprites[i].localScale = new Vector3(cur_length, start_scales[i].y, start_scales[i].z);
			}
			else {
				sprites[i].localScale = new Vector3(start_scales[i].x, cur_length, start_scales[i].z);
			}
		}
	}
	
}
