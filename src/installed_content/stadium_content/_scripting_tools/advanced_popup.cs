/*
 * Builds a row of NGUI popup lists, one per entry in paths, lets the user pick an entry from one
 * of them, and stores the choice as "path/entry" in selection. OpenPopup starts the Open
 * coroutine, which creates and fills the popups and then sets is_open. While is_open is set,
 * Update compares each popup's current choice with the one it started with. On the first change it
 * records that choice, updates the label, messages func_target and closes every popup. A mouse
 * release with no change also closes them all.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class advanced_popup : MonoBehaviour {
	/// <summary>
	/// Longest label text shown; with 10, a choice "front_bumper_b" shows as "front_bump".
	/// </summary>
	public int max_display_chars = 10;
	
	public Transform label;
	public Transform empty_popup;
	public Transform[] specific_empty_popup;
	
	public Vector2 offset;
	public float offset_z;
	public string[] paths;

	public Transform func_target;
	public string func_name;
	
	/// <summary>
	/// True only after Open has finished building the popups, so Update never reads popups that are
	/// still being set up.
	/// </summary>
	private bool is_open;
	private List<Transform> popups = new List<Transform>();
	/// <summary>
	/// Starting selection of each popup, at the same index as popups and paths; Update treats any
	/// difference as the user's pick.
	/// </summary>
	private List<string> selections = new List<string>();
	
	/// <summary>
	/// False from the start of Open until the popups close, so repeated clicks cannot start a
	/// second build.
	/// </summary>
	private bool can_open = true;
	
	private Transform pers;
	
	
	public string selection = string.Empty;
	
	void Start() {
		pers = GameObject.FindGameObjectWithTag("persistant").transform;
	}
	
	void Update () {
		if (is_open) {
			for (int ii=0; ii<selections.Count; ii++) {
				// A popup whose starting selection is empty is never checked.
				if (selections[ii] != string.Empty && selections[ii] != popups[ii].GetComponent<UIPopupList>().selection) {
					selection = paths[ii] + "/" + popups[ii].GetComponent<UIPopupList>().selection;
					
					if (func_target != null) {
						// The receiver gets this transform and can read selection from it.
						func_target.SendMessage(func_name, transform, SendMessageOptions.DontRequireReceiver);
					}
					
					string lbl_temp = popups[ii].GetComponent<UIPopupList>().selection;
					
					label.GetComponent<UILabel>().text = lbl_temp.Substring(0, Mathf.Min(max_display_chars, lbl_temp.Length));
					
						
					// Every popup is closed, not only the one that changed.
					for (int iii=0; iii<popups.Count; iii++) {
						popups[iii].GetComponent<UIPopupList>().Cleanup();
					}
					is_open = false;
					can_open = true;
				}
			}
			
		//close
			if (is_open) {
				// Runs after the change check, so a pick made by this same release is recorded
				// before the popups close.
				if (Input.GetMouseButtonUp(0)) {
					for (int i=0; i<popups.Count; i++) {
						popups[i].GetComponent<UIPopupList>().Cleanup();
					}
					is_open = false;
					can_open = true;
				}
		
			}
		}
	}
	
	
	/// <summary>
	/// selection_index picks the path prefix; paths[1] "wheels" with sel "rim" gives "wheels/rim".
	/// </summary>
	public void SetSelection(string sel, int selection_index) {
		selection = paths[selection_index] + "/" + sel;
		label.GetComponent<UILabel>().text = sel.Substring(0, Mathf.Min(max_display_chars, sel.Length));
	}
	
	public void SetSelectionWithPath(string selwpath) {
		selection = selwpath;
		
		// The label shows only the file name without directory or extension, so "a/b/rim.txt"
		// shows "rim".
		string gfnwe = System.IO.Path.GetFileNameWithoutExtension(selwpath);
		
		label.GetComponent<UILabel>().text = gfnwe.Substring(0, Mathf.Min(max_display_chars, gfnwe.Length));
	}
	
	/// <summary>
	/// Toggles the popups: closes them if they are open, or starts building them if no build is
	/// already running.
	/// </summary>
	public void OpenPopup() {
		if (is_open) {
			foreach (Transform pop in popups) {
				pop.GetComponent<UIPopupList>().Cleanup();
			}
			is_open = false;
			can_open = true;
		}
		else {
			if (can_open) {
				StartCoroutine(Open());
				can_open = false;
			}
		}
	}
	
	
	private IEnumerator Open() {
		popups.Clear();
		selections.Clear();
		
		
		// dist moves each next popup 200 units to the right; cc indexes specific_empty_popup
		// alongside paths.
		int dist = 0;
		int cc = 0;
		
		foreach (string path in paths) {
			Transform new_popup = null;
			// A prefab in specific_empty_popup at this index replaces the generic empty_popup and
			// keeps its own items.
			if (cc < specific_empty_popup.Length && specific_empty_popup[cc] != null) {
				new_popup = (Transform)Instantiate(specific_empty_popup[cc], Vector3.zero, Quaternion.identity);
				
			}
			else {
				new_popup = (Transform)Instantiate(empty_popup, Vector3.zero, Quaternion.identity);
			}
			popups.Add(new_popup);
			
			new_popup.parent = transform.parent;
			// With offset.x 10, the third popup (dist 400) sits 410 units right of this object;
			// its z is this object's world z minus 20, plus offset_z.
			new_popup.localPosition = transform.localPosition + new Vector3(offset.x + dist, offset.y, transform.position.z - 20 + offset_z);
			new_popup.localScale = Vector3.one;
			
			if (cc < specific_empty_popup.Length && specific_empty_popup[cc] != null) {
				selections.Add(new_popup.GetComponent<UIPopupList>().selection);
				
			}
			else {
				
				List<string> new_item_list_part = new List<string>();
				// "___" is first, so it becomes the starting selection and choosing any file
				// counts as a change.
				new_item_list_part.Add("___");
				
				// Lists .txt files under streaming assets, in the folder for the persistant
				// object's current vehicle name plus this path; names with "_nodepositions" or a
				// comma are left out.
				string[] files_part = System.IO.Directory.GetFiles(Application.streamingAssetsPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/" + path, "*.txt");
				foreach (string file in files_part) {
					string filename = System.IO.Path.GetFileNameWithoutExtension(file);
					
					if (!filename.Contains("_nodepositions") && !filename.Contains(",")) {
						new_item_list_part.Add(filename);
					}
				}
				
				new_popup.GetComponent<UIPopupList>().items = new_item_list_part;
			
				if (new_item_list_part.Count > 0) {
					string first_selection = new_item_list_part[0];
					selections.Add(first_selection);
				}
				else {
					selections.Add(string.Empty);
				}
			}
			
			new_popup.GetComponent<UIPopupList>().Open();
			
			dist += 200;
			
			cc++;
		}
		
		// Titles and is_open are set only after the frame ends.
		yield return new WaitForEndOfFrame();
		
		int i = 0;
		foreach (Transform popup in popups) {
			popup.Find("Label").GetComponent<UILabel>().text = paths[i];
			i++;
		}
		
		is_open = true;
	}
}
