/*
 * Holds the widgets of one screen layout in the workshop and the edit mode shared with each
 * widget_adjuster. SetData rebuilds all widgets from a saved string, links each one to the
 * matching workshop component, and gives it an editing face and a widget_adjuster. The move,
 * stretch and grid buttons set mode and use_grid, which the adjusters read while dragging. The
 * alignment popup moves the selected widget into another alignment container.
 */
using UnityEngine;
using System.Collections.Generic;

public class widget_controler : MonoBehaviour {
	public string screen_data; //saved data for this screen
	public string mode = "move"; //move or stretch
	
	public Transform main_container;
	public Transform widget_container;
	public Transform widget_face;
	public Transform align_popup;
	
	public List<Transform> widgets = new List<Transform>();
	
	public bool use_grid;
	
	void Start () {
		UpdateModeIndicators();
	}
	
	public void OnAlignChanged()
	{
		// The part after the first '/' of the popup selection names the target alignment
		// container.
		string new_align = align_popup.GetComponent<advanced_popup>().selection.Split('/')[1];
		
		Transform selected_widget = FindSelectedWidget();
		if(selected_widget == null)
			return;
		// Setting parent keeps the world position, so the widget stays in place on screen while
		// its local position becomes relative to the new panel. Reselecting it refreshes the guide
		// bars and the popup.
		selected_widget.parent = widget_container.Find(new_align + "/Panel");
		selected_widget.SendMessage("SetSelected", true);
	}
	
	public void OnWidgetSelect(Transform widget_from)
	{
		SetSettingsFromSelectedWidget();
		transform.Find("BuildButton/Background").SendMessage("Play", false);
	}
	
	public void SetSettingsFromSelectedWidget()
	{
		Transform selected_widget = FindSelectedWidget();
		if(selected_widget != null)
		{
			transform.Find("PopupButtonAlign").GetComponent<advanced_popup>().SetSelection(selected_widget.parent.parent.gameObject.name, 0);
		}
	}
	
	public void SetData(string dat)
	{
		screen_data = dat;
		CreateWidgets(screen_data);
	}
	
	private void CreateWidgets(string data)
	{
		//delete old widgets
		foreach(Transform wdgt in widgets)
		{
			GameObject.Destroy(wdgt.gameObject);
		}
		// Old widgets are destroyed before the blank check, so an empty or one-character string
		// clears the screen.
		widgets.Clear();
		
		//return if data is blank

		if(data.Length <= 1)
			return;
		
		// Records are separated by '/' and each holds eight '*' fields: component ID, variable ID,
		// prefab name under Resources/Widgets, alignment container, x, y, width and height. For
		// example: "7*speed*gauge*Top*0*-40*1*1".
		string[] data_array = data.Split('/');
		
		foreach(string component_data in data_array)
		{
			string[] comp_data_array = component_data.Split('*');
			
			string comp_id = comp_data_array[0];
			string comp_variable_id = comp_data_array[1];
			
			string widget_prefab = comp_data_array[2];
			string align = comp_data_array[3];
			
			float x_pos = float.Parse(comp_data_array[4]);
			float y_pos = float.Parse(comp_data_array[5]);
			float width = float.Parse(comp_data_array[6]);
			float height = float.Parse(comp_data_array[7]);
			
			//find components with proper ID from main_container
			Transform found_component = null;
			
			// Every component in every stage is checked with no early exit, so the last one with a
			// matching ID wins. With no match, the widget is given a null target.
			foreach(Transform stage in main_container)
			{
				foreach(Transform component in stage)
				{
					workshop_component wscomp = component.GetComponent<workshop_component>();
					if(wscomp != null)
					{
						if(wscomp.GetValue("ID") == comp_id)
						{
							found_component = component;
						}
					}
				}
			}
			
			//instantiate widget
			Transform new_widget = Instantiate(Resources.Load("Widgets/" + widget_prefab, typeof(Transform))) as Transform;
			new_widget.name = widget_prefab;
			new_widget.parent = widget_container.Find(align + "/Panel");
			new_widget.localPosition = new Vector3(x_pos, y_pos, 0);
			new_widget.localScale = new Vector3(width, height, 1);
			new_widget.gameObject.AddComponent<widget_adjuster>();
			
			//instantiate widget face
			Transform new_face = Instantiate(widget_face) as Transform;
			new_face.name = "widget_work_face";
			new_face.parent = new_widget;
			new_face.localPosition = Vector3.zero;
			// The face copies the Background scale of the widget so that it covers the same area.
			new_face.localScale = new_widget.Find("Background").localScale;
			
			// Redirecting the face's button messages to the new widget makes presses on the face
			// reach the widget and its widget_adjuster.
			foreach(UIButtonMessage message in new_face.GetComponentsInChildren<UIButtonMessage>())
			{
				message.target = new_widget.gameObject;
			}
			
			new_widget.SendMessage("SetWidgetTarget", found_component);
			new_widget.SendMessage("SetWidgetTargetVarId", comp_variable_id);
			
			widgets.Add(new_widget);
		}
	}
	
	private void UpdateModeIndicators()
	{
		// The current mode's button gets Play(false) and the other gets Play(true);
		// WidgetGridButton also sends Play(false) when the grid is on.
		switch(mode)
		{
			case "move":
				transform.Find("MoveButton/Background").SendMessage("Play", false);
				transform.Find("StretchButton/Background").SendMessage("Play", true);
			break;
			
			case "stretch":
				transform.Find("MoveButton/Background").SendMessage("Play", true);
				transform.Find("StretchButton/Background").SendMessage("Play", false);
			break;
		}
	}
	
	public void WidgetMoveButton()
	{
		mode = "move";
		UpdateModeIndicators();
	}
	
	public void WidgetStretchButton()
	{
		mode = "stretch";
		UpdateModeIndicators();
	}
	
	public void WidgetGridButton()
	{
		use_grid = !use_grid;
		transform.Find("GridButton/Background").SendMessage("Play", !use_grid);
	}

	private int FindSelectedWidgetIndex(Transform selected_widget)
	{
		// Linear search by reference; returns -1 when the widget is not in the list.
		for(int i = 0 ; i < widgets.Count ; i++)
		{
			if(widgets[i] == selected_widget)
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Searches the nine alignment containers in fixed order and returns the first selected widget,
	/// or null. Every child of a panel must carry a widget_adjuster.
	/// </summary>
	private Transform FindSelectedWidget()
	{
		//find selected widget
		List<Transform> all_allign_containers = new List<Transform>();
		
		all_allign_containers.Add(transform.Find("widget_container/Center"));
		all_allign_containers.Add(transform.Find("widget_container/Top"));
		all_allign_containers.Add(transform.Find("widget_container/Bottom"));
		all_allign_containers.Add(transform.Find("widget_container/Left"));
		all_allign_containers.Add(transform.Find("widget_container/LeftTop"));
		all_allign_containers.Add(transform.Find("widget_container/LeftBottom"));
		all_allign_containers.Add(transform.Find("widget_container/Right"));
		all_allign_containers.Add(transform.Find("widget_container/RightTop"));
		all_allign_containers.Add(transform.Find("widget_container/RightBottom"));
		
		foreach(Transform trans in all_allign_containers)
		{
			foreach(Transform panel in trans)
			{
				foreach(Transform widg in panel)
				{
					if(widg.GetComponent<widget_adjuster>().selected)
					{
						return widg;
					}
				}
			}
		}
		return null;
	}
}
