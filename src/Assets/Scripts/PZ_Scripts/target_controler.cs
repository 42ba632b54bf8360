/*
 * Tracks heat-target transforms that other code registers and removes; GetHeatTargets returns a
 * fresh list without null or destroyed entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class target_controler : MonoBehaviour {

	public List<Transform> heat_targets = new List<Transform>();
	
	public void AssignHeatTarget(Transform tt)
	{
		heat_targets.Add(tt);
	}
	
	public void DisassignHeatTarget(Transform tt)
	{
		// Removes only the first match, so a transform added twice needs two calls to leave the
		// list.
		for(int index = 0; index < heat_targets.Count; index++)
		{
			if(heat_targets[index] == tt)
			{
				heat_targets.RemoveAt(index);
				break;
			}
		}
	}
	
	public List<Transform> GetHeatTargets()
	{
		List<Transform> clean_list = new List<Transform>();
		
		foreach(Transform item in heat_targets)
		{
			// Unity's == treats destroyed objects as null, so they are skipped here but still stay
			// in heat_targets.
			if(item != null)
				clean_list.Add(item);
		}
		
		return clean_list;
	}
}
