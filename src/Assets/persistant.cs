/*
 * Keeps game progress and player settings in one object that survives scene loads, and moves them
 * to and from files under the persistent data path. A save is a binary buffer: a ushort format
 * prefix, then nine sections, each written as a ushort string count followed by length-prefixed
 * UTF-16 strings. LoadGame reads the sections back in the same order, rebuilds the progress state,
 * loads the stored level and, two frames later, places the player. A separate savegame_log.txt
 * holds one "name*time" line per save, used to pick the latest save and the next free name.
 * Settings use their own settings.txt with the same string encoding, are mirrored into the
 * SettingsPanel controls under menu_camera, and are pushed to audio, quality, camera and terrain
 * by ApplySettings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class persistant : MonoBehaviour {
	
	
	/// <summary>
	/// When true, Start fills the buyable and unlocked lists with every unlocked part prefab at
	/// cost 1 and count 99, switches play_online to "playonline" and sends StartWorldTutorial.
	/// </summary>
	public bool edit_mode = false;
	/// <summary>
	/// Prefab that CameraTakeScreenshot instantiates at the source camera's pose to render the save
	/// thumbnail; it must carry a Camera component.
	/// </summary>
	public Transform picture_cam;
	
	//IMPORTANT: ADD ALL PERSISTANT SAVED VARIABLES TO SAVEGAME
	public string current_vehiclename = "doombringer";
	/// <summary>
	/// Stored as the single string of the second save section; StartNewGame resets it to "intro".
	/// </summary>
	public string current_mission = "intro";
	/// <summary>
	/// Set by StartNewGame, by SaveGame and at the end of a successful LoadGame.
	/// </summary>
	public string current_savegame_name = string.Empty;
	public string sideview_tutorial = string.Empty;
	/// <summary>
	/// Written as the first ushort of every save; LoadGame compares it and, on a mismatch, discards
	/// the file's contents and starts a new game under the same name, so changing this value
	/// invalidates all existing saves.
	/// </summary>
	private int savegame_prefix = 3;
	
	public bool unlocked_fast_travel = true;
	/// <summary>
	/// Can hold more than one entry with the same name (StartNewGame adds fuel_tank_small twice);
	/// AddUnlockedPart only ever updates the first match.
	/// </summary>
	public List<UnlockedPart> unlocked_parts = new List<UnlockedPart>();
	public List<BuyablePart> buyable_parts = new List<BuyablePart>();
	/// <summary>
	/// CompleteMission appends without checking for duplicates, so a mission completed twice is
	/// stored and saved twice.
	/// </summary>
	public List<string> completed_missions = new List<string>();
	public string last_vehicle_name = string.Empty;
	/// <summary>
	/// Reset to zero by StartNewGame and LoadGame and not written to the save.
	/// </summary>
	public Vector3 travel_location = Vector3.zero;
	private Transform player;
	private Transform menu_camera;
	
	/// <summary>
	/// Time.time at the moment of the last SaveGame call.
	/// </summary>
	public float last_savegame_time = 0.0f;
	public bool on_danny_tutorial = false;
	public bool finished_danny_tutorial = false;
	public bool finished_danny_dialoge = false;
	//NEW PART FOR WORKSHOP HINTS
	public bool manual_read = false;
	public int sideview_tutorial_page = 0;
	
	//LEVELBUILDER
	public int orb_a_new = 0;
	/// <summary>
	/// The nine orb counters are saved as the eto section in the order a_new, b_new, c_new,
	/// a_count, b_count, c_count, a_total, b_total, c_total; LoadGame reads them back by those
	/// indices 0 to 8, so the order must not change on either side.
	/// </summary>
	public int orb_b_new = 0;
	public int orb_c_new = 0;
	public int orb_a_count = 0;
	public int orb_b_count = 0;
	public int orb_c_count = 0;
	public int orb_a_total = 0;
	public int orb_b_total = 0;
	public int orb_c_total = 0;
	

	public int last_weapon_index = 0;
	public Transform network_tasja;
	public bool fast_traveled = false;
	//ORBS, BUYABLEPARTS, UNLOCKED PARTS PERMANENT
	
	//IMPORTANT: ADD ALL PERSISTANT SETTINGS VARIABLES TO SETTINGS
	private int settings_prefix = 2;
	/// <summary>
	/// The settings fields below are saved as indices 0 to 25 in the order listed in SaveSettings,
	/// and LoadSettings parses them by the same indices.
	/// </summary>
	public string settings_speakermode = "Stereo";
	public float settings_gamevolume = 1.0f;
	public float settings_ambientvolume = 1.0f;
	public float settings_musicvolume = 1.0f;
	public bool settings_gamevolumeon = true;
	public bool settings_ambientvolumeon = true;
	public bool settings_musicvolumeon = true;
	public bool settings_fullscreen = true;
	/// <summary>
	/// Stored as "width/height"; ApplyResolution and ApplyResolutionRevert split it on '/' and
	/// parse both halves as integers.
	/// </summary>
	public string settings_resolution = "1024/768";
	public float settings_viewdistance = 1.0f;
	/// <summary>
	/// ApplySettings and the menu label treat this as a slider value v mapped to 60 + (v - 0.5) *
	/// 20 degrees, so 0.5 gives 60 and 1.0 gives 70; LoadSettings or LoadNewSettings replaces this
	/// default during Awake before ApplySettings reads it.
	/// </summary>
	public float settings_fov = 60.0f;
	public string settings_texturequality = "FullRes";
	public float settings_threedistance = 1.0f;
	public bool settings_usegrass = true;
	public string settings_grassdetail = "High";
	public bool settings_shadows = true;
	public float settings_shadowdistance = 1.0f;
	/// <summary>
	/// Selects both the quality level and the shadow cascade count in ApplySettings; unrecognised
	/// strings leave both unchanged.
	/// </summary>
	public string settings_shadowquallity = "High";
	public bool settings_aa = true;
	public bool settings_depthoffield = true;
	public bool settings_bloom = true;
	public bool settings_volumetriclight = true;
	public bool settings_motionblur = true;
	public bool settings_vsync = true;
	public float settings_looksensitivity = 0.5f;
	public bool settings_subtitles = true;
	
	/// <summary>
	/// The resolution in effect before the last ApplyResolution, so ApplyResolutionRevert can
	/// restore it; LoadSettings also seeds it from the file.
	/// </summary>
	public string previouce_resolution = string.Empty;



	public LayerMask water_layer;
	
	//PLAY ONLINE PERMANENT
	public string workshop_travel_level = "dannyjoe_dome";
	public string online_name = string.Empty;
	/// <summary>
	/// IsVehicleSpawning reports true for one second after this time.
	/// </summary>
	public float last_spawning_time = 0.0f;
	
	/// <summary>
	/// Switched to "playonline" by Start in edit mode or when the "login" level cannot be loaded.
	/// </summary>
	public string play_online = "nowp";

	//VEHICLE MANAGMENT
	public List<Vehicle> vehicle_list = new List<Vehicle>();
	/// <summary>
	/// Vehicles reported by other players; only ClearAllVehicles destroys and empties it.
	/// </summary>
	public List<Vehicle> other_vehicle_list = new List<Vehicle>();
	
	public string fast_travel_level = string.Empty;
	public Vector3 fast_travel_pos = Vector3.zero;
	/// <summary>
	/// Persistent data path plus "/", set in Awake; every save, log, thumbnail and settings path is
	/// built on it, so file methods depend on Awake having run.
	/// </summary>
	string root_url;
	/// <summary>
	/// Terrain whose grass was hidden when grass was switched off, remembered so the same terrain
	/// can get its density back.
	/// </summary>
	private Terrain grass_terrain;
	/// <summary>
	/// Detail density of grass_terrain before ApplySettings set it to zero.
	/// </summary>
	private float grass_density;
	void Awake () {
		// Keeps this object, and any coroutine it runs such as LoadGame, alive through
		// Application.LoadLevel.
		DontDestroyOnLoad(gameObject);
		root_url = Application.persistentDataPath + "/";
		// The menu camera is found through the player when one exists, through the workshop
		// controller's CenterAnchor in the "orkshop_hangar" scene, and otherwise falls back to the
		// GameController-tagged object.
		if(GameObject.FindGameObjectWithTag("Player") != null){
			player = GameObject.FindGameObjectWithTag("Player").transform;
			menu_camera = player.GetComponent<player_controler>().menu_camera;
		}
		else{
			if(Application.loadedLevelName == "orkshop_hangar"){
				player = null;
				menu_camera = Camera.main.GetComponent<workshop_controler>().menu_camera.Find("CenterAnchor");
			}
			else{
				player = null;
				menu_camera = GameObject.FindGameObjectWithTag("GameController").transform;
			}
			
		}
		// Settings are loaded before they are applied so both the UI controls and the engine state
		// reflect the file, or the defaults when no valid file exists.
		LoadSettings();
		ApplySettings();
	}
	/// <summary>
	/// Waits for the end of the frame, then loads the save with the newest logged time; when no log
	/// exists the name is empty and LoadGame starts a new game instead.
	/// </summary>
	public IEnumerator ContineuGame(){
		Debug.Log("contineuing game");
		Debug.Log("loaded level:" + GetLastSaveGame());
		yield return new WaitForEndOfFrame();
		StartCoroutine(LoadGame(GetLastSaveGame()));
	}
	void Start () {
		// Fullscreen is applied before the resolution because ApplyResolution passes
		// settings_fullscreen along with the size.
		ApplyFullscreen();
		ApplyResolution();
		if(edit_mode){
			play_online = "playonline";
			
			// Every prefab under Resources/Cparts whose cost_mapper is not locked becomes buyable
			// at one orb of each kind and is unlocked with 99 copies, so the full part set is
			// usable without progress.
			GameObject[] all_parts = Resources.LoadAll<GameObject>("Cparts");
			foreach(GameObject aa in all_parts){
				if(aa.GetComponent<cost_mapper>() && !aa.GetComponent<cost_mapper>().locked){
					BuyablePart new_bpart = new BuyablePart();
					new_bpart.part_name = aa.name;
					new_bpart.orb_a_cost = 1;
					new_bpart.orb_b_cost = 1;
					new_bpart.orb_c_cost = 1;
					new_bpart.orb_a_unlock = 1;
					new_bpart.orb_b_unlock = 1;
					new_bpart.orb_c_unlock = 1;
					buyable_parts.Add(new_bpart);
					
					UnlockedPart new_unlockedpart = new UnlockedPart();
					new_unlockedpart.part_name = aa.name;
					new_unlockedpart.part_count = 99;
					unlocked_parts.Add(new_unlockedpart);
				}
			}
			transform.SendMessage("StartWorldTutorial");
		}
		// Without a loadable "login" level the game skips straight to online play and resumes the
		// latest save automatically.
		if(!Application.CanStreamedLevelBeLoaded("login")){
			play_online = "playonline";
			StartCoroutine(ContineuGame());
		}
	}
	/// <summary>
	/// Rebinds player and menu_camera after each scene change; unlike Awake there is no
	/// GameController fallback, so in a scene with no Player outside "orkshop_hangar" menu_camera
	/// keeps its previous value.
	/// </summary>
	void OnLevelWasLoaded(){
		if(GameObject.FindGameObjectWithTag("Player") != null){
			player = GameObject.FindGameObjectWithTag("Player").transform;
			menu_camera = player.GetComponent<player_controler>().menu_camera;
		}
		else{
			if(Application.loadedLevelName == "orkshop_hangar"){
				player = null;
				menu_camera = Camera.main.GetComponent<workshop_controler>().menu_camera.Find("CenterAnchor");
			}
		}
		
		// Reloading settings from disk and reapplying them lets the new scene's camera effects,
		// terrain and music controller pick up the current values.
		LoadSettings();
		ApplySettings();
	}
	public void SpawnedNewVehicle(Bodie[] bodie_list){
		// Each spawned vehicle is recorded with the Bodie array passed in, so a later clear can
		// destroy all its parts.
		Vehicle new_vehicle = new Vehicle();
		new_vehicle.bodie_list = bodie_list;
		vehicle_list.Add(new_vehicle);

	}
	public void SpawnedNewOtherVehicle(Bodie[] bodie_list){
		Debug.Log("added other vehicle");
		Vehicle new_vehicle = new Vehicle();
		new_vehicle.bodie_list = bodie_list;
		other_vehicle_list.Add(new_vehicle);
	}
	/// <summary>
	/// Destroys this player's own vehicles and empties vehicle_list, leaving other_vehicle_list
	/// untouched.
	/// </summary>
	public void ClearVehicles(){
		Debug.Log("Clreared my vehicles");
		// The player leaves any seat first so it is not left attached to a vehicle that is about
		// to be destroyed.
		if(player && player.GetComponent<player_controler>().in_seat){
			player.GetComponent<player_controler>().LeaveSeat();
		}
		foreach(Vehicle a in vehicle_list){
			foreach(Bodie bb in a.bodie_list){
				// Parts already destroyed are skipped; live ones are announced to peers by object
				// name when a network session is running, then destroyed locally.
				if(bb.bodie != null){
					if(Network.isServer || Network.isClient){
						network_tasja.GetComponent<other_player_controler>().SendDestroyBodie(bb.bodie.gameObject.name);
					}
					Destroy(bb.bodie.gameObject);
				}
			}
		}
		vehicle_list.Clear();
	}
	/// <summary>
	/// Clears both vehicle lists, starting with the same steps as ClearVehicles for this player's
	/// own vehicles.
	/// </summary>
	public void ClearAllVehicles(){
		if(player && player.GetComponent<player_controler>().in_seat){
			player.GetComponent<player_controler>().LeaveSeat();
		}
		foreach(Vehicle a in vehicle_list){
			foreach(Bodie bb in a.bodie_list){
				if(bb.bodie != null){
					if(Network.isServer || Network.isClient){
						network_tasja.GetComponent<other_player_controler>().SendDestroyBodie(bb.bodie.gameObject.name);
					}
					Destroy(bb.bodie.gameObject);
				}
			}
		}
		vehicle_list.Clear();
		foreach(Vehicle a in other_vehicle_list){
			foreach(Bodie bb in a.bodie_list){
				if(bb.bodie != null){
					// For other players' vehicles only the server sends destroy messages; a client
					// just destroys its local copies.
					if(Network.isServer){
						network_tasja.GetComponent<other_player_controler>().SendDestroyBodie(bb.bodie.gameObject.name);
					}
					Destroy(bb.bodie.gameObject);
				}
			}
		}
		other_vehicle_list.Clear();
		Debug.Log("Cleared all vehicles");
	}
	/// <summary>
	/// Strict comparison: with last_spawning_time at 10.0 the result is true at 10.8 and at exactly
	/// 11.0, and false at 11.2.
	/// </summary>
	public bool IsVehicleSpawning(){
		if(Time.time > last_spawning_time + 1.0f){
			return false;
		}
		else{
			return true;
		}
	}
	public void CompleteMission(string mission_name){
		completed_missions.Add(mission_name);
	}
	public void AddUnlockedPart(string name){
		// The first entry with a matching name gains one copy and is flagged newly_found; if none
		// matches, a new entry with one copy is appended.
		foreach(UnlockedPart a in unlocked_parts){
			if(a.part_name == name){
				a.part_count += 1;
				a.newly_found = true;
				return;
			}
		}
		UnlockedPart new_unlocked = new UnlockedPart();
		new_unlocked.part_name = name;
		new_unlocked.part_count = 1;
		new_unlocked.newly_found = true;
		unlocked_parts.Add(new_unlocked);
	}
	
	/// <summary>
	/// Resets all progress, rebuilds the buyable list from the part prefabs, grants the starter
	/// parts, clears this player's vehicles and loads "freeland_sea"; no file is written here, so
	/// the save only exists once SaveGame runs.
	/// </summary>
	public void StartNewGame(string filename){	
		
		GameObject[] all_parts = Resources.LoadAll<GameObject>("Cparts");
		buyable_parts.Clear();
		unlocked_parts.Clear();
		foreach(GameObject aa in all_parts){
			if(aa.GetComponent<cost_mapper>() && !aa.GetComponent<cost_mapper>().locked){
				BuyablePart new_bpart = new BuyablePart();
				new_bpart.part_name = aa.name;
				
				cost_mapper cost_mapper_comp = aa.GetComponent<cost_mapper>();
				new_bpart.orb_a_cost = cost_mapper_comp.orb_a_cost;
				new_bpart.orb_b_cost = cost_mapper_comp.orb_b_cost;
				new_bpart.orb_c_cost = cost_mapper_comp.orb_c_cost;
				// Unlock costs are scaled and floored, e.g. an orb_a_unlock of 7 with
				// unlock_factor 1.5 gives 10.5, stored as 10.
				new_bpart.orb_a_unlock = (int)(Mathf.Floor(cost_mapper_comp.orb_a_unlock * cost_mapper_comp.unlock_factor));
				new_bpart.orb_b_unlock = (int)(Mathf.Floor(cost_mapper_comp.orb_b_unlock * cost_mapper_comp.unlock_factor));
				new_bpart.orb_c_unlock = (int)(Mathf.Floor(cost_mapper_comp.orb_c_unlock * cost_mapper_comp.unlock_factor));
				
				
				buyable_parts.Add(new_bpart);
				
				// Holding H during the call unlocks 99 of every buyable part and, at the check
				// further down, skips the starter list.
				if(Input.GetKey(KeyCode.H)){
					UnlockedPart new_unlockedpart = new UnlockedPart();
					new_unlockedpart.part_name = aa.name;
					new_unlockedpart.part_count = 99;
					unlocked_parts.Add(new_unlockedpart);
				}
			}
		}
		
		manual_read = false;
		on_danny_tutorial = false;
		finished_danny_tutorial = false;
		finished_danny_dialoge = false;
		// Tutorial text and task index are reset directly on the sibling world_tutorial_controler,
		// since they are saved from and restored to that component.
		transform.GetComponent<world_tutorial_controler>().cur_text = string.Empty;
		transform.GetComponent<world_tutorial_controler>().cur_task_index = 0;
		
		unlocked_fast_travel = true;
		current_mission = "intro";
		sideview_tutorial = string.Empty;
		sideview_tutorial_page = 0;
		
		orb_a_new = 0;
		orb_b_new = 0;
		orb_c_new = 0;
		orb_a_count = 0;
		orb_b_count = 0;
		orb_c_count = 0;
		orb_a_total = 0;
		orb_b_total = 0;
		orb_c_total = 0;
		
		
		completed_missions.Clear();
		last_vehicle_name = string.Empty;
		last_weapon_index = 0;
		travel_location = Vector3.zero;
		
		bool no_dannyjoe_world = false;
		// When the "login" level cannot be loaded, the last four starter parts are withheld.
		if(!Application.CanStreamedLevelBeLoaded("login")){
			no_dannyjoe_world = true;
		}
		if(!Input.GetKey(KeyCode.H)){
			unlocked_parts.Clear();
			UnlockedPart new_unlocked1 = new UnlockedPart();
			new_unlocked1.part_name = "seat";
			new_unlocked1.part_count = 1;
			unlocked_parts.Add(new_unlocked1);
			UnlockedPart new_unlocked2 = new UnlockedPart();
			new_unlocked2.part_name = "fuel_tank_small";
			new_unlocked2.part_count = 2;
			unlocked_parts.Add(new_unlocked2);
			UnlockedPart new_unlocked3 = new UnlockedPart();
			new_unlocked3.part_name = "wheel_mount";
			new_unlocked3.part_count = 8;
			unlocked_parts.Add(new_unlocked3);
			UnlockedPart new_unlocked4 = new UnlockedPart();
			new_unlocked4.part_name = "110cc_atv_engine";
			new_unlocked4.part_count = 3;
			unlocked_parts.Add(new_unlocked4);
			UnlockedPart new_unlocked5 = new UnlockedPart();
			new_unlocked5.part_name = "v6_engine";
			new_unlocked5.part_count = 1;
			unlocked_parts.Add(new_unlocked5);
			UnlockedPart new_unlocked6 = new UnlockedPart();
			new_unlocked6.part_name = "glider_wing_tail";
			new_unlocked6.part_count = 4;
			unlocked_parts.Add(new_unlocked6);
			UnlockedPart new_unlocked7 = new UnlockedPart();
			// A second fuel_tank_small entry is added rather than raising the first, so the list
			// holds separate entries of 2 and 4.
			new_unlocked7.part_name = "fuel_tank_small";
			new_unlocked7.part_count = 4;
			unlocked_parts.Add(new_unlocked7);
			if(!no_dannyjoe_world){
				UnlockedPart new_unlocked8 = new UnlockedPart();
				new_unlocked8.part_name = "propellor_engine";
				new_unlocked8.part_count = 1;
				unlocked_parts.Add(new_unlocked8);
				UnlockedPart new_unlocked9 = new UnlockedPart();
				new_unlocked9.part_name = "front_light";
				new_unlocked9.part_count = 2;
				unlocked_parts.Add(new_unlocked9);
				UnlockedPart new_unlocked10 = new UnlockedPart();
				new_unlocked10.part_name = "brake_light";
				new_unlocked10.part_count = 2;
				unlocked_parts.Add(new_unlocked10);
				UnlockedPart new_unlocked11 = new UnlockedPart();
				new_unlocked11.part_name = "12V_battery";
				new_unlocked11.part_count = 3;
				unlocked_parts.Add(new_unlocked11);
			}
			
			
			Debug.Log("added unlocked starting parts");
		}
		current_savegame_name = filename;
		// Vehicles are cleared before the level load so their parts do not carry over into the new
		// game.
		ClearVehicles();
		Application.LoadLevel("freeland_sea");
		//load free_lands level
	}
	
	/// <summary>
	/// Serialises progress into the binary save, writes or refreshes its log line, stores a 256x256
	/// PNG thumbnail next to it and records the name and time; the player must exist, since its
	/// transform and controller are read.
	/// </summary>
	public void SaveGame(string filename){//////////////////
		
		//level data
		string[] level_data = new string[]{
			Application.loadedLevelName
		};
		//misssions data
		string[] cur_mission_data = new string[]{
			current_mission
		};
		// Copied into an array because the section writer takes a string array and its length
		// becomes the section count.
		string[] mission_data = new string[completed_missions.Count];
		for(int i = 0; i < completed_missions.Count; i++){
			mission_data[i] = completed_missions[i];
		}
		
		// Indexes read by LoadGame: 0 manual_read, 1 task index, 2 tutorial text, 3 to 5 the three
		// danny flags.
		string[] tir_data = new string[]{
			manual_read.ToString(),
			transform.GetComponent<world_tutorial_controler>().cur_task_index.ToString(),
			transform.GetComponent<world_tutorial_controler>().cur_text,
			on_danny_tutorial.ToString(),
			finished_danny_tutorial.ToString(),
			finished_danny_dialoge.ToString()
		};
		
		string[] svt_data = new string[]{
			sideview_tutorial,
			sideview_tutorial_page.ToString()
		};
		
		string[] eto_data = new string[]{
			orb_a_new.ToString(),
			orb_b_new.ToString(),
			orb_c_new.ToString(),
			orb_a_count.ToString(),
			orb_b_count.ToString(),
			orb_c_count.ToString(),
			orb_a_total.ToString(),
			orb_b_total.ToString(),
			orb_c_total.ToString()
		};
		//player data
		Vector3 player_pos = player.position;
		// A null player here stops the save before anything is written.
		Vector3 player_rot = player.eulerAngles;
		string player_vehicle_name = player.GetComponent<player_controler>().current_vehicle_name;
		int player_weapon_index = player.GetComponent<player_controler>().weapon_index;
		// All player state goes into one '*'-joined string: name, position x y z, rotation x y z,
		// vehicle name, weapon index, unlocked_fast_travel; LoadGame reads fields 1 to 9 and
		// ignores the name.
		string[] player_data = new string[]{
			((player.gameObject).name + "*" + player_pos.x.ToString() + "*" + player_pos.y.ToString() + "*" + player_pos.z.ToString() + "*" +
				player_rot.x.ToString() + "*" + player_rot.y.ToString() + "*" + player_rot.z.ToString() + "*" + player_vehicle_name + "*" + player_weapon_index.ToString() +
				"*" + unlocked_fast_travel.ToString())
		};
		// Each entry becomes "name*count"; newly_found is not stored, and LoadGame restores it as
		// false.
		string[] unlockedparts_data = new string[unlocked_parts.Count];
		for(int i = 0; i < unlocked_parts.Count; i++){
			string part_name = unlocked_parts[i].part_name;
			int part_count = unlocked_parts[i].part_count;
			unlockedparts_data[i] = (part_name + "*" + part_count.ToString());
		}
		string[] buyableparts_data = new string[buyable_parts.Count];
		for(int i = 0; i < buyable_parts.Count; i++){
			string part_name = buyable_parts[i].part_name;
			int orb_a_cost = buyable_parts[i].orb_a_cost;
			int orb_b_cost = buyable_parts[i].orb_b_cost;
			int orb_c_cost = buyable_parts[i].orb_c_cost;
			int orb_a_unlock = buyable_parts[i].orb_a_unlock;
			int orb_b_unlock = buyable_parts[i].orb_b_unlock;
			int orb_c_unlock = buyable_parts[i].orb_c_unlock;
			int orb_a_inned = buyable_parts[i].orb_a_inned;
			int orb_b_inned = buyable_parts[i].orb_b_inned;
			int orb_c_inned = buyable_parts[i].orb_c_inned;
			
			// Ten '*'-separated fields: name, three costs, three unlock amounts and three inned
			// amounts, read back by LoadGame in the same positions.
			buyableparts_data[i] = (part_name + "*" + orb_a_cost.ToString() + "*" + orb_b_cost.ToString() + "*" + orb_c_cost.ToString() + "*" +
				orb_a_unlock.ToString() + "*" + orb_b_unlock.ToString() + "*" + orb_c_unlock.ToString() + "*" +
				orb_a_inned.ToString() + "*" + orb_b_inned.ToString() + "*" + orb_c_inned.ToString());
		}
		MemoryStream match_buffer = new MemoryStream();
	    BinaryWriter buf = new BinaryWriter(match_buffer);
	    // The prefix comes first so LoadGame can reject a file of a different format before
	    // reading any section.
	    buf.Write((ushort)savegame_prefix);

        // Each section is its ushort string count followed by the strings; LoadGame reads the nine
        // sections in exactly this order, so adding or moving one means changing both methods and
        // savegame_prefix.
        buf.Write((ushort)level_data.Length);
        WriteStringArrayBytes(level_data, buf);
		

        //current misson data
        buf.Write((ushort)cur_mission_data.Length);
        WriteStringArrayBytes(cur_mission_data, buf);
		
		//misson data
        buf.Write((ushort)mission_data.Length);
        WriteStringArrayBytes(mission_data, buf);
		
		//tutorial controller data
        buf.Write((ushort)tir_data.Length);
        WriteStringArrayBytes(tir_data, buf);
		
		//save_to_tutorial
        buf.Write((ushort)svt_data.Length);
        WriteStringArrayBytes(svt_data, buf);
		
		//earned_a-b-c
        buf.Write((ushort)eto_data.Length);
        WriteStringArrayBytes(eto_data, buf);
		
		//player data
        buf.Write((ushort)player_data.Length);
        WriteStringArrayBytes(player_data, buf);
        //unlocked parts data
        buf.Write((ushort)unlockedparts_data.Length);
        WriteStringArrayBytes(unlockedparts_data, buf);
        //buyable parts data
        buf.Write((ushort)buyableparts_data.Length);
        WriteStringArrayBytes(buyableparts_data, buf);
		
		// Closing the writer also closes the MemoryStream, but MemoryStream.ToArray still returns
		// the contents after it is closed.
		buf.Close();
		
		// The log is updated before the file is written: an existing save only gets a fresh time,
		// a new one gets a new line.
		if(File.Exists(root_url + filename + ".txt")){
			UpdateSaveGameTime(filename);
		}
		else{
			AddSaveGame(filename);
		}
		// FileMode.Create truncates an existing save, so the old contents are fully replaced.
		FileStream file = new FileStream(root_url + filename + ".txt", FileMode.Create); // creates a file with pathname "path_name"
		var bytes = match_buffer.ToArray();
		file.Write(bytes, 0, bytes.Length); // writes to file
		file.Close(); // releases allocated system resources back to the OS
		
		// The thumbnail is taken from the main camera's position and rotation and saved under the
		// same name with a .png extension.
		byte[] picture_bytes = CameraTakeScreenshot(Camera.main, 256, 256);
		File.WriteAllBytes(root_url + filename + ".png", picture_bytes);
		
		
		current_savegame_name = filename;
		last_savegame_time = Time.time;
	}
	
	/// <summary>
	/// Coroutine that restores a save by name; an empty name gets the next free savegame name, and
	/// an empty name or a missing file both lead to StartNewGame instead of a load.
	/// </summary>
	public IEnumerator LoadGame(string filename){//////////
		
		if((filename == string.Empty || !File.Exists(root_url + filename + ".txt"))){
			Debug.Log("file not found so NEWGAME " + filename);
			if(filename == string.Empty){
				filename = GetNewSaveGameName();
				Debug.Log("new filename = " + filename);
			}
			StartNewGame(filename);
			yield break;
		}
		Debug.Log("LOAD GAME");
		travel_location = Vector3.zero;
		byte[] bytes = File.ReadAllBytes(root_url + filename + ".txt");
		BinaryReader buf = new BinaryReader(new MemoryStream(bytes));
		int prefix = buf.ReadUInt16();
		// A different prefix means the layout cannot be trusted, so a new game is started under
		// the same file name.
		if(prefix != savegame_prefix){
			Debug.Log("savegame is outdated");
			buf.Close();
			
			StartNewGame(filename);
			
			// Two frames give the freshly loaded level time to create its Player, whose menu
			// camera shows the timed error message.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			
			StartCoroutine(GameObject.FindGameObjectWithTag("Player").GetComponent<player_controler>().menu_camera.GetComponent<worldmenu_controler>().ShowErrorTimed("Your save file is outdated, starting new game instead. You don't have to unlock parts anymore and the tutorial has been reshaped entirely.", 12.0f));
			yield break;
		}
		
        // Each section's array is sized from its ushort count and filled in the order SaveGame
        // wrote them.
        string[] level_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(level_data, buf);
		
		string[] cur_mission_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(cur_mission_data, buf);
		
		string[] mission_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(mission_data, buf);
		
		string[] tir_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(tir_data, buf);
		
		string[] svt_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(svt_data, buf);
		
		string[] eto_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(eto_data, buf);
				
        string[] player_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(player_data, buf);
		
        string[] unlockedparts_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(unlockedparts_data, buf);
		
        string[] buyableparts_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(buyableparts_data, buf);

        buf.Close();
		
		//load all level , player and gametype stats
		
		current_mission = cur_mission_data[0];
		completed_missions.Clear();
		foreach(string cm in mission_data){
			completed_missions.Add(cm);
		}
		

		// Old vehicles are destroyed before the saved level loads.
		ClearVehicles();
		
		
		// tir_data indexes follow SaveGame: 0 manual_read, 3 to 5 the danny flags; 1 and 2 go to
		// the tutorial controller below.
		manual_read = bool.Parse(tir_data[0]);
		on_danny_tutorial = bool.Parse(tir_data[3]);
		finished_danny_tutorial = bool.Parse(tir_data[4]);
		finished_danny_dialoge = bool.Parse(tir_data[5]);
		
		orb_a_new = int.Parse(eto_data[0]);
		orb_b_new = int.Parse(eto_data[1]);
		orb_c_new = int.Parse(eto_data[2]);
		orb_a_count = int.Parse(eto_data[3]);
		orb_b_count = int.Parse(eto_data[4]);
		orb_c_count = int.Parse(eto_data[5]);
		orb_a_total = int.Parse(eto_data[6]);
		orb_b_total = int.Parse(eto_data[7]);
		orb_c_total = int.Parse(eto_data[8]);
		
		transform.GetComponent<world_tutorial_controler>().cur_text = tir_data[2];
		transform.GetComponent<world_tutorial_controler>().cur_task_index = int.Parse(tir_data[1]);

		Debug.Log("Load game laods level : " + level_data[0]);
		// The level change is not complete at once; this object survives it, and the coroutine
		// waits two frames so the new scene's Player can be found.
		Application.LoadLevel(level_data[0]);
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		// Rebinds player and menu_camera to the Player of the newly loaded scene before the saved
		// player state is applied to it.
		if((player = GameObject.FindGameObjectWithTag("Player").transform) != null){
			player = GameObject.FindGameObjectWithTag("Player").transform;
			menu_camera = player.GetComponent<player_controler>().menu_camera;
		}
		
		sideview_tutorial = svt_data[0];
		sideview_tutorial_page = int.Parse(svt_data[1]);
		
		// Field 0 of the player string is the object name and is skipped; fields 1 to 3 give the
		// respawn position, 4 to 6 the Euler rotation, 7 the vehicle name, 8 the weapon index and
		// 9 the fast-travel flag.
		string[] player_data_split = player_data[0].Split('*');
		player.GetComponent<player_controler>().RespawnPlayer(new Vector3(float.Parse(player_data_split[1]), float.Parse(player_data_split[2]), 
			float.Parse(player_data_split[3])));
		player.eulerAngles = new Vector3(float.Parse(player_data_split[4]), float.Parse(player_data_split[5]), float.Parse(player_data_split[6]));
		player.GetComponent<player_controler>().SetCurrentVehicleName(player_data_split[7]);
		player.GetComponent<player_controler>().SwitchWeapon(int.Parse(player_data_split[8]));
		unlocked_fast_travel = bool.Parse(player_data_split[9]);
		
		// The list is rebuilt only from the file, with no part marked newly found.
		unlocked_parts.Clear();
		foreach(string up_data in unlockedparts_data){
			string[] up_data_split = up_data.Split('*');
			UnlockedPart new_unlockedpart = new UnlockedPart();
			new_unlockedpart.part_name = up_data_split[0];
			new_unlockedpart.part_count = int.Parse(up_data_split[1]);
			new_unlockedpart.newly_found = false;
			unlocked_parts.Add(new_unlockedpart);
		}
		
				
		// Saved buyable entries keep their stored costs even if their prefab's cost_mapper values
		// have changed since.
		buyable_parts.Clear();
		foreach(string bp_data in buyableparts_data){
			
			string[] bp_data_split = bp_data.Split('*');
			BuyablePart new_buyablepart = new BuyablePart();
			new_buyablepart.part_name = bp_data_split[0];
			new_buyablepart.orb_a_cost = int.Parse(bp_data_split[1]);
			new_buyablepart.orb_b_cost = int.Parse(bp_data_split[2]);
			new_buyablepart.orb_c_cost = int.Parse(bp_data_split[3]);
			new_buyablepart.orb_a_unlock = int.Parse(bp_data_split[4]);
			new_buyablepart.orb_b_unlock = int.Parse(bp_data_split[5]);
			new_buyablepart.orb_c_unlock = int.Parse(bp_data_split[6]);
			new_buyablepart.orb_a_inned = int.Parse(bp_data_split[7]);
			new_buyablepart.orb_b_inned = int.Parse(bp_data_split[8]);
			new_buyablepart.orb_c_inned = int.Parse(bp_data_split[9]);
			buyable_parts.Add(new_buyablepart);
			
		}
		
		// Any unlocked part prefab missing from the saved list is appended with costs computed as
		// in StartNewGame, so parts added after the save was made become buyable.
		GameObject[] cparts = Resources.LoadAll<GameObject>("Cparts");
		
		foreach(GameObject obj in cparts){
			bool found = false;
			foreach(BuyablePart bp in buyable_parts){
				if(bp.part_name == obj.name){
					found = true;
					break;
				}
			}
			if(!found && obj.GetComponent<cost_mapper>() != null && !obj.GetComponent<cost_mapper>().locked){
				BuyablePart n_bp = new BuyablePart();
				n_bp.part_name = obj.name;
				
				cost_mapper cm = obj.GetComponent<cost_mapper>();
				n_bp.orb_a_cost = cm.orb_a_cost;
				n_bp.orb_b_cost = cm.orb_b_cost;
				n_bp.orb_c_cost = cm.orb_c_cost;
				n_bp.orb_a_unlock = (int)(Mathf.Floor(cm.orb_a_unlock * cm.unlock_factor));
				n_bp.orb_b_unlock = (int)(Mathf.Floor(cm.orb_b_unlock * cm.unlock_factor));
				n_bp.orb_c_unlock = (int)(Mathf.Floor(cm.orb_c_unlock * cm.unlock_factor));
								
				buyable_parts.Add(n_bp);
			}
			
		}
		
		//temp update savegame name since we loaded it
		current_savegame_name = filename;
	}
	
	/// <summary>
	/// Returns the log lines as "name*time" strings, or an empty list when no log exists.
	/// </summary>
	public List<string> ReadSaveGames(){
		List<string> sl = new List<string>();
		if(!File.Exists(root_url + "savegame_log.txt")){
			return sl;
		}
		StreamReader file = new StreamReader(root_url + "savegame_log.txt");
		string line;
		while((line = file.ReadLine()) != null) {
			sl.Add(line);
        }
		file.Close();
		return sl;
		
	}
	
	/// <summary>
	/// Builds "hour:minute:second-month:day:year" with no zero padding, e.g. a time of 9:05:03
	/// gives "9:5:3" before the dash; GetLastSaveGame depends on this field order.
	/// </summary>
	public string GetSaveGameTime(){
		return System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString() + ":" + System.DateTime.Now.Second.ToString() + "-"
		 + System.DateTime.Now.Month.ToString() + ":" + System.DateTime.Now.Day.ToString() + ":" + System.DateTime.Now.Year.ToString();
	}
	
	/// <summary>
	/// Converts each logged time to an approximate second count and returns the name of the newest
	/// entry; an empty log gives an empty string.
	/// </summary>
	public string GetLastSaveGame(){//returns last savegame path
		if(!File.Exists(root_url + "savegame_log.txt")){
			Debug.Log("savegamelog not found");
			return string.Empty;
		}
		List<string> savegames = ReadSaveGames();
		string latest_path = string.Empty;
		long latest_time = 0;
		foreach(string aa in savegames){
			string[] stime = aa.Split('*');
			// Fields are taken by position whatever the variable names say: time part 0, 1, 2 are
			// hour, minute, second and date part 0, 1, 2 are month, day, year.
			string full_time = stime[1];
			string a_time = (full_time.Split('-')[0]);
			string b_time = (full_time.Split('-')[1]);
			long aS = long.Parse(a_time.Split(':')[0]);
			long aM = long.Parse(a_time.Split(':')[1]); 
			long aH =  long.Parse(a_time.Split(':')[2]);
			long bD = long.Parse(b_time.Split(':')[0]);
			long bM = long.Parse(b_time.Split(':')[1]); 
			long bY = long.Parse(b_time.Split(':')[2]);
			// Months count as 30 days and years as 12 such months, e.g. "10:0:5" in the time part
			// contributes 10*3600 + 0 + 5 = 36005 seconds; only ordering matters, and on equal
			// values the earlier line wins because of the strict comparison.
			long my_time = aH + aM * 60 + aS * 60 * 60 + bM * 24 * 60 * 60 + bD * 30 * 24 * 60 * 60 + bY * 12 * 30 * 24 * 60 * 60;
			if(my_time > latest_time){
				latest_path = aa;
				latest_time = my_time;
			}
		}
		return latest_path.Split('*')[0];
	}
	
	/// <summary>
	/// Finds the largest trailing number among logged names and returns one above it, e.g.
	/// savegame1 and savegame4 give savegame5; the count starts at 1, so an existing but empty log
	/// gives savegame2.
	/// </summary>
	public string GetNewSaveGameName(){
		if(!File.Exists(root_url + "savegame_log.txt")){
			return "savegame1";
		}
		List<string> savegames = ReadSaveGames();
		int latest_index = 1;
		foreach(string aa in savegames){
			string cur_name = aa.Split('*')[0];
			int digit_start = cur_name.Length;
			// Walks back from the end of the name over digits; every logged name must end in a
			// digit, since int.Parse of the empty remainder throws.
			while(digit_start > 0 && char.IsDigit(cur_name[digit_start - 1])){
				digit_start--;
			}
			int cur_index = int.Parse(cur_name.Substring(digit_start));
			if(cur_index > latest_index){
				latest_index = cur_index;
			}
		}
		return "savegame" + (latest_index + 1).ToString();
	}
	
	/// <summary>
	/// Rewrites the whole log, giving every line whose name matches a fresh timestamp and keeping
	/// the others as they were.
	/// </summary>
	private void UpdateSaveGameTime(string savegame_name){
		List<string> savegames = ReadSaveGames();
		List<string> conv_savegames = new List<string>();
		foreach(string aa in savegames){
			string name = aa.Split('*')[0];
			if(name == savegame_name){
				conv_savegames.Add(name + "*" + GetSaveGameTime());
			}
			else{
				conv_savegames.Add(aa);
			}
		}
		StreamWriter writer = new StreamWriter(root_url + "savegame_log.txt", false);
		foreach(string aa in conv_savegames){
			writer.WriteLine(aa);
		}
		writer.Close();

	}
	/// <summary>
	/// Appends a new "name*time" line and rewrites the whole log.
	/// </summary>
	private void AddSaveGame(string savegame_name){
		List<string> savegames = ReadSaveGames();
		savegames.Add(savegame_name + "*" + GetSaveGameTime());
		StreamWriter writer = new StreamWriter(root_url + "savegame_log.txt", false);
		foreach(string aa in savegames){
			writer.WriteLine(aa);
		}
		writer.Close();
	}
	/// <summary>
	/// Removes only the first log line with the given name; the save and thumbnail files on disk
	/// are left in place.
	/// </summary>
	public void RemoveSaveGame(string savegame_name){
		List<string> savegames = ReadSaveGames();
		for(int i = 0; i < savegames.Count; i++){
			if(savegames[i].Split('*')[0] == savegame_name){
				savegames.RemoveAt(i);
				break;
			}
		}
		StreamWriter writer = new StreamWriter(root_url + "savegame_log.txt", false);
		foreach(string aa in savegames){
			writer.WriteLine(aa);
		}
		writer.Close();
	}
	/// <summary>
	/// Renders one frame from a temporary copy of picture_cam placed at the given camera's pose
	/// into an off-screen texture and returns it as PNG bytes; the given camera itself is only used
	/// for its position and rotation.
	/// </summary>
	public byte[] CameraTakeScreenshot ( Camera camera ,  int resWidth , int resHeight ) { 
		Transform ss_cam = (Instantiate(picture_cam, camera.transform.position, camera.transform.rotation) as Transform);
		Camera screenshot_cam = ss_cam.GetComponent<Camera>();
     	RenderTexture rt = new RenderTexture (resWidth , resHeight , 24);
     	screenshot_cam.targetTexture = rt ;
     	Texture2D screenShot = new Texture2D (resWidth , resHeight, TextureFormat.RGB24, false); 
      
     	screenshot_cam.Render () ;
     	// ReadPixels copies from the active render texture, so rt is made active for the read and
     	// reset to null afterwards.
     	RenderTexture.active = rt ;
     	screenShot.ReadPixels(new Rect(0 , 0 , resWidth , resHeight) , 0 , 0 ) ;
     	RenderTexture.active = null ; 
     	// The render texture, temporary camera and Texture2D are destroyed so repeated saves do
     	// not accumulate objects.
     	Destroy(rt);
		
     	Destroy(ss_cam.gameObject);
		byte[] bytes = screenShot.EncodeToPNG ();
     	Destroy(screenShot);
     	return bytes;
	}
	
	
	
	//help:
	
	private List<Transform> GetFindablePartTransforms(){
		// Gathers the transforms of every object tagged "findpart" in the loaded scenes.
		List<Transform> tlist = new List<Transform>();
		GameObject[] objs = GameObject.FindGameObjectsWithTag("findpart");
		foreach(GameObject aa in objs){
			tlist.Add(aa.transform);
		}
		return tlist;
	}
	
	private List<Transform> GetFindableSchematicTransforms(){
		// Gathers the transforms of every object tagged "findschematic".
		List<Transform> tlist = new List<Transform>();
		GameObject[] objs = GameObject.FindGameObjectsWithTag("findschematic");
		foreach(GameObject aa in objs){
			tlist.Add(aa.transform);
		}
		return tlist;
	}
	private List<Transform> GetFindableArtifactTransforms(){
		// Gathers the transforms of every object tagged "artifact".
		List<Transform> tlist = new List<Transform>();
		GameObject[] objs = GameObject.FindGameObjectsWithTag("artifact");
		foreach(GameObject aa in objs){
			tlist.Add(aa.transform);
		}
		return tlist;
	}
	
	
	//SETTINGS////////////////////////////////////
	public void LoadNewSettings(){
		// Resets every setting to its default, mirrors the values into the settings panel when one
		// exists, applies them and writes settings.txt, so a missing or outdated file is replaced.
		Debug.Log("LOADED NEW SETTINGS");
		settings_speakermode = "Stereo";
		settings_gamevolume = 1.0f;
		settings_ambientvolume = 0.6f;
		settings_musicvolume = 0.3f;
		settings_gamevolumeon = true;
		settings_ambientvolumeon = true;
		settings_musicvolumeon = true;

		settings_fullscreen = true;
		// The default resolution is the screen's current one, in the same "width/height" form
		// ApplyResolution parses.
		Resolution temp_res = Screen.currentResolution;
		settings_resolution = temp_res.width.ToString() + "/" + temp_res.height.ToString();
		settings_viewdistance = 1f;
		// A slider value of 0.5 maps to 60 degrees in ApplySettings.
		settings_fov = 0.5f;
		settings_texturequality = "FullRes";
		settings_threedistance = 0.5f;
		settings_usegrass = false;
		settings_grassdetail = "High";
		settings_shadows = true;
		settings_shadowdistance = 0.2f;
		settings_shadowquallity = "High";
		settings_aa = false;
		settings_depthoffield = false;
		settings_bloom = true;
		settings_volumetriclight = true;
		settings_motionblur = false;
		settings_vsync = false;
		settings_looksensitivity = 0.3f;
		settings_subtitles = true;
		
		// The panel is only updated when the current scene has a menu camera with a SettingsPanel
		// child.
		if(menu_camera != null){
			if(menu_camera.Find("SettingsPanel") != null){
			menu_camera.Find("SettingsPanel/SpeakerMode/SpeakerMode").GetComponent<UIPopupList>().selection = settings_speakermode;
			menu_camera.Find("SettingsPanel/GameVolume/GameVolumeSlider").GetComponent<UISlider>().sliderValue = settings_gamevolume;
			menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeSlider").GetComponent<UISlider>().sliderValue = settings_ambientvolume;
			menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeSlider").GetComponent<UISlider>().sliderValue = settings_musicvolume;
			
			menu_camera.Find("SettingsPanel/GameVolume/GameVolumeOn").GetComponent<UICheckbox>().isChecked = settings_gamevolumeon;
			menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeOn").GetComponent<UICheckbox>().isChecked = settings_ambientvolumeon;
			menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeOn").GetComponent<UICheckbox>().isChecked = settings_musicvolumeon;
			menu_camera.Find("SettingsPanel/FullScreen/FullScreenOn").GetComponent<UICheckbox>().isChecked = settings_fullscreen;

			menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection = settings_resolution;
			UIPopupList res_popup = menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>();
			List<string> res_list = new List<string>();
			Resolution[] total_res = Screen.resolutions;
			foreach(Resolution aa in total_res){
				// Only modes at least 768 pixels tall are offered, e.g. 1366/768 is listed and
				// 1280/720 is not.
				if(aa.height >= 768){
					res_list.Add(aa.width.ToString() + "/" + aa.height.ToString());
				}
			}
			res_popup.items = res_list;
			
			menu_camera.Find("SettingsPanel/ViewDistance/ViewDistanceSlider").GetComponent<UISlider>().sliderValue = settings_viewdistance;
			menu_camera.Find("SettingsPanel/FOV/FOVSlider").GetComponent<UISlider>().sliderValue = settings_fov;
			// The label shows the degrees ApplySettings will use, e.g. a slider value of 0.75
			// shows 65.
			menu_camera.Find("SettingsPanel/FOV/FOVValue").GetComponent<UILabel>().text = (60.0f + ((settings_fov - 0.5f) * 20.0f)).ToString();
			
			menu_camera.Find("SettingsPanel/TextureQuality/TQ").GetComponent<UIPopupList>().selection = settings_texturequality;
			menu_camera.Find("SettingsPanel/ThreeDistance/ThreeDistanceSlider").GetComponent<UISlider>().sliderValue = settings_threedistance;
			menu_camera.Find("SettingsPanel/Grass/GrassOn").GetComponent<UICheckbox>().isChecked = settings_usegrass;
			menu_camera.Find("SettingsPanel/GrassDetail/GrassDetail").GetComponent<UIPopupList>().selection = settings_grassdetail;
			
			menu_camera.Find("SettingsPanel/Shadows/ShadowsOn").GetComponent<UICheckbox>().isChecked = settings_shadows;
			menu_camera.Find("SettingsPanel/ShadowDistance/ShadowDistanceSlider").GetComponent<UISlider>().sliderValue = settings_shadowdistance;
			menu_camera.Find("SettingsPanel/ShadowQuallity/ShadowQuallity").GetComponent<UIPopupList>().selection = settings_shadowquallity;
			
			menu_camera.Find("SettingsPanel/AA/AAOn").GetComponent<UICheckbox>().isChecked = settings_aa;
			menu_camera.Find("SettingsPanel/DepthOfField/DepthOfFieldOn").GetComponent<UICheckbox>().isChecked = settings_depthoffield;
			menu_camera.Find("SettingsPanel/Bloom/BloomOn").GetComponent<UICheckbox>().isChecked = settings_bloom;
			menu_camera.Find("SettingsPanel/VolumetricLight/VolumetricLightOn").GetComponent<UICheckbox>().isChecked = settings_volumetriclight;
			menu_camera.Find("SettingsPanel/MotionBlur/MotionBlurOn").GetComponent<UICheckbox>().isChecked = settings_motionblur;
			menu_camera.Find("SettingsPanel/vSync/vSyncOn").GetComponent<UICheckbox>().isChecked = settings_vsync;
			
			menu_camera.Find("SettingsPanel/LookSensitivity/LookSensitivitySlider").GetComponent<UISlider>().sliderValue = settings_looksensitivity;
			
			menu_camera.Find("SettingsPanel/Subtitles/SubtitlesOn").GetComponent<UICheckbox>().isChecked = settings_subtitles;
			}
		}
		
		// Apply before save so the engine reflects the defaults even if the file write fails.
		ApplySettings();
		SaveSettings();
	}
	/// <summary>
	/// Reads settings.txt into the fields and mirrors them into the settings panel, without
	/// applying them; callers follow it with ApplySettings.
	/// </summary>
	public void LoadSettings(){
		
		if(!File.Exists(root_url + "settings.txt")){
			
			LoadNewSettings();
			return;
		}
		byte[] bytes = File.ReadAllBytes(root_url + "settings.txt");
		BinaryReader buf = new BinaryReader(new MemoryStream(bytes));
		int prefix = buf.ReadUInt16();
		if(prefix != settings_prefix){
			buf.Close();
			Debug.Log("you have an outdated settings file");
			LoadNewSettings();
			return;
		}
        // The string count is read from the file, but exactly 26 entries are then parsed by index,
        // matching the order SaveSettings writes.
        string[] settings_data = new string[buf.ReadUInt16()];
        ReadStringArrayBytes(settings_data, buf);
		
		settings_speakermode = settings_data[0];
		settings_gamevolume = float.Parse(settings_data[1]);
		settings_ambientvolume = float.Parse(settings_data[2]);
		settings_musicvolume = float.Parse(settings_data[3]);
		settings_gamevolumeon = bool.Parse(settings_data[4]);
		settings_ambientvolumeon = bool.Parse(settings_data[5]);
		settings_musicvolumeon = bool.Parse(settings_data[6]);
		settings_fullscreen = bool.Parse(settings_data[7]);
		settings_resolution = settings_data[8];
		// The loaded resolution also becomes the revert target.
		previouce_resolution = settings_resolution;
		settings_viewdistance = float.Parse(settings_data[9]);
		settings_fov = float.Parse(settings_data[10]);
		settings_texturequality = settings_data[11];
		settings_threedistance = float.Parse(settings_data[12]);
		settings_usegrass = bool.Parse(settings_data[13]);
		settings_grassdetail = settings_data[14];
		settings_shadows = bool.Parse(settings_data[15]);
		settings_shadowdistance = float.Parse(settings_data[16]);
		settings_shadowquallity = settings_data[17];
		settings_aa = bool.Parse(settings_data[18]);
		settings_depthoffield = bool.Parse(settings_data[19]);
		settings_bloom = bool.Parse(settings_data[20]);
		settings_volumetriclight = bool.Parse(settings_data[21]);
		settings_motionblur = bool.Parse(settings_data[22]);
		settings_vsync = bool.Parse(settings_data[23]);
		settings_looksensitivity = float.Parse(settings_data[24]);
		settings_subtitles = bool.Parse(settings_data[25]);
		
		
		//settings on menu
		if(menu_camera != null && menu_camera.Find("SettingsPanel") != null){
			menu_camera.Find("SettingsPanel/SpeakerMode/SpeakerMode").GetComponent<UIPopupList>().selection = settings_speakermode;
			menu_camera.Find("SettingsPanel/GameVolume/GameVolumeSlider").GetComponent<UISlider>().sliderValue = settings_gamevolume;
			menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeSlider").GetComponent<UISlider>().sliderValue = settings_ambientvolume;
			menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeSlider").GetComponent<UISlider>().sliderValue = settings_musicvolume;
			
			menu_camera.Find("SettingsPanel/GameVolume/GameVolumeOn").GetComponent<UICheckbox>().isChecked = settings_gamevolumeon;
			menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeOn").GetComponent<UICheckbox>().isChecked = settings_ambientvolumeon;
			menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeOn").GetComponent<UICheckbox>().isChecked = settings_musicvolumeon;
			menu_camera.Find("SettingsPanel/FullScreen/FullScreenOn").GetComponent<UICheckbox>().isChecked = settings_fullscreen;

			menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection = settings_resolution;
			UIPopupList res_popup = menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>();
			List<string> res_list = new List<string>();
			Resolution[] total_res = Screen.resolutions;
			foreach(Resolution aa in total_res){
				if(aa.height >= 768){
					res_list.Add(aa.width.ToString() + "/" + aa.height.ToString());
				}
			}
			res_popup.items = res_list;
			
			menu_camera.Find("SettingsPanel/ViewDistance/ViewDistanceSlider").GetComponent<UISlider>().sliderValue = settings_viewdistance;
			menu_camera.Find("SettingsPanel/FOV/FOVSlider").GetComponent<UISlider>().sliderValue = settings_fov;
			menu_camera.Find("SettingsPanel/FOV/FOVValue").GetComponent<UILabel>().text = (60.0f + ((settings_fov - 0.5f) * 20.0f)).ToString();
			
			menu_camera.Find("SettingsPanel/TextureQuality/TQ").GetComponent<UIPopupList>().selection = settings_texturequality;
			menu_camera.Find("SettingsPanel/ThreeDistance/ThreeDistanceSlider").GetComponent<UISlider>().sliderValue = settings_threedistance;
			menu_camera.Find("SettingsPanel/Grass/GrassOn").GetComponent<UICheckbox>().isChecked = settings_usegrass;
			menu_camera.Find("SettingsPanel/GrassDetail/GrassDetail").GetComponent<UIPopupList>().selection = settings_grassdetail;
			
			menu_camera.Find("SettingsPanel/Shadows/ShadowsOn").GetComponent<UICheckbox>().isChecked = settings_shadows;
			menu_camera.Find("SettingsPanel/ShadowDistance/ShadowDistanceSlider").GetComponent<UISlider>().sliderValue = settings_shadowdistance;
			menu_camera.Find("SettingsPanel/ShadowQuallity/ShadowQuallity").GetComponent<UIPopupList>().selection = settings_shadowquallity;
			
			menu_camera.Find("SettingsPanel/AA/AAOn").GetComponent<UICheckbox>().isChecked = settings_aa;
			menu_camera.Find("SettingsPanel/DepthOfField/DepthOfFieldOn").GetComponent<UICheckbox>().isChecked = settings_depthoffield;
			menu_camera.Find("SettingsPanel/Bloom/BloomOn").GetComponent<UICheckbox>().isChecked = settings_bloom;
			menu_camera.Find("SettingsPanel/VolumetricLight/VolumetricLightOn").GetComponent<UICheckbox>().isChecked = settings_volumetriclight;
			menu_camera.Find("SettingsPanel/MotionBlur/MotionBlurOn").GetComponent<UICheckbox>().isChecked = settings_motionblur;
			menu_camera.Find("SettingsPanel/vSync/vSyncOn").GetComponent<UICheckbox>().isChecked = settings_vsync;
			
			menu_camera.Find("SettingsPanel/LookSensitivity/LookSensitivitySlider").GetComponent<UISlider>().sliderValue = settings_looksensitivity;
			
			menu_camera.Find("SettingsPanel/Subtitles/SubtitlesOn").GetComponent<UICheckbox>().isChecked = settings_subtitles;
		}
		
		
	}
	/// <summary>
	/// Writes the settings in index order 0 to 25 after the prefix and count, then refreshes the
	/// settings panel from the fields.
	/// </summary>
	public void SaveSettings(){
		//level data
		string[] settings_data = new string[]{
			settings_speakermode,
			settings_gamevolume.ToString(),
			settings_ambientvolume.ToString(),
			settings_musicvolume.ToString(),
			settings_gamevolumeon.ToString(),
			settings_ambientvolumeon.ToString(),
			settings_musicvolumeon.ToString(),
			settings_fullscreen.ToString(),
			settings_resolution,
			settings_viewdistance.ToString(),
			settings_fov.ToString(),
			settings_texturequality,
			settings_threedistance.ToString(),
			settings_usegrass.ToString(),
			settings_grassdetail,
			settings_shadows.ToString(),
			settings_shadowdistance.ToString(),
			settings_shadowquallity,
			settings_aa.ToString(),
			settings_depthoffield.ToString(),
			settings_bloom.ToString(),
			settings_volumetriclight.ToString(),
			settings_motionblur.ToString(),
			settings_vsync.ToString(),
			settings_looksensitivity.ToString(),
			settings_subtitles.ToString()
		};
		

		MemoryStream match_buffer = new MemoryStream();
	    BinaryWriter buf = new BinaryWriter(match_buffer);
	    buf.Write((ushort)settings_prefix);

        buf.Write((ushort)settings_data.Length);
        WriteStringArrayBytes(settings_data, buf);
		
		buf.Close();
		FileStream file = new FileStream(root_url + "settings.txt", FileMode.Create); // creates a file with pathname "path_name"
		var bytes = match_buffer.ToArray();
		file.Write(bytes, 0, bytes.Length); // writes to file
		file.Close(); // releases allocated system resources back to the OS
		
		
		if(menu_camera != null && menu_camera.Find("SettingsPanel") != null){
			menu_camera.Find("SettingsPanel/SpeakerMode/SpeakerMode").GetComponent<UIPopupList>().selection = settings_speakermode;
			menu_camera.Find("SettingsPanel/GameVolume/GameVolumeSlider").GetComponent<UISlider>().sliderValue = settings_gamevolume;
			menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeSlider").GetComponent<UISlider>().sliderValue = settings_ambientvolume;
			menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeSlider").GetComponent<UISlider>().sliderValue = settings_musicvolume;
			
			menu_camera.Find("SettingsPanel/GameVolume/GameVolumeOn").GetComponent<UICheckbox>().isChecked = settings_gamevolumeon;
			menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeOn").GetComponent<UICheckbox>().isChecked = settings_ambientvolumeon;
			menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeOn").GetComponent<UICheckbox>().isChecked = settings_musicvolumeon;
			menu_camera.Find("SettingsPanel/FullScreen/FullScreenOn").GetComponent<UICheckbox>().isChecked = settings_fullscreen;

			menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection = settings_resolution;
			UIPopupList res_popup = menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>();
			List<string> res_list = new List<string>();
			Resolution[] total_res = Screen.resolutions;
			foreach(Resolution aa in total_res){
				if(aa.height >= 768){
					res_list.Add(aa.width.ToString() + "/" + aa.height.ToString());
				}
			}
			res_popup.items = res_list;
			
			menu_camera.Find("SettingsPanel/ViewDistance/ViewDistanceSlider").GetComponent<UISlider>().sliderValue = settings_viewdistance;
			menu_camera.Find("SettingsPanel/FOV/FOVSlider").GetComponent<UISlider>().sliderValue = settings_fov;
			menu_camera.Find("SettingsPanel/FOV/FOVValue").GetComponent<UILabel>().text = (60.0f + ((settings_fov - 0.5f) * 20.0f)).ToString();
			
			menu_camera.Find("SettingsPanel/TextureQuality/TQ").GetComponent<UIPopupList>().selection = settings_texturequality;
			menu_camera.Find("SettingsPanel/ThreeDistance/ThreeDistanceSlider").GetComponent<UISlider>().sliderValue = settings_threedistance;
			menu_camera.Find("SettingsPanel/Grass/GrassOn").GetComponent<UICheckbox>().isChecked = settings_usegrass;
			menu_camera.Find("SettingsPanel/GrassDetail/GrassDetail").GetComponent<UIPopupList>().selection = settings_grassdetail;
			
			menu_camera.Find("SettingsPanel/Shadows/ShadowsOn").GetComponent<UICheckbox>().isChecked = settings_shadows;
			menu_camera.Find("SettingsPanel/ShadowDistance/ShadowDistanceSlider").GetComponent<UISlider>().sliderValue = settings_shadowdistance;
			menu_camera.Find("SettingsPanel/ShadowQuallity/ShadowQuallity").GetComponent<UIPopupList>().selection = settings_shadowquallity;
			
			menu_camera.Find("SettingsPanel/AA/AAOn").GetComponent<UICheckbox>().isChecked = settings_aa;
			menu_camera.Find("SettingsPanel/DepthOfField/DepthOfFieldOn").GetComponent<UICheckbox>().isChecked = settings_depthoffield;
			menu_camera.Find("SettingsPanel/Bloom/BloomOn").GetComponent<UICheckbox>().isChecked = settings_bloom;
			menu_camera.Find("SettingsPanel/VolumetricLight/VolumetricLightOn").GetComponent<UICheckbox>().isChecked = settings_volumetriclight;
			menu_camera.Find("SettingsPanel/MotionBlur/MotionBlurOn").GetComponent<UICheckbox>().isChecked = settings_motionblur;
			menu_camera.Find("SettingsPanel/vSync/vSyncOn").GetComponent<UICheckbox>().isChecked = settings_vsync;
			
			menu_camera.Find("SettingsPanel/LookSensitivity/LookSensitivitySlider").GetComponent<UISlider>().sliderValue = settings_looksensitivity;
			
			menu_camera.Find("SettingsPanel/Subtitles/SubtitlesOn").GetComponent<UICheckbox>().isChecked = settings_subtitles;
		}
	}
	/// <summary>
	/// Copies every panel control back into the fields without applying or saving them; it requires
	/// menu_camera and all listed panel children to exist.
	/// </summary>
	public void GetMenuSettings(){
		
		settings_speakermode = menu_camera.Find("SettingsPanel/SpeakerMode/SpeakerMode").GetComponent<UIPopupList>().selection;
		settings_gamevolume = menu_camera.Find("SettingsPanel/GameVolume/GameVolumeSlider").GetComponent<UISlider>().sliderValue;
		settings_ambientvolume = menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeSlider").GetComponent<UISlider>().sliderValue;
		settings_musicvolume = menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeSlider").GetComponent<UISlider>().sliderValue;
		
		settings_gamevolumeon = menu_camera.Find("SettingsPanel/GameVolume/GameVolumeOn").GetComponent<UICheckbox>().isChecked;
		settings_ambientvolumeon = menu_camera.Find("SettingsPanel/AmbientVolume/AmbientVolumeOn").GetComponent<UICheckbox>().isChecked;
		settings_musicvolumeon = menu_camera.Find("SettingsPanel/MusicVolume/MusicVolumeOn").GetComponent<UICheckbox>().isChecked;
		settings_fullscreen = menu_camera.Find("SettingsPanel/FullScreen/FullScreenOn").GetComponent<UICheckbox>().isChecked;

		settings_resolution = menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection;
		
		settings_viewdistance = menu_camera.Find("SettingsPanel/ViewDistance/ViewDistanceSlider").GetComponent<UISlider>().sliderValue;
		settings_fov = menu_camera.Find("SettingsPanel/FOV/FOVSlider").GetComponent<UISlider>().sliderValue;
		
		settings_texturequality = menu_camera.Find("SettingsPanel/TextureQuality/TQ").GetComponent<UIPopupList>().selection;
		settings_threedistance = menu_camera.Find("SettingsPanel/ThreeDistance/ThreeDistanceSlider").GetComponent<UISlider>().sliderValue;
		settings_usegrass = menu_camera.Find("SettingsPanel/Grass/GrassOn").GetComponent<UICheckbox>().isChecked;
		settings_grassdetail = menu_camera.Find("SettingsPanel/GrassDetail/GrassDetail").GetComponent<UIPopupList>().selection;
		
		settings_shadows = menu_camera.Find("SettingsPanel/Shadows/ShadowsOn").GetComponent<UICheckbox>().isChecked;
		settings_shadowdistance = menu_camera.Find("SettingsPanel/ShadowDistance/ShadowDistanceSlider").GetComponent<UISlider>().sliderValue;
		settings_shadowquallity = menu_camera.Find("SettingsPanel/ShadowQuallity/ShadowQuallity").GetComponent<UIPopupList>().selection;
		
		
		settings_depthoffield = menu_camera.Find("SettingsPanel/DepthOfField/DepthOfFieldOn").GetComponent<UICheckbox>().isChecked;
		settings_bloom = menu_camera.Find("SettingsPanel/Bloom/BloomOn").GetComponent<UICheckbox>().isChecked;
		settings_volumetriclight = menu_camera.Find("SettingsPanel/VolumetricLight/VolumetricLightOn").GetComponent<UICheckbox>().isChecked;
		settings_motionblur = menu_camera.Find("SettingsPanel/MotionBlur/MotionBlurOn").GetComponent<UICheckbox>().isChecked;
		settings_aa = menu_camera.Find("SettingsPanel/AA/AAOn").GetComponent<UICheckbox>().isChecked;
		settings_vsync = menu_camera.Find("SettingsPanel/vSync/vSyncOn").GetComponent<UICheckbox>().isChecked;
		
		settings_looksensitivity = menu_camera.Find("SettingsPanel/LookSensitivity/LookSensitivitySlider").GetComponent<UISlider>().sliderValue;
		
		settings_subtitles = menu_camera.Find("SettingsPanel/Subtitles/SubtitlesOn").GetComponent<UICheckbox>().isChecked;
	}
	public void ApplySettings(){
		// With game volume off the listener is muted outright; music and ambient caps are only
		// changed when game volume is on and a music controller exists.
		if(settings_gamevolumeon){
			AudioListener.volume = settings_gamevolume;
			if(GameObject.FindGameObjectWithTag("music_controler") != null){
				Transform music_controler_trans = GameObject.FindGameObjectWithTag("music_controler").transform;
				if(settings_musicvolumeon){
					music_controler_trans.GetComponent<music_controler>().max_track_volume = settings_musicvolume;
				}
				else{
					music_controler_trans.GetComponent<music_controler>().max_track_volume = 0.0f;
				}
				if(settings_ambientvolumeon){
					music_controler_trans.GetComponent<music_controler>().max_ambient_volume = settings_ambientvolume;
				}
				else{
					music_controler_trans.GetComponent<music_controler>().max_ambient_volume = 0.0f;
				}
			}
		}
		else{
			AudioListener.volume = 0.0f;
		}
		// The quality level is set first because switching levels replaces the level's preset
		// values such as antialiasing, shadow distance and vSync, which the lines below then
		// override.
		switch(settings_shadowquallity){
			case "Low":
			QualitySettings.SetQualityLevel(1);
			break;
			case "Medium":
			QualitySettings.SetQualityLevel(2);
			break;
			case "High":
			QualitySettings.SetQualityLevel(3);
			break;
			case "Ultra":
			QualitySettings.SetQualityLevel(4);
			break;
		}
		// Strings that match no case leave the speaker mode unchanged.
		switch(settings_speakermode){
			case "Raw":
			AudioSettings.speakerMode = AudioSpeakerMode.Raw;
			break;
			case "Mono":
			AudioSettings.speakerMode = AudioSpeakerMode.Mono;
			break;
			case "Stereo":
			AudioSettings.speakerMode = AudioSpeakerMode.Stereo;
			break;
			case "Quad":
			AudioSettings.speakerMode = AudioSpeakerMode.Quad;
			break;
			case "Surround":
			AudioSettings.speakerMode = AudioSpeakerMode.Surround;
			break;
			case "Surround 5.1":
			AudioSettings.speakerMode = AudioSpeakerMode.Mode5point1;
			break;
			case "Surreound 7.1":
			AudioSettings.speakerMode = AudioSpeakerMode.Mode7point1;
			break;
			case "Prologic DTS":
			AudioSettings.speakerMode = AudioSpeakerMode.Prologic;
			break;
			default:
			break;
		}
		// Each step up the texture limit halves texture resolution: 0 full, 1 half, 2 quarter, 3
		// eighth.
		switch(settings_texturequality){
			case "FullRes":
			QualitySettings.masterTextureLimit = 0;
			break;
			case "HalfRes":
			QualitySettings.masterTextureLimit = 1;
			break;
			case "QuarterRes":
			QualitySettings.masterTextureLimit = 2;
			break;
			case "EightRes":
			QualitySettings.masterTextureLimit = 3;
			break;
		}
		// Camera effects are only touched in scenes with a Player; each effect is toggled only if
		// the main camera carries it.
		if(GameObject.FindGameObjectWithTag("Player")){
			// Far clip ranges from 2500 to 5000 units, e.g. a view distance of 1.0 gives 5000.
			Camera.main.farClipPlane = 2500f + (settings_viewdistance * 2500.0f);
			if(Camera.main.gameObject.GetComponent<DepthOfField34>()){
				Camera.main.gameObject.GetComponent<DepthOfField34>().enabled = settings_depthoffield;
			}
			if(Camera.main.gameObject.GetComponent<BloomAndLensFlares>()){
				Camera.main.gameObject.GetComponent<BloomAndLensFlares>().enabled = settings_bloom;
			}
			if(Camera.main.gameObject.GetComponent<SunShafts>()){
				Camera.main.gameObject.GetComponent<SunShafts>().enabled = settings_volumetriclight;
			}
			if(Camera.main.gameObject.GetComponent<AmplifyMotionEffect>()){
				Camera.main.gameObject.GetComponent<AmplifyMotionEffect>().enabled = settings_motionblur;
			}
		}
		
		if(settings_shadows){
			// Shadow distance ranges from 5 to 200, e.g. the default 0.2 gives 5 + 39 = 44.
			QualitySettings.shadowDistance = 5.0f + (settings_shadowdistance * 195.0f);
		}
		else{
			QualitySettings.shadowDistance = 0.0f;
		}
		if(Terrain.activeTerrain){
			// Tree distance ranges from 1000 to 3000, e.g. 0.5 gives 2000.
			Terrain.activeTerrain.treeDistance = 1000.0f + (settings_threedistance * 2000.0f);
		}
		if(settings_usegrass){
			// Grass density is restored only on the same terrain that was thinned earlier, and
			// only while its density is still zero.
			if(Terrain.activeTerrain && Terrain.activeTerrain == grass_terrain && Terrain.activeTerrain.detailObjectDensity == 0.0f){
				Terrain.activeTerrain.detailObjectDensity = grass_density;
			}
			switch(settings_grassdetail){
				case "Low":
				QualitySettings.softVegetation = false;
				break;
				case "High":
				QualitySettings.softVegetation = true;
				break;
			}
		}
		else{
			if(Terrain.activeTerrain){
				// The current density is remembered only when it is above zero, so switching grass
				// off twice does not overwrite the saved value with zero.
				if(Terrain.activeTerrain.detailObjectDensity > 0.0f){
					grass_terrain = Terrain.activeTerrain;
					grass_density = Terrain.activeTerrain.detailObjectDensity;
				}
				Terrain.activeTerrain.detailObjectDensity = 0.0f;
			}
		}
		
		// Cascade counts per quality string: Low 0, Medium 2, High and Ultra 4.
		switch(settings_shadowquallity){
			case "Low":
			QualitySettings.shadowCascades = 0;
			break;
			case "Medium":
			QualitySettings.shadowCascades = 2;
			break;
			case "High":
			QualitySettings.shadowCascades = 4;
			break;
			case "Ultra":
			QualitySettings.shadowCascades = 4;
			break;
		}
		
		// Antialiasing is set after the quality level so the level's own value does not override
		// the setting.
		if(settings_aa){
			QualitySettings.antiAliasing = 4;
		}
		else{
			QualitySettings.antiAliasing = 0;
		}
		if(settings_vsync){
			QualitySettings.vSyncCount = 1;
		}
		else{
			QualitySettings.vSyncCount = 0;
		}
		
		
		
		if(Camera.main != null){
			// Every camera under the main camera, such as overlay cameras, gets the same field of
			// view.
			foreach(Camera cam in Camera.main.transform.GetComponentsInChildren<Camera>()){
				cam.fieldOfView = 60.0f + ((settings_fov - 0.5f) * 20.0f);
			}
			// Child components that care about settings react through an UpdateSettings method;
			// here receivers are optional.
			Camera.main.transform.BroadcastMessage("UpdateSettings", SendMessageOptions.DontRequireReceiver);
		}
		if(player){
			// Sent with the default options, so some component under the player is expected to
			// implement UpdateSettings.
			player.BroadcastMessage("UpdateSettings");
		}
	}
	
	
	//RESOLUTION/FULLSCREEN CONTROLE//////////////////////////////////
	public void OnFullscreenChange (){
		// Applies the fullscreen checkbox immediately without saving; it needs the settings panel
		// to exist.
		settings_fullscreen = menu_camera.Find("SettingsPanel/FullScreen/FullScreenOn").GetComponent<UICheckbox>().isChecked;
		Screen.fullScreen = settings_fullscreen;
	}
	public void ApplyFullscreen () {
		Screen.fullScreen = settings_fullscreen;
	}
	public void ApplyResolution () {
		// The current resolution is kept first so ApplyResolutionRevert can undo this change.
		previouce_resolution = settings_resolution;
		if(menu_camera != null && menu_camera.Find("SettingsPanel") != null){
			// When a settings panel exists, its popup selection replaces the stored resolution.
			settings_resolution = menu_camera.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection;
		}
		// "1920/1080" splits into width 1920 and height 1080.
		int width = int.Parse(settings_resolution.Split('/')[0]);
		int height = int.Parse(settings_resolution.Split('/')[1]);
		Screen.SetResolution(width, height, settings_fullscreen);
		if(menu_camera == null){
			return;
		}
		// The UI root may sit one or two levels above the menu camera; whichever has a UIRoot is
		// told the new height.
		if(menu_camera.parent.GetComponent<UIRoot>() != null){
			menu_camera.parent.GetComponent<UIRoot>().UpdateResolutionExt(height);
		}
		else if(menu_camera.parent.parent != null && menu_camera.parent.parent.GetComponent<UIRoot>() != null){
			menu_camera.parent.parent.GetComponent<UIRoot>().UpdateResolutionExt(height);
		}
	}
	/// <summary>
	/// Restores previouce_resolution and resizes the screen and UI; unlike ApplyResolution it
	/// requires menu_camera to be set and a UIRoot one or two levels above it.
	/// </summary>
	public void ApplyResolutionRevert () {
		settings_resolution = previouce_resolution;
		int width = int.Parse(settings_resolution.Split('/')[0]);
		int height = int.Parse(settings_resolution.Split('/')[1]);
		Screen.SetResolution(width, height, settings_fullscreen);
		if(menu_camera.parent.GetComponent<UIRoot>() != null){
			menu_camera.parent.GetComponent<UIRoot>().UpdateResolutionExt(height);
		}
		else{
			menu_camera.parent.parent.GetComponent<UIRoot>().UpdateResolutionExt(height);
		}
	} 
	
	
	
	//READ/WRITE ARRAY HELP:
	
	 private static void WriteStringArrayBytes(string[] arr, BinaryWriter buf)
    {
        // Each string is encoded as UTF-16 (Encoding.Unicode) and prefixed with its byte count as
        // a ushort, e.g. "intro" is 10 bytes written after a length of 10; strings must stay under
        // 32768 characters to fit that length.
        foreach (string inputString in arr)
        {
            var buffer = Encoding.Unicode.GetBytes(inputString);
            // Write the string length
            ushort len = (ushort)buffer.Length;
            buf.Write(len);
            // Write the string
            foreach (var character in buffer)
            {
                // Bytes are written one at a time, each as a single byte, matching the
                // byte-by-byte read.
                buf.Write(character);
            }
        }
    }
    /// <summary>
    /// Fills the caller's array in place, so its length decides how many length-prefixed strings
    /// are read from the current stream position.
    /// </summary>
    private static void ReadStringArrayBytes(string[] arr, BinaryReader buf)
    {
        var totalStrings = arr.Length;
        for (int i = 0; i < totalStrings; i++)
        {
            int bufferLength = buf.ReadUInt16();
            var buffer = new byte[bufferLength];
            for (int j = 0; j < buffer.Length; j++)
            {
                buffer[j] = buf.ReadByte();
            }
            // Decoded with the same UTF-16 encoding that WriteStringArrayBytes used.
            arr[i] = Encoding.Unicode.GetString(buffer);
        }
    }
}
