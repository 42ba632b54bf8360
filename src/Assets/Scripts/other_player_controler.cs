/*
 * Drives a networked player avatar, one per peer, spawned with Network.Instantiate. The owner's
 * copy is invisible, and its NetworkView streams the local Player's rigidbody. Remote copies
 * observe their own rigidbody, turn toward the owner's pivot yaw sent through SetPL, and animate
 * from velocity. Level names and icon states travel by RPC so peers in different levels hide each
 * other. The same view also relays seat entry and exit, which parent the avatar to a seat. Other
 * relayed calls add, retarget or remove NetworkViews on objects found by scene path, or invoke
 * named methods on them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
//HomeBrew

public class other_player_controler : MonoBehaviour {
	
	persistant pers;
	Transform menu_camera;
	
	public Transform body, seated_body, standing_body;
	public Transform client_waypoint;
	public Transform client_owner_waypoint;
	public Transform server_waypoint;
	public Transform server_owner_waypoint;
	Transform player;
	public Transform player_pivot;
	
	game_controler gc;
	public bool in_seat = false;
	/// <summary>
	/// Time of the last SetPL send; sends are throttled to one per 0.2 seconds.
	/// </summary>
	float rot_send_time = 0;
	
	/// <summary>
	/// Interpolation state written by SetPL: start yaw, target yaw and the time the target arrived.
	/// </summary>
	float rot_time = 0;
	float rot_from = 0;
	float rot_to = 0;
	public Animator anim;
	
	/// <summary>
	/// Previous frame's interpolated yaw, used to derive the turn rate fed to the animator.
	/// </summary>
	float pre_rot = 0f;
	bool jumped = false;
	
	public bool hidden = false;
	
	public string level_name = string.Empty;
	
	public float anim_min_run_speed = 7f;
	public float anim_run_factor = 0.6f;
	
	//network instantiate
	void OnNetworkInstantiate(NetworkMessageInfo info){
		pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
		gc = Camera.main.GetComponent<game_controler>();
		// Owner side: announce level and icon, hand this transform to the local player and
		// persistant, then hide the avatar while its view streams the Player's rigidbody.
		if(networkView.isMine){
			pers.SendMessage("Log",networkView.viewID.ToString() + " got networkInstantiate :isonwer");
			//send that I'm owner of this dude
			SendLevelName(Application.loadedLevelName);
			SendIconState();
			if(GameObject.FindGameObjectWithTag("Player") != null){
				player = GameObject.FindGameObjectWithTag("Player").transform;
				player_pivot = player.GetChild(0);
				networkView.observed = player.rigidbody;
				player.GetComponent<player_controler>().network_tasja = transform;
			}
			
			//persistant
			GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>().network_tasja = transform;
			
			//disable all visible things, exept neck rotation :3
			foreach(Transform child in transform){
				// Children off, kinematic and no collider, so the owner never sees or bumps into
				// its own avatar.
				child.gameObject.SetActive(false);
			}
			rigidbody.isKinematic = true;
			collider.enabled = false;
			SendIconState();
		} else {
			pers.SendMessage("Log",networkView.viewID.ToString() + " got networkInstantiate :nonowner");
			//start sending my levelname to owner
			foreach(GameObject other_player in GameObject.FindGameObjectsWithTag("other_player")){
				if(other_player.networkView.isMine){
					other_player.GetComponent<other_player_controler>().SendLevelName(other_player.GetComponent<other_player_controler>().level_name);
					other_player.GetComponent<other_player_controler>().SendIconState();
				}
			}
			networkView.observed = rigidbody;
			collider.enabled = true;
			// Assumes a Player-tagged object exists in the scene.
			player = GameObject.FindGameObjectWithTag("Player").transform;
		}
	}
	
	void Start(){
		// The avatar survives level loads, so OnLevelWasLoaded re-resolves scene references
		// instead of respawning.
		DontDestroyOnLoad(gameObject);
	}
	
	void OnLevelWasLoaded(){
		gc = Camera.main.GetComponent<game_controler>();
		// After a load the owner re-announces its level and rechecks every remote avatar against
		// the new level with the same two-way substring match.
		if(networkView.isMine){
			//send lvl
			SendLevelName(Application.loadedLevelName);
			//if level is right, collider and renderers etc off
			foreach(GameObject other_player in GameObject.FindGameObjectsWithTag("other_player")){
				if(other_player.networkView.isMine == false){
					string otherlv = other_player.GetComponent<other_player_controler>().level_name;
					if(Application.loadedLevelName.Contains(otherlv) || otherlv.Contains(Application.loadedLevelName)){
						other_player.GetComponent<other_player_controler>().NetworkShow();
					} else {
						other_player.GetComponent<other_player_controler>().NetworkHide();
					}
				}
			}
			
			if(GameObject.FindGameObjectWithTag("Player") != null){
				player = GameObject.FindGameObjectWithTag("Player").transform;
				player_pivot = player.GetChild(0);
				networkView.observed = player.rigidbody;
				player.GetComponent<player_controler>().network_tasja = transform;
			}
		} else {
			player = GameObject.FindGameObjectWithTag("Player").transform;
		}
	}
	
	void Update(){
		if(!in_seat){
			if(Network.isClient || Network.isServer){
				// Only the owner sends its pivot's yaw, at most every 0.2 seconds; every copy, the
				// owner's included, receives it through RPCMode.All.
				if(player != null && networkView.isMine && !in_seat && Time.time > rot_send_time + 0.2f){
					Vector3 rot = player_pivot.localEulerAngles;
					networkView.RPC("SetPL",RPCMode.All,rot.y);
					rot_send_time = Time.time;
				}
			}			
			// Eases over the same 0.2 seconds by the short way round: from 350 to 10, 0.1 s after
			// the RPC, t is 0.5 and the yaw is 0; LerpAngle clamps t at 1 after that.
			float cur_rot = Mathf.LerpAngle(rot_from,rot_to,((Time.time - rot_time)/0.2f));
			
			// Yaw change since the last frame, in degrees, feeds the Direction parameter.
			float rot_diff = cur_rot - pre_rot;
			pre_rot = cur_rot;
			
			body.localEulerAngles = new Vector3(0,cur_rot,0);
			
			//local velocity
			Vector3 localvel = body.InverseTransformDirection(rigidbody.velocity);
			
			//animation
			if(standing_body.gameObject.activeInHierarchy){
				if(anim){
					anim.SetFloat("Direction",rot_diff);
					
					anim.SetFloat("Speed",localvel.z);
					
					// Run is (|z| - anim_min_run_speed) * anim_run_factor floored at 0: 10 units/s
					// gives (10 - 7) * 0.6 = 1.8, while 5 units/s gives 0.
					anim.SetFloat("Run",Mathf.Max(0f,(Mathf.Abs(localvel.z) - anim_min_run_speed) * anim_run_factor));
				}
			}
		}
		
	}
	
	//rotation streaming
	[RPC]
	void SetPL(float euler_y){
		// Each new target starts from the body's current yaw, so a packet arriving mid-ease
		// continues from where the body is.
		Vector3 euler = body.localEulerAngles;
		rot_from = euler.y;
		rot_to = euler_y;
		rot_time = Time.time;
	}
	//rotation end
	
	public void SendLevelName(string ln){
		pers.SendMessage("Log",networkView.viewID.ToString() + " sends levelname :" + ln);
		networkView.RPC("ReceiveLevelName",RPCMode.All,ln);
	}
	[RPC]
	void ReceiveLevelName(string ln){
		pers.SendMessage("Log",networkView.viewID.ToString() + " Received levelname :" + ln);
		level_name = ln;
		// The owner's copy stays invisible whatever level is received.
		if(networkView.isMine == false){
			//show or hide 
			if(level_name.Contains(Application.loadedLevelName) || Application.loadedLevelName.Contains(level_name)){
				NetworkShow();
			} else {
				NetworkHide();
			}
			
		}
	}
	
	public void NetworkHide(){
		Debug.Log("show");
		collider.enabled = false;
		foreach(waypoint_drawer wd in GetComponentsInChildren<waypoint_drawer>()){
			wd.enabled = false;
		}
		foreach(Transform child in transform){
			child.gameObject.SetActive(false);
		}
		hidden = true;
	}
	
	public void NetworkShow(){
		Debug.Log("hide");
		foreach(Transform child in transform){
			child.gameObject.SetActive(true);
		}
		if(networkView.isMine){
			// The owner's copy and seated avatars keep their collider off even when shown.
			collider.enabled = false;
		} else if(in_seat){
			collider.enabled = false;
		} else {
			collider.enabled = true;
		}
		foreach(waypoint_drawer wd in GetComponentsInChildren<waypoint_drawer>()){
			wd.enabled = true;
		}
		hidden = false;
	}
	
	public void SendIconState(){
		// State is s when this peer is the server and c otherwise, with o appended while seated in
		// a vehicle whose first body's view belongs to this peer; only the owner sends.
		string state = string.Empty;
		if(networkView.isMine){
			if(Network.isServer){
				state = "s";
			} else {
				state = "c";
			}
			if(in_seat){
				if(transform.parent.parent.GetComponent<workshop_component>().bodies[0].bodie.networkView.isMine){
					state += "o";
				}
			}
			networkView.RPC("ReceiveIconState",RPCMode.All,state);
		}
	}
	
	[RPC]
	void ReceiveIconState(string state){
		waypoint_drawer[] wp = GetComponentsInChildren<waypoint_drawer>();
		// Any other string leaves the icons unchanged.
		switch(state){
		case "s":
			foreach(waypoint_drawer ic in wp){
				ic.icon = server_waypoint;
			}
			break;
		case "c":
			foreach(waypoint_drawer ic in wp){
				ic.icon = client_waypoint;
			}
			break;
		case "so":
			foreach(waypoint_drawer ic in wp){
				ic.icon = server_owner_waypoint;
			}
			break;
		case "co":
			foreach(waypoint_drawer ic in wp){
				ic.icon = client_owner_waypoint;
			}
			break;
		}
	}
	
	public void SendDestroyBodie(string path){
		networkView.RPC("ReceiveDestroyBodie",RPCMode.Others,path);
	}
	
	[RPC]
	IEnumerator ReceiveDestroyBodie(string path){
		// Sent to others only; occupants get LeaveSeat first, and the object is destroyed after
		// the frame ends.
		GameObject bodie = GameObject.Find(path);
		bodie.BroadcastMessage("LeaveSeat",SendMessageOptions.DontRequireReceiver);
		yield return new WaitForEndOfFrame();
		Destroy(GameObject.Find(path));
	}
	
	public void SendEnterSeat(string path){
		// Stops streaming before the avatar is parented to the seat.
		networkView.observed = null;
		networkView.RPC("ReceiveEnterSeat",RPCMode.All,path);
	}
	
	[RPC]
	IEnumerator ReceiveEnterSeat(string path){
		in_seat = true;
		standing_body.gameObject.SetActive(false);
		seated_body.gameObject.SetActive(true);
		collider.enabled = false;
		Debug.Log("disabled other player collider");
		
		networkView.observed = null;
		
		rigidbody.isKinematic = true;
		Transform seat_cam = GameObject.Find(path).transform;
		transform.parent = seat_cam;
		Debug.Log("perented");
		//disable seating on seat
		
		foreach(hb_seat hbs in seat_cam.GetComponentsInChildren<hb_seat>()){
			// Blocks entry to every seat under this seat object while it is occupied.
			hbs.can_enter_seat = false;
		}
		// The local pose, 1.6 units below the seat origin and unrotated, is applied after the
		// frame ends.
		yield return new WaitForEndOfFrame();
		transform.localPosition = Vector3.zero + Vector3.up * -1.6f;
		transform.localEulerAngles = Vector3.zero;
		
		body.localEulerAngles = Vector3.zero;
	}
	
	//client shit
	
	public void SendLeaveSeat(){
		
		// Resumes streaming the local Player's rigidbody; player must be set.
		networkView.observed = player.rigidbody;
		
		networkView.RPC("ReceiveLeaveSeat",RPCMode.All);
	}
	
	[RPC]
	void ReceiveLeaveSeat(){
		in_seat = false;
		standing_body.gameObject.SetActive(true);
		seated_body.gameObject.SetActive(false);
		
		// Remote copies become physical again, with a collider only when not hidden; the owner's
		// copy stays kinematic and collider-less.
		if(!networkView.isMine){
			rigidbody.isKinematic = false;
			networkView.observed = rigidbody;
			if(hidden){
				collider.enabled = false;
			} else {
				collider.enabled = true;
				Debug.Log("leave seat enabled collider");
			}
		} else {
			rigidbody.isKinematic = true;
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			networkView.observed = player.rigidbody;
			collider.enabled = false;
		}
		// The parent is read before unparenting so the seats under it can be made enterable again.
		Transform parent = transform.parent;
		if(parent != null){
			foreach(hb_seat hbs in parent.GetComponentsInChildren<hb_seat>()){
				hbs.MakeSeatable();
			}
		}
		transform.parent = null;
		if(networkView.isMine){
			SendIconState();
		}
	}
	//end client shit
	
	public void SendPartOwnership(string path, NetworkViewID new_viewID){
		networkView.RPC("ReceivePartOwnership",RPCMode.All,path,new_viewID);
	}
	
	[RPC]
	void ReceivePartOwnership(string path, NetworkViewID new_viewID){
		// Gives the object at path a NetworkView with the given ID on every peer; it observes
		// nothing, syncs unreliably, and OnNetworkViewAdded lets the object's scripts finish
		// setup.
		Transform trans = GameObject.Find(path).transform;
		NetworkView nv = trans.gameObject.AddComponent<NetworkView>();
		nv.observed = null;
		nv.viewID = new_viewID;
		nv.stateSynchronization = NetworkStateSynchronization.Unreliable;
		trans.SendMessage("OnNetworkViewAdded",SendMessageOptions.DontRequireReceiver);
		trans.gameObject.AddComponent<viewID_viewer>();
		
	}
	
	public void SendPartReleaseOwnership(string path){
		networkView.RPC("ReceivePartReleaseOwnership",RPCMode.All,path);
	}
	
	[RPC]
	void ReceivePartReleaseOwnership(string path){
		Transform trans = GameObject.Find(path).transform;
		// Removes the viewID_viewer and NetworkView that ReceivePartOwnership added.
		Destroy(trans.gameObject.GetComponent<viewID_viewer>());
		Destroy(trans.gameObject.GetComponent<NetworkView>());
	}
	
	public void SendBodieOwnership(string path,NetworkViewID new_viewID){
		networkView.RPC("ReceiveBodieOwnership",RPCMode.All,path,new_viewID);
	}
	
	[RPC]
	void ReceiveBodieOwnership(string path,NetworkViewID new_viewID){
		Transform trans = GameObject.Find(path).transform;
		// An existing view is only retargeted to the new ID; otherwise a new view observes an
		// added rigidbody_network_smoother rather than the rigidbody.
		if(trans.networkView != null){
			trans.gameObject.GetComponent<NetworkView>().viewID = new_viewID;
		} else {
			NetworkView nv = trans.gameObject.AddComponent<NetworkView>();
			nv.viewID = new_viewID;
			nv.stateSynchronization = NetworkStateSynchronization.Unreliable;
			trans.gameObject.AddComponent<viewID_viewer>();
			rigidbody_network_smoother rns = trans.gameObject.AddComponent<rigidbody_network_smoother>();
			nv.observed = rns;
		}
		
		// The owner refreshes its icon, because body ownership can change the o suffix.
		if(networkView.isMine){
			SendIconState();
		}
	}
	
	public void SendRigidbodyOwnership(string path,NetworkViewID new_viewID){
		networkView.RPC("ReceiveRigidbodyOwnership",RPCMode.All,path,new_viewID);
	}
	
	[RPC]
	void ReceiveRigidbodyOwnership(string path,NetworkViewID new_viewID){
		Transform trans = GameObject.Find(path).transform;
		// Like ReceiveBodieOwnership, except a new view observes the rigidbody directly.
		if(trans.networkView != null){
			trans.gameObject.GetComponent<NetworkView>().viewID = new_viewID;
		} else {
			NetworkView nv = trans.gameObject.AddComponent<NetworkView>();
			nv.viewID = new_viewID;
			nv.stateSynchronization = NetworkStateSynchronization.Unreliable;
			nv.observed = trans.rigidbody;
			trans.gameObject.AddComponent<viewID_viewer>();
		}
	}
	
	public void SendRigidbodyLoseOwnership(string path){
		networkView.RPC ("ReceiveRigidbodyLoseOwnership",RPCMode.All,path);
	}
	
	[RPC]
	void ReceiveRigidbodyLoseOwnership(string path){
		Transform trans = GameObject.Find(path).transform;
		if(trans.networkView != null){
			Destroy(trans.gameObject.GetComponent<NetworkView>());
		}
	}
	
	public void SendKineticDie(Vector3 hit_point, string path){
		networkView.RPC("ReceiveKineticDie",RPCMode.All,hit_point,path);
	}
	
	[RPC]
	public void ReceiveKineticDie(Vector3 hit_point, string path){
		// Skipped when nothing exists at path; otherwise the object gets OnKineticDie with the hit
		// point and every renderer's material turns black.
		if(GameObject.Find(path)){
			GameObject body = GameObject.Find(path);
			body.SendMessage("OnKineticDie",hit_point);
			foreach(Renderer rend in body.GetComponentsInChildren<Renderer>()){
				rend.material.color = Color.black;
			}
			
		}
	}
	
	public void SendNetworkMessage(string path, string func){
		// func names a method called through SendMessage on the object at path, on every peer.
		networkView.RPC("ReceiveNetworkMessage",RPCMode.All,path,func);
	}
	
	[RPC]
	void ReceiveNetworkMessage(string path, string func){
		GameObject go = GameObject.Find(path);
		go.SendMessage(func);
	}
	
	public void SendNetworkMessageServer(string path, string func){
		// Same as ReceiveNetworkMessage, but delivered only to the server.
		networkView.RPC("ReceiveNetworkMessageServer",RPCMode.Server,path,func);
	}
	
	[RPC]
	void ReceiveNetworkMessageServer(string path, string func){
		GameObject go = GameObject.Find(path);
		go.SendMessage(func);
	}
	
	public void SendNetworkMessageString(string path, string func, string dd){
		// dd is passed as the single argument to the named method.
		networkView.RPC("ReceiveNetworkMessageString",RPCMode.All,path,func,dd);
	}
	
	[RPC]
	void ReceiveNetworkMessageString(string path, string func,string dd){
		GameObject go = GameObject.Find(path);
		go.SendMessage(func,dd);
	}
	
	public void SendChatMessage(string text){
		networkView.RPC("ReceiveChatMessage",RPCMode.All,text);
	}
	[RPC]
	void ReceiveChatMessage(string text){
		// Chat is only shown where a Player was found.
		if(player){
			player.GetComponent<player_controler>().AddChatMessage(text);
		}
	}
}
