/*
 * Keeps up to max_blimps blimps moving between path_nodes while the loaded level's name contains
 * level_prefix, and survives level loads through DontDestroyOnLoad. Offline it builds blimps
 * itself. A server instead sends '*'-separated spawn messages through network_tasja's
 * other_player_controler, and every ten seconds it sends each blimp's position and target. Clients
 * use these messages to create or move their own copies. Peers match blimps and nodes by object
 * name under this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class blimp_spawner : MonoBehaviour {
	public Transform blimp_prefab;
	public Transform[] path_nodes;

	public int max_blimps = 5;
	public string level_prefix = "freeland_sea";

	List<Transform> blimp_list = new List<Transform>();
	Transform player;

	Transform network_tasja;

	/// <summary>
	/// Seconds until the next spawn: the first comes after 60 s, later ones after 120 to 240 s.
	/// </summary>
	float st = 60f;
	int blimp_counter = 0;

	void Start() {
		DontDestroyOnLoad(gameObject);
		player = GameObject.FindGameObjectWithTag("Player").transform;
		// network_tasja may still be unset here, so OnLevelWasLoaded and SlowUpdate look it up
		// again.
		if (player.GetComponent<player_controler>().network_tasja) {
			network_tasja = player.GetComponent<player_controler>().network_tasja;
		}
		StartCoroutine(SlowUpdate());
	}

	/// <summary>
	/// Because this object outlives the level, the player is found again, and blimps are hidden
	/// rather than destroyed in levels without level_prefix.
	/// </summary>
	void OnLevelWasLoaded() {
		player = GameObject.FindGameObjectWithTag("Player").transform;
		if (network_tasja==null) {
			network_tasja = player.GetComponent<player_controler>().network_tasja;
		}
		HideBlimps();
	}

	

	/// <summary>
	/// Joining a server drops the locally built blimps; the server's NetUpdateBlimpPos messages
	/// then build the shared ones.
	/// </summary>
	void OnConnectedToServer() {
		ClearBlimps();
	}

	void ClearBlimps() {
		foreach (Transform blimp in blimp_list) {
			Destroy(blimp.gameObject);
		}
		blimp_list.Clear();
	}

	void Update() {
		if (blimp_list.Count < max_blimps && Application.loadedLevelName.Contains(level_prefix)) {
			// Only the server or an offline game counts down and spawns; clients get their blimps
			// from the server's messages.
			if (Network.isServer || (!Network.isClient && !Network.isServer)) {
				st -= Time.deltaTime;
				if (st<0) {
					// A node index comes from flooring Random.value times the node count, e.g. 0.6
					// with 4 nodes gives index 2.
					Spawn(path_nodes[(int)Mathf.Floor(Random.value*path_nodes.Length)]);
					st = 120 + (Random.value*120);
				}
			}
		}
	}

	/// <summary>
	/// Runs every ten seconds by restarting itself after its wait. It drops destroyed blimps,
	/// stepping i back so the element shifted into the freed slot is still checked. It then sends
	/// any blimp within 100 units of its target toward a new random node.
	/// </summary>
	IEnumerator SlowUpdate() {
		if (Network.isServer && network_tasja==null) {
			if (player.GetComponent<player_controler>().network_tasja) {
				network_tasja = player.GetComponent<player_controler>().network_tasja;
			}
		}

		if (Network.isServer || (!Network.isClient && !Network.isServer)) {
			for(int i = 0; i < blimp_list.Count; i++) {
				if (blimp_list[i]==null) {
					blimp_list.RemoveAt(i);
					i--;
					continue;
				}

			}

			foreach (Transform blimp in blimp_list) {
				if (Vector3.Distance(blimp.GetComponent<target_blimp_controler>().target.position, blimp.position) < 100f) {
					blimp.GetComponent<target_blimp_controler>().SetTarget(path_nodes[(int)Mathf.Floor(Random.value*path_nodes.Length)]);
				}
			}

			if (Network.isServer) {
				foreach (Transform blimp in blimp_list) {
					Vector3 blimp_pos = blimp.position;
					// Message layout is 'name*x*y*z*targetName', addressed to this object's path
					// for NetUpdateBlimpPos.
					string data_str = blimp.gameObject.name + "*" + blimp_pos.x.ToString() + "*" + blimp_pos.y.ToString() + "*" + blimp_pos.z.ToString() + "*" + blimp.GetComponent<target_blimp_controler>().target.gameObject.name;
					network_tasja.GetComponent<other_player_controler>().SendNetworkMessageString(GetTransformPath(transform), "NetUpdateBlimpPos", data_str);
				}
			}
		}
		
		yield return new WaitForSeconds(10f);
		StartCoroutine(SlowUpdate());
	}

	/// <summary>
	/// Client side of the position sync. The blimp and its target node are looked up by name among
	/// this object's children. A client lacking the blimp builds it at the given position facing
	/// the target, but only if the target was found.
	/// </summary>
	public void NetUpdateBlimpPos(string bnp) {
		string blimp_name = bnp.Split('*')[0];
		string target_name = bnp.Split('*')[4];
		Vector3 pos = new Vector3(float.Parse(bnp.Split('*')[1]), float.Parse(bnp.Split('*')[2]), float.Parse(bnp.Split('*')[3]));
		Transform the_blimp = transform.Find(blimp_name);
		Transform the_target = transform.Find(target_name);

		if (Network.isClient && the_blimp==null &&  the_target!=null) {
			Transform new_blimp = Instantiate(blimp_prefab, pos, Quaternion.LookRotation(the_target.position-pos)) as Transform;
			new_blimp.parent = transform;
			new_blimp.gameObject.name = blimp_name;

			foreach(target_blimp_controler tbc in new_blimp.GetComponentsInChildren<target_blimp_controler>()) {
				tbc.SetTarget(the_target);
			}

			blimp_list.Add(new_blimp);
		}

		// the_blimp was looked up before any creation, so a blimp built just above is already at
		// pos and is not moved here.
		if (the_blimp) {
			the_blimp.position = pos;
		}
	}

	
	/// <summary>
	/// Offline the blimp is built at once under this object. The server builds nothing here and
	/// sends 'spawnerName*blimpN*targetName' as NetworkSpawn. A client does nothing.
	/// </summary>
	void Spawn(Transform spawner) {
		if (Network.isServer || Network.isClient) {
			if (Network.isServer) {
				network_tasja.GetComponent<other_player_controler>().SendNetworkMessageString(GetTransformPath(transform), "NetworkSpawn", spawner.gameObject.name + "*blimp" + (blimp_counter++).ToString() + "*" + path_nodes[(int)Mathf.Floor(Random.value*path_nodes.Length)].gameObject.name);
			}
		} else {
			Transform new_blimp = Instantiate(blimp_prefab, spawner.position, spawner.rotation) as Transform;
			new_blimp.parent = transform;
			new_blimp.gameObject.name = "blimp" + (blimp_counter++).ToString();
			foreach (target_blimp_controler tbc in new_blimp.GetComponentsInChildren<target_blimp_controler>()) {
				tbc.SetTarget(path_nodes[(int)Mathf.Floor(Random.value*path_nodes.Length)]);
			}
			blimp_list.Add(new_blimp);
		}
	}
	

	/// <summary>
	/// Builds the blimp named in the spawn message at the spawner found by name among this object's
	/// children. It sets target directly instead of calling SetTarget.
	/// </summary>
	void NetworkSpawn( string dd ) {
		string spawner_name = dd.Split('*')[0];
		string blimp_name = dd.Split('*')[1];
		string target_name = dd.Split('*')[2];
		Transform spawner = transform.Find(spawner_name);
		Transform target = transform.Find(target_name);
		Transform new_blimp = Instantiate(blimp_prefab, spawner.position, spawner.rotation) as Transform;
		new_blimp.parent = transform;
		new_blimp.gameObject.name = blimp_name;
		foreach (target_blimp_controler tbc in new_blimp.GetComponentsInChildren<target_blimp_controler>()) {
			tbc.target = target;
		}
		blimp_list.Add(new_blimp);
	}

	/// <summary>
	/// Joins names from the root down with '/', e.g. spawner under world gives world/spawner; this
	/// is the address passed with the network messages.
	/// </summary>
	string GetTransformPath(Transform trans) {
		List<string> elements = new List<string>();
		elements.Add(trans.gameObject.name);
		for (Transform temp = trans.parent; temp != null; temp = temp.parent) {
			elements.Add(temp.gameObject.name);
		}
		string path = string.Empty;
		for (int i=elements.Count-1;i>=0;i--) {
			if (i == 0) {
				path += elements[i];
			} else {
				path += elements[i] + "/";
			}
		}
		elements.Clear();
		return path;
	}

	/// <summary>
	/// Renderers and colliders stay on only while the level name contains level_prefix, so
	/// carried-over blimps are invisible and do not collide elsewhere.
	/// </summary>
	void HideBlimps()  {
		foreach (Transform blimp in blimp_list) {
			foreach (Renderer rnd in blimp.GetComponentsInChildren<Renderer>()) {
				rnd.enabled = Application.loadedLevelName.Contains(level_prefix);
			}

			foreach (Collider col in blimp.GetComponentsInChildren<Collider>()) {
				col.enabled = Application.loadedLevelName.Contains(level_prefix);
			}
		}
	}
	
}
