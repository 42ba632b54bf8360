/*
 * Runs a hover-cushion engine. While its seat is active, input raises or lowers a target rpm. Each
 * frame Update eases cur_rpm toward that target, burns fuel in proportion to it and writes rpm
 * fraction times average fuel power into every cushion node's power_factor. Starting is a
 * coroutine that waits startup_time and sets running only if a tank has fuel. A once-a-second loop
 * stops the engine when fuel is gone. Start, stop and throttle changes made by the owning peer are
 * repeated to other peers by RPC.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_cussion_blower : MonoBehaviour {
	
	/// <summary>
	/// Set by either death callback; once true, the activation button no longer starts the engine.
	/// </summary>
	private bool is_broke =false;
	
	
	public bool start_as_running = false;
	public float startup_time = 2f;
	public float throttle_effect = 500f;
	public float idle_rpm = 500f;
	public float max_rpm = 5000f;		
	public float rpm_accel = 300f;
	/// <summary>
	/// Target rpm that cur_rpm eases toward; 0 when stopped, kept between idle_rpm and max_rpm by
	/// throttle input while running.
	/// </summary>
	private float rpm_to = 0f;
	public float cur_rpm = 0f;
	bool is_running;
	bool is_starting;
	public Transform blade;
	public float fuel_consumption_rate = 0.1f;
	public List<hb_fuel_tank> fueltanks = new List<hb_fuel_tank>();
	
	public Transform start_node;
	public Transform end_node;
	public Transform default_node1;
	public Transform default_node2;
	public List<hb_cussion_node> nodes = new List<hb_cussion_node>();
	public hovercraft_tire tire;

	//sounds!	
	public AudioSource oneshot_audio;
	public AudioSource loop_audio;
	public AudioClip engine_startup_sound;
	public AudioClip engine_nofuel_sound;
	public AudioClip engine_loop_sound;
	public AudioClip engine_end_sound;
	public AudioClip engine_outoffuel_sound;
	
	public float max_audio_pitch = 5f;
	public float max_audio_volume = 5f;
	
	/// <summary>
	/// Only the seat that matches this transform can drive the engine, and only between its
	/// ActivateInput and DeactivateInput calls.
	/// </summary>
	Transform input_controler;
	bool use_input;
	eInput input;
	static Dictionary<string,int> gm;	
	/// <summary>
	/// Button indices from eInput, filled by SetInputFor; -1 until assigned.
	/// </summary>
	int activation_input = -1;
	int increase_throttle = -1;
	int decrease_throttle = -1;
	
	void Start()
	{
		gameObject.AddComponent<finder_hb>();
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		
		if(start_as_running)
		StartCoroutine(BeginEngine());
				
		StartCoroutine(UpdateCheckFuel());
		// BeginEngine has already run up to its wait, and it sets is_running only after that wait,
		// so this reset does not cancel a start_as_running launch.
		is_running = false;
	}	
	
	public void SetInputControler(Transform ic)
	{
		input_controler = ic;
	}
	
	public void ActivateInput(Transform seat)
	{
		if(input_controler == seat)
			use_input = true;
	}
	
	public void DeactivateInput(Transform seat)
	{
		if(input_controler == seat)
			use_input = false;
	}
	
	public void SetInputFor(string inp,string input_for)
	{
		switch(input_for)
		{
			case "activation_input":activation_input = input.FindButtonIndex(inp);break;
			case "increase_throttle":increase_throttle = input.FindButtonIndex(inp);break;
			case "decrease_throttle":decrease_throttle = input.FindButtonIndex(inp);break;
		}
	}
	
	public void ClearFuelTanks()
	{
		fueltanks.Clear();
	}
	
	public void AddFuelTank(hb_fuel_tank ft)
	{
		// The duplicate check keeps each tank counted once when fuel is split and power is
		// averaged.
		if(!fueltanks.Contains(ft))
		fueltanks.Add(ft);
	}
	
	public void ClearCussionNodes()
	{
		nodes.Clear();
	}
	
	public void AddCussionNode(hb_cussion_node ft)
	{
		if(!nodes.Contains(ft))
		nodes.Add(ft);
	}	
	
	/// <summary>
	/// Node order is the tire's path: start_node, then the cushion pivots in list order (or the two
	/// default nodes when the list is empty), then end_node.
	/// </summary>
	public void CreateTire()
	{
		//setup tire
		tire.ClearNodes();
		tire.AddNode(start_node);
		
		if(nodes.Count == 0)
		{
			tire.AddNode(default_node1);
			tire.AddNode(default_node2);
		}
		else
		{
			foreach(hb_cussion_node node in nodes)
			{
				tire.AddNode(node.pivot) ;
			}
		}
		
		tire.AddNode(end_node);
		
		tire.GenerateTire();
	}	
	
	void Update()
	{
		if(is_running)
		{
			if(input_controler != null && use_input && input.GetButton(increase_throttle))
			{
				// Throttle moves the target by throttle_effect per second, e.g. 500 at 0.02 s per
				// frame adds 10 rpm, clamped so it never drops below idle_rpm while running.
				rpm_to += throttle_effect * Time.deltaTime;
				rpm_to = Mathf.Clamp(rpm_to,idle_rpm,max_rpm);
				
				// Only the peer that owns the networkView broadcasts, so peers that receive the
				// RPC do not send it on again.
				if((Network.isClient || Network.isServer))
				{
					if(networkView && networkView.isMine)
						networkView.RPC("SetRPMTo",RPCMode.Others,rpm_to);
				}
			}	
			
			if(input_controler != null && use_input && input.GetButton(decrease_throttle))
			{
				rpm_to -= throttle_effect * Time.deltaTime;
				rpm_to = Mathf.Clamp(rpm_to,idle_rpm,max_rpm);	
				
				if((Network.isClient || Network.isServer))
				{
					if(networkView && networkView.isMine)
						networkView.RPC("SetRPMTo",RPCMode.Others,rpm_to);
				}
			}	
			
			// The activation button toggles, so while running it stops the engine and plays the
			// end sound.
			if(input_controler != null && use_input && input.GetButtonDown(activation_input))
			{
				StopEngine();
				
				if(oneshot_audio && engine_end_sound)
					oneshot_audio.PlayOneShot(engine_end_sound);
				
				if((Network.isClient || Network.isServer))
				{
					if(networkView && networkView.isMine)
						networkView.RPC("StopEngineTurnOff",RPCMode.Others);
				}
			}		
		
		}
		else
		{
			if(!is_broke)
			if(input_controler != null && use_input && !is_starting && input.GetButtonDown(activation_input))
			{
				StartCoroutine(BeginEngine());
			
				if((Network.isClient || Network.isServer))
				{
					if(networkView && networkView.isMine)
						networkView.RPC("BeginEngine",RPCMode.Others);
				}
			}					
		}
		
		
		//update engine
		if(rpm_to < cur_rpm)
		cur_rpm -= Mathf.Min(cur_rpm - rpm_to, rpm_accel*Time.deltaTime)*1.5f;
		
		// Spin-up is capped at rpm_accel per second and the spin-down step above runs 1.5 times
		// faster, e.g. rpm_accel 300 at 0.02 s gives +6 or -9 rpm per frame.
		if(rpm_to > cur_rpm)
		cur_rpm += Mathf.Min(rpm_to - cur_rpm, rpm_accel*Time.deltaTime);
		
		cur_rpm = Mathf.Clamp(cur_rpm,0f,max_rpm);
			
		// Burn scales with rpm fraction: at 2500 of 5000 rpm with rate 0.1, 0.05 units per second
		// are shared between tanks, including while coasting down after a stop.
		UseFuel(fuel_consumption_rate * (cur_rpm / max_rpm) * Time.deltaTime);
		
		float power_factor = cur_rpm / max_rpm;
		
		foreach(hb_cussion_node node in nodes)
		{			
			// avg_fuel_power is refreshed once a second, so fuel quality scales every node's lift.
			node.power_factor = power_factor * avg_fuel_power;
		}
		
		// cur_rpm / 60 revolutions per second turned into degrees per frame, e.g. 600 rpm at 0.02
		// s turns the blade 72 degrees.
		blade.Rotate(new Vector3(0,cur_rpm*360f*Time.deltaTime*(1f/60f),0),Space.Self);
		

		if(is_running)
		{
			// Pitch and volume rise linearly with rpm fraction; StopEngine stops the loop, so they
			// are only set while running.
			loop_audio.pitch =  power_factor * max_audio_pitch;
			loop_audio.volume = power_factor * max_audio_volume;			
		}
	}
	
	/// <summary>
	/// is_starting blocks a second start from input during the startup_time wait.
	/// </summary>
	[RPC] IEnumerator BeginEngine()
	{
		if(oneshot_audio && engine_startup_sound)
		oneshot_audio.PlayOneShot(engine_startup_sound);
		
		loop_audio.clip = engine_loop_sound;
		loop_audio.loop = true;
		loop_audio.volume = 0;
		loop_audio.pitch = 1f;
		loop_audio.Play();
		
		is_starting = true;
		rpm_to = idle_rpm;
		yield return new WaitForSeconds(startup_time);
		
		// If the engine is still spinning above idle, e.g. restarted while coasting down, the
		// target keeps the current speed instead of falling back to idle.
		if(cur_rpm > rpm_to)
		rpm_to  = cur_rpm;
		
		if(CheckFuel())
		{
			is_running = true;
		}		
		else
		{
			if(oneshot_audio && engine_nofuel_sound)
			oneshot_audio.PlayOneShot(engine_nofuel_sound);
	
			StopEngine();
			
			
			if((Network.isClient || Network.isServer))
			{
				if(networkView && networkView.isMine)
					networkView.RPC("StopEngineNoFuel",RPCMode.Others);
			}			
		}
		
		is_starting = false;
	}
	
	[RPC] void StopEngineNoFuel()
	{
		if(oneshot_audio && engine_nofuel_sound)
		oneshot_audio.PlayOneShot(engine_nofuel_sound);
		
		StopEngine();
	}
	
	[RPC] void StopEngineOutOfFuel()
	{
		if(oneshot_audio && engine_outoffuel_sound)
		oneshot_audio.PlayOneShot(engine_outoffuel_sound);
		
		StopEngine();
	}	
	
	[RPC] void StopEngineTurnOff()
	{
		if(oneshot_audio && engine_end_sound)
		oneshot_audio.PlayOneShot(engine_end_sound);
		
		StopEngine();
	}		
	
	/// <summary>
	/// Only the loop sound and the target are cut; cur_rpm winds down in Update, so the nodes keep
	/// lifting briefly.
	/// </summary>
	void StopEngine()
	{
		loop_audio.Stop();
		
		rpm_to = 0f;
		is_running = false;
	}
	
	[RPC] void SetRPMTo(float rpmt)
	{
		rpm_to = rpmt;
	}
	
	/// <summary>
	/// Starts a new copy of itself after each pass, so fuel is checked once a second for the life
	/// of the component.
	/// </summary>
	IEnumerator UpdateCheckFuel()
	{
		yield return new WaitForSeconds(1f);
		
		if(is_running)
		if(!CheckFuel())
		{
			StopEngine();
			
			if(oneshot_audio && engine_outoffuel_sound)
			oneshot_audio.PlayOneShot(engine_outoffuel_sound);
			
			if((Network.isClient || Network.isServer))
			{
				if(networkView && networkView.isMine)
					networkView.RPC("StopEngineOutOfFuel",RPCMode.Others);
			}				
		}
		
		avg_fuel_power = GetAvgFeulPower();
		
		StartCoroutine(UpdateCheckFuel());
	}
	
	bool CheckFuel()
	{
		if(fueltanks.Count == 0)
		return false;
		
		foreach(hb_fuel_tank tank in fueltanks)
		{
			if(tank != null)
			{
				if(tank.cur_fuel > 0)
					return true;
			}
			else
			{
				Debug.Log("hb_fuel_tank could not be found when checking for fuel ... with :" + tank.ToString());
			}
		}
				
		return false;
	}
	
	void UseFuel(float amount)
	{
		// Two passes: count the tanks with fuel first so the amount is shared equally, e.g. 0.1
		// over two tanks takes 0.05 from each; a tank is only divided into when it is counted, so
		// the count is at least 1.
		int tanks_with_fuel = 0;
		
		foreach(hb_fuel_tank tank in fueltanks)
		{
			if(tank!=null && tank.cur_fuel > 0)
				tanks_with_fuel++;
		}
		
		foreach(hb_fuel_tank tank in fueltanks)
		{
			if(tank!=null && tank.cur_fuel > 0)
				tank.cur_fuel -= amount / tanks_with_fuel;
		}	
	}
	
	/// <summary>
	/// Starts at 1 until the first fuel check, one second after Start.
	/// </summary>
	float avg_fuel_power =  1f;
	
	/// <summary>
	/// Mean fuel_power_factor over tanks that have fuel, e.g. factors 1 and 1.5 give 1.25; an empty
	/// list gives 1, but tanks that are all empty give 0.
	/// </summary>
	float GetAvgFeulPower()
	{
		if(fueltanks.Count == 0)
		return 1;
		
		int tanks_with_fuel = 0;
		float power_count = 0f;
		
		foreach(hb_fuel_tank tank in fueltanks)
		{
			if(tank!=null && tank.cur_fuel > 0)
			{
				power_count += tank.fuel_power_factor;
				tanks_with_fuel++;
			}
		}
		
		if(tanks_with_fuel > 0)
			power_count /= tanks_with_fuel;
		
		return power_count;
	}	

	/// <summary>
	/// Turns both tire end nodes to +90 or -90 degrees about local Y, the same angles
	/// hb_cussion_node.SetDirection gives its pivot.
	/// </summary>
	public void SetDirection(bool invert)
	{
		if(invert)
		{
			start_node.localEulerAngles = new Vector3(0,90,0);
			end_node.localEulerAngles = new Vector3(0,90,0);
		}
		else
		{
			start_node.localEulerAngles = new Vector3(0,-90,0);
			end_node.localEulerAngles = new Vector3(0,-90,0);
		}
	}	
	
	/// <summary>
	/// hit_point is not used; both death callbacks just mark the engine broken and stop it.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point)
	{
		is_broke = true;
		StopEngine();
	}
	
	public void OnVaporizeDie()
	{
		is_broke = true;
		StopEngine();
	}
}
