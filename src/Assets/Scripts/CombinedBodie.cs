/*
 * Collects the Collider of each listed part whose GameObject name contains "_ycsf", clearing and
 * refilling the public colliders list on every call and logging the count.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombinedBodie{
	public List<Transform> parts=new List<Transform>();
	public List<Collider> colliders=new List<Collider>();
	
	public List<Collider> GetColliders(){
		colliders.Clear();
		foreach(Transform part in parts){
			if(part.gameObject.name.Contains("_ycsf")&&part.GetComponent<Collider>()){
			    Collider col=part.GetComponent<Collider>();
				colliders.Add (col);}
		}
		Debug.Log ("Found "+colliders.Count.ToString()+"Colliders");
		return colliders;
	}
}
