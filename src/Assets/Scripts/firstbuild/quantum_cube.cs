/*
 * Turns a thrown cube into a vehicle. The owner, or the only copy when offline, waits for the
 * rigidbody to rise and then fall; a clear 2-unit sphere then starts a spawn and a blocked one
 * fails it. A 10-second timer also forces failure; it pauses while pers.IsVehicleSpawning() is
 * true and is reset by each data chunk received. Online, the owner streams the vehicle bytes to
 * all peers in 600-byte chunks, then tells them to build from the collected bytes. The server
 * counts finished players, and when all have reported, every peer makes the seats usable and hides
 * the cube, which is removed 30 seconds later.
 */
using UnityEngine;
using System.Collections;

public class quantum_cube : MonoBehaviour {
	
	public string vehicle_name = string.Empty;
	
	public LayerMask check_layer;
	
	public Transform fail_effect;
	
	/// <summary>
	/// Set once a spawn starts, so the fall check fires only once.
	/// </summary>
	private bool spawning = false;

	/// <summary>
	/// Latches on the first upward velocity; the spawn check runs only after this, once the cube is
	/// falling.
	/// </summary>
	private bool went_up = false;
	
	private network_debugger nd;
	
	/// <summary>
	/// Seconds before forced failure; ReceiveVehicleData sets it back to 10.
	/// </summary>
	private float die_time = 10f;
	
	public bool waiting_to_die = false;
	
	/// <summary>
	/// Chunks appended in arrival order, then passed whole to SpawnVehicleFromBytes.
	/// </summary>
	private System.Collections.Generic.List<byte> downloaded_vehicle_data = new System.Collections.Generic.List<byte>();
	/// <summary>
	/// Server-side tally, compared with connections + 1 so the server counts itself.
	/// </summary>
	private System.Collections.Generic.List<NetworkPlayer> players_who_finished_spawning = new System.Collections.Generic.List<NetworkPlayer>();
	
	private persistant pers;
	
	private System.Collections.Generic.List<Bodie> vehicle = new System.Collections.Generic.List<Bodie>();
	
	
	private void Start() {
		
		GameObject persistant = GameObject.FindGameObjectWithTag("persistant");
		pers = persistant.GetComponent<persistant>();
		nd = persistant.GetComponent<network_debugger>();
		
		if(Network.isClient || Network.isServer) {
			
			// Non-owners do not apply gravity locally.
			if(!networkView.isMine) {
				rigidbody.useGravity = false;
			}
			
		}
		
							
	}
	
	private void Update() {
		

		//only on the server/personal if the cube has to start spawning
		if((!Network.isClient && !Network.isServer) || ((Network.isClient || Network.isServer) && networkView.isMine)) {
		
			
			
			
			
			if(!went_up) {
				
				if(rigidbody.velocity.y > 0) {
					went_up = true;
				}
				
				
			}
			
			if(went_up && !spawning) {
				
				if(rigidbody.velocity.y < 0) {
					// Requires nothing on check_layer within 2 units of the centre.
					if(!Physics.CheckSphere(transform.position, 2f, check_layer)) {
						//start spawning vehicle
						
						if(Network.isClient || Network.isServer) {
							SendSpawnVehicle();
						}
						else {
							SpawnVehicle();
						}
						
						spawning = true;
					
					}
					else {
						//failed spawn
						if(Network.isClient || Network.isServer) {
							SendFailedSpawn();
						}
						else {
							FailedSpawn();
						}
					}
				}
				
			}
			
			
			
			
			
			if(!pers.IsVehicleSpawning()) {
				die_time -= Time.deltaTime;	
			}
			
			if(die_time < 0) {
				
				if(Network.isClient || Network.isServer) {
					SendFailedSpawn();
				}
				else {
					Debug.Log("wtf");
					FailedSpawn();
				}
			}
			
		}
		
	}
	
	
	private void SpawnVehicle() {
		
		// Offline path: freezes physics and removes the collider before the controller builds the
		// vehicle at this transform.
		rigidbody.isKinematic = true;
		Destroy(transform.GetComponent<Collider>());
		
		game_controler controler = Camera.main.GetComponent<game_controler>();
		controler.SpawnVehicle(vehicle_name, transform);
		
	}
	
	
	/// <summary>
	/// Receives the built bodies; offline the cube is removed at once, and online it waits until
	/// every player has reported.
	/// </summary>
	public void FinishedSpawn(Bodie[] bodie_list) {
		
		
		foreach(Bodie b in bodie_list) {
			vehicle.Add(b);
		}
		
		
		if(Network.isClient || Network.isServer) {
			
			
			//send finished spawn
			SendFinishedSpawnPlayer(Network.player);
			
			
		}
		else {
			Destroy(gameObject);
		}
	}
	
	
	public void FailedSpawn() {
			GameObject.Instantiate(fail_effect, transform.position, transform.rotation);
			
			Destroy(gameObject);
	}
	
	
	
	
	
	
	
	
	//--------- networking ---------
	
	private void SendSpawnVehicle() {
		// RPCMode.All includes the sender, so the owner also runs ReceiveSpawnVehicle and starts
		// the upload there.
		networkView.RPC("ReceiveSpawnVehicle", RPCMode.All);
	}
	
