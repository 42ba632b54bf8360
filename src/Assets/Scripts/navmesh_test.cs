/*
 * Points the agent at the player's position on start and again every 10 seconds by restarting the
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class navmesh_test : MonoBehaviour {

	public Transform player;
	public NavMeshAgent na;

	// Use this for initialization
	void Start () {
		StartCoroutine(SlowUpdate());
	}
	
	IEnumerator SlowUpdate() {
		na.SetDestination(player.position);
		yield return new WaitForSeconds(10);
		StartCoroutine(SlowUpdate());
	}
	
}
