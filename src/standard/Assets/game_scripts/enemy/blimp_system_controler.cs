/*
 * Runs a nine-wave blimp skirmish. StartBlimpSkirmish starts Wave1. Each wave plays the wave
 * sound, spawns blimps from its spawner containers with a one-second pause after each spawn, and,
 * while playing is true, waits and starts the next wave. Wave9 ends by calling StopBlimpSkirmish,
 * which clears playing, stops the coroutines and destroys everything under blimp_container.
 * Offline the controller spawns blimps itself; a client forwards start and stop to the server, and
 * the server sends NetworkSpawn strings from which blimps are instantiated. The
 * target_blimp_controler components of every spawned blimp are aimed at the shared target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class blimp_system_controler : MonoBehaviour {
	public Transform target;
	public Transform blimp_v0;
	public Transform blimp_v1;
	public Transform blimp_v1pack;
	public Transform blimp_v2;

	public Transform blimp_spawner_container_v0;
	public Transform blimp_spawner_container_v1;
	public Transform blimp_spawner_container_v1pack;
	public Transform blimp_spawner_container_v2;

	public Transform blimp_container;

	public AudioSource wave_audio;
	public AudioClip wave_sound;

	public bool playing = true;

	/// <summary>
	/// Numbers blimps as blimp0, blimp1, and so on; Spawn increases it on every call in every mode,
	/// even when nothing is sent or built.
	/// </summary>
	int blimp_index;
	/// <summary>
	/// Set only in OnConnectedToServer and OnServerInitialized, so it stays null offline. The waves
	/// test it before messaging, and the networked branches of start, stop and spawn rely on it.
	/// </summary>
	Transform player;

	void OnConnectedToServer() {
		player = GameObject.FindGameObjectWithTag("Player").transform;
	}

	void OnServerInitialized() {
		player = GameObject.FindGameObjectWithTag("Player").transform;
	}

	/// <summary>
	/// A client only forwards the request with SendNetworkMessageServer; the server or an offline
	/// game starts Wave1 itself.
	/// </summary>
	public void StartBlimpSkirmish() {
		if (Network.isServer || Network.isClient) {
			if (Network.isServer) {
				StartCoroutine(Wave1());
				playing = true;
			} else {
				player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessageServer (GetTransformPath(transform), "StartBlimpSkirmish");
			}
		} else {
			StartCoroutine(Wave1());
			playing = true;
		}
	}

	/// <summary>
	/// StopAllCoroutines also cancels a wave's pending wait, so no further wave starts. As with
	/// starting, a client only asks the server.
	/// </summary>
	public void StopBlimpSkirmish() {
		if (Network.isServer || Network.isClient) {
			if (Network.isServer) {
				playing = false;
				StopAllCoroutines();
				foreach(Transform child in blimp_container) {
					Destroy(child.gameObject);
				}
			} else {
				player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessageServer (GetTransformPath(transform), "StopBlimpSkirmish");
			}
		} else {
			playing = false;
			StopAllCoroutines();
			foreach(Transform child in blimp_container) {
				Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Handler for the WaveSound message the waves send; it skips the clip when the source is
	/// already playing so sounds do not stack.
	/// </summary>
	public void WaveSound() {
		if (wave_audio.isPlaying) {
			return;
		}
		wave_audio.PlayOneShot(wave_sound);
	}

	/// <summary>
	/// Each v0 spawner fires when Mathf.Floor(Random.value*10) exceeds 6, i.e. for values from 0.7
	/// up, about three in ten. Spawners that do not fire add no pause. The wave then waits 300 s
	/// and starts Wave2 if playing is still true.
	/// </summary>
	IEnumerator Wave1() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v0) {
			if (Mathf.Floor(Random.value*10)>6) {
				SpawnV0(spawner);
				yield return new WaitForSeconds(1f);
			}
		}
		if (playing) {
			yield return new WaitForSeconds(300f);
			StartCoroutine(Wave2());
		}
	}

	IEnumerator Wave2() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v0) {
			// Exceeding 3 means values from 0.4 up, about six v0 spawners in ten.
			if (Mathf.Floor(Random.value*10)>3) {
				SpawnV0(spawner);
				yield return new WaitForSeconds(1f);
			}
		}
		if (playing) {
			yield return new WaitForSeconds(300f);
			StartCoroutine(Wave3());
		}
	}

	IEnumerator Wave3() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v1) {
			// About four in ten v1 spawners fire, then about six in ten v0 spawners.
			if (Mathf.Floor(Random.value*10)>5) {
				SpawnV1(spawner);
				yield return new WaitForSeconds(1f);
			}
		}
		foreach (Transform spawner in blimp_spawner_container_v0) {
			if (Mathf.Floor(Random.value*10)>3) {
				SpawnV0(spawner);
				yield return new WaitForSeconds(1f);
			}
		}

		if (playing) {
			yield return new WaitForSeconds(300f);
			StartCoroutine(Wave4());
		}
	}

	IEnumerator Wave4() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v1) {
			// About seven in ten v1 spawners fire, then about two in ten v0 spawners.
			if (Mathf.Floor(Random.value*10)>2) {
				SpawnV1(spawner);
				yield return new WaitForSeconds(1f);
			}
		}
		foreach (Transform spawner in blimp_spawner_container_v0) {
			if (Mathf.Floor(Random.value*10)>7) {
				SpawnV0(spawner);
				yield return new WaitForSeconds(1f);
			}
		}
		if (playing) {
			yield return new WaitForSeconds(300f);
			StartCoroutine(Wave5());
		}
	}

	/// <summary>
	/// Every v2 spawner fires, and the pause before Wave6 is 180 s instead of 300 s.
	/// </summary>
	IEnumerator Wave5() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v2) {
			SpawnV2(spawner);
			yield return new WaitForSeconds(1f);
		}
		if (playing) {
			yield return new WaitForSeconds(180f);
			StartCoroutine(Wave6());
		}
	}

	/// <summary>
	/// Every v2 spawner fires, then about four in ten v0 spawners.
	/// </summary>
	IEnumerator Wave6() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v2) {
			SpawnV2(spawner);
			yield return new WaitForSeconds(1f);
		}
		foreach (Transform spawner in blimp_spawner_container_v0) {
			if (Mathf.Floor(Random.value*10)>5) {
				SpawnV0(spawner);
				yield return new WaitForSeconds(1f);
			}
		}
		if (playing) {
			yield return new WaitForSeconds(300f);
			StartCoroutine(Wave7());
		}
	}

	/// <summary>
	/// Every v2 and every v0 spawner fires.
	/// </summary>
	IEnumerator Wave7() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v2) {
			SpawnV2(spawner);
			yield return new WaitForSeconds(1f);
		}
		foreach (Transform spawner in blimp_spawner_container_v0) {
			SpawnV0(spawner);
			yield return new WaitForSeconds(1f);
		}
		if (playing) {
			yield return new WaitForSeconds(300f);
			StartCoroutine(Wave8());
		}
	}

	/// <summary>
	/// Every v2 and every v1 spawner fires.
	/// </summary>
	IEnumerator Wave8() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v2) {
			SpawnV2(spawner);
			yield return new WaitForSeconds(1f);
		}
		foreach (Transform spawner in blimp_spawner_container_v1) {
			SpawnV1(spawner);
			yield return new WaitForSeconds(1f);
		}
		if (playing) {
			yield return new WaitForSeconds(300f);
			StartCoroutine(Wave9());
		}
	}

	/// <summary>
	/// Final wave: every v2, v0 and v1pack spawner fires. After the end of the frame,
	/// StopBlimpSkirmish ends the skirmish, which also destroys what is under blimp_container on
	/// the server or offline.
	/// </summary>
	IEnumerator Wave9() {
		wave_audio.PlayOneShot(wave_sound);
		if (player && player.GetComponent<player_controler>().network_tasja) {
			player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessage (GetTransformPath(transform), "WaveSound");
		}
		foreach (Transform spawner in blimp_spawner_container_v2) {
			SpawnV2(spawner);
			yield return new WaitForSeconds(1f);
		}
		foreach (Transform spawner in blimp_spawner_container_v0) {
			SpawnV0(spawner);
			yield return new WaitForSeconds(1f);
		}
		foreach (Transform spawner in blimp_spawner_container_v1pack) {
			SpawnV1Pack(spawner);
			yield return new WaitForSeconds(1f);
		}
		yield return new WaitForEndOfFrame();
		StopBlimpSkirmish();
	}

	/// <summary>
	/// Each of these four wrappers picks one prefab and hands it to Spawn.
	/// </summary>
	public void SpawnV0(Transform spawner) {
		Spawn(blimp_v0, spawner);
	}

	public void SpawnV1(Transform spawner) {
		Spawn(blimp_v1, spawner);
	}

	public void SpawnV1Pack(Transform spawner) {
		Spawn(blimp_v1pack, spawner);
	}

	public void SpawnV2(Transform spawner) {
		Spawn(blimp_v2, spawner);
	}

	/// <summary>
	/// Offline, the prefab is instantiated at the spawner under blimp_container, and its
	/// target_blimp_controler components get target. The server builds nothing here and only sends
	/// the NetworkSpawn string to this object's path. A client does nothing.
	/// </summary>
	void Spawn(Transform blimp, Transform spawner) {
		if (Network.isServer || Network.isClient) {
			if (Network.isServer) {
				// Sends 'spawnerPath*prefabName*blimpN'; with blimp_index 3 the last field is
				// blimp3, and the next call uses blimp4.
				player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessageString(GetTransformPath(transform), "NetworkSpawn", GetTransformPath(spawner) + "*" + blimp.gameObject.name + "*blimp" + blimp_index.ToString());
			}
		} else {
			Transform new_blimp = Instantiate(blimp, spawner.position, spawner.rotation) as Transform;
			new_blimp.parent = blimp_container;
			new_blimp.gameObject.name = "blimp" + blimp_index.ToString();
			foreach (target_blimp_controler tbc in new_blimp.GetComponentsInChildren<target_blimp_controler>()) {
				tbc.target = target;
			}
		}
		blimp_index++;
	}

	/// <summary>
	/// Receiving side of the spawn message. The prefab name, day or _night variant, picks one of
	/// the four local prefabs, and any other name keeps blimp_v0.
	/// </summary>
	[RPC]
	void NetworkSpawn( string dd ) {
		string spawner_path = dd.Split('*')[0];
		string blimp_name = dd.Split('*')[1];
		string blimp_unique_name = dd.Split('*')[2];
		Transform blimp = blimp_v0;

		Debug.Log(blimp_name);
		switch (blimp_name) {
			case "target_blimp_v0":
			case "target_blimp_v0_night":
			{
				blimp = blimp_v0;
				break;
			}
			case "target_blimp_v1":
			case "target_blimp_v1_night":
			{
				blimp = blimp_v1;
				break;
			}
			case "target_blimp_v1pack":
			case "target_blimp_v1pack_night":
			{
				blimp = blimp_v1pack;
				break;
			}
			case "target_blimp_v2":
			case "target_blimp_v2_night":
			{
				blimp = blimp_v2;
				break;
			}
		}

		Debug.Log(spawner_path);
		// GameObject.Find receives the sender's full hierarchy path, so the spawner is located by
		// that same path on this peer.
		Transform spawner = GameObject.Find(spawner_path).transform;
		Transform new_blimp = Instantiate(blimp, spawner.position, spawner.rotation) as Transform;
		new_blimp.parent = blimp_container;
		new_blimp.gameObject.name = blimp_unique_name;
		foreach (target_blimp_controler tbc in new_blimp.GetComponentsInChildren<target_blimp_controler>()) {
			tbc.target = target;
		}
	}

	/// <summary>
	/// Builds the '/'-joined path from the root down to trans; this path addresses this object in
	/// the network messages.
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
}
