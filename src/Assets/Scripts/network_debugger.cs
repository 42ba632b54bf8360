/*
 * Collects strings passed to Log into an in-memory list.
 */
using UnityEngine;
using System.Collections.Generic;
//HomeBrew

public class network_debugger : MonoBehaviour {
	
	int index = 0;
	List<string> log = new List<string>();
	
	public void Log(string str){
		log.Add(str);
	}
	
}
