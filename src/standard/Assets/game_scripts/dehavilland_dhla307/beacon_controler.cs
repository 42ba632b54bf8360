/*
 * Fire alternates between throwing and retrieving a beacon, but only between EnableUse and
 * DisableUse. Each action waits one second. A throw spawns the beacon prefab at this transform and
 * hides rnds. A retrieval sends Retreive with this transform, and the Retreived callback destroys
 * the beacon, shows rnds again and clears is_out.
 */
using UnityEngine;
using System.Collections;

public class beacon_controler : MonoBehaviour {
	public Transform beacon;
	public Renderer[] rnds;

	private Transform cur_beacon;
	private bool is_out;
	private bool can_use;
	/// <summary>
	/// throwing and retreiving keep Fire from starting a second coroutine during the one-second
	/// wait.
	/// </summary>
	private bool throwing;
	private bool retreiving;

	public void Fire() {
		if (can_use) {
			if (is_out) {
				if (!retreiving) {
					StartCoroutine(TakeBeacon());
				}
			} else {
				if (!throwing) {
					StartCoroutine(ThrowBeacon());
				}
			}
		}
	}

	public void Retreived() {
		retreiving = false;
		Destroy(cur_beacon.gameObject);
		foreach(Renderer rnd in rnds) {
			rnd.enabled = true;
		}
		is_out = false;
	}

	IEnumerator TakeBeacon() {
		retreiving = true;
		yield return new WaitForSeconds(1f);
		cur_beacon.SendMessage("Retreive", transform);
	}

	IEnumerator ThrowBeacon() {
		throwing = true;
		yield return new WaitForSeconds(1f);
		cur_beacon = Instantiate(beacon, transform.position, transform.rotation) as Transform;
		foreach (Renderer rnd in rnds) {
			rnd.enabled = false;
		}
		is_out = true;
		throwing = false;
	}

	public void EnableUse() {
		can_use = true;
	}

	public void DisableUse() {
		can_use = false;
	}
}
