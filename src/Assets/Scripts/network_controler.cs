/*
 * Runs the local side of a Unity legacy-network session: it looks up the persistant component, the
 * Player and its menu camera on start and after each level load, then reacts to engine network
 * callbacks. Hosting and joining share one gate, the persistant online setting plus an empty
 * cur_cube on the player's quantum_cube_controler, and they share one password. A started session
 * spawns a networked avatar at the player's pose. Every session or membership change sends
 * ClearAllVehicles to this GameObject, and failed connections become messages on the menu camera.
 */
using UnityEngine;
//HomeBrew

public class network_controler : MonoBehaviour {
	
	public Transform other_player_prefab;
	
	persistant pers;
	
	//player
	Transform player;
	Transform menu_camera;
	
	void Start(){
		pers = GameObject.FindGameObjectWithTag ("persistant").GetComponent<persistant>();
		// Without a Player both references are null, and the spawn, error and start paths
		// dereference them.
		if(GameObject.FindGameObjectWithTag("Player")){
			player = GameObject.FindGameObjectWithTag("Player").transform;
			menu_camera = player.GetComponent<player_controler>().menu_camera;
		} else {
			player = null;
			menu_camera = null;
		}
	}
	
	void OnLevelWasLoaded(){
		pers = GameObject.FindGameObjectWithTag ("persistant").GetComponent<persistant>();
		if(GameObject.FindGameObjectWithTag("Player")){
			player = GameObject.FindGameObjectWithTag("Player").transform;
			menu_camera = player.GetComponent<player_controler>().menu_camera;
		} else {
			player = null;
			menu_camera = null;
		}
	}
	
	//client
	void OnConnectedToServer(){
		// Group 0 instantiation spawns this peer's avatar on every peer, at the local player's
		// pose.
		Network.Instantiate(other_player_prefab,player.position,player.rotation,0);
		transform.SendMessage("ClearAllVehicles");
	}
	
	void OnDisconnectedFromServer(NetworkDisconnection info){
		if(info == NetworkDisconnection.Disconnected){
			Debug.Log("succesfully disconnected");
		} else{
			Debug.Log("lost connection");
		}
		// Also deletes all remote avatars and quantum_cube objects so nothing from the ended
		// session remains.
		transform.SendMessage("ClearAllVehicles");
		foreach(GameObject other_player in GameObject.FindGameObjectsWithTag("other_player")){
			Destroy(other_player);
		}
		foreach(GameObject quantum_cube in GameObject.FindGameObjectsWithTag("quantum_cube")){
			Destroy(quantum_cube);
		}
		
	}
	
	void OnFailedToConnect(NetworkConnectionError error){
		// Each listed error becomes a ShowError message on the menu camera; unlisted values show
		// nothing.
		switch(error){
			
		case NetworkConnectionError.AlreadyConnectedToAnotherServer:
			menu_camera.SendMessage("ShowError","Already connected to other server.");
			break;
			
		case NetworkConnectionError.AlreadyConnectedToServer:
			menu_camera.SendMessage("ShowError","Already connected to this server.");
			break;
			
		case NetworkConnectionError.ConnectionBanned:
			menu_camera.SendMessage("ShowError","Banned.");
			break;
			
		case NetworkConnectionError.ConnectionFailed:
			menu_camera.SendMessage("ShowError","Connection failed.");
			break;
			
		case NetworkConnectionError.CreateSocketOrThreadFailure:
			menu_camera.SendMessage("ShowError","Create socket or thread failure.");
			break;
			
		case NetworkConnectionError.EmptyConnectTarget:
			menu_camera.SendMessage("ShowError","No connection target.");
			break;
			
		case NetworkConnectionError.IncorrectParameters:
			menu_camera.SendMessage("ShowError","incorrect parameters.");
			break;
			
		case NetworkConnectionError.InternalDirectConnectFailed:
			menu_camera.SendMessage("ShowError","internal direct connect failed.");
			break;
			
		case NetworkConnectionError.InvalidPassword:
			// Both ends use the same password literal, so a rejected password is reported as a
			// version mismatch.
			menu_camera.SendMessage("ShowError","Incompatible version.");
			break;
			
		case NetworkConnectionError.NATPunchthroughFailed:
			menu_camera.SendMessage("ShowError","NAT punshtrough failed.");
			break;
			
		case NetworkConnectionError.NATTargetConnectionLost:
			menu_camera.SendMessage("ShowError","NAT target connection lost.");
			break;
			
		case NetworkConnectionError.NATTargetNotConnected:
			menu_camera.SendMessage("ShowError","NAT target not connected.");
			break;
			
		case NetworkConnectionError.RSAPublicKeyMismatch:
			menu_camera.SendMessage("ShowError","RSA public key mismatch.");
			break;
		case NetworkConnectionError.TooManyConnectedPlayers:
			menu_camera.SendMessage("ShowError","Server is full.");
			break;
			
		case NetworkConnectionError.NoError:
			menu_camera.SendMessage("ShowError","Unknown problem.");
			break;
			
		}
	}
	
	//Server
	void OnServerInitialized(){
		Network.Instantiate(other_player_prefab,player.position,player.rotation,0);
		transform.SendMessage("ClearAllVehicles");
	}
	
	void OnPlayerConnected(NetworkPlayer npl){
		transform.SendMessage("ClearAllVehicles");
	}
	
	void OnPlayerDisconnected(NetworkPlayer npl){
		Debug.Log("Cleaning up after player");
		transform.SendMessage("ClearAllVehicles");
		// Drops the leaving player's instantiated objects and every buffered RPC it sent.
		Network.DestroyPlayerObjects(npl);
		Network.RemoveRPCs(npl);
	}

	public void StartServer(){
		// Both entry points do nothing unless pers.play_online equals the play-online literal and
		// the player's quantum_cube_controler holds no current cube.
		if(pers.play_online != "playonline"){
			return;
		}
		quantum_cube_controler qcc = player.GetComponentInChildren<quantum_cube_controler>();
		if(qcc.cur_cube == null){
			Network.incomingPassword = "HomebrewV12";
			// Per Unity's signature: up to 99999 connections on port 14808, without NAT
			// punchthrough.
			Network.InitializeServer(99999,14808,false);
		}
	}
	
	public void StopServer(){
		// Clears each client's objects and group 0 buffered RPCs before disconnecting.
		foreach(NetworkPlayer npl in Network.connections){
			Network.DestroyPlayerObjects(npl);
			Network.RemoveRPCs(npl,0);
		}
		Network.Disconnect();
	}
	
	public void DisconnectFromServer(){
		Network.Disconnect();
	}
	
	public void ConnectToServer(ConnectData cd){
		if(pers.play_online != "playonline"){
			return;
		}
		quantum_cube_controler qcc = player.GetComponentInChildren<quantum_cube_controler>();
		if(qcc.cur_cube == null){
			Network.Connect(cd.ip,cd.port,"HomebrewV12");
		}
	}
}

/// <summary>
/// Address and port passed to Network.Connect by ConnectToServer.
/// </summary>
public class ConnectData{
	
	//connect to serv
	public string ip;
	public int port;
	
}
