/*
 * Tracks how long the Player stands within standing_range of this object and, once that lasts long
 * enough, starts an invasion: locally offline, directly on a server, or by asking the server from
 * a client.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class tria_invasion_starter : MonoBehaviour {
	
	public float standing_range = 5;
	public Transform invasion_prefab;
	public float standing_time = 10;
	
	private Transform player;
	private float in_time=0;
	private float invade_timeout=0;
	private Transform invader;
	
	
	// Use this for initialization
	void Start () {
		player = GameObject.FindGameObjectWithTag("Player").transform;
		StartCoroutine(SlowUpdate());
	}
	
	/// <summary>
	/// Runs once a second by restarting itself; in_time counts consecutive seconds in range, so
	/// with standing_time 10 the invasion starts on the 11th.
	/// </summary>
	IEnumerator SlowUpdate()
	{
		if(Time.time>invade_timeout)
		{
			if(Vector3.Distance(player.position,transform.position)<standing_range)
			{
				in_time++;
				if(in_time>standing_time)
				{
					Invade();
					// Ten-second cooldown; in_time is not reset, so staying in range calls Invade
					// again after it, and Invade returns early while an invader exists.
					invade_timeout=Time.time+10;
				}
			}
			else
			{
				in_time=0;
			}
		}
		yield return new WaitForSeconds(1);
		StartCoroutine(SlowUpdate());
	}
	
	public void Invade()
	{	
		if(invader) return; // there is already an invasion
		if(!Application.CanStreamedLevelBeLoaded("login")) return; // we are in the safe login level
		if(Network.isClient|| Network.isServer)
		{
			if(Network.isClient)
			{
				// A client does not create the invasion itself; it sends Invade to the server,
				// naming this starter by its hierarchy path.
				player.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendNetworkMessageServer(GetTransformPath(transform),"Invade");
			}
			if(Network.isServer)
			{
				invader  = Network.Instantiate(invasion_prefab,Vector3.zero,Quaternion.identity,0) as Transform;
			}
		}
		else
		{
			invader  = Instantiate(invasion_prefab,Vector3.zero,Quaternion.identity) as Transform;
		}
	}
	
	
	
	/// <summary>
	/// Builds the root-first, slash-separated path, e.g. World/Starter for an object Starter under
	/// World.
	/// </summary>
	private string GetTransformPath(Transform trans)
	{   
		List<string> path_array = new List<string>();
		path_array.Add(trans.gameObject.name);

		for (Transform parent = trans.parent; parent != null; parent = parent.parent)
		{ 
			path_array.Add(parent.gameObject.name); 
		}
		string path_string=string.Empty;
		for(int i=path_array.Count-1; i>=0; i--)
		{	
			if(i==0)
			{
				path_string+=path_array[i];
				}
				else
				{
					path_string+=path_array[i]+"/";
				}
		}
		path_array.Clear();
		return path_string;
	}
		
		

	
	
	void OnDrawGizmos() {
	    Gizmos.color = Color.cyan;
	    Gizmos.DrawWireSphere(transform.position,standing_range);
	}
}
