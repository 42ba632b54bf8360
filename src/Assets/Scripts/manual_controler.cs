/*
 * Builds a clickable list of manual or tutorial entries from a navigation text asset, and shows
 * the chosen entry's text or tutorial pages, read from the streaming assets folder. SetupCatList
 * parses an asset into cat_list and CreateCatList turns that into widgets under grid. ToggleTab
 * swaps between the two assets and their widget prefabs and records the shown one in tab. List
 * items send their button messages to this object, which opens the named file. The tutorial
 * activator only appears while a tutorial is open in the tutorial tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class manual_controler : MonoBehaviour {

	public TextAsset manual_navigation;
	public TextAsset tutorial_navigation;
	public Transform manual_header;
	public Transform manual_label;
	public Transform tab_label;
	public Transform grid;
	public Transform manual_widget;
	public Transform tutorial_widget;
	public Transform dia_grid;
	public Transform tutorial_dialoge;

	public Transform tutorial_activator;

	private string tab = "manual";

	/// <summary>
	/// Set only after a tutorial file was found and opened; Play and ActivateTutorial both depend
	/// on it.
	/// </summary>
	private string last_tutorial_name;
	private persistant pers;

	private string root_url; 

	private class Cat {
		public string cat_name;
		public List<string> sub_cats;
	}

	private List<Cat> cat_list = new List<Cat>();
	private List<Transform> item_list = new List<Transform>();
	private List<Transform> dia_item_list = new List<Transform>();

	// Use this for initialization
	void Start () {
		// A tagged object holding a persistant component must exist; its sideview_tutorial value
		// picks the activator's check sprite.
		pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
		SetupCatList(manual_navigation);

		CreateCatList(manual_widget);

		tab_label.GetComponent<UILabel>().text = "Show Tutorials"; 

		SetActiveRecursively(tutorial_activator.gameObject, false);

		root_url = Application.streamingAssetsPath + "/";

	}

	/// <summary>
	/// Acts only when pl is false: the activator reappears if a tutorial is open in the tutorial
	/// tab, checked when it matches the stored side view tutorial, and is hidden otherwise.
	/// </summary>
	public void Play(bool pl) {
		if(!pl) {
			if(tab == "tutorial" && !string.IsNullOrEmpty(last_tutorial_name)) {
				SetActiveRecursively(tutorial_activator.gameObject, true);
				if(pers.sideview_tutorial == last_tutorial_name) {
					tutorial_activator.Find("Check/Background").GetComponent<UISlicedSprite>().spriteName = "invert_invert";
				}
				else {
					tutorial_activator.Find("Check/Background").GetComponent<UISlicedSprite>().spriteName = "invert";
				}
			}
			else {
				SetActiveRecursively(tutorial_activator.gameObject, false);
			}
		}
	}

	/// <summary>
	/// Categories are split on '/' and each one on '*', the first field naming it and the rest
	/// being sub-entries; "Basics*Move*Build/Parts" gives Basics with Move and Build, then Parts
	/// with none.
	/// </summary>
	void SetupCatList(TextAsset nav) {
		cat_list.Clear();
		string[] split_nav = nav.text.Split('/');
		foreach(string cat in split_nav) {
			Cat new_cat = new Cat();
			string[] split_cat = cat.Split('*');
			List<string> subs = new List<string>();
			for(int i = 0; i < split_cat.Length; i++) {
				if(i==0) {
					new_cat.cat_name = split_cat[i];
				}
				else {
					subs.Add(split_cat[i]);
				}
			}
			new_cat.sub_cats = subs;
			cat_list.Add(new_cat);
		}
	}

	void CreateCatList(Transform pref) {
		foreach(Transform item in item_list) {
			Destroy(item.gameObject);
		}
		item_list.Clear();
		foreach(Cat cat in cat_list) {
			Transform item = CreateItem(pref, cat.cat_name, item_list.Count, false);
			item_list.Add(item);
			foreach(string sub in cat.sub_cats) {
				Transform item2 = CreateItem(pref, sub, item_list.Count, true);	
				item_list.Add(item2);
			}
		}
	}

	/// <summary>
	/// Rows go 15 units down per index and sub-entries shift 15 right, so Basics, Move, Build,
	/// Parts land at (0,0), (15,-15), (15,-30), (0,-45); the object is named after its text.
	/// </summary>
	Transform CreateItem(Transform item_prefab, string nam, int index, bool sub) {
		Transform item = Instantiate(item_prefab) as Transform;
		foreach(UIButtonMessage bm in item.GetComponentsInChildren<UIButtonMessage>()) {
			bm.target = gameObject;
		}
		item.name = nam;
		item.Find("Name").GetComponent<UILabel>().text = nam;
		item.parent = grid;
		float x = 0;
		if(sub) {
			x = 15;
		}
		item.localPosition = new Vector3(0+x, 0-index*15, 0);
		item.localScale = Vector3.one;

		return item;
	}

	public void ToggleTab() {
		if(tab == "manual") {
			SetupCatList(tutorial_navigation);
			CreateCatList(tutorial_widget);
			tab_label.GetComponent<UILabel>().text = "Show Manual"; 
			tab = "tutorial";
		}
		else {
			SetupCatList(manual_navigation);
			CreateCatList(manual_widget);
			tab_label.GetComponent<UILabel>().text = "Show Tutorials"; 
			tab = "manual";
		}
	}

	public void OpenManual(GameObject f) {
		string info_name = f.name;
		// The passed object's name is the file stem, so an object named Parts reads
		// Manual/Parts.txt.
		if(File.Exists(root_url + "Manual/" + info_name + ".txt")) {
			StreamReader sr = new StreamReader(root_url + "Manual/" + info_name + ".txt");
			string temp_text = sr.ReadToEnd();
			sr.Close();
			manual_header.GetComponent<UILabel>().text = info_name;
			manual_label.GetComponent<UILabel>().text = temp_text;
		
			SetActiveRecursively(tutorial_activator.gameObject, false);
		}
		else {
			Debug.Log("Manual file does not exist.");
		}
		
	}

	public IEnumerator OpenTutorial(GameObject f) {
		string tutorial_name = f.name;
		
		if(File.Exists(root_url + "Tutorials/" + tutorial_name + ".txt")) {
			
			// The list is never cleared, so it keeps entries destroyed by earlier calls; destroyed
			// Unity objects compare equal to null and are skipped.
			foreach(Transform dia in dia_item_list) {
				if(dia != null) {
					Destroy(dia.gameObject);
				}
			}
			
			// Destroy takes effect at the end of the frame, so waiting keeps the old pages out of
			// the grid rebuilt below.
			yield return new WaitForEndOfFrame();
			
			last_tutorial_name = tutorial_name;
		
			SetActiveRecursively(tutorial_activator.gameObject, true);

			if(pers.sideview_tutorial == tutorial_name) {
				tutorial_activator.Find("Check/Background").GetComponent<UISlicedSprite>().spriteName = "invert_invert";
			}
			else {
				tutorial_activator.Find("Check/Background").GetComponent<UISlicedSprite>().spriteName = "invert";
			}

			StreamReader sr = new StreamReader(root_url + "Tutorials/" + tutorial_name + ".txt");
			string temp_text = sr.ReadToEnd();
			sr.Close();

			// Pages are split on '/', each being text, then optionally '*' and the stem of a png
			// in the Tutorials folder; a page with no existing image loses its Image child.
			string[] first_split = temp_text.Split('/');
			int cc = 1;
			foreach(string fs in first_split) {
				Transform new_dia = Instantiate(tutorial_dialoge, new Vector3(-10000, 0, 0), Quaternion.identity) as Transform;
				new_dia.parent = dia_grid;
				new_dia.localScale = Vector3.one;
				new_dia.localPosition = Vector3.zero;
				string[] second_split = fs.Split('*');
				new_dia.Find("Info").GetComponent<UILabel>().text = second_split[0];
				Texture2D page_image = null;
				if(second_split.Length >= 2) {
					if(File.Exists(root_url + "Tutorials/" + second_split[1] + ".png")) {
						page_image = new Texture2D(256, 256);
						page_image.LoadImage(File.ReadAllBytes(root_url + "Tutorials/" + second_split[1] + ".png"));
					}
				}
				if(page_image) {
					new_dia.Find("Image").GetComponent<UITexture>().mainTexture = page_image;
				}
				else {
					Destroy(new_dia.Find("Image").gameObject);
				}
				foreach(UIButtonMessage bm in new_dia.GetComponentsInChildren<UIButtonMessage>()) {
					bm.target = Camera.main.transform.gameObject;
				}
				new_dia.Find("Number").GetComponent<UILabel>().text = cc.ToString();
				dia_item_list.Add(new_dia);
				cc++;
			}
			manual_header.GetComponent<UILabel>().text = tutorial_name;
			manual_label.GetComponent<UILabel>().text = string.Empty;
			dia_grid.GetComponent<UIGrid>().repositionNow = true;
		}
		else {
			Debug.Log("tutorial file does not exist.");
		}

		
	}

	public void ActivateTutorial() {
		tutorial_activator.Find("Check/Background").GetComponent<UISlicedSprite>().spriteName = "invert_invert";
		// Marks the check as set and asks the main camera to open the last opened tutorial in the
		// side view.
		Camera.main.SendMessage("OpenSideViewTutorial", last_tutorial_name);
	}
	
	void SetActiveRecursively(GameObject obj, bool bl) {
		obj.SetActive(bl);
		foreach(Transform child in obj.transform) {
			SetActiveRecursively(child.gameObject, bl);
		}
	}
	
}
