/*
 * Shows a tooltip once this object has been hovered for more than 1.5 seconds, and removes it when
 * hovering stops. Update adds frame time while the UI camera's hovered object is this one, creates
 * at most one widget copy, and on leaving destroys that copy and resets the timer.
 */
using UnityEngine;

public class tooltip : MonoBehaviour {
	public string tooltip_text = string.Empty;
	public Transform tooltip_widget;
	public Vector3 offset;
	private float hover_time;
	private Transform cur_tooltip;
	
	// Update is called once per frame
	void Update () {
		
		if(CheckHover()){
			hover_time += Time.deltaTime;
			if(hover_time > 1.5f && cur_tooltip == null){
				cur_tooltip = CreateTooltip();
			}
		}else{
			if(cur_tooltip)
				Destroy(cur_tooltip.gameObject);
			
			hover_time = 0;	
		}
	}
	
	Transform CreateTooltip()
	{
		Transform new_tooltip = Instantiate(tooltip_widget) as Transform;
		new_tooltip.parent = transform.parent;
		new_tooltip.localScale = Vector3.one;
		new_tooltip.localPosition = transform.localPosition + offset;
		
		// The widget needs a child named Label that carries a UILabel.
		new_tooltip.Find("Label").GetComponent<UILabel>().text = tooltip_text;
		
		return new_tooltip;
	}
	
	bool CheckHover()
	{
		if(UICamera.hoveredObject == gameObject){
			return true;
		}
		return false;
	}
}
