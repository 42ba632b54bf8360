/*
 * Splits a set of item transforms into pages of max_on_page, activates only the current page's
 * items, and rebuilds the page indicator dots under footer. Refresh stores the items so NextPage
 * and PrevPage, which wrap around, can run it again. After each refresh, target gets func_name and
 * the UIGrid is repositioned once the frame ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class grid_page_maker : MonoBehaviour {
	public int page;
	public int max_on_page = 20;
	
	public Transform page_indicator_on;
	public Transform page_indicator_off;
	public Transform dec_button;
	public Transform inc_button;
	public Transform foreground;
	public Transform footer;
	
	public Transform target;
	public string func_name;
	
	/// <summary>
	/// Index of the last page, not the number of pages.
	/// </summary>
	public int page_count;
	
	private Transform[] my_items;
	
	private List<Transform> page_indicators = new List<Transform>();
	
	
	
	public void NextPage() {
		page++;
		if (page > page_count) {
			page = 0;
		}
		
		Refresh(my_items);
	}
	
	public void PrevPage() {
		page--;
		if (page < 0) {
			page = page_count;
		}
		
		Refresh(my_items);
	}
	
	public void Refresh(Transform[] items) {
		if (foreground) {
			foreground.SendMessage("Reset");
			foreground.SendMessage("Play", false);
		}
		
		
		my_items = items;
		
		
		// With 45 items at 20 per page, floor(44/20) = 2, so pages run 0 to 2; 20 items give 0,
		// which hides the page buttons.
		page_count = (int)Mathf.Floor((items.Length-1f) / max_on_page);
		if (page_count == 0) {
			SetActiveRecursively(dec_button.gameObject, false);
			SetActiveRecursively(inc_button.gameObject, false);
			page = 0;
		}
		else {
			SetActiveRecursively(dec_button.gameObject, true);
			SetActiveRecursively(inc_button.gameObject, true);
			
			page = Mathf.Clamp(page, 0, page_count);
		}
		
		for (int i=0; i<items.Length; i++) {
			Transform new_item = items[i];
			
			// Page 1 at 20 per page shows items 20 to 39 and hides the rest.
			if (i < (page)*max_on_page
		|| 		(i> (max_on_page-1) + (page)*max_on_page) )
			{
				SetActiveRecursively(new_item.gameObject, false);
			}
			else {
				SetActiveRecursively(new_item.gameObject, true);
			}
		}
		
		if (footer != null && page_indicator_on != null && page_indicator_off != null) {
			foreach (Transform indi in page_indicators) {
				// Old dots are destroyed before new ones are made, so each refresh leaves a single
				// set.
				Destroy(indi.gameObject);
			}
			page_indicators.Clear();
			page_indicators = CreatePageIndicators(page_count, page);
		}
		
		if (target != null) {
			target.SendMessage(func_name);
		}
		
		StartCoroutine(AfterRefresh());
	}
	
	private List<Transform> CreatePageIndicators(int pc, int cp) {
		List<Transform> list = new List<Transform>();
		
		for (int i=0; i<pc+1; i++) {
			Transform new_one = null;
			
			if (i == cp) {
				new_one = (Transform)Instantiate(page_indicator_on);
			}
			else {
				new_one = (Transform)Instantiate(page_indicator_off);
			}
			
			new_one.parent = footer;
			// Dots are 20 apart, starting at -(pc+1)*10; with pc 2 they sit at -30, -10 and 10.
			float new_pos = (float)i*20 - ((float)(pc+1)*20f)/2f;
			new_one.localPosition = new Vector3(new_pos, 0, 0);
			new_one.localScale = Vector3.one * 16;
			
			list.Add(new_one);
		}
		
		return list;
	}
	
	private IEnumerator AfterRefresh() {
		yield return new WaitForEndOfFrame();
		
		GetComponent<UIGrid>().repositionNow = true;
	}

	void SetActiveRecursively(GameObject obj, bool bl) {
		obj.SetActive(bl);
	}
}
