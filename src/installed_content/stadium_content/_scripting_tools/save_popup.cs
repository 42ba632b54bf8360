/*
 * Lists the saved .txt files in a folder under the persistent data path as buttons beside a name
 * field. Clicking a button copies its name into the field. SaveButton sends the typed name to the
 * receiver set by SetReturn or SetReturnB, and filenames lets it spot a name that is already
 * listed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class save_popup : MonoBehaviour {
	
	public Transform empty_item;
	public Transform input;
	public string path = string.Empty;
	public Transform returner;
	public Transform returner_b;
	public List<Transform> items;
	
	public List<string> filenames;
	
	private int ret_index;
	
	public void SetPath(string pp) {
		path = pp;
		StartCoroutine(Refresh());
	}
	
	public void SetReturn(Transform ret) {
		returner = ret;
		ret_index = 0;
	}
	
	public void SetReturnB(Transform ret) {
		returner_b = ret;
		ret_index = 1;
	}
	
	public IEnumerator Refresh() {

		if (path != string.Empty) {
			Cleanup();
			
			// The typed name is cleared each time the list is rebuilt.
			input.GetComponent<UIInput>().text = string.Empty;
	
			string[] files = System.IO.Directory.GetFiles(Application.persistentDataPath + "/" + path, "*.txt");
			
			foreach (string file in files) {
				string filename = System.IO.Path.GetFileNameWithoutExtension(file);

				if (!filename.Contains("_nodepositions") && !filename.Contains(",")) {
					Transform new_item = (Transform)Instantiate(empty_item, Vector3.zero, Quaternion.identity);
					new_item.parent = transform.Find("DraggablePanel/Grid");
					new_item.localScale = Vector3.one;
					new_item.localPosition = Vector3.zero;
					
					new_item.Find("Image Button/Label").GetComponent<UILabel>().text = filename;
					new_item.Find("Image Button").SendMessage("SetTarget", transform);
					
					items.Add(new_item);
					
					// filenames mirrors items and is cleared with them.
					filenames.Add(filename);
				}
			}
			
			yield return new WaitForEndOfFrame();
			transform.Find("DraggablePanel/Grid").GetComponent<UIGrid>().repositionNow = true;	
		}
	}
	
	public void Cleanup() {
		foreach (Transform item in items) {
			Destroy(item.gameObject);
		}
		items.Clear();
		filenames.Clear();
	}
	
	public void SaveButton() {
		string filename = input.GetComponent<UIInput>().text;
		
		if (filename == string.Empty) {
			return;
		}
		
		// A name already listed gets a trailing comma, so "car1" becomes "car1,"; names with a
		// comma are left out of these lists.
		if (filenames.Contains(filename)) {
			filename += ",";
		}
		
		if (ret_index == 0) {
			if (returner != null) {
				returner.SendMessage("SaveIt", filename);
			}
		}
		else if (ret_index == 1) {
			if (returner_b != null) {
				returner_b.SendMessage("SaveItB", filename);
			}
		}
		
		// Both receivers are cleared, so a second save sends nothing until SetReturn or SetReturnB
		// is called again.
		returner = null;
		returner_b = null;
	}
	
	public void ItemButton(Transform label) {
		input.GetComponent<UIInput>().text = label.GetComponent<UILabel>().text;
	}
}
