/*
 * Forwards UI events from a settings widget to the main_controler component on the main_controler
 * transform, passing this transform, component_selection_index and var_id to identify the setting.
 * Each handler fetches that component anew. OnInput sends Play(false) to the Background child, and
 * OnInputSet sends Play(true) after applying.
 */
using UnityEngine;
using System.Collections;

public class setting_applyer : MonoBehaviour {
	
	public Transform main_controler;
	
	public int component_selection_index;
	public string var_id = "";
	
	public void OnInput()
	{
		transform.Find("Background").SendMessage("Play", false);
	
	}
	/// <summary>
	/// Being an iterator, this body runs only when started as a coroutine; the end-of-frame wait
	/// puts Play(true) after the rest of the current frame, once ApplySetting has run.
	/// </summary>
	public IEnumerator OnInputSet()
	{
		main_controler mc_scr = main_controler.GetComponent<main_controler>();
		mc_scr.ApplySetting(transform, component_selection_index, var_id);
		
		yield return new WaitForEndOfFrame();
		
		transform.Find("Background").SendMessage("Play", true);
	}
	public void OnPopupSet()
	{
		main_controler mc_scr = main_controler.GetComponent<main_controler>();
		mc_scr.ApplySetting(transform, component_selection_index, var_id);
	}
	
	public void OnLink()
	{
		main_controler mc_scr = main_controler.GetComponent<main_controler>();
		// The final flag is true here and false in OnSingleLink, the only difference between the
		// two handlers.
		mc_scr.InitiateLinking(transform, component_selection_index, var_id, true);
	}
	
	public void OnSingleLink()
	{
		main_controler mc_scr = main_controler.GetComponent<main_controler>();
		mc_scr.InitiateLinking(transform, component_selection_index, var_id, false);
	}
	
	public void OnBool()
	{
		main_controler mc_scr = main_controler.GetComponent<main_controler>();
		mc_scr.ApplySetting(transform, component_selection_index, var_id);
	}
	
	public void OnDrawEdit()
	{
		main_controler mc_scr = main_controler.GetComponent<main_controler>();
		mc_scr.InitiateLayouting(component_selection_index, var_id);
	}
	
	public void OnControleSeat()
	{
		main_controler mc_scr = main_controler.GetComponent<main_controler>();
		mc_scr.ControleSeat(component_selection_index, var_id);
	}

}
