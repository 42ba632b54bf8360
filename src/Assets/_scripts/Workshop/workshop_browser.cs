/*
 * Runs a three-tab item picker for the workshop. The "Parts" and "Bodies" tabs list the names of
 * .txt files in the current vehicle's folders under the persistent data path, and the "Cparts" tab
 * lists the unlocked parts held by the persistant object. Every tab opener destroys the previous
 * entries and rebuilds them from source, keeping only names that contain the search text. It then
 * hands the new entries to grid_page_maker and records the tab so OnSubmit and OpenBrowser can
 * rebuild the same view. Item clicks are routed back here through retargeted UIButtonMessage
 * components into SelectItem and OpenCpartManual. Start must have run before any tab opens,
 * because the readers depend on pers and root_url.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

public class workshop_browser : MonoBehaviour 
{

	/// <summary>
	/// Prefab used for both Parts and Bodies entries; it only needs a NameLabel child.
	/// </summary>
	public Transform part_item;
	/// <summary>
	/// Prefab for unlocked-part entries; OpenCpartsTab expects CountLabel, NewIndicator, Image,
	/// InfoButton and NameLabel children.
	/// </summary>
	public Transform cpart_item;
	public Transform grid;
	public Transform search_input;
	public Transform foreground;
	public Transform[] popup_buttons;
	/// <summary>
	/// Holds "tab/name" after a pick, e.g. "Cparts/engine", built from the stored lookup name
	/// rather than the displayed label.
	/// </summary>
	public string selection = "None";
	/// <summary>
	/// Is 0 for unlimited parts and for entries that have no CountLabel, such as Parts and Bodies
	/// entries.
	/// </summary>
	public int selection_count;
	
	/// <summary>
	/// Pairs each live entry with its lookup name; GetItemIndex searches it and ClearBrowser
	/// empties it.
	/// </summary>
	List<BrowserCpartItem> items = new List<BrowserCpartItem>();

	string last_tab = "Parts";
	/// <summary>
	/// Is true only after OpenPartsTabOnly, so that OnSubmit keeps the tab buttons hidden when it
	/// rebuilds.
	/// </summary>
	bool no_tabs = false;
	
	private string root_url;
	
	private workshop_controler workshop_scr;

	private Transform pers;
	
	private static Dictionary<string, int> category_low_dict;
	
	private static Dictionary<string, int> category_high_dict;
	
	
	
	private void Start () 
	{
		pers = GameObject.FindGameObjectWithTag("persistant").transform;
		workshop_scr = Camera.main.transform.GetComponent<workshop_controler>();
		root_url = Application.persistentDataPath + "/";
	}
	
	
	/// <summary>
	/// Destroys the entry objects before clearing the list, so no stale entry from a previous tab
	/// stays in the grid or matches in GetItemIndex.
	/// </summary>
	private void ClearBrowser()
	{
		foreach (var item in items)
		{
			Destroy(item.item.gameObject);
		}
		items.Clear();
	}
	
	public void PageSwitch()
	{
		foreground.SendMessage("Reset");
		foreground.SendMessage("Play", false);
	}
	
	/// <summary>
	/// Rebuilds the current tab with the search text left as it is; the *Button methods clear it
	/// first.
	/// </summary>
	public void OnSubmit()
	{
		switch(last_tab)
		{
			case "Parts":
				if (no_tabs)
				{
					OpenPartsTabOnly();
				}
				else
				{
					OpenPartsTab();
				}
				break;
			case "Bodies":
				OpenBodiesTab();
				break;
			case "Cparts":
				OpenCpartsTab();
				break;
		}
	}
	
	/// <summary>
	/// f is the entry's info button and its parent is the entry root; a click from an object not in
	/// items is ignored. The info asset was attached in OpenCpartsTab.
	/// </summary>
	public void OpenCpartManual(GameObject f)
	{
		int index = GetItemIndex(f.transform.parent.gameObject);
		if (index == -1)
		{
			return;
		}
		
		workshop_scr.OpenCpartManual(f.GetComponent<info_holder>().info);
	}
	
	/// <summary>
	/// f is a button inside an entry, so its parent is matched against items. For example, a Cparts
	/// entry whose CountLabel reads "3" sets selection to "Cparts/engine" and selection_count to 3.
	/// The count labels written by OpenCpartsTab are either "infinte" or a number, so the parse
	/// below succeeds for them.
	/// </summary>
	public void SelectItem(GameObject f)
	{
		
		int index = GetItemIndex(f.transform.parent.gameObject);
		if (index == -1)
		{
			return;
		}
		
		selection = last_tab + "/" + items[index].object_name;
		if (items[index].item.Find("CountLabel"))
		{
			if (items[index].item.Find("CountLabel").GetComponent<UILabel>().text == "infinte")
			{
				selection_count = 0;
			}
			else
			{
				selection_count = int.Parse(items[index].item.Find("CountLabel").GetComponent<UILabel>().text);
			}
		}
		else
		{
			selection_count = 0;
		}
		// Every popup button shows the displayed name, which for unlocked parts can be the title
		// from the info text and not the lookup name.
		foreach (var item in popup_buttons)
		{
			item.Find("Label").GetComponent<UILabel>().text = items[index].item.Find("NameLabel").GetComponent<UILabel>().text;
		}
		// This is the same message CloseBrowser sends to the panel.
		transform.SendMessage("Play", true);
	
	}
	
	/// <summary>
	/// Linear search by GameObject reference that returns -1 when the object is not a current
	/// entry.
	/// </summary>
	private int GetItemIndex(GameObject item)
	{
		for (int i = 0; i < items.Count; i++) 
		{
			if (items[i].item.gameObject == item)
			{
				return i;
			}
		}
		return -1;
	}
	
	public void ResetSearch()
	{
		search_input.GetComponent<UIInput>().text = string.Empty;
	}
	
	/// <summary>
	/// Unlike OnSubmit, this always reopens Parts with the tab buttons shown, even after the
	/// parts-only view.
	/// </summary>
	public void OpenBrowser()
	{
		switch(last_tab)
		{
			case "Parts":
				OpenPartsTab();
				break;
			case "Bodies":
				OpenBodiesTab();
				break;
			case "Cparts":
				OpenCpartsTab();
				break;
		}
	}
	
	public void CloseBrowser()
	{
		transform.SendMessage("Play", true);
	}
	
	/// <summary>
	/// Each button handler clears the search box first, so choosing a tab always shows its full
	/// list.
	/// </summary>
	public void OpenPartsTabOnlyButton()
	{
		search_input.GetComponent<UIInput>().text = string.Empty;
		OpenPartsTabOnly();
	}
	
	public void OpenPartsTabButton()
	{
		search_input.GetComponent<UIInput>().text = string.Empty;
		OpenPartsTab();
	}
	
	public void OpenBodiesTabButton()
	{
		search_input.GetComponent<UIInput>().text = string.Empty;
		OpenBodiesTab();
	}
	
	public void OpenCpartsTabButton()
	{
		search_input.GetComponent<UIInput>().text = string.Empty;
		OpenCpartsTab();
	}

	/// <summary>
	/// Hides the three tab buttons and all of their children, then lists parts exactly as
	/// OpenPartsTab does.
	/// </summary>
	private void OpenPartsTabOnly()
	{
		SetActiveRecursively(transform.Find("PartsButton").gameObject, false);
		SetActiveRecursively(transform.Find("BodiesButton").gameObject, false);
		SetActiveRecursively(transform.Find("CpartsButton").gameObject, false);
		
		ClearBrowser();
		List<string> sel_parts = ReadParts();
		
		string search_word = search_input.GetComponent<UIInput>().text;
		
		
		foreach (string part_path in sel_parts)
		{
			// The match is a case-sensitive substring test, and an empty search keeps every name.
			if (part_path.Contains(search_word) || search_word == string.Empty)
			{
				// CreateItem has already parented the entry to grid.
				Transform part = CreateItem(part_item);
				
				part.parent = grid;
				
				part.Find("NameLabel").GetComponent<UILabel>().text = part_path;
				
				BrowserCpartItem item = new BrowserCpartItem();
					
				item.item = part;
				item.object_name = part_path;
				
				items.Add(item);
			}
		}
		
		// The entries are passed in list order. The page is set to 0 first, so each rebuild starts
		// on the first page.
		Transform[] arr = new Transform[items.Count];
				
		for (int i = 0; i < items.Count; i++) 
		{
			arr[i] = items[i].item;
		}
		grid.GetComponent<grid_page_maker>().page = 0;
		grid.GetComponent<grid_page_maker>().Refresh(arr);
		last_tab = "Parts";
		no_tabs = true;
		foreground.SendMessage("Reset");
		foreground.SendMessage("Play", false);
	}
	
	private void OpenPartsTab()
	{
		SetActiveRecursively(transform.Find("PartsButton").gameObject, true);
		SetActiveRecursively(transform.Find("BodiesButton").gameObject, true);
		SetActiveRecursively(transform.Find("CpartsButton").gameObject, true);
		
		ClearBrowser();
		List<string> sel_parts = ReadParts();
		
		string search_word = search_input.GetComponent<UIInput>().text;
		
		
		foreach (string part_path in sel_parts)
		{
			if (part_path.Contains(search_word) || search_word == string.Empty)
			{
				Transform part = CreateItem(part_item);
				
				part.parent = grid;
				
				part.Find("NameLabel").GetComponent<UILabel>().text = part_path;
				
				BrowserCpartItem item = new BrowserCpartItem();
					
				item.item = part;
				item.object_name = part_path;
				
				items.Add(item);
			}
		}
		
		Transform[] arr = new Transform[items.Count];
				
		for (int i = 0; i < items.Count; i++) 
		{
			arr[i] = items[i].item;
		}
		grid.GetComponent<grid_page_maker>().page = 0;
		grid.GetComponent<grid_page_maker>().Refresh(arr);
		last_tab = "Parts";
		no_tabs = false;
		foreground.SendMessage("Reset");
		foreground.SendMessage("Play", false);
		// The active tab's indicator gets the "loadout_onn" sprite and the others get
		// "loadout_off". MarkAsChanged is then called on all three so the sprite swap is redrawn.
		transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_onn");
		transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_off");
		transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_off");
		
		transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
		transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
		transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
		
	}
	
	private void OpenBodiesTab()
	{
		SetActiveRecursively(transform.Find("PartsButton").gameObject, true);
		SetActiveRecursively(transform.Find("BodiesButton").gameObject, true);
		SetActiveRecursively(transform.Find("CpartsButton").gameObject, true);
		
		ClearBrowser();
		List<string> sel_bodies = ReadBodies();
		
		string search_word = search_input.GetComponent<UIInput>().text;
		
		foreach (string body_path in sel_bodies)
		{
			if (body_path.Contains(search_word) || search_word == string.Empty)
			{
				Transform part = CreateItem(part_item);
				
				part.parent = grid;
				
				part.Find("NameLabel").GetComponent<UILabel>().text = body_path;
				
				BrowserCpartItem item = new BrowserCpartItem();
					
				item.item = part;
				item.object_name = body_path;
				
				items.Add(item);
			}
		}

		Transform[] arr = new Transform[items.Count];
				
		for (int i = 0; i < items.Count; i++) 
		{
			arr[i] = items[i].item;
		}
		grid.GetComponent<grid_page_maker>().page = 0;
		grid.GetComponent<grid_page_maker>().Refresh(arr);
		last_tab = "Bodies";
		no_tabs = false;
		foreground.SendMessage("Reset");
		foreground.SendMessage("Play", false);
		transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_onn");
		transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_off");
		transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_off");
		
		transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
		transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
		transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
	}
	
	private void OpenCpartsTab()
	{
		SetActiveRecursively(transform.Find("PartsButton").gameObject, true);
		SetActiveRecursively(transform.Find("BodiesButton").gameObject, true);
		SetActiveRecursively(transform.Find("CpartsButton").gameObject, true);
		
		ClearBrowser();
		List<UnlockedPart> sel_cparts = ReadCparts();
		
		string search_word = search_input.GetComponent<UIInput>().text;
		
		foreach (var cpart in sel_cparts)
		{
			// An optional "Cparts/<name>_info" text asset supplies the display name as the text
			// before its first '*', e.g. "Big Wheel*..." gives "Big Wheel". The search runs
			// against this display name.
			TextAsset info_txt = Resources.Load("Cparts/" + cpart.part_name + "_info") as TextAsset;
			
			string part_name = cpart.part_name;

			if (info_txt != null)
			{
				part_name = info_txt.text.Split('*')[0];
			}
			
			
			if (part_name.Contains(search_word) || search_word == string.Empty)
			{
				Transform part = CreateItem(cpart_item);
				
				part.parent = grid;
				
				// A count of 0 means unlimited and is shown as "infinte", the exact text
				// SelectItem maps back to 0.
				if (cpart.part_count == 0)
				{
					part.Find("CountLabel").GetComponent<UILabel>().text = "infinte";
				}
				else
				{
					part.Find("CountLabel").GetComponent<UILabel>().text = cpart.part_count.ToString();
				}
				// The NewIndicator is sent Play with the inverse of newly_found.
				part.Find("NewIndicator").SendMessage("Play", !cpart.newly_found);
				
				Texture2D part_img = Resources.Load("Cparts/" + cpart.part_name + "_img") as Texture2D;
				if (part_img != null)
				{
					part.Find("Image").GetComponent<UITexture>().mainTexture = part_img;
				}
				else
				{
					// An entry with no image or no info asset loses that child entirely, so no
					// empty picture or dead info button is left behind.
					Destroy(part.Find("Image").gameObject);
				}
				if (info_txt != null)
				{
					part.Find("InfoButton").GetComponent<info_holder>().info = info_txt;
				}
				else
				{
					Destroy(part.Find("InfoButton").gameObject);
				}
				part.Find("NameLabel").GetComponent<UILabel>().text = part_name;
				
				BrowserCpartItem item = new BrowserCpartItem();
					
				item.item = part;
				// The lookup name stays the resource name even when the label shows the info
				// title, so selection uses the resource name.
				item.object_name = cpart.part_name;
				
				items.Add(item);
			}
		}
		
		Transform[] arr = new Transform[items.Count];
				
		for (int i = 0; i < items.Count; i++) 
		{
			arr[i] = items[i].item;
		}
		grid.GetComponent<grid_page_maker>().page = 0;
		grid.GetComponent<grid_page_maker>().Refresh(arr);
		last_tab = "Cparts";
		no_tabs = false;
		foreground.SendMessage("Reset");
		foreground.SendMessage("Play", false);
		
		transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_onn");
		transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_off");
		transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().sprite = transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().atlas.GetSprite("loadout_off");
		
		transform.Find("CpartsButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
		transform.Find("PartsButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
		transform.Find("BodiesButton/TabIndicator").GetComponent<UISlicedSprite>().MarkAsChanged();
	}

	
	class BrowserCpartItem
	{
		public Transform item;
		public string object_name;
	}

	/// <summary>
	/// Every UIButtonMessage in the new copy is pointed at this object, so its clicks reach
	/// SelectItem and OpenCpartManual here. The copy starts at local x 100000 with unit scale.
	/// </summary>
	private Transform CreateItem(Transform item_prefab)
	{
		Transform item = Instantiate(item_prefab) as Transform;
		
		foreach (UIButtonMessage message in item.GetComponentsInChildren<UIButtonMessage>())
		{
			message.target = gameObject;
		}
		
		item.parent = grid;
		item.localPosition = new Vector3(100000, 0, 0);
		item.localScale = Vector3.one;
		
		return item;
	}
	
	/// <summary>
	/// Reads only the top-level .txt files of
	/// "&lt;persistentDataPath&gt;/&lt;current_vehiclename&gt;/Parts". For example, "wheel.txt"
	/// yields "wheel", while "wheel_nodepositions.txt" and any name containing a comma are skipped.
	/// Directory.GetFiles throws if the folder does not exist.
	/// </summary>
	public List<string> ReadParts()
	{
		string parts_folder = root_url + pers.GetComponent<persistant>().current_vehiclename + "/Parts";
		string[] all_parts = Directory.GetFiles(parts_folder, "*.txt");
		List<string> parts_list = new List<string>();
		
		
		foreach (string f in all_parts)
		{
			string part = Path.GetFileNameWithoutExtension(f);
			if (!part.Contains("_nodepositions") && !part.Contains(","))
			{
				parts_list.Add(part);
			}
		}
		
		return parts_list;
	}
	/// <summary>
	/// Applies the same file and name rules as ReadParts to the vehicle's Bodies folder.
	/// </summary>
	public List<string> ReadBodies()
	{
		string bodies_folder = root_url + pers.GetComponent<persistant>().current_vehiclename + "/Bodies";
		string[] all_bodies = Directory.GetFiles(bodies_folder, "*.txt");
		List<string> bodies_list = new List<string>();
		
		
		foreach (string f in all_bodies)
		{
			string part = Path.GetFileNameWithoutExtension(f);
			
			if (!part.Contains(",") && !part.Contains("_nodepositions"))
			{
				bodies_list.Add(part);
			}
		}
		
		return bodies_list;
	}
	/// <summary>
	/// Returns the persistant component's own list, so any change made to the result changes that
	/// list.
	/// </summary>
	public List<UnlockedPart> ReadCparts()
	{
		return pers.GetComponent<persistant>().unlocked_parts;
		
	}
	/// <summary>
	/// Depth-first: sets the object active or inactive, then applies the same to every descendant.
	/// </summary>
	private void SetActiveRecursively(GameObject obj, bool bl)
    {
        obj.SetActive(bl);
        foreach (Transform child in obj.transform)
        {
            SetActiveRecursively(child.gameObject, bl);
        }
    }
}
