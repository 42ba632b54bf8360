/*
 * Drives a large enemy that flies straight ahead and blows up once it is horizontally within 100
 * units of its target, while a looping attack routine runs beside it. UpdateAI runs one pass per
 * coroutine, and the state string moves from agressive to chargelaser to shootlasers and back,
 * each step waiting on timers. Damage comes from shield pieces; it counts shield_count down and
 * destroys the ship at zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class tria_mothership_ai : MonoBehaviour 
{
	public Transform blow_prefab;
	public Transform die_prefab;
	
	public Transform target;
	
	public Transform[] laser_weapons;
	
	public AudioSource oneshot_audio;
	public AudioClip laser_charge;
	public AudioClip charge_sound;
	
	public float speed = 5;
	
	public bool is_dead;
	public int shield_count = 5;
	
	bool blowing_up;
	
	public string state = "agressive";
	
	/// <summary>
	/// Tracks one player. Velocity is the displacement since the previous UpdateValues call, so it
	/// is per AI pass, not per second.
	/// </summary>
	private class PlayerTarget
	{
		public Transform player;
		public Vector3 velocity;
		public Vector3 pre_pos;
		
		public void UpdateValues()
		{
			velocity = player.position - pre_pos;
			pre_pos = player.position;
		}
	}
	
	private List<PlayerTarget> players = new List<PlayerTarget>();
	
	void Start()
	{
		ListPlayers();
		StartCoroutine(UpdateAI());
	}
	
	void ListPlayers()
	{
		PlayerTarget player = new PlayerTarget();
		player.player = GameObject.FindGameObjectWithTag("Player").transform;
		player.pre_pos = player.player.position;
		players.Add(player);
	}
	
	void Update () 
	{
		if (!blowing_up)
		{
			transform.Translate(transform.forward * speed * Time.deltaTime, Space.World);
			
			if (target)
			{
				Vector3 s1 = target.position;
				Vector3 s2 = transform.position;
				
				s1.y = 0;
				s2.y = 0;
				// Zeroing y makes only horizontal distance count.
				if (Vector3.Distance(s1, s2) < 100)
				{
					StartCoroutine(BlowUp());
					blowing_up = true;
				}
			}
			else
				OnKineticDie(Vector3.zero);
		}
	}
	
	IEnumerator BlowUp()
	{
		audio.PlayOneShot(charge_sound);
		
		yield return new WaitForSeconds(charge_sound.length);
		
		if (target)
			target.SendMessage("Damage");
		
		Instantiate(blow_prefab, transform.position, transform.rotation);
		
		Destroy(gameObject);
	}
	
	IEnumerator UpdateAI()
	{
		foreach (PlayerTarget pt in players)
			pt.UpdateValues();
		
		switch(state)
		{
			case "agressive":
				foreach (PlayerTarget pt in players)
				{
					// This break exits only the player loop; the 0.2 second wait below still runs
					// before the next pass sees the new state.
					if (Vector3.Distance(pt.player.position, transform.position) < 500)
					{
						state = "chargelaser";
						break;
					}
				}
				
				yield return new WaitForSeconds(0.2f);
				
				break;
			case "chargelaser":
				
				audio.PlayOneShot(laser_charge);
				
				yield return new WaitForSeconds(0.5f);
				
				state = "shootlasers";
				
				break;
			case "shootlasers":
				
				// Fires ten volleys one second apart, and each weapon fires at every player within
				// 110 degrees of its forward axis. A 20 second pause follows before the state
				// returns to agressive.
				for (int i = 0; i < 10; i++)
				{
					foreach (Transform t in laser_weapons) 
					{
						foreach (PlayerTarget pt in players)
						{
							if (Vector3.Angle(pt.player.position - t.position, t.forward) < 110)
								t.SendMessage("Shoot", pt.player);
						}
					}
					yield return new WaitForSeconds(1.0f);
				}
				
				yield return new WaitForSeconds(20.0f);
				
				state = "agressive";
				
				break;
				
		}
		
		
		
		yield return new WaitForEndOfFrame();
		
		// Each pass ends by starting a fresh coroutine, which keeps the cycle going while the
		// object exists.
		StartCoroutine(UpdateAI());
	}
	
	bool RandomOneOn(int cc)
	{
		if (Mathf.Floor(Random.value * cc) == 0)
			return true;
		else 
			return false;
	}
	
	public void OnKineticDie(Vector3 hit_point)
	{
		if (is_dead)
			return;
		is_dead = true;
		Instantiate(die_prefab, transform.position, transform.rotation);
		Destroy(gameObject);
	}
	
	public void Damage()
	{
		shield_count --;
		if (shield_count <= 0)
		{
			OnKineticDie(Vector3.zero);
		}
	}
}
