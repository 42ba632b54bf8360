/*
 * Lets the user select, move and stretch one screen widget inside the workshop's widget panel.
 * Pressing the widget's face deselects every widget under the same container, selects this one,
 * records the widget's position, its scale and the mouse position, and starts a drag. While input
 * button 14 is held, Update applies the mouse offset each frame as a move or a stretch, depending
 * on the mode read from the panel's widget_controler. Selecting also swaps the border sprite,
 * shows the alignment guide bars and notifies the panel through OnWidgetSelect.
 */
using UnityEngine;

public class widget_adjuster : MonoBehaviour {
	public string widget_data; //for saved data
	public bool selected;
	
	public Transform linked_component; //the component to display the value from
	public string linked_component_id;
	public string linked_component_value_name;
	public string[] possible_types;
	
	private workshop_controler workshop_scr;
	private Vector3 widget_startpos;
	private Vector3 widget_startscale;
	private Vector3 mouse_startpos;
	private bool dragging;
	private Transform menu_camera;
	private Transform widget_panel;
	private eInput input;
	
	void Start () {
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		workshop_scr = Camera.main.GetComponent<workshop_controler>();
		menu_camera = workshop_scr.menu_camera;
		// The path is relative to the menu camera; the widget_controler on this panel supplies
		// mode and use_grid.
		widget_panel = menu_camera.Find("CenterAnchor/WidgetPanel");
	}
	
	void Update () {
		// Nothing happens while workshop_controler.MouseIngame reports true or while this widget
		// is not the selected one.
		if(workshop_scr.MouseIngame()) return;
		if(!selected) return;
		
		if(input.GetButtonDown(14))
		{
		}
		if(dragging && input.GetButton(14))
		{
			// Offsets are measured from the drag start, not from the last frame, so they do not
			// accumulate. Moving the mouse 50 pixels right adds 50 to x in move mode and 0.5 to
			// the x scale in stretch mode.
			Vector3 diff = Input.mousePosition - mouse_startpos;
			Vector3 sc_diff = (Input.mousePosition - mouse_startpos) / 100;
			Vector3 final_pos = widget_startpos + diff;
			Vector3 final_scale = widget_startscale + sc_diff;
			
			switch(widget_panel.GetComponent<widget_controler>().mode)
			{
				case "move":
					if(!widget_panel.GetComponent<widget_controler>().use_grid)
					{
						transform.localPosition = final_pos;
					}
					else
					{
						// Grid snapping floors to multiples of 10, so 37 becomes 30 and -3 becomes
						// -10.
						final_pos.x = Mathf.Floor(final_pos.x / 10) * 10;
						final_pos.y = Mathf.Floor(final_pos.y / 10) * 10;
						transform.localPosition = final_pos;
					}
				break;
				case "stretch":
					transform.localScale = final_scale;
				break;
			}
		}
		// Releasing button 14 ends the drag, but the widget stays selected.
		if(dragging && input.GetButtonUp(14))
		{
			dragging = false;
		}
	}
	
	public void SetSelected(bool sel)
	{
		selected = sel;
		string bor = "border_sel";
		if(!sel)
		{
			bor = "border_desel";
			// Deselecting also cancels any drag in progress.
			dragging = false;
		}
		
		transform.Find("widget_work_face/Background").GetComponent<UISlicedSprite>().sprite = 
			(transform.Find("widget_work_face/Background").GetComponent<UISlicedSprite>().atlas as UIAtlas).GetSprite( bor );
		transform.Find("widget_work_face/Background").GetComponent<UISlicedSprite>().MarkAsChanged();
		
		if(sel)
		{
			// All six guide bars are hidden first, then the pair matching the widget's alignment
			// is shown. The alignment is the name of the container two levels up, since widgets
			// sit in '<align>/Panel'.
			SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar1").gameObject, false);
			SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar2").gameObject, false);
			SetActiveRecursively(widget_panel.Find("widget_container/view_area/TopBar").gameObject, false);
			SetActiveRecursively(widget_panel.Find("widget_container/view_area/LeftBar").gameObject, false);
			SetActiveRecursively(widget_panel.Find("widget_container/view_area/RightBar").gameObject, false);
			SetActiveRecursively(widget_panel.Find("widget_container/view_area/BottomBar").gameObject, false);
			
			switch(transform.parent.parent.gameObject.name)
			{
				case "Center":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar1").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar2").gameObject, true);
				break;
				case "Top":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/TopBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar1").gameObject, true);
				break;
				case "Bottom":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/BottomBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar1").gameObject, true);
				break;
				case "Left":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/LeftBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar2").gameObject, true);
				break;
				case "Right":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/RightBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/CenterBar2").gameObject, true);
				break;
				case "RightTop":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/RightBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/TopBar").gameObject, true);
				break;
				case "RightBottom":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/RightBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/BottomBar").gameObject, true);
				break;
				case "LeftTop":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/LeftBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/TopBar").gameObject, true);
				break;
				case "LeftBottom":
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/LeftBar").gameObject, true);
					SetActiveRecursively(widget_panel.Find("widget_container/view_area/BottomBar").gameObject, true);
				break;
			}
			
			// Lets widget_controler sync its alignment popup with this widget.
			widget_panel.SendMessage("OnWidgetSelect", transform);
		}
	}
	
	public void FaceButtonPress()
	{
		// Three levels up is the container that holds every alignment group, so all widgets on the
		// screen are deselected and only this one ends up selected.
		widget_adjuster[] widget_adj = transform.parent.parent.parent.GetComponentsInChildren<widget_adjuster>();
		
		foreach(widget_adjuster adj in widget_adj)
		{
			adj.SendMessage("SetSelected", false);
		}
		
		SetSelected(true);
		// These start values anchor the offsets computed in Update.
		widget_startpos = transform.localPosition;
		widget_startscale = transform.localScale;
		mouse_startpos = Input.mousePosition;
		
		dragging = true;
	}
	
	/// <summary>
	/// Applies the active state to the object and every descendant, depth first.
	/// </summary>
	private void SetActiveRecursively(GameObject obj, bool bl)
	{
		obj.SetActive(bl);
		foreach (Transform trans in obj.transform)
		{
			SetActiveRecursively(trans.gameObject, bl);
		}
	}
}
