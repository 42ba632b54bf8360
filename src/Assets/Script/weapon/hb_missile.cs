/*
 * Flies a heat-seeking missile under constant thrust. Steering and target search run only on the
 * instance handed a target_controler through SetTargetControler. While free, the owner drifts
 * randomly and locks onto the first heat target within 1500 units and a 15 degree cone, then
 * steers toward a point ahead of it. Each physics step sweeps a ray from the last position to the
 * current one, and either that hit or getting close to the target triggers Explode. Explode deals
 * damage along a sphere of rays and removes the missile, locally or on all peers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_missile : MonoBehaviour
{
	public LayerMask explosion_hit;
	
	public float start_speed = 250;
	
	public Transform explosion;
	public float explosion_damage;
	public float explosion_range;
	public float max_force = 2000;
	
	public Transform thruster_effect;
	
	private bool can_target = false;
	private Vector3 velocity = Vector3.zero;
	private bool dead = false;
	private Vector3 pre_pos = Vector3.zero;
	private float locked_time = 0;
	
	private Transform target;
	
	private target_controler tc;
	
	private bool my_missile = false;
	
	/// <summary>
	/// Targeting starts only two frames after spawn, and pre_pos is reset then so the first sweep
	/// starts from a settled position. After 20 seconds the missile removes itself.
	/// </summary>
	IEnumerator Start()
	{
		rigidbody.velocity = transform.forward*start_speed;
		// With collisions off, hits are found only by the ray sweep in FixedUpdate.
		rigidbody.detectCollisions = false;
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		can_target = true;
		pre_pos = transform.position;
		yield return new WaitForSeconds(20);
		if(Network.isClient || Network.isServer)
		{
			if(Network.isServer)
			{
				// On the server, buffered RPCs for this view are cleared so late joiners do not
				// replay them.
				Network.RemoveRPCs(networkView.viewID);
				Destroy(gameObject);
			}
			else
				Destroy(gameObject);
		}
		else
			Destroy(gameObject);
	}
	
	void FixedUpdate()
	{
		Vector3 fwd = transform.forward;
		rigidbody.AddForce(fwd * max_force);
		
		if(target == null)
		{
			if(my_missile)
			{
				// Random drift of 0.2 radians per second while searching.
				fwd = Vector3.RotateTowards(fwd, Random.insideUnitSphere, .2f*Time.deltaTime, 0);
				transform.rotation = Quaternion.LookRotation(fwd);
				if(can_target)
				{
					foreach(Transform t in tc.heat_targets)
					{
						if(Vector3.Distance(t.position, transform.position) < 1500 && Vector3.Angle(transform.forward, t.position - transform.position) < 15)
						{
							target = t;
							if(Network.isClient || Network.isServer)
							{
								if(networkView.isMine)
								{
									networkView.RPC("NetTarget", RPCMode.Others, GetTransformPath(t));
								}
							}
							break;
						}
					}
				}
			}
		}
		else
		{
			if(my_missile)
			{
				// Leads the target by 5% of the distance along its forward axis. At 400 units this
				// aims 20 units ahead, with a turn rate of 2.5 radians per second.
				Vector3 offset = target.forward * (Vector3.Distance(target.position, transform.position)*.05f);
				fwd = Vector3.RotateTowards(fwd, target.position + offset - transform.position, 2.5f*Time.deltaTime, 0);
				transform.rotation = Quaternion.LookRotation(fwd);
				// Proximity detonation at 80% of explosion_range.
				if(Vector3.Distance(target.position, transform.position) < explosion_range*.8f)
				{
					if(Network.isClient || Network.isServer)
					{
						if(networkView.isMine)
						{
							networkView.RPC("Explode", RPCMode.All, transform.position);
						}
					}
					else
						Explode(transform.position);
				}
			}
			
			// Sends a lock warning at most once every 2 seconds while within 1000 units.
			if(Time.time > locked_time + 2 && Vector3.Distance(target.position, transform.position) < 1000)
			{
				SendLocked();
				locked_time = Time.time;
			}
			
			// The lock drops on every peer once the target leaves 1500 units or the 15 degree
			// cone.
			if(Vector3.Distance(target.position, transform.position) > 1500 || Vector3.Angle(transform.forward, target.position - transform.position) > 15)
			{
				target = null;
			}
		}
		
		RaycastHit hit;
		if(can_target)
		{
			// The sweep covers the whole distance moved this step, so a fast missile cannot pass
			// through thin geometry between steps.
			if(Physics.Raycast(pre_pos, transform.position - pre_pos, out hit, Vector3.Distance(transform.position, pre_pos)))
			{
				if(hit.collider != collider)
				{
					if(Network.isClient || Network.isServer)
					{
						if(networkView.isMine)
						{
							networkView.RPC("Explode", RPCMode.All, transform.position);
						}
					}
					else
						Explode(transform.position);
				}
			}
		}
		pre_pos = transform.position;
	}
	
	/// <summary>
	/// Walks up the parents and then joins the names from the root down. For example, engine under
	/// ship under fleet gives "fleet/ship/engine", which other peers pass to GameObject.Find.
	/// </summary>
	string GetTransformPath(Transform trans)
	{
		List<string> path = new List<string>();
		path.Add(trans.gameObject.name);
		for(Transform t = trans.parent; t != null; t=t.parent)
		{
			path.Add(t.gameObject.name);
		}
		
		string ret = string.Empty;
		
		for(int i = path.Count-1; i>=0; i--)
		{
			if(i == 0)
				ret += path[i];
			else
				ret += path[i] + "/";
		}
		
		path.Clear();
		
		return ret;
	}
	
	[RPC]
	void NetTarget(string path)
	{
		target = GameObject.Find(path).transform;
	}
	
	/// <summary>
	/// If the target's parent is a workshop_component, every body of that craft is warned;
	/// otherwise only the target's own hierarchy is.
	/// </summary>
	void SendLocked()
	{
		if(target)
		{
			if(target.parent && target.parent.GetComponent<workshop_component>())
			{
				foreach(Bodie b in target.parent.GetComponent<workshop_component>().bodies)
				{
					if(b.bodie)
						b.bodie.BroadcastMessage("MissileLocked");
				}
			}
			else
				target.BroadcastMessage("MissileLocked", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	[RPC]
	void Explode(Vector3 hit_point)
	{
		// Guards against a second detonation, such as a sweep hit and proximity in the same step,
		// or a repeated RPC.
		if(dead)
			return;
		dead = true;
		
		for(int i = 0; i < 12; i++)
		{
			for(int l = 0; l < 12; l++)
			{
				// 12 headings 30 degrees apart, times 12 vertical slopes from -1 up to 5/6, give
				// 144 rays. For example, i = 3 and l = 6 point level along +Z.
				Ray ray = new Ray(hit_point, new Vector3(Mathf.Cos(30*i*Mathf.Deg2Rad), (l-6)/6f, Mathf.Sin(30*i*Mathf.Deg2Rad)));
				
				RaycastHit[] hits = Physics.RaycastAll(ray, explosion_range, explosion_hit);
				List<mortal> mrs = new List<mortal>();
				List<Vector3> pnt = new List<Vector3>();
				foreach(RaycastHit hit in hits)
				{
					mortal mrt = hit.collider.GetComponent<mortal>();
					if(mrt !=null)
					{
						mrs.Add(mrt);
						pnt.Add(hit.point);
					}
				}
				
				// A mortal crossed by several rays takes damage once for each ray. The missile's
				// own mortal is skipped.
				for(int y = 0; y < mrs.Count; y++)
				{
					if(mrs[y] != transform.GetComponent<mortal>())
					{
						mrs[y].DoKineticDamage(explosion_damage, pnt[y], my_missile);
					}
				}
				
				if(my_missile && mrs.Count > 0)
				{
					Camera.main.SendMessage("Hit");
				}
			}
		}
		
		Instantiate(explosion, hit_point, Quaternion.identity);
		if(Network.isClient || Network.isServer)
		{
			if(Network.isServer)
			{
				Network.RemoveRPCs(networkView.viewID);
				// Only the server calls Network.Destroy; clients and offline play destroy the
				// object locally.
				Network.Destroy(gameObject);
			}
			else
				Destroy(gameObject);
		}
		else
			Destroy(gameObject);
	}
	
	/// <summary>
	/// Sets the active state on the object and then on each descendant, depth first.
	/// </summary>
	void SetActiveRecursively(GameObject obj, bool bl)
	{
		obj.SetActive(bl);
		foreach(Transform t in obj.transform)
		{
			SetActiveRecursively(t.gameObject, bl);
		}
	}
	
	public void SetTargetControler(target_controler t)
	{
		tc = t;
		// Marks this instance as the local owner, the only one that steers, searches targets and
		// sends target or explode RPCs.
		my_missile = true;
	}
}
