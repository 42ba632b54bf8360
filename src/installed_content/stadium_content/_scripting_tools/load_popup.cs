/*
 * Lists the saved .txt files in a folder under the persistent data path as buttons. When one is
 * clicked, it passes the newest matching file to whichever receiver was set last. SetPath rebuilds
 * the list, and SetReturn or SetReturnB chooses whether LoadIt or LoadItB is sent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class load_popup : MonoBehaviour {
	
	public Transform empty_item;
	public string path = string.Empty;
	public Transform returner;
	public Transform returner_b;
	public List<Transform> items;
	
	/// <summary>
	/// 0 after SetReturn and 1 after SetReturnB; the later call wins.
	/// </summary>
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

		// An empty path leaves the current buttons in place.
		if (path != string.Empty) {
			Cleanup();
	
			string[] files = System.IO.Directory.GetFiles(Application.persistentDataPath + "/" + path, "*.txt");
			foreach (string file in files) {
				
				Debug.Log("fcker finds :" + file);
				
				string filename = System.IO.Path.GetFileNameWithoutExtension(file);
				
				Debug.Log("fcker makes :" + filename);
				
				// Names with "_nodepositions" or a comma are not listed.
				if (!filename.Contains("_nodepositions") && !filename.Contains(",")) {
					Transform new_item = (Transform)Instantiate(empty_item, Vector3.zero, Quaternion.identity);
					new_item.parent = transform.Find("DraggablePanel/Grid");
					new_item.localScale = Vector3.one;
					
					new_item.Find("Image Button/Label").GetComponent<UILabel>().text = filename;
					// Each button reports its clicks back to this object's ItemButton.
					new_item.Find("Image Button").SendMessage("SetTarget", transform);
					
					items.Add(new_item);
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
	}
	
	public void ItemButton(Transform label) {
		
		// The label holds the base name; workshop_controler on the main camera resolves it to the
		// newest file for that name in this folder.
		string newest = Camera.main.GetComponent<workshop_controler>().GetNewestFile(Application.persistentDataPath + "/" + path, label.GetComponent<UILabel>().text);
		
		if (ret_index == 0) {
			returner.SendMessage("LoadIt", newest);
		}
		else if (ret_index == 1) {
			returner_b.SendMessage("LoadItB", newest);
		}
	}
}