	[RPC]
	private void ReceiveSpawnVehicle() {
		rigidbody.isKinematic = true;
		Destroy(transform.GetComponent<Collider>());
		
		// Every peer freezes the cube, but only the owner reads and streams the data.
		if(networkView.isMine) {
			game_controler controler = Camera.main.GetComponent<game_controler>();
			byte[] data_pack = controler.GetVehicleData(vehicle_name);
			StartCoroutine(SendVehicleFinal(data_pack));
		}
		
	}

	
	
	private void SendFailedSpawn() {
		networkView.RPC("ReceiveFailedSpawn", RPCMode.All);
	}
	
	[RPC]
	private void ReceiveFailedSpawn() {
			GameObject.Instantiate(fail_effect, transform.position, transform.rotation);
		
		
		// Only the server removes the cube and its buffered RPCs; clients only show the effect.
		if(Network.isServer) {
			Network.RemoveRPCs(networkView.viewID);
			Network.Destroy(gameObject);
		}
	}
	
	
	
	private System.Collections.IEnumerator SendVehicleFinal(byte[] vehicle_data) {
						
		System.IO.BinaryReader buf = new System.IO.BinaryReader(new System.IO.MemoryStream(vehicle_data));
		
		
		
		// The network view ID string is used as the vehicle name when peers build it.
		string uvehname = networkView.viewID.ToString();
		

		int byte_count = 0;
		
		// ReadBytes returns less at the end: 1500 bytes go out as 600, 600 and 300 over three
		// frames.
		while(byte_count < vehicle_data.Length) {
		
			byte[] data_pack = buf.ReadBytes(600);
			if(Network.isClient || Network.isServer) {
				SendVehicleData(data_pack);
			}
			byte_count += 600;
			
			yield return new WaitForEndOfFrame();
		}
		
		if(Network.isClient || Network.isServer) {
			SendVehicleComplete(uvehname);
		}
	
		buf.Close();
	}
	
	
	public void SendVehicleData(byte[] data_pack) {
		
		//so others can see how much is sent
		transform.Find("NetworkParticlesSend").particleSystem.enableEmission = true;
		
		
		networkView.RPC("ReceiveVehicleData", RPCMode.All, data_pack);
	}
	
	[RPC]
	private void ReceiveVehicleData(byte[] data_pack) {
	
		
		
		//so others can see how much is sent
		if(!networkView.isMine) {

		transform.Find("NetworkParticlesReceive").particleSystem.enableEmission = true;
		
		}
	
		// The owner also stores its own chunks, since the RPC goes to all peers.
		downloaded_vehicle_data.AddRange(data_pack);
		
		//reset die time
		die_time = 10f;
		
	}
	
	
	public void SendVehicleComplete(string vehiclename) {
		networkView.RPC("ReceiveVehicleComplete", RPCMode.All, vehiclename, transform.position, transform.rotation);
	}
	
	[RPC]
	private void ReceiveVehicleComplete(string vehiclename, Vector3 pos, Quaternion rot) {
		
		// Every peer takes the owner's pose before building, so all build in the same place.
		transform.position = pos;
		transform.rotation = rot;
					
		game_controler controler = Camera.main.GetComponent<game_controler>();
		controler.SpawnVehicleFromBytes(vehiclename, transform, downloaded_vehicle_data.ToArray());
		
		
	}
	
	
	private void SendFinishedSpawnPlayer(NetworkPlayer play) {
		
		// The server records itself directly; clients send their report to the server only.
		if(Network.isServer) {
			
			ReceiveFinishedSpawnPlayerServer(play);
			
		}
		else {
		
			networkView.RPC("ReceiveFinishedSpawnPlayerServer", RPCMode.Server, play);
		
		}
	}
	
	[RPC]
	private void ReceiveFinishedSpawnPlayerServer(NetworkPlayer play) {

		players_who_finished_spawning.Add(play);
		
		// With 3 clients connected, the server waits for 4 reports, then clears the tally.
		if(Network.connections.Length+1 == players_who_finished_spawning.Count) {
			
			networkView.RPC("ReceiveFinishedSpawnPlayer", RPCMode.All);
		
			players_who_finished_spawning.Clear();
			
		}
		
	}
	
	
	[RPC]
	private void ReceiveFinishedSpawnPlayer() {
				
		
		// Holds bodies only on peers where FinishedSpawn was called.
		foreach(Bodie b in vehicle) {
			
			foreach(hb_seat seat in b.bodie.GetComponentsInChildren<hb_seat>()) {
				seat.MakeSeatable();
			}
			
		}
		
		foreach(Renderer rend in transform.GetComponentsInChildren<Renderer>()) {
			rend.enabled = false;
		}
		
		StartCoroutine(DestroyDelay());
	}
	
	private System.Collections.IEnumerator DestroyDelay() {
		
		waiting_to_die = true;
		
		yield return new WaitForSeconds(30f);
		
		if(Network.isServer) {
			Network.RemoveRPCs(networkView.viewID);
			Network.Destroy(gameObject);
		}
		
	}
	
}
