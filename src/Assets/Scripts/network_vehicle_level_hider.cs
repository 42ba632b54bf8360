/*
 * Hides a networked vehicle on peers whose loaded level differs from its owner's. The owner
 * broadcasts its level name once. Each peer compares that name with its own level when it arrives
 * and after every load, and toggles the components recorded by FinishedSpawn.
 */
using UnityEngine;
using System.Collections.Generic;
//HomeBrew

public class network_vehicle_level_hider : MonoBehaviour {

	bool sended_levelname = false;
	List<Renderer> renderers = new List<Renderer>();
	List<Collider> colliders = new List<Collider>();
	List<hb_supersonic> sss = new List<hb_supersonic>();
	bool hidden = false;
	
	public string level_name = string.Empty;
	
	/// <summary>
	/// Must run before NetworkHide or NetworkShow, which only touch these lists; renderers and
	/// colliders already disabled now are left out, so showing never turns them on.
	/// </summary>
	public void FinishedSpawn(){
		foreach(Renderer rend in GetComponentsInChildren<Renderer>()){
			if(rend.enabled){
				renderers.Add(rend);
			}
		}
		foreach(Collider col in GetComponentsInChildren<Collider>()){
			if(col.enabled){
				colliders.Add(col);
			}
		}
		foreach(hb_supersonic ss in GetComponentsInChildren<hb_supersonic>()){
			sss.Add(ss);
		}
	}
	
	void OnLevelWasLoaded(){
		if(Network.isClient || Network.isServer){
			if(networkView){
				//show or hide 
				string curlevel = Application.loadedLevelName;
				// Two-way substring match: Garage and Garage2 count as the same level.
				if(level_name.Contains(curlevel) || curlevel.Contains(level_name)){
					NetworkShow();
				} else {
					NetworkHide();
				}
			}
		}
	}

	void Update(){
		// Offline the flag is set so the check stops; a non-owner keeps checking but never sends.
		if(!sended_levelname){
			if(Network.isClient || Network.isServer){
				if(networkView != null && networkView.isMine){
					SendLevelName(Application.loadedLevelName);
					sended_levelname = true;
				}
			} else {
				sended_levelname = true;
			}
		}
	}
	
	public void SendLevelName(string ln){
		networkView.RPC("ReceiveLevelName",RPCMode.All,ln);
	}
	[RPC]
	void ReceiveLevelName(string ln){
		level_name = ln;
		
		
		string curlevel = Application.loadedLevelName;
		if(level_name.Contains(curlevel) || curlevel.Contains(level_name)){
			NetworkShow();
		} else {
			NetworkHide();
		}
		
	}
	
	public void NetworkHide(){
		foreach(Renderer rend in renderers){
			rend.enabled = false;
		}
		foreach(Collider col in colliders){
			col.enabled = false;
		}
		foreach(hb_supersonic ss in sss){
			ss.enabled = false;
		}
		if(rigidbody){
			// Freezes the hidden body; NetworkShow releases it by setting constraints to None.
			rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		}
		hidden = true;
	}
	
	public void NetworkShow(){
		foreach(Renderer rend in renderers){
			rend.enabled = true;
		}
		foreach(Collider col in colliders){
			col.enabled = true;
		}
		foreach(hb_supersonic ss in sss){
			ss.enabled = true;
		}
		if(rigidbody){
			rigidbody.constraints = RigidbodyConstraints.None;
		}
		hidden = false;
	}
}
