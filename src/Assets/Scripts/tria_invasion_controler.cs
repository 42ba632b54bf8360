/*
 * Runs a wave-based invasion around final_target. The UpdateAI coroutine steps through waves 0 to
 * 18, spawning sheep, big sheep, rings of fast sheep and motherships. After each wave it waits
 * until every unit list is empty, pauses 30 seconds and advances wave. Offline, the spawn methods
 * instantiate units directly; on a server they send the matching Net RPC to all peers, so every
 * machine, the server included, builds the same units under this controller, while clients run no
 * wave logic. The five lists track live units per kind: CleanSheeps drops destroyed entries,
 * WipeSheeps kills the rest, and OnPlayerConnected replays the current units to a joining player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class tria_invasion_controler : MonoBehaviour
{	
	/// <summary>
	/// Candidate destinations for sheep and fast sheep; each spawn picks the nearest non-null
	/// entry, and null entries are skipped wherever the array is read.
	/// </summary>
	public Transform[] outer_targets;
	/// <summary>
	/// Centre of every spawn ring and the fallback target; all spawn offsets are measured from its
	/// position.
	/// </summary>
	public Transform final_target;
	public Transform mothership_prefab;
	public Transform sheep_prefab;
	public Transform bigsheep_prefab;
	public Transform fastsheep_prefab;
	public Transform fighter_prefab;
	public AudioClip wave_sound;
	public AudioClip wave_end_sound;
	/// <summary>
	/// Base radius of the spawn rings around final_target; sheep vary it by up to 300 either way,
	/// and motherships use 1.2 times it.
	/// </summary>
	public float spawn_distance=4000;
	/// <summary>
	/// Index of the wave UpdateAI plays next; case 18 ends the invasion through Victory.
	/// </summary>
	public int wave=0;
	
	/// <summary>
	/// False while the current wave is being spawned, true once its spawning has finished and
	/// UpdateAI is waiting for the field to clear.
	/// </summary>
	private bool wave_spawned=false;
	private float teleport_angle = 30;
	
	/// <summary>
	/// One list per unit kind, filled in spawn order by the spawn methods and RPC handlers;
	/// destroyed units leave null entries until CleanSheeps removes them.
	/// </summary>
	private List<Transform> sheeps=new List<Transform>();
	private List<Transform> bigsheeps=new List<Transform>();
	private List<Transform> fastsheeps=new List<Transform>();
	private List<Transform> fighters=new List<Transform>();
	private List<Transform> mothers=new List<Transform>();
	
	// Use this for initialization
	void Start ()
	{
		// Only the offline game or the server runs the wave loop; a client just receives spawn
		// RPCs.
		if(Network.isServer || Network.isClient)
		{
			if(Network.isServer)
			{
				StartCoroutine(UpdateAI());
			}
		}
		else
		{
			StartCoroutine(UpdateAI());
		}
		audio.PlayOneShot(wave_sound);
	}
	/// <summary>
	/// Joining a server discards the invasion this machine was running on its own: its units are
	/// sent OnKineticDie before the controller itself is destroyed.
	/// </summary>
	void OnConnectedToServer()
	{
		WipeSheeps();
		Destroy(gameObject);
	}
	void OnServerInitialized()
	{	
		WipeSheeps();
		Destroy(gameObject);
	}
	/// <summary>
	/// A client loses its copy of the invasion on disconnect; the server keeps running and only
	/// clears the RPCs held for this controller's view.
	/// </summary>
	void OnDisconnectedFromServer(NetworkDisconnection info)
	{
		if(Network.isClient)
		{
			WipeSheeps();
			Destroy(gameObject);
		}
		if(Network.isServer)
		{
			Network.RemoveRPCs(networkView.viewID);
		}
	}
	/// <summary>
	/// Brings a newly joined player up to date by sending that player alone one spawn RPC per live
	/// unit, with its current position and name; CleanSheeps runs first so destroyed units are not
	/// replayed.
	/// </summary>
	void OnPlayerConnected(NetworkPlayer npl)
	{
		CleanSheeps();
		foreach(Transform sheep in sheeps)
		{
			Vector3 spawn_position=sheep.position;
			string sheep_name=sheep.gameObject.name;
			string target_path=sheep.GetComponent<tria_sheep_ai>().target.gameObject.name;
			networkView.RPC("SpawnSheepNet", npl,spawn_position,sheep_name,target_path);
		}
		foreach(Transform sheep in bigsheeps)
		{
			Vector3 spawn_position=sheep.position;
			string sheep_name=sheep.gameObject.name;
			// Big sheep carry a target point rather than a target name, so the stored point is
			// sent.
			Vector3 target_position=sheep.GetComponent<tria_bigsheep_ai>().target_position;
			networkView.RPC("SpawnBigSheepNet", npl,spawn_position,sheep_name,target_position);
		}
		foreach(Transform sheep in fastsheeps)
		{
			Vector3 spawn_position=sheep.position;
			string sheep_name=sheep.gameObject.name;
			string target_path=sheep.GetComponent<tria_fastsheep_ai>().target.gameObject.name;
			networkView.RPC("SpawnFastSheepNet", npl,spawn_position,sheep_name,target_path);
		}
		foreach(Transform sheep in fighters)
		{
			Vector3 spawn_position=sheep.position;
			string sheep_name=sheep.gameObject.name;
			// Fighters are replayed with their existing view ID so the new player's copy shares
			// it.
			networkView.RPC("SpawnFighterNet", npl,spawn_position,sheep_name,sheep.networkView.viewID);
		}
		foreach(Transform sheep in mothers)
		{
			Vector3 spawn_position=sheep.position;
			string sheep_name=sheep.gameObject.name;
			string target_path=sheep.GetComponent<tria_mothership_ai>().target.gameObject.name;
			networkView.RPC("SpawnMotherNet", npl,spawn_position,sheep_name,target_path);
		}
		
	}
	/// <summary>
	/// Sent by the server to the other peers at the start of each new wave, since they do not run
	/// UpdateAI themselves.
	/// </summary>
	[RPC]
	private void WaveSoundNet()
	{
		audio.PlayOneShot(wave_sound);
	}
	
	/// <summary>
	/// One pass of the wave loop: it either spawns the whole current wave or checks whether the
	/// previous wave has been cleared. Every pass ends with a one-second wait and then starts a
	/// fresh UpdateAI, so the loop continues by chaining coroutines rather than looping in place.
	/// </summary>
	private IEnumerator UpdateAI()
	{
		int i=0;
		CleanSheeps();
		if(wave_spawned)
		{
			// A wave is over when all five lists are empty after cleaning; until then each pass
			// just waits a second and checks again.
			if(sheeps.Count==0 && bigsheeps.Count==0 && fighters.Count==0 && fastsheeps.Count==0 &&mothers.Count==0)
			{
				audio.PlayOneShot(wave_end_sound);
				// Thirty-second break between waves, before the next wave's sound and spawning.
				yield return new WaitForSeconds(30);
				audio.PlayOneShot(wave_sound);
				if(Network.isServer)
				{
					networkView.RPC("WaveSoundNet",RPCMode.Others);
				}
				// Advancing wave and clearing wave_spawned makes the next pass spawn the following
				// wave.
				wave++;
				wave_spawned=false;
			}
		}
		else
		{
			// Each case spawns a fixed mix with waits between units, so a wave takes as long to
			// spawn as its waits add up to; for example, wave 3 spawns 18 sheep and then 3 big
			// sheep at one-second steps, about 21 seconds.
			switch(wave)
			{
			case 0:
				for(i=0; i<5; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 1:
				for(i=0; i<12; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 2:
				for(i=0; i<20; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 3:
				for(i=0; i<18; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<3; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 4:
				for(i=0; i<25; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<3; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 5:
				for(i=0; i<25; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<5; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(5);
				}
				wave_spawned=true;
				break;
				
			// From wave 6 on, some waves open with a ring of eight fast sheep.
			case 6:
				SpawnFastSheeps();
				yield return new WaitForSeconds(1);
				for(i=0; i<20; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 7:
				
				SpawnFastSheeps();
				yield return new WaitForSeconds(1);
				for(i=0; i<20; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<3; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(5);
				}
				wave_spawned=true;
				break;
			case 8:
				SpawnFastSheeps();
				yield return new WaitForSeconds(1);
				for(i=0; i<20; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<5; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(5);
				}
				wave_spawned=true;
				break;
				
				
			// From wave 9 on, each wave opens with one or more motherships.
			case 9:
				SpawnMother();
				yield return new WaitForSeconds(1);
				
				for(i=0; i<20; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 10:
				SpawnMother();
				yield return new WaitForSeconds(1);
				
				for(i=0; i<25; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 11:
				SpawnMother();
				yield return new WaitForSeconds(1);
				
				for(i=0; i<32; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 12:
				SpawnMother();
				yield return new WaitForSeconds(1);
				for(i=0; i<20; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<5; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 13:
				SpawnMother();
				yield return new WaitForSeconds(1);
				for(i=0; i<25; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<5; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
				
			case 14:
				SpawnMother();
				yield return new WaitForSeconds(1);
				for(i=0; i<32; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<5; i++)
				{
					SpawnBigSheep();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
				
			// The 30-second wait after each mothership delays the following fast-sheep ring, so
			// wave 15 takes about 2 × (30 + 1) = 62 seconds to spawn.
			case 15:
				for(i=0; i<2; i++)
				{
					SpawnMother();
					yield return new WaitForSeconds(30);
					SpawnFastSheeps();
					yield return new WaitForSeconds(1);
				}
				wave_spawned=true;
				break;
			case 16:
				for(i=0; i<18; i++)
				{
					SpawnSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<2; i++)
				{
					SpawnMother();
					yield return new WaitForSeconds(30);
					SpawnFastSheeps();
					yield return new WaitForSeconds(1);
				}
				yield return new WaitForSeconds(1);
				wave_spawned=true;
				break;
			// Wave 17 combines every kind: a fast ring, five big sheep, three motherships each
			// followed 30 seconds later by 15 sheep, and a closing fast ring.
			case 17:
				SpawnFastSheeps();
				yield return new WaitForSeconds(1);
				for(i=0; i<5; i++)
				{	
					SpawnBigSheep();
					yield return new WaitForSeconds(1);
				}
				for(i=0; i<3; i++)
				{
					SpawnMother();
					yield return new WaitForSeconds(30);
					for(int j=0; j<15; j++)
					{
						SpawnSheep();
						yield return new WaitForSeconds(1);
					}
				}
				SpawnFastSheeps();
				yield return new WaitForSeconds(1);
				wave_spawned=true;
				break;
			case 18:
				// end
				Victory();
				break;
			}
		}
		yield return new WaitForSeconds(1);
		
		// A client reaching this point wipes its units and destroys the controller instead of
		// chaining another pass; the server and the offline game schedule the next pass.
		if(Network.isClient || Network.isServer)
		{
			if(Network.isClient)
			{
				WipeSheeps();
				Destroy(this.gameObject);
			}
			if(Network.isServer)
			{
				StartCoroutine(UpdateAI());
			}
		}
		else
		{
			StartCoroutine(UpdateAI());
		}
	}
	
	/// <summary>
	/// Ends the invasion as a loss: all units and the tagged Player receive OnKineticDie, and after
	/// three seconds the server or the offline game removes the controller, while a client waits
	/// for the server's network destroy.
	/// </summary>
	public IEnumerator GameDone ()
	{
		WipeSheeps();
		GameObject.FindGameObjectWithTag("Player").SendMessage("OnKineticDie",Vector3.zero);
		yield return new WaitForSeconds(3);
		if(Network.isClient || Network.isServer)
		{
			if(Network.isServer)
			{
				// The server clears this view's held RPCs before the network destroy, so joining
				// players are not sent them afterwards.
				Network.RemoveRPCs(networkView.viewID);
				Network.Destroy(gameObject);
			}
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Ends the invasion as a win: it kills the remaining units without touching the player and
	/// removes the controller at once, by network destroy on the server.
	/// </summary>
	public void Victory()
	{
		WipeSheeps();
		if(Network.isClient || Network.isServer)
		{
			if(Network.isServer)
			{
				Network.RemoveRPCs(networkView.viewID);
				Network.Destroy(gameObject);
			}
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	
	
	
	// sheep functions
	private void CleanSheeps()
	{
		// Removes entries whose units were destroyed: Unity's == null is true for destroyed
		// objects, and i-- re-checks the index that the next element shifts into after RemoveAt.
		int i=0;
		for(i=0; i<sheeps.Count; i++)
		{	
			if(sheeps[i]==null)
			{
				sheeps.RemoveAt(i);
				i--;
			}
		}
		for(i=0; i<bigsheeps.Count; i++)
		{	
			if(bigsheeps[i]==null)
			{
				bigsheeps.RemoveAt(i);
				i--;
			}
		}
		for(i=0; i<fastsheeps.Count; i++)
		{	
			if(fastsheeps[i]==null)
			{
				fastsheeps.RemoveAt(i);
				i--;
			}
		}
		for(i=0; i<fighters.Count; i++)
		{	
			if(fighters[i]==null)
			{
				fighters.RemoveAt(i);
				i--;
			}
		}
		for(i=0; i<mothers.Count; i++)
		{	
			if(mothers[i]==null)
			{
				mothers.RemoveAt(i);
				i--;
			}
		}
	}
	private void WipeSheeps()
	{
		// Sends OnKineticDie to every live unit; destroyed entries test false and are skipped. The
		// lists themselves are left unchanged here.
		int i=0;
		for(i=0; i<sheeps.Count; i++)
		{	
			if(sheeps[i])
			{
				sheeps[i].SendMessage("OnKineticDie",Vector3.zero);
			}
		}
		for(i=0; i<bigsheeps.Count; i++)
		{	
			if(bigsheeps[i])
			{
				bigsheeps[i].SendMessage("OnKineticDie",Vector3.zero);
			}
		}
		for(i=0; i<fastsheeps.Count; i++)
		{	
			if(fastsheeps[i])
			{
				fastsheeps[i].SendMessage("OnKineticDie",Vector3.zero);
			}
		}
		for(i=0; i<fighters.Count; i++)
		{	
			if(fighters[i])
			{
				fighters[i].SendMessage("OnKineticDie",Vector3.zero);
			}
		}
		for(i=0; i<mothers.Count; i++)
		{	
			if(mothers[i])
			{
				mothers[i].SendMessage("OnKineticDie",Vector3.zero);
			}
		}
	}
	
	/// <summary>
	/// Picks a random point on a ring around final_target and the nearest outer target, then
	/// creates the sheep locally when offline or broadcasts SpawnSheepNet from the server; on a
	/// client nothing is spawned.
	/// </summary>
	private void SpawnSheep()
	{		
		Vector3 spawn_position = final_target.position;
		// Whole-degree angle; with the default spawn_distance of 4000, the radius falls between
		// 3700 and 4300 and the height between 100 and 400 above final_target.
		float spawn_angle = (int)(Random.value*360);
		float spawn_dist = spawn_distance+(-300+Random.value*600);
		spawn_position=spawn_position+new Vector3(Mathf.Cos(spawn_angle*Mathf.Deg2Rad)*spawn_dist,200+(-100+Random.value*300),Mathf.Sin(spawn_angle*Mathf.Deg2Rad)*spawn_dist);
		
		// The nearest non-null outer target wins; if none exists, the sheep heads for
		// final_target.
		float dist=99999;
		string target_path=final_target.gameObject.name;
		foreach(Transform t in outer_targets)
		{	
			if(t)
			{
				float dd=Vector3.Distance(t.position,spawn_position);
				if(dd<dist)
				{
					target_path=t.gameObject.name;
					dist=dd;
				}
			}
		}
		
		
		// The name is s plus the current sheep count, e.g. s7 when seven are listed.
		string sheep_name="s"+sheeps.Count.ToString();
		if(Network.isServer || Network.isClient )
		{
			if(Network.isServer)
			{
				// RPCMode.All runs SpawnSheepNet on the server as well, so the server's sheep are
				// built by the same handler as everyone else's.
				networkView.RPC("SpawnSheepNet", RPCMode.All,spawn_position,sheep_name,target_path);
			}
		}
		else 
		{
			Transform sheep = Instantiate(sheep_prefab,spawn_position,Quaternion.identity) as Transform;
			sheep.parent=transform;
			sheeps.Add(sheep);
			sheep.gameObject.name=sheep_name;
			
			tria_sheep_ai ai = sheep.GetComponent<tria_sheep_ai>();
			// The target is resolved by name under this controller, so a target must be findable
			// there under that name; a missing one leaves trg null and LookRotation's argument
			// cannot be computed.
			Transform trg = transform.Find(target_path);
			ai.target=trg;
			sheep.rotation = Quaternion.LookRotation(trg.position-sheep.position);
		}
	}
	/// <summary>
	/// Receiver side of SpawnSheep and OnPlayerConnected: builds the sheep from the sent position,
	/// name and target name, parents it to this controller and faces it at the target.
	/// </summary>
	[RPC]
	private void SpawnSheepNet(Vector3 spawn_position,string sheep_name,string target_path)
	{
		Transform sheep = Instantiate(sheep_prefab,spawn_position,Quaternion.identity) as Transform;
		sheep.parent=transform;
		sheeps.Add(sheep);
		sheep.gameObject.name=sheep_name;
		
		tria_sheep_ai ai = sheep.GetComponent<tria_sheep_ai>();
		Transform trg = transform.Find(target_path);
		ai.target=trg;
		sheep.rotation = Quaternion.LookRotation(trg.position-sheep.position);
	}
	
	/// <summary>
	/// Big sheep spawn exactly spawn_distance out and 200 to 700 up, and head for a point instead
	/// of a named target.
	/// </summary>
	private void SpawnBigSheep()
	{	
		Vector3 spawn_position = final_target.position;
		float spawn_angle = (int)(Random.value*360);
		spawn_position=spawn_position+new Vector3(Mathf.Cos(spawn_angle*Mathf.Deg2Rad)*spawn_distance,200+(Random.value*500),Mathf.Sin(spawn_angle*Mathf.Deg2Rad)*spawn_distance);
		
		List<Transform> available_targets=new List<Transform>();
		available_targets.Add(final_target);
		
		foreach(Transform t in outer_targets)
		{	
			if(t)
			{
				available_targets.Add(t);
			}
		}
		// A point 1000 units from final_target toward the spawn point; e.g. spawning at angle 0,
		// 4000 out and 300 up gives the direction (4000,300,0)/~4011 and a target near
		// final_target+(997,75,0).
		Vector3 target_position=final_target.position+(spawn_position-final_target.position).normalized*1000;
		
		string sheep_name="sb"+bigsheeps.Count.ToString();
		if(Network.isServer || Network.isClient )
		{
			if(Network.isServer)
			{
				networkView.RPC("SpawnBigSheepNet", RPCMode.All,spawn_position,sheep_name,target_position);
			}
		}
		else 
		{
			Transform sheep = Instantiate(bigsheep_prefab,spawn_position,Quaternion.identity) as Transform;
			sheep.parent=transform;
			bigsheeps.Add(sheep);
			sheep.gameObject.name=sheep_name;
			
			tria_bigsheep_ai ai = sheep.GetComponent<tria_bigsheep_ai>();
			// Offline, the big sheep gets final_target plus every non-null outer target; receivers
			// of SpawnBigSheepNet build the same array themselves, since only the point is sent.
			ai.targets=available_targets.ToArray();
			ai.target_position=target_position;
			sheep.rotation = Quaternion.LookRotation(target_position-sheep.position);
		}
	}
	/// <summary>
	/// Receiver side for big sheep; rebuilds the target array locally from its own final_target and
	/// outer_targets.
	/// </summary>
	[RPC]
	private void SpawnBigSheepNet(Vector3 spawn_position,string sheep_name,Vector3 target_position)
	{
		Transform sheep = Instantiate(bigsheep_prefab,spawn_position,Quaternion.identity) as Transform;
		sheep.parent=transform;
		bigsheeps.Add(sheep);
		sheep.gameObject.name=sheep_name;
		
		List<Transform> available_targets=new List<Transform>();
		available_targets.Add(final_target);
		
		foreach(Transform t in outer_targets)
		{	
			if(t)
			{
				available_targets.Add(t);
			}
		}
		
		tria_bigsheep_ai ai = sheep.GetComponent<tria_bigsheep_ai>();
		ai.targets=available_targets.ToArray();
		ai.target_position=target_position;
		sheep.rotation = Quaternion.LookRotation(target_position-sheep.position);
	}
	
	/// <summary>
	/// Spawns a ring of eight fast sheep at 45, 90 … 360 degrees around final_target, exactly
	/// spawn_distance out and 150 to 350 up, each aimed at its nearest outer target as in
	/// SpawnSheep.
	/// </summary>
	private void SpawnFastSheeps()
	{		
		Vector3 base_position = final_target.position;
		float spawn_angle=0;
		for(int i=0; i<8; i++)
		{
		spawn_angle+=45;
		Vector3 spawn_position = base_position+new Vector3(Mathf.Cos(spawn_angle*Mathf.Deg2Rad)*spawn_distance,200+(-50+Random.value*200),Mathf.Sin(spawn_angle*Mathf.Deg2Rad)*spawn_distance);
		
		float dist=99999;
		string target_path=final_target.gameObject.name;
		foreach(Transform t in outer_targets)
		{	
			if(t)
			{
				float dd=Vector3.Distance(t.position,spawn_position);
				if(dd<dist)
				{
					target_path=t.gameObject.name;
					dist=dd;
				}
			}
		}
		
		
		// Offline, each sheep is added before the next name is made, so the eight get consecutive
		// numbers, e.g. fs0 to fs7 on an empty list.
		string sheep_name="fs"+fastsheeps.Count.ToString();
		if(Network.isServer || Network.isClient )
		{
			if(Network.isServer)
			{
				networkView.RPC("SpawnFastSheepNet", RPCMode.All,spawn_position,sheep_name,target_path);
			}
		}
		else 
		{
			Transform sheep = Instantiate(fastsheep_prefab,spawn_position,Quaternion.identity) as Transform;
			sheep.parent=transform;
			fastsheeps.Add(sheep);
			sheep.gameObject.name=sheep_name;
			
			
			Transform trg = transform.Find(target_path);
			sheep.GetComponent<tria_fastsheep_ai>().target=trg;
			
			sheep.rotation = Quaternion.LookRotation(trg.position-sheep.position);
		}
		}
	}
	/// <summary>
	/// Receiver side for fast sheep, mirroring the offline branch of SpawnFastSheeps.
	/// </summary>
	[RPC]
	private void SpawnFastSheepNet(Vector3 spawn_position,string sheep_name,string target_path)
	{
		Transform sheep = Instantiate(fastsheep_prefab,spawn_position,Quaternion.identity) as Transform;
		sheep.parent=transform;
		fastsheeps.Add(sheep);
		sheep.gameObject.name=sheep_name;
		
		
		Transform trg = transform.Find(target_path);
		sheep.GetComponent<tria_fastsheep_ai>().target=trg;
		
		sheep.rotation = Quaternion.LookRotation(trg.position-sheep.position);
	}
	
	/// <summary>
	/// Places a fighter 800 up on an ellipse whose x radius is 0.9 and whose z radius is 0.1 of
	/// spawn_distance.
	/// </summary>
	private void SpawnFighter()
	{		
		Vector3 spawn_position = final_target.position;
		float spawn_angle = (int)(Random.value*360);
		spawn_position=spawn_position+new Vector3(Mathf.Cos(spawn_angle*Mathf.Deg2Rad)*(spawn_distance*0.9f),800,Mathf.Sin(spawn_angle*Mathf.Deg2Rad)*(spawn_distance*0.1f));
		
		string deployer_name="f"+fighters.Count.ToString();
		if(Network.isServer || Network.isClient )
		{
			if(Network.isServer)
			{
				// The server allocates one view ID and sends it, so every copy of the fighter
				// shares the same network identity.
				NetworkViewID viewid = Network.AllocateViewID();
				networkView.RPC("SpawnFighterNet", RPCMode.All,spawn_position,deployer_name,viewid);
			}
		}
		else 
		{
			Transform deployer = Instantiate(fighter_prefab,spawn_position,Quaternion.identity) as Transform;
			deployer.parent=transform;
			fighters.Add(deployer);
			deployer.gameObject.name=deployer_name;
		}
	}
	[RPC]
	private void SpawnFighterNet(Vector3 spawn_position,string sheep_name,NetworkViewID viewid)
	{
		Transform deployer = Instantiate(fighter_prefab,spawn_position,Quaternion.identity) as Transform;
		deployer.parent=transform;
		fighters.Add(deployer);
		deployer.networkView.viewID= viewid;
		deployer.gameObject.name=sheep_name;
	}
	
	
	/// <summary>
	/// Motherships spawn 1.2 times spawn_distance out (4800 by default) and 400 to 900 up, and
	/// always target final_target.
	/// </summary>
	private void SpawnMother()
	{		
		Vector3 spawn_position = final_target.position;
		float spawn_angle = (int)(Random.value*360);
		spawn_position=spawn_position+new Vector3(Mathf.Cos(spawn_angle*Mathf.Deg2Rad)*(spawn_distance*1.2f),400+Random.value*500,Mathf.Sin(spawn_angle*Mathf.Deg2Rad)*(spawn_distance*1.2f));
		string target_path=final_target.gameObject.name;
		
		string deployer_name="m"+sheeps.Count.ToString();
		if(Network.isServer || Network.isClient )
		{
			if(Network.isServer)
			{
				networkView.RPC("SpawnMotherNet", RPCMode.All,spawn_position,deployer_name,target_path);
			}
		}
		else 
		{
			Transform deployer = Instantiate(mothership_prefab,spawn_position,Quaternion.identity) as Transform;
			deployer.parent=transform;
			mothers.Add(deployer);
			deployer.gameObject.name=deployer_name;
			
			tria_mothership_ai ai = deployer.GetComponent<tria_mothership_ai>();
			Transform trg = transform.Find(target_path);
			ai.target=trg;
			// Aims at a point 300 above the target rather than at the target itself.
			deployer.rotation = Quaternion.LookRotation(trg.position+Vector3.up*300-deployer.position);
		}
	}
	[RPC]
	private void SpawnMotherNet(Vector3 spawn_position,string sheep_name,string target_path)
	{
		Transform deployer = Instantiate(mothership_prefab,spawn_position,Quaternion.identity) as Transform;
		deployer.parent=transform;
		mothers.Add(deployer);
		deployer.gameObject.name=sheep_name;
		
		tria_mothership_ai ai = deployer.GetComponent<tria_mothership_ai>();
		Transform trg = transform.Find(target_path);
		ai.target=trg;
		deployer.rotation = Quaternion.LookRotation(trg.position+Vector3.up*300-deployer.position);
		
	}
	
	
	/// <summary>
	/// Forwards NetShieldDie to the named child of this controller when one exists; an unknown name
	/// is ignored.
	/// </summary>
	[RPC]
	private void ShieldDie(string shield_name)
	{
		if(transform.Find(shield_name)) transform.Find(shield_name).SendMessage("NetShieldDie");
	}
	
	
	
	
	
	/// <summary>
	/// Returns true with odds of about one in cc; e.g. with cc 4 it returns true when Random.value
	/// is below 0.25.
	/// </summary>
	private bool RandomOneOn(int cc)
	{
		if(Mathf.Floor(Random.value*cc)==0)
		{
			return true;
		}
		return false;
	}
}
