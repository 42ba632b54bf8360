/*
 * Runs the in-game menu. It opens and closes named UI panels, builds the list widgets for
 * vehicles, save games, shop parts and key bindings, and pans and zooms the map. Only one panel
 * counts as open at a time: it is named in cur_open_panel and flagged by in_menu, and Update uses
 * both to route the back and escape keys. Every widget is created through SpawnWidget, which
 * points its UIButtonMessage components back at this object. A click therefore calls a public
 * method here with the clicked GameObject, and that method maps the object to an index in the
 * matching item list. Vehicle names are kept in vehicles.txt under Application.persistentDataPath,
 * with one folder per vehicle. Orb counts, save games and settings are read from and written to
 * the persistant component.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class worldmenu_controler : MonoBehaviour
{
	
	/// <summary>
	/// SwitchToPanel sends Play with true to every transform in this list before it sends Play with
	/// false to the target. ClosePanel uses Play with true to close a panel, so a panel missing
	/// from this list stays as it is when another panel opens.
	/// </summary>
	public List<Transform> panel_transforms = new List<Transform>();
	
	/// <summary>
	/// Grid that SpawnWidget fills with action_item widgets for the ActionPanel.
	/// InitializeActionItems destroys its children and rebuilds it.
	/// </summary>
	public Transform action_grid;
	/// <summary>
	/// Grid for the VehiclePanel list. InitializeVehicleItems rebuilds it and always ends it with a
	/// new_vehicle_item tile.
	/// </summary>
	public Transform vehicle_grid;
	/// <summary>
	/// Prefab for the trailing tile of both vehicle grids. Its VehicleItem has a null filename, and
	/// the select handlers use that to tell the tile apart from a real vehicle.
	/// </summary>
	public Transform new_vehicle_item;
	/// <summary>
	/// Prefab for one vehicle in the ActionPanel grid. It must have a NameLabel child and a
	/// SelectButton/sprite UITexture.
	/// </summary>
	public Transform action_item;
    public Transform vehicle_item;


    /// <summary>
    /// Options popup prefab shown under a selected ActionPanel vehicle when fast travel is not
    /// unlocked.
    /// </summary>
    public Transform action_options_popup;
    /// <summary>
    /// Popup prefab used in place of action_options_popup once pers.unlocked_fast_travel is true.
    /// </summary>
    public Transform action_advanced_popup;
    public Transform vehicle_options_popup;

    /// <summary>
    /// The live vehicle popup instance. It is destroyed before a new one is made and before any
    /// option handler switches panels, so at most one exists.
    /// </summary>
    private Transform cur_vehicle_options_popup;
    /// <summary>
    /// The live ActionPanel popup instance, handled the same way as cur_vehicle_options_popup.
    /// </summary>
    private Transform cur_action_options_popup;

    /// <summary>
    /// Grid of shop part widgets. It is rebuilt from pers.buyable_parts each time the shop opens.
    /// </summary>
    public Transform shop_grid;
    public Transform shop_item;

    /// <summary>
    /// The three orb clips are played once per orb paid in by BuyOrbA, BuyOrbB and BuyOrbC.
    /// buy_part_sound plays when a purchase completes.
    /// </summary>
    public AudioClip buy_orb_A_sound;
    public AudioClip buy_orb_B_sound;
    public AudioClip buy_orb_C_sound;
    public AudioClip buy_part_sound;
	

	private BuyablePartItem current_bp_item;
    /// <summary>
    /// Info button whose "show" group was last revealed. ShowShopUnlockPart hides that group again
    /// before it reveals another, so only one part shows its unlock details at a time.
    /// </summary>
    private GameObject last_shown_unlock_info;

	public Transform loadgame_grid;
    public Transform loadgame_item;

	public Transform savegame_grid;
    public Transform savegame_item;
    public Transform newsavegame_item;

    /// <summary>
    /// Save slot picked by SaveGame or DeleteSaveGame. The matching confirmation handler reads it
    /// after the confirmation panel has been answered.
    /// </summary>
    private GameItem current_game_item;

    public Transform keybind_item;
    public Transform player_keybind_grid;
    public Transform vehicle_keybind_grid;

	
	/// <summary>
	/// Time.time when a resolution was last reverted. The settings callbacks ignore changes for one
	/// second after it, so a popup selection set during a revert is not taken as a new change if it
	/// raises a callback.
	/// </summary>
	private float time_since_resolution_change = 0.0f;

	
	/// <summary>
	/// Parent of the map image. Panning moves its localPosition and zooming sets its localScale,
	/// and the coordinate helpers divide by that scale and offset.
	/// </summary>
	public Transform map_pivot;
	public Transform map_action_indicator;
	public Transform map_waypoint_indicator;
    public Transform map_objective_indicator;
    public Transform map_fow;
    public Transform map_objective_panel;
	
	/// <summary>
	/// The current waypoint marker. It is a world-space instance, not a child of the map, and
	/// SetWaypoint replaces it.
	/// </summary>
	private Transform waypoint_indicator;
    private Transform objective_indicator;
	/// <summary>
	/// Marker made by the last MapFocus call, parented to map_pivot at the clicked map point.
	/// </summary>
	private Transform cur_map_action_indicator;
	
	/// <summary>
	/// Zoom step, which MapZoom cycles 0, 1, 2, 0. The scale is 1/((state+1)/1.5): state 0 gives
	/// 1.5, state 1 gives 0.75 and state 2 gives 0.5.
	/// </summary>
	private int map_zoom_state = 0;
	
	/// <summary>
	/// Largest distance map_pivot may move per second while gliding toward map_towards.
	/// </summary>
	public float map_sensitivity = 1000.0f;
	/// <summary>
	/// Local position that map_pivot glides toward in Update. MapFocus sets it, MapFocusInstant
	/// sets it, and the pan axes shift it.
	/// </summary>
	private Vector3 map_towards = Vector3.zero;
	
	/// <summary>
	/// Set in Start when an object tagged map_disabler exists. OpenMapPanel then does nothing.
	/// </summary>
	public bool map_disabled = false;
	
	
	/// <summary>
	/// One entry per line of vehicles.txt, in file order. It is reread after every change to that
	/// file.
	/// </summary>
	private List<string> vehicle_names = new List<string>();

	/// <summary>
	/// These lists run in the same order as the widgets in their grids. The index lookups find an
	/// entry by comparing its widget with the parent of the clicked button.
	/// </summary>
	private List<VehicleItem> action_items = new List<VehicleItem>();
	private List<VehicleItem> vehicle_items = new List<VehicleItem>();
    private List<BuyablePartItem> buyablepart_items = new List<BuyablePartItem>();

    /// <summary>
    /// Raw entries from pers.ReadSaveGames, each split on '*' into a name and a date when the save
    /// and load grids are built.
    /// </summary>
    private List<string> savegame_names = new List<string>();
	private List<GameItem> loadgame_items = new List<GameItem>();
    private List<GameItem> savegame_items = new List<GameItem>();

    private List<KeyBindItem> keybind_items = new List<KeyBindItem>();

	
	/// <summary>
	/// True when a vehicle dialog was opened from the ActionPanel. The confirm and cancel handlers
	/// use it to choose which list supplies the selected item and which panel they return to.
	/// </summary>
	private bool last_was_action_panel = true;

	private persistant pers;
	private network_controler net;
	
	private string root_url;
	/// <summary>
	/// Name of the open panel, or empty when the menu is closed. Update's back-key switch and
	/// ClosePanel depend on it.
	/// </summary>
	private string cur_open_panel = string.Empty;
	
	private Transform player;
    /// <summary>
    /// True while any panel is open. Update only handles the back keys when this is set.
    /// </summary>
    private bool in_menu = false;
    /// <summary>
    /// True while ShopRoutine is counting orbs or announcing unlocks. It blocks the Update
    /// navigation, BackShop and BackArtifact so the routine can finish.
    /// </summary>
    private bool in_rootine = false;

    private eInput input;


    /// <summary>
    /// Word list that GetRandomName splits on '/'.
    /// </summary>
    public TextAsset random_names_text;

//
// LOAD SAVE
//
	
	void Start ()
	{
		// The persistant component, the network controller and the input reader all come from the
		// same object tagged "persistant". The player is the object tagged "Player". Every later
		// method assumes both objects exist.
		pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
		net  = GameObject.FindGameObjectWithTag("persistant").GetComponent<network_controler>();
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		player = GameObject.FindGameObjectWithTag("Player").transform;
		
		// Any object tagged map_disabler turns off the Map button's collider and dims its label to
		// alpha 0.2.
		if(GameObject.FindGameObjectWithTag("map_disabler"))
		{
			
			transform.Find("MainMenuPanel/Map").collider.enabled = false;
			transform.Find("MainMenuPanel/Map/Label").GetComponent<UILabel>().color = new Color(1.0f,1.0f,1.0f,0.2f);
			
			map_disabled = true;
		}
		
		// The Network button is shown only when pers.play_online holds this exact string.
		if(pers.play_online == "playonline")
		{
			transform.Find("MainMenuPanel/Network").gameObject.SetActive(true);
		}
		
		// The trailing slash lets every later path be built by plain concatenation, for example
		// root_url + name + "/Vehicles/".
		root_url = Application.persistentDataPath+"/";
		
		// Names are read before any grid is built, because both vehicle grids are created from
		// this list.
		vehicle_names = ReadVehicleNames();
		
		action_items = InitializeActionItems( vehicle_names.ToArray() );
		vehicle_items = InitializeVehicleItems( vehicle_names.ToArray() );
		
		// The load and save grids are built from the same save list so that their entries match.
		savegame_names = pers.ReadSaveGames();

		loadgame_items = InitializeLoadGameItems( savegame_names.ToArray() );
        savegame_items = InitializeSaveGameItems(savegame_names.ToArray());

        // The widgets are created first and then filled in. RefreshKeyBindItems only writes to
        // widgets that already exist.
        CreateKeyBindItems();
        RefreshKeyBindItems();

		// The black fader is reset and then played out, so the scene starts black and fades in.
		transform.Find("CenterGUI/Faders/Black").SendMessage("Reset");
		FadeFromBlack();
		
	}
//
// INPUT
//
	
	void Update ()
	{
        

		// The back keys are handled only while a panel is open and no shop routine is running, so
		// the orb counting cannot be interrupted.
		if(in_menu && !in_rootine)
		{
            // Button 7 closes the menu only from the ActionPanel and button 19 only from the
            // MapPanel. Each hands control back to the player, plays the main background out and
            // closes the panel.
            if (input.GetButtonDown(7) && cur_open_panel == "ActionPanel") {
                player.SendMessage("OutOfMenu");
                transform.Find("MainBackgroundPanel").SendMessage("Play", true);
                ClosePanel(cur_open_panel);
            }

            if (input.GetButtonDown(19) && cur_open_panel == "MapPanel") {
                player.SendMessage("OutOfMenu");
                transform.Find("MainBackgroundPanel").SendMessage("Play", true);
                ClosePanel(cur_open_panel);
            }

			// Escape, F11 or input button 0 steps back one level. Top-level panels close the whole
			// menu and sub-panels switch to their parent. Panels not named in the switch, such as
			// ErrorPanel, RenameVehiclePanel, ShureSaveGamePanel or ResolutionCountdownPanel,
			// ignore the key.
			if(Input.GetButtonDown("Escape") || Input.GetKeyDown(KeyCode.F11) || input.GetButtonDown(0))
			{
				switch(cur_open_panel)
				{
					case "ActionPanel":
					case "MainMenuPanel":
                    case "ShopPanel":
					case "MapPanel":
					case "VehiclePanel":
                    case "ArtifactPanel":
                    case "EnlistPanel":
						transform.Find("MainBackgroundPanel").SendMessage("Play", true);
						player.SendMessage("OutOfMenu");
						ClosePanel(cur_open_panel);
						break;
						
					case "NewVehiclePanel":
					case "VehicleStatsPanel":
					case "ShareVehiclePanel":
					case "ShureRemoveVehiclePanel":
					case "ShureCloneVehiclePanel":
						SwitchToPanel("ActionPanel");
						break;
						
					case "GamePanel":
					case "SettingsPanel":
					case "NetworkPanel":
                    case "ShureExitGamePanel":
                    case "ExitSaveGamePanel":
					case "TheatrePanel":
						SwitchToPanel("MainMenuPanel");
						break;
						
                    case "ShureNewGamePanel":
					case "LoadGamePanel":
                    case "SaveGamePanel":
						SwitchToPanel("GamePanel");
						break;
						
					case "PlayerKeyBindingsPanel":
					case "VehicleKeyBindingsPanel":
						SwitchToPanel("MainMenuPanel");
						break;

                    case "ShureBuyPanel":
                        SwitchToPanel("ShopPanel");
                        break;

                    case "HighscorePanel":
                        SwitchToPanel("EnlistPanel");
                        break;
				}
			}
		}
		
		// This runs whenever the map is the open panel, outside the in_menu check, so the pivot
		// keeps gliding during a shop routine too.
		if(cur_open_panel == "MapPanel")
		{
			// Input axes 4 and 3 shift the target by up to 600 units per second. The value is
			// subtracted, so the map moves against the stick and the view moves with it.
			map_towards.x -= input.GetAxis(4) * Time.deltaTime * 600.0f;
			map_towards.y -= input.GetAxis(3) * Time.deltaTime * 600.0f;
			
			Vector3 pos = map_pivot.localPosition;
			
			// a is a step capped at map_sensitivity per second, and b is 20 percent of the
			// remaining distance. The shorter one is used. With a distance of 500, dt 0.02 and
			// sensitivity 1000, a is 20 and b is 100, so a is used. At a distance of 50, b is 10
			// and is used, so the pivot eases in near the target.
			Vector3 a = Vector3.MoveTowards(pos, map_towards, map_sensitivity*Time.deltaTime) - pos;
            Vector3 b = Vector3.Lerp(pos, map_towards, 0.2f)-pos;

			if (b.sqrMagnitude > a.sqrMagnitude) {
				pos = pos + a;
			} else {
				pos = pos + b;
			}
			
			
			map_pivot.localPosition = pos;
		}
		
	}
	
//
// NAVIGATION
//
	
	public void BackMainMenu()
	{
		// The usual close sequence: tell the player to leave menu mode, play the main background
		// out, then close the open panel. ClosePanel clears cur_open_panel, so it must come last.
		player.SendMessage("OutOfMenu");
		transform.Find("MainBackgroundPanel").SendMessage("Play", true);
		ClosePanel(cur_open_panel);
	}
	
	/// <summary>
	/// Same close sequence as BackMainMenu. The vehicle list closes the whole menu rather than
	/// stepping back.
	/// </summary>
	public void BackVehicle()
	{
		player.SendMessage("OutOfMenu");
		transform.Find("MainBackgroundPanel").SendMessage("Play", true);
		ClosePanel(cur_open_panel);
	}
	
	public void BackAction()
	{
		player.SendMessage("OutOfMenu");
		transform.Find("MainBackgroundPanel").SendMessage("Play", true);
		ClosePanel(cur_open_panel);
	}
	
	public void BackGame()
	{
		SwitchToPanel("MainMenuPanel");
	}
	
	public void BackSettings()
	{
		SwitchToPanel("MainMenuPanel");
	}

    public void BackKeyBindings()
    {
        SwitchToPanel("MainMenuPanel");
    }

    public void BackShareVehicle()
	{
		SwitchToPanel("ActionPanel");
	}

    public void BackNetwork()
    {
        SwitchToPanel("MainMenuPanel");
    }

	public void BackMap()
	{
		SwitchToPanel("MainMenuPanel");
	}
	
	public void BackLoadGame()
	{
		SwitchToPanel("GamePanel");
	}

    public void BackSaveGame() {
        SwitchToPanel("GamePanel");
    }
	
	public void BackVehicleStats()
	{
		SwitchToPanel("ActionPanel");
	}

    public void BackTheatre() {
        SwitchToPanel("MainMenuPanel");
    }

    /// <summary>
    /// Ignored while ShopRoutine runs, so the pending orbs are always fully counted in before the
    /// shop can close.
    /// </summary>
    public void BackShop() {
        if (!in_rootine) {
            player.SendMessage("OutOfMenu");
            transform.Find("MainBackgroundPanel").SendMessage("Play", true);
            ClosePanel(cur_open_panel);
        }
    }

    public void BackArtifact() {
        if (!in_rootine) {
            player.SendMessage("OutOfMenu");
            transform.Find("MainBackgroundPanel").SendMessage("Play", true);
            ClosePanel(cur_open_panel);
        }
    }

    public void BackEnlist() {
        player.SendMessage("OutOfMenu");
        transform.Find("MainBackgroundPanel").SendMessage("Play", true);
        ClosePanel(cur_open_panel);
    }

//
// OPEN VARIOUS PANELS
//

	public void OpenVehiclePanel()
	{
		// The ActionPanel popup would otherwise stay attached to its button while another panel
		// opens.
		if (cur_action_options_popup != null) {
			Destroy( cur_action_options_popup.gameObject );
		}

		SwitchToPanel("VehiclePanel");
	}
	
	/// <summary>
	/// The panel is switched first, then the grid's highlight is made to match the vehicle the
	/// player is currently using.
	/// </summary>
	public void OpenActionPanel()
	{
	    SwitchToPanel("ActionPanel");

        if (cur_action_options_popup != null) {
			Destroy( cur_action_options_popup.gameObject );
		}

		// Each item whose filename equals the player's current vehicle is selected and every other
		// item is deselected, so the selection flags agree with the player.
		string vname = player.GetComponent<player_controler>().current_vehicle_name;

		foreach (VehicleItem it in action_items) {
			if (it.filename == vname) {
				it.Select();
			} else {
				it.Deselect();
			}
		}
	}
	
	public void OpenGamePanel()
	{
		SwitchToPanel("GamePanel");
	}
	
	public void OpenMapPanel()
	{
		// Returns before switching, so the menu state is unchanged when the map is disabled.
		if(map_disabled) return;
		
		SwitchToPanel("MapPanel");
		// The map opens centred on the player's current world position, without the glide.
		MapFocusInstant(player.position);
	}
	
	public void OpenSettingsPanel()
	{
		SwitchToPanel("SettingsPanel");
	}

    public void OpenNetworkPanel()
    {
        SwitchToPanel("NetworkPanel");
    }
	
	public void OpenTheatrePanel()
	{
		SwitchToPanel("TheatrePanel");
	}



    /// <summary>
    /// The shop widgets are rebuilt on every open, so the locked and unlocked state reflects the
    /// orb totals from before this visit's pending orbs are counted in.
    /// </summary>
    public void OpenShopPanel() {

        buyablepart_items = InitializeBuyablePartItems();

        // The three label groups show the spendable count, the total ever gathered and the pending
        // orbs still to be added. ShopRoutine moves orbs from pending into the other two.
        transform.Find("ShopPanel/orb_A_label").GetComponent<UILabel>().text = pers.orb_a_count.ToString();
        transform.Find("ShopPanel/orb_B_label").GetComponent<UILabel>().text = pers.orb_b_count.ToString();
        transform.Find("ShopPanel/orb_C_label").GetComponent<UILabel>().text = pers.orb_c_count.ToString();

        transform.Find("ShopPanel/orb_A_label2").GetComponent<UILabel>().text = pers.orb_a_total.ToString();
        transform.Find("ShopPanel/orb_B_label2").GetComponent<UILabel>().text = pers.orb_b_total.ToString();
        transform.Find("ShopPanel/orb_C_label2").GetComponent<UILabel>().text = pers.orb_c_total.ToString();

        transform.Find("ShopPanel/orb_A_add_label2").GetComponent<UILabel>().text = pers.orb_a_new.ToString();
        transform.Find("ShopPanel/orb_B_add_label2").GetComponent<UILabel>().text = pers.orb_b_new.ToString();
        transform.Find("ShopPanel/orb_C_add_label2").GetComponent<UILabel>().text = pers.orb_c_new.ToString();

		// The panel opens before the routine starts, so the counting is visible.
		SwitchToPanel("ShopPanel");
	
		StartCoroutine(ShopRoutine());

	}
	
	/// <summary>
	/// Moves pending orbs into the count and total one tick every 0.1 s. It then announces parts
	/// that became unlocked and refreshes the progress of parts still locked. in_rootine is held
	/// true for the whole run.
	/// </summary>
	private IEnumerator ShopRoutine(){
		
		in_rootine = true;
		
		// Resumes after the current frame has been rendered, so the shop panel's first frame
		// appears before any orbs move.
		yield return new WaitForEndOfFrame();
		
		int total_new_orbs = pers.orb_a_new+pers.orb_b_new+pers.orb_c_new;
		
		// Each tick moves 10 orbs of the first colour in A, B, C order with more than 100 pending,
		// or else 1 orb of the first colour with any pending. With 105 A pending and 3 B pending,
		// there is one tick of 10 A, then 95 single A ticks, then 3 B ticks: 99 ticks, about 9.9
		// s.
		while(total_new_orbs > 0)
		{
			
			// One coin sound plays per tick, so the sound's rate follows the 0.1 s wait.
			Camera.main.transform.Find("count_money_source").audio.Play();
			
			if(pers.orb_a_new > 100){
				pers.orb_a_new -= 10;
				pers.orb_a_count += 10;
				pers.orb_a_total += 10;
			}else if(pers.orb_b_new > 100){
				pers.orb_b_new -= 10;
				pers.orb_b_count += 10;
				pers.orb_b_total += 10;
			}else if(pers.orb_c_new > 100){
				pers.orb_c_new -= 10;
				pers.orb_c_count += 10;
				pers.orb_c_total += 10;
			}else if(pers.orb_a_new > 0){
				pers.orb_a_new -= 1;
				pers.orb_a_count += 1;
				pers.orb_a_total += 1;
			}else if(pers.orb_b_new > 0){
				pers.orb_b_new -= 1;
				pers.orb_b_count += 1;
				pers.orb_b_total += 1;
			}else if(pers.orb_c_new > 0){
				pers.orb_c_new -= 1;
				pers.orb_c_count += 1;
				pers.orb_c_total += 1;
			}
			
			// The total is recomputed after the transfer so the loop ends on the tick that empties
			// the last pending orb.
			total_new_orbs = pers.orb_a_new + pers.orb_b_new + pers.orb_c_new;
			
			
			transform.Find("ShopPanel/orb_A_label").GetComponent<UILabel>().text = pers.orb_a_count.ToString();
	        transform.Find("ShopPanel/orb_B_label").GetComponent<UILabel>().text = pers.orb_b_count.ToString();
	        transform.Find("ShopPanel/orb_C_label").GetComponent<UILabel>().text = pers.orb_c_count.ToString();
	
			transform.Find("ShopPanel/orb_A_label2").GetComponent<UILabel>().text = pers.orb_a_total.ToString();
	        transform.Find("ShopPanel/orb_B_label2").GetComponent<UILabel>().text = pers.orb_b_total.ToString();
	        transform.Find("ShopPanel/orb_C_label2").GetComponent<UILabel>().text = pers.orb_c_total.ToString();
	
	        transform.Find("ShopPanel/orb_A_add_label2").GetComponent<UILabel>().text = pers.orb_a_new.ToString();
	        transform.Find("ShopPanel/orb_B_add_label2").GetComponent<UILabel>().text = pers.orb_b_new.ToString();
	        transform.Find("ShopPanel/orb_C_add_label2").GetComponent<UILabel>().text = pers.orb_c_new.ToString();
			
			// A colour's pending label is hidden once its pending count reaches zero, and shown
			// again while it is above zero.
			if(pers.orb_a_new <= 0){
				transform.Find("ShopPanel/orb_A_add_label2").gameObject.SetActive(false);
			}else{
				transform.Find("ShopPanel/orb_A_add_label2").gameObject.SetActive(true);
				transform.Find("ShopPanel/orb_A_add_label2").GetComponent<UILabel>().text = pers.orb_a_new.ToString();
			}
			
			if(pers.orb_b_new <= 0){
				transform.Find("ShopPanel/orb_B_add_label2").gameObject.SetActive(false);
			}else{
				transform.Find("ShopPanel/orb_B_add_label2").gameObject.SetActive(true);
				transform.Find("ShopPanel/orb_B_add_label2").GetComponent<UILabel>().text = pers.orb_b_new.ToString();
			}
			
			if(pers.orb_c_new <= 0){
				transform.Find("ShopPanel/orb_C_add_label2").gameObject.SetActive(false);
			}else{
				transform.Find("ShopPanel/orb_C_add_label2").gameObject.SetActive(true);
				transform.Find("ShopPanel/orb_C_add_label2").GetComponent<UILabel>().text = pers.orb_c_new.ToString();
			}
			
			yield return new WaitForSeconds(0.1f);
		}
		
		// A part counts as newly unlocked when its unlocked_container is still inactive but the
		// new totals meet its thresholds. InitializeBuyablePartItems set the containers before the
		// counting started.
		List<BuyablePartItem> newly_unlocked_list = new List<BuyablePartItem>();
		
		foreach (BuyablePartItem bp in buyablepart_items) {
			if(!bp.widget.Find("unlocked_container").gameObject.activeSelf && UnlockReached(bp.buyable_part))
			{
				newly_unlocked_list.Add(bp);
			}
		}
		
		// Parts are announced one at a time. The panel plays in, the image is shown if it exists,
		// the title is the info text before the first '*', the widget switches to its unlocked
		// look, and after 3 s the panel plays out with another 0.5 s pause.
		foreach (BuyablePartItem bp in newly_unlocked_list) {
			transform.Find("NewUnlockedPartPanel").SendMessage("Play", false);
			
			Texture2D img = Resources.Load("Cparts/"+bp.buyable_part.part_name+"_img") as Texture2D;
			
			if(img != null){
				transform.Find("NewUnlockedPartPanel/Image").GetComponent<UITexture>().mainTexture = img;
				transform.Find("NewUnlockedPartPanel/Image").gameObject.SetActive(true);
			}else{
				transform.Find("NewUnlockedPartPanel/Image").gameObject.SetActive(false);
			}
			
			// Info is used without a null check here, so each part that can unlock during counting
			// needs a Cparts/<name>_info text asset.
			TextAsset info = Resources.Load("Cparts/"+bp.buyable_part.part_name+"_info") as TextAsset;
			transform.Find("NewUnlockedPartPanel/Title").GetComponent<UILabel>().text = info.text.Split('*')[0];
			
			SetActiveRecursively(bp.widget.Find("unlocked_container").gameObject, true);
			SetActiveRecursively(bp.widget.Find("locked_container").gameObject, false);
			
			yield return new WaitForSeconds(3.0f);
			
			transform.Find("NewUnlockedPartPanel").SendMessage("Play", true);
            yield return new WaitForSeconds(0.5f);

        }
		
		// Only parts still showing their locked container are updated. A slider exists only for
		// colours whose unlock threshold is above zero, because the others were destroyed when the
		// grid was built.
		foreach (BuyablePartItem bp in buyablepart_items) {
			if(bp.widget.Find("locked_container").gameObject.activeSelf)
			{
				if(bp.widget.Find("locked_container/show/orb_A_progress") != null)
				{
					// Progress is the total gathered divided by the threshold. For example, 30 of
					// 120 gives 0.25.
					bp.widget.Find("locked_container/show/orb_A_progress").GetComponent<UISlider>().sliderValue = (float)pers.orb_a_total / (float)bp.buyable_part.orb_a_unlock;
				}
				if(bp.widget.Find("locked_container/show/orb_B_progress") != null)
				{
					bp.widget.Find("locked_container/show/orb_B_progress").GetComponent<UISlider>().sliderValue = (float)pers.orb_b_total / (float)bp.buyable_part.orb_b_unlock;
				}
				if(bp.widget.Find("locked_container/show/orb_C_progress") != null)
				{
					bp.widget.Find("locked_container/show/orb_C_progress").GetComponent<UISlider>().sliderValue = (float)pers.orb_c_total / (float)bp.buyable_part.orb_c_unlock;
				}
				
			}
		}

		// Cleared only after the last announcement, so the back keys stay blocked until the
		// routine is fully done.
		in_rootine = false;
			
	}


	public void OpenLoadGamePanel()
	{
		SwitchToPanel("LoadGamePanel");
	}

	public void OpenSaveGamePanel() {
		SwitchToPanel("SaveGamePanel");
	}

    public void OpenNewGamePanel() {
        SwitchToPanel("ShureNewGamePanel");
    }

    public void OpenExitGamePanel() {
        SwitchToPanel("ShureExitGamePanel");
    }

    public void CancelExitGame() {
        SwitchToPanel("MainMenuPanel");
    }

    public void YesShureExitGame() {
        SwitchToPanel("ExitSaveGamePanel");
    }

    /// <summary>
    /// Saves under the name already in use, then quits. No confirmation and no one-second save
    /// throttle applies here.
    /// </summary>
    public void SaveAndExit() {
        pers.SaveGame(pers.current_savegame_name);
        Application.Quit();
    }

    public void ExitGame() {
        Application.Quit();
    }

    public void CancelNewGame() {
        SwitchToPanel("GamePanel");
    }

    /// <summary>
    /// Starts a fresh game under a newly generated save name, then leaves the menu.
    /// </summary>
    public void YesShureNewGame() {
        pers.StartNewGame(pers.GetNewSaveGameName());

        player.SendMessage("OutOfMenu");
        transform.Find("MainBackgroundPanel").SendMessage("Play", true);
        ClosePanel(cur_open_panel);
    }

//
// SAVE GAMES
//	
	
	public void LoadGame(GameObject f)
	{
        // The clicked object is the load button, and the lookup matches its parent against each
        // load widget. -1 means the click did not come from a known widget.
        int index = GetLoadGameIndexFromGameObject(f);
        if (index == -1) {
            return;
        }

        GameItem item = loadgame_items[index];
		
		// The load coroutine runs on pers rather than here, and the menu closes at once without
		// waiting for it to finish.
		pers.StartCoroutine( pers.LoadGame(item.filename) );

        player.SendMessage("OutOfMenu");
        transform.Find("MainBackgroundPanel").SendMessage("Play", true);
        ClosePanel(cur_open_panel);
	}
	
	public void SaveGame(GameObject f)
	{
        int index = GetSaveGameIndexFromGameObject(f);
        if (index == -1) {
            return;
        }

        // Only remembers the slot. The overwrite happens in YesShureOverwriteSaveGame after the
        // confirmation panel is answered.
        current_game_item = savegame_items[index];

        SwitchToPanel("ShureSaveGamePanel");

	}

	public void YesShureOverwriteSaveGame()
    {
        // A save within one second of the last one is refused with a 3 s error before the save
        // panel returns. For example, a last save at 10.0 and a click at 10.6 is rejected.
        if (Time.time < (pers.last_savegame_time + 1.0f))
        {
            StartCoroutine(ShowErrorAndSwitchToPanel("You saved one second ago!", "SaveGamePanel"));
            return;
        }

        GameItem g = current_game_item;
		pers.SaveGame(g.filename);

        // Both grids are rebuilt because the save list changed, which shifts the widget indices
        // that both lookups depend on.
        savegame_names = pers.ReadSaveGames();

        loadgame_items = InitializeLoadGameItems(savegame_names.ToArray());
        savegame_items = InitializeSaveGameItems(savegame_names.ToArray());

        SwitchToPanel("SaveGamePanel");
    }

    public void CancelOverwriteSaveGame()
    {
        SwitchToPanel("SaveGamePanel");
    }
	
    public void SaveNewGame(GameObject f)
	{
        // The trailing "new save" tile goes through this handler. Its filename is the generated
        // name, so no confirmation is needed and the panel stays open.
        if (Time.time < (pers.last_savegame_time + 1.0f))
        {
            StartCoroutine(ShowErrorAndSwitchToPanel("You saved one second ago!", "SaveGamePanel"));
            return;
        }

        int index = GetSaveGameIndexFromGameObject(f);
        if (index == -1) {
            return;
        }

        // The item may be the trailing tile added by InitializeSaveGameItems, whose filename came
        // from pers.GetNewSaveGameName.
        GameItem item = savegame_items[index];

        pers.SaveGame(item.filename);

		savegame_names = pers.ReadSaveGames();

        loadgame_items = InitializeLoadGameItems(savegame_names.ToArray());
        savegame_items = InitializeSaveGameItems(savegame_names.ToArray());
    }

    public void DeleteSaveGame(GameObject f)
	{ 
		savegame_names = pers.ReadSaveGames();
		
		// Deleting is refused when one or no saves exist, so this path never removes the last
		// save.
		if(savegame_names.Count <= 1) {
			return;
		}
		
        int index = GetSaveGameIndexFromGameObject(f);
        if (index == -1) {
            return;
        }
		
		current_game_item = savegame_items[index];

        SwitchToPanel("ShureRemoveSaveGamePanel");


	}

	public void YesShureDeleteSaveGame()
    {
        GameItem g = current_game_item;
		
		// The save's text file and its screenshot sit directly in root_url. Each is deleted only
		// if present before pers removes the save entry.
		if(File.Exists(root_url+g.filename+".txt")) 
        { 
            File.Delete(root_url+g.filename+".txt");
        }
		if(File.Exists(root_url+g.filename+".png")) 
        { 
            File.Delete(root_url+g.filename+".png");
		}

        pers.RemoveSaveGame(g.filename);
		
        savegame_names = pers.ReadSaveGames();
                
        loadgame_items = InitializeLoadGameItems(savegame_names.ToArray());
        savegame_items = InitializeSaveGameItems(savegame_names.ToArray());

        SwitchToPanel("SaveGamePanel");
	}

    public void CancelDeleteSaveGame() {
        SwitchToPanel("SaveGamePanel");
    }
	

	
//
// OTHER CLEVERLY NAMED BUTTONS
//
	

	
	public void OpenLoadScreen()
	{
		
		// Player input and camera look are turned off before the fade, so nothing moves while a
		// level load is prepared behind the black screen.
		player.SendMessage("DisablePlayerInput");
		Camera.main.transform.GetComponent<player_cam_controler>().may_look = false;
		
		transform.Find("CenterGUI/Faders/Col").SendMessage("Play", false);
		FadeToBlack();
	}
	
	/// <summary>
	/// After the player bindings open, Play with true is sent through every vehicle binding widget,
	/// the same value ClosePanel uses, so the other grid's widgets play out.
	/// </summary>
	public void OpenPlayerKeyBindingsPanel()
	{
		SwitchToPanel("PlayerKeyBindingsPanel");
		
		RefreshKeyBindItems();
		
		// BroadcastMessage reaches every child widget in the vehicle grid, not only the grid
		// object.
		vehicle_keybind_grid.BroadcastMessage("Play", true);
	}
	
	public void OpenVehicleKeyBindingsPanel()
	{
	    SwitchToPanel("VehicleKeyBindingsPanel");
		
		RefreshKeyBindItems();
		
		player_keybind_grid.BroadcastMessage("Play", true);
	}
	
	/// <summary>
	/// The values are read from the menu into pers, then written to disk, then applied, and only
	/// then does the main menu return.
	/// </summary>
	public void ApplySettings()
	{
		pers.GetComponent<persistant>().GetMenuSettings();
		pers.GetComponent<persistant>().SaveSettings();

        pers.GetComponent<persistant>().ApplySettings();

		SwitchToPanel("MainMenuPanel");
	}
	
//
// SETTINGS
//
	public void OnFullscreenChange()
	{
			
		// Fullscreen callbacks are ignored during the first 3 s after a level loads, within 1 s of
		// a resolution revert, and before Start has set pers.
		if(Time.timeSinceLevelLoad > 3.0f && Time.time > time_since_resolution_change+1.0f && pers != null)
			pers.GetComponent<persistant>().OnFullscreenChange();
		
	}
	
	public void OnResolutionChange()
	{
		
		// The new resolution is applied at once and a countdown starts. Unless KeepResolution is
		// pressed, the countdown reverts it.
		if(Time.timeSinceLevelLoad > 3.0f && Time.time > time_since_resolution_change+1.0f && pers != null)
		{		
			pers.GetComponent<persistant>().ApplyResolution();
			SwitchToPanel("ResolutionCountdownPanel");
			// Started by name so that KeepResolution and CancelResolution can stop it with
			// StopCoroutine by the same name.
			StartCoroutine("ResolutionCountdown");
		}
		
	}
	
	/// <summary>
	/// Stops the countdown before it can revert, then saves the settings so the new resolution
	/// persists.
	/// </summary>
	public void KeepResolution()
	{
		StopCoroutine("ResolutionCountdown");
		pers.GetComponent<persistant>().SaveSettings();
		SwitchToPanel("SettingsPanel");
	}
	
	public void CancelResolution()
	{
		StopCoroutine("ResolutionCountdown");
		SwitchToPanel("SettingsPanel");
		// The revert time is stamped before the popup selection is set back, so a change callback
		// raised by that selection falls inside the one-second ignore window.
		time_since_resolution_change = Time.time;
		transform.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection = pers.GetComponent<persistant>().previouce_resolution;
		pers.GetComponent<persistant>().ApplyResolutionRevert();
	}
	
	/// <summary>
	/// Shows 9 down to 1 at one-second steps. After about 9 s with no answer it reverts exactly as
	/// CancelResolution does.
	/// </summary>
	private IEnumerator ResolutionCountdown()
	{
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "9";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "8";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "7";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "6";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "5";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "4";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "3";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "2";
		yield return new WaitForSeconds(1.0f);
		transform.Find("ResolutionCountdownPanel/Timer").GetComponent<UILabel>().text = "1";
		yield return new WaitForSeconds(1.0f);
		SwitchToPanel("SettingsPanel");
		time_since_resolution_change = Time.time;
		transform.Find("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>().selection = pers.GetComponent<persistant>().previouce_resolution;
		pers.GetComponent<persistant>().ApplyResolutionRevert();
		
	}
	
//
// VEHICLES
//
	
	public void ActionSelectVehicle(GameObject f)
	{
        // A click on an unselected vehicle selects it and tells the player. A click on the already
        // selected vehicle opens its options popup under the clicked button.
        int widgetIndex = GetActionIndexFromGameObject(f);
        if (widgetIndex == -1) {
            return;
        }

        //pop down the button

        if (cur_action_options_popup != null) {
			// The old popup is always removed first, so a second click replaces it instead of
			// stacking another.
			Destroy( cur_action_options_popup.gameObject );
		}

        // if it was selected, instantiate edit, remove, etc. buttons
        VehicleItem item = action_items[widgetIndex];

        // The trailing new-vehicle tile has a null filename, so clicks on it are ignored here.
        if (item.filename != null)
        {
            if (item.selected)
            {
                Transform opts = action_options_popup;

                // With fast travel unlocked, the advanced prefab is used instead of the plain one.
                if (pers.unlocked_fast_travel)
                {
                    opts = action_advanced_popup;
                }

                // The popup becomes a child of the clicked button, with scale and rotation reset
                // and a fixed local offset of (25, -10, -0.1).
                cur_action_options_popup = Instantiate(opts) as Transform;
                cur_action_options_popup.parent = f.transform;
                cur_action_options_popup.localScale = Vector3.one;
                cur_action_options_popup.localPosition = new Vector3(25, -10, -0.1f);
                cur_action_options_popup.localEulerAngles = Vector3.zero;

                // The popup's buttons send their messages to this object, so Stats, Share, Edit
                // and similar call the handlers below.
                foreach (UIButtonMessage b in cur_action_options_popup.GetComponentsInChildren<UIButtonMessage>())
                {
                    b.target = this.gameObject;
                }
            }
            else
            {
                // Every real vehicle is deselected before the clicked one is selected, so only one
                // item is ever selected and GetSelectedActionVehicleIndex finds it.
                foreach (VehicleItem it in action_items)
                {
                    if (it.filename != null)
                    {
                        //top down the rest
                        it.Deselect();
                    }
                }

                //select ourselves
                item.Select();

                // The player is told the chosen vehicle name through SendMessage.
                player.SendMessage("SetCurrentVehicleName", item.filename);

            }
        }

    }
	
	public void ActionStatsVehicle()
	{
        // Nothing happens when no ActionPanel vehicle is selected.
        int index = GetSelectedActionVehicleIndex();
        if (index != -1) {
            if (cur_action_options_popup != null) {
                Destroy(cur_action_options_popup.gameObject);
            }
            SwitchToPanel("VehicleStatsPanel");
        }
	}
	
	/// <summary>
	/// Same guard and popup cleanup as ActionStatsVehicle, then the share panel opens.
	/// </summary>
	public void ActionShareVehicle()
	{
        int index = GetSelectedActionVehicleIndex();
        if (index != -1) {

            if (cur_action_options_popup != null) {
                Destroy(cur_action_options_popup.gameObject);
            }

            SwitchToPanel("ShareVehiclePanel");
        } 
		
		
	}
	
	public void SelectVehicle(GameObject f)
	{
        // Uses the same two-click pattern as ActionSelectVehicle, but on the VehiclePanel list and
        // without telling the player.
        int widgetIndex = GetVehicleIndexFromGameObject(f);
        if (widgetIndex == -1) {
            return;
        }

		//pop down the button
		
		if(cur_vehicle_options_popup != null)
			Destroy( cur_vehicle_options_popup.gameObject );

		// if it was selected, instantiate edit, remove, etc. buttons
        VehicleItem item = vehicle_items[widgetIndex];

		if(item.filename != null){
			if(item.selected){
                cur_vehicle_options_popup = Instantiate(vehicle_options_popup) as Transform;
                cur_vehicle_options_popup.parent = f.transform;
                cur_vehicle_options_popup.localScale = Vector3.one;
                cur_vehicle_options_popup.localPosition = new Vector3(25, -10, -0.1f);
                cur_vehicle_options_popup.localEulerAngles = Vector3.zero;
				
				// For the vehicle with this exact filename, the Rename and Remove buttons are
				// destroyed from the popup, so only the other options remain.
				if(item.filename == "Danvan")
				{
					Destroy(cur_vehicle_options_popup.Find("RenameVehicle").gameObject);
					Destroy(cur_vehicle_options_popup.Find("RemoveVehicle").gameObject);
				}

                foreach (UIButtonMessage b in cur_vehicle_options_popup.GetComponentsInChildren<UIButtonMessage>()) {
                    b.target = this.gameObject;
                }
			}else{
                foreach (VehicleItem it in vehicle_items)
                {
					if(it.filename != null){
                    	//top down the rest
                    	it.Deselect();
					}
                }
				
                //select ourselves
                item.Select();

			}
		}
		
	}
	
	public IEnumerator ActionEditVehicle()
	{
        // Runs only when an ActionPanel vehicle is selected. Its name becomes
        // pers.current_vehiclename for the hangar scene.
        int index = GetSelectedActionVehicleIndex();
        if (index != -1) {

            if (cur_action_options_popup != null) {
                Destroy(cur_action_options_popup.gameObject);
            }

            VehicleItem item = action_items[index];

            pers.current_vehiclename = item.filename;
            // The fast-travel fields record the current level and player position before the scene
            // changes.
            pers.fast_traveled = true;
            pers.fast_travel_level = Application.loadedLevelName;
            pers.fast_travel_pos = player.position;

		    OpenLoadScreen();

		    // The 3 s wait lets the load screen fade to black. In a networked session it then
		    // waits frame by frame while pers reports a vehicle spawning.
		    yield return new WaitForSeconds(3);
		
		
            while( (Network.isClient || Network.isServer) && pers.IsVehicleSpawning())
            {
                yield return new WaitForEndOfFrame();
            }


            // Vehicles are cleared just before the hangar level loads.
            pers.ClearVehicles();

		    Application.LoadLevel("orkshop_hangar");
        }
	}
	
	public IEnumerator EditVehicle()
	{
        int index = GetSelectedVehicleIndex();
        if (index != -1) {

            if (cur_vehicle_options_popup != null) {
                Destroy(cur_vehicle_options_popup.gameObject);
            }

            VehicleItem item = vehicle_items[index];

            pers.current_vehiclename = item.filename;
            // Unlike ActionEditVehicle, this clears fast_traveled and records only
            // workshop_travel_level, not a position.
            pers.fast_traveled = false;

            pers.workshop_travel_level = Application.loadedLevelName;

            OpenLoadScreen();

            yield return new WaitForSeconds(3);

            while ((Network.isClient || Network.isServer) && pers.IsVehicleSpawning()) {
                yield return new WaitForEndOfFrame();
            }

            pers.ClearVehicles();

            Application.LoadLevel("orkshop_hangar");
        }
	}
	
	public void NewVehicle(GameObject f)
	{
        // Accepts a click from a tile in either grid. Any widget found in one of the two lists
        // opens the naming panel, and last_was_action_panel is left as it was.
        int index2 = GetVehicleIndexFromGameObject(f);
        if (index2 != -1) {
            SwitchToPanel("NewVehiclePanel");
            return;
        }

        int index = GetActionIndexFromGameObject(f);
        if (index != -1) {
            SwitchToPanel("NewVehiclePanel");
            return;
        }
	}

	public void RemoveVehicle()
    {
        int index = GetSelectedVehicleIndex();
        if (index != -1) {

            if (cur_vehicle_options_popup != null) {
                Destroy(cur_vehicle_options_popup.gameObject);
            }

            // The flag tells YesShureRemoveVehicle and CancelRemoveVehicle to use vehicle_items
            // and to return to the VehiclePanel.
            last_was_action_panel = false;

            SwitchToPanel("ShureRemoveVehiclePanel");

        }
	}
	
	public void ActionRemoveVehicle()
    {
        int index = GetSelectedActionVehicleIndex();
        if (index != -1) {

            if (cur_action_options_popup != null) {
                Destroy(cur_action_options_popup.gameObject);
            }

            // Set true so the confirmation reads action_items and returns to the ActionPanel.
            last_was_action_panel = true;

            SwitchToPanel("ShureRemoveVehiclePanel");

        }
	}

	public void RenameVehicle()
    {
        int index = GetSelectedVehicleIndex();
        if (index != -1) {

            if (cur_vehicle_options_popup != null) {
                Destroy(cur_vehicle_options_popup.gameObject);
            }

            SwitchToPanel("RenameVehiclePanel");
            last_was_action_panel = false;

            // The old name is put in the OldName label, and ProceedRenameVehicle reads it back
            // from there.
            transform.Find("RenameVehiclePanel/OldName").GetComponent<UILabel>().text = vehicle_items[index].filename;

        }
	}
	
	public void ActionRenameVehicle()
    {
        int index = GetSelectedActionVehicleIndex();
        if (index != -1) {

            if (cur_action_options_popup != null) {
                Destroy(cur_action_options_popup.gameObject);
            }

            SwitchToPanel("RenameVehiclePanel");
            last_was_action_panel = true;

            transform.Find("RenameVehiclePanel/OldName").GetComponent<UILabel>().text = action_items[index].filename;
	    }
	}
	
	public void CloneVehicle()
    {
        int index = GetSelectedVehicleIndex();
        if (index != -1) {
            if (cur_vehicle_options_popup != null) {
                Destroy(cur_vehicle_options_popup.gameObject);
            }

            last_was_action_panel = false;


            SwitchToPanel("ShureCloneVehiclePanel");
        }
	}

    public void ActionCloneVehicle() {
        int index = GetSelectedActionVehicleIndex();
        if (index != -1) {
            if (cur_action_options_popup != null) {
                Destroy(cur_action_options_popup.gameObject);
            }

            last_was_action_panel = true;

            SwitchToPanel("ShureCloneVehiclePanel");

        }
	}
	
	public IEnumerator ProceedNewVehicle()
	{
		Transform new_vehicle_panel = transform.Find("NewVehiclePanel");
		// The name is taken from the panel's input as typed. The folder check below is the only
		// check on it.
		string new_vehicle_name = new_vehicle_panel.Find("Input").GetComponent<UIInput>().text;
		
		
		// Creation fails when a folder of that name already exists. An empty name points at
		// root_url itself, which exists, so it is also refused and ends in the error path.
		if(CreateNewVehicleFolderStructure(new_vehicle_name))
		{
			// The name is appended to vehicles.txt only after its folders exist.
			WriteNewVehicleName(new_vehicle_name);
			
			pers.current_vehiclename = new_vehicle_name;
			
			OpenLoadScreen();
			
			// These fast-travel fields are set before the wait, like ActionEditVehicle, so the
			// hangar scene knows where to return.
			pers.fast_traveled = true;
			pers.fast_travel_level = Application.loadedLevelName;
			pers.fast_travel_pos = player.position;
			
			yield return new WaitForSeconds(3);
		
			while( (Network.isClient || Network.isServer) && pers.IsVehicleSpawning())
			{
				yield return new WaitForEndOfFrame();
			}

            pers.ClearVehicles();
			
			Application.LoadLevel("orkshop_hangar");

			
			
		}else 
		{
			// Shows the error for 3 s, then switches to the VehiclePanel.
			AbortNewVehicle();
		}
	}
	
	public void ProceedRenameVehicle()
	{
		Transform new_vehicle_panel = transform.Find("RenameVehiclePanel");
		
		string new_vehicle_name = new_vehicle_panel.Find("Input").GetComponent<UIInput>().text;
		string old_vehicle_name = new_vehicle_panel.Find("OldName").GetComponent<UILabel>().text;
		
		// The folder and its inner files are renamed first, and the entry in vehicles.txt changes
		// only if that succeeded.
		if(ChangeVehicleFolderStructure(old_vehicle_name, new_vehicle_name))
		{
			ChangeVehicleName(old_vehicle_name, new_vehicle_name);
			// After rereading, only the grid of the panel being returned to is rebuilt.
			vehicle_names = ReadVehicleNames();
			
			if(last_was_action_panel)
			{
				action_items = InitializeActionItems( vehicle_names.ToArray() );
			
				SwitchToPanel("ActionPanel");
			
			}else
			{
				vehicle_items = InitializeVehicleItems( vehicle_names.ToArray() );
			
				SwitchToPanel("VehiclePanel");
			}
			
		}else 
		{
			AbortRenameVehicle();
		}
	}
	
	public void CancelRemoveVehicle()
	{
		if(last_was_action_panel)
		{
			SwitchToPanel("ActionPanel");
		}else
		{
			SwitchToPanel("VehiclePanel");
		}
	}
	
	/// <summary>
	/// The selected item comes from whichever list last_was_action_panel names. When nothing is
	/// selected, only the reread and rebuild below happen.
	/// </summary>
	public void YesShureRemoveVehicle()
	{
        int index = 0;
		if(last_was_action_panel)
		{
			index = GetSelectedActionVehicleIndex();
		}else
		{
			index = GetSelectedVehicleIndex();
		}
        if (index != -1) {
            VehicleItem item = last_was_action_panel ? action_items[index] : vehicle_items[index];

            string name = item.filename;

            // The vehicle folder is deleted before its line is removed from vehicles.txt.
            RemoveVehicleContent(name);
            RemoveVehicleName(name);
            
        }


		
		vehicle_names = ReadVehicleNames();

		if(last_was_action_panel)
		{
			action_items = InitializeActionItems( vehicle_names.ToArray() );
			
			SwitchToPanel("ActionPanel");
			
		}else
		{
			vehicle_items = InitializeVehicleItems( vehicle_names.ToArray() );
			
			SwitchToPanel("VehiclePanel");
		}
		
	}
	
	public void CancelCloneVehicle()
	{
		if(last_was_action_panel)
		{
			SwitchToPanel("ActionPanel");
		}else
		{
			SwitchToPanel("VehiclePanel");
		}
	}
	
	public void YesShureCloneVehicle()
	{
        int index = 0;
		if(last_was_action_panel)
		{
			index = GetSelectedActionVehicleIndex();
		}else
		{
			index = GetSelectedVehicleIndex();
		}

        if (index != -1) {
            VehicleItem item = last_was_action_panel ? action_items[index] : vehicle_items[index];

            string name = item.filename;

            // The names are reread so the clone name is checked against the file as it is now.
            vehicle_names = ReadVehicleNames();

            // GetCloneName appends the first free number starting at 2. With "Car" and "Car2"
            // taken, "Car" becomes "Car3".
            string name_to = GetCloneName(name, vehicle_names.ToArray());

            if (name_to != name) {
                // The whole folder is copied first. The copied vehicle file and thumbnail still
                // carry the old name inside the new folder.
                if (CloneVehicleContent(name, name_to)) {
                    // A file already named for the clone is deleted first so that File.Move, which
                    // fails when the target exists, can rename the copied file.
                    if (File.Exists(root_url + name_to + "/Vehicles/" + name_to + ".txt"))
                        File.Delete(root_url + name_to + "/Vehicles/" + name_to + ".txt");

                    if (File.Exists(root_url + name_to + "/Vehicles/" + name + ".txt"))
                        File.Move(root_url + name_to + "/Vehicles/" + name + ".txt", root_url + name_to + "/Vehicles/" + name_to + ".txt");


                    // The thumbnail is renamed the same way, from <old>_img.png to <new>_img.png
                    // inside the clone folder.
                    if (File.Exists(root_url + name_to + "/Vehicles/" + name_to + "_img.png"))
                        File.Delete(root_url + name_to + "/Vehicles/" + name_to + "_img.png");

                    if (File.Exists(root_url + name_to + "/Vehicles/" + name + "_img.png"))
                        File.Move(root_url + name_to + "/Vehicles/" + name + "_img.png", root_url + name_to + "/Vehicles/" + name_to + "_img.png");

                    // The clone is registered in vehicles.txt only after its folder and files are
                    // in place.
                    WriteNewVehicleName(name_to);

                    vehicle_names = ReadVehicleNames();
                }
            } else {
                // Logged when the computed name equals the original. The list is still rebuilt
                // below.
                Debug.Log("Couldn't find a non existing clone name for :" + name);
            }
            
        }
		
		

		if(last_was_action_panel)
		{
			action_items = InitializeActionItems( vehicle_names.ToArray() );
			
			SwitchToPanel("ActionPanel");
			
		}else
		{
			vehicle_items = InitializeVehicleItems( vehicle_names.ToArray() );
			
			SwitchToPanel("VehiclePanel");
		}
		
	}
	
	public void CancelNewVehicle()
	{
		if(last_was_action_panel)
		{
			SwitchToPanel("ActionPanel");
		}else
		{
			SwitchToPanel("VehiclePanel");
		}	
	}
	
	public void CancelRenameVehicle()
	{
		if(last_was_action_panel)
		{
			SwitchToPanel("ActionPanel");
		}else
		{
			SwitchToPanel("VehiclePanel");
		}	
	}
	
	/// <summary>
	/// Fills the new-vehicle input with a random word. ProceedNewVehicle still applies its usual
	/// folder check.
	/// </summary>
	public void RandomVehicleName()
	{
		transform.Find("NewVehiclePanel/Input").GetComponent<UIInput>().text = GetRandomName();
	}
	
	public void RandomRenameVehicleName()
	{
		transform.Find("RenameVehiclePanel/Input").GetComponent<UIInput>().text = GetRandomName();
	}
	
	private void AbortNewVehicle()
	{
		// Shows the error and then returns to the VehiclePanel, whichever panel opened the dialog.
		StartCoroutine(ShowErrorAndSwitchToPanel("invalid name", "VehiclePanel"));
	}
	
	private void AbortRenameVehicle()
	{
		StartCoroutine(ShowErrorAndSwitchToPanel("invalid name", "VehiclePanel"));
	}
	
	
	
	
//
// SHOP
//

	public void OpenEnlistPanel()
	{
		SwitchToPanel("EnlistPanel");
	}

	public void BuyOrbA(GameObject f)
	{
        // f is an orb button inside the part's unlocked_container. Passing its parent makes the
        // lookup compare the widget root with that container's parent.
        int index = GetBuyablePartIndexFromGameObject(f.transform.parent.gameObject);
        if (index != -1) {
            BuyablePartItem item = buyablepart_items[index];

            // An orb is paid in only while this colour still falls short of its cost and the
            // player holds at least one.
            if (item.buyable_part.orb_a_inned < item.buyable_part.orb_a_cost && pers.orb_a_count > 0) {
                Camera.main.transform.Find("buyparts_source").audio.PlayOneShot(buy_orb_A_sound);
                item.buyable_part.orb_a_inned++;
                pers.orb_a_count--;
            }

            // The check runs on every click. A colour with cost 0 counts as already met, so if all
            // three costs are 0, every click completes a purchase. With costs A 2, B 1 and C 0,
            // the second A click plus one B click completes it.
            if (item.buyable_part.orb_a_inned >= item.buyable_part.orb_a_cost && item.buyable_part.orb_b_inned >= item.buyable_part.orb_b_cost && item.buyable_part.orb_c_inned >= item.buyable_part.orb_c_cost) {
                Camera.main.transform.Find("buyparts_source").audio.PlayOneShot(buy_part_sound);
                // A completed purchase adds the part to the unlocked parts, and the count shown on
                // the widget is taken from the matching unlocked entry.
                pers.AddUnlockedPart(item.buyable_part.part_name);


                foreach (UnlockedPart p in pers.unlocked_parts) {
                    if (p.part_name == item.buyable_part.part_name) {
                        f.transform.parent.Find("CountLabel").GetComponent<UILabel>().text = p.part_count.ToString();
                        break;
                    }
                }

                // All three paid-in counters reset to zero, so the same part can be bought again
                // from scratch.
                item.buyable_part.orb_a_inned = 0;
                item.buyable_part.orb_b_inned = 0;
                item.buyable_part.orb_c_inned = 0;

            }

            // Sliders and labels exist only for colours with a cost above zero. The slider shows
            // paid over cost and the label shows how many remain; with 1 of 2 paid it shows 0.5
            // and "1".
            if (item.buyable_part.orb_a_cost > 0) {
                f.transform.parent.Find("orb_A_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_a_inned / (float)item.buyable_part.orb_a_cost;
                f.transform.parent.Find("orb_A_label").GetComponent<UILabel>().text = (item.buyable_part.orb_a_cost - item.buyable_part.orb_a_inned).ToString();
            }

            if (item.buyable_part.orb_b_cost > 0) {
                f.transform.parent.Find("orb_B_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_b_inned / (float)item.buyable_part.orb_b_cost;
                f.transform.parent.Find("orb_B_label").GetComponent<UILabel>().text = (item.buyable_part.orb_b_cost - item.buyable_part.orb_b_inned).ToString();
            }

            if (item.buyable_part.orb_c_cost > 0) {
                f.transform.parent.Find("orb_C_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_c_inned / (float)item.buyable_part.orb_c_cost;
                f.transform.parent.Find("orb_C_label").GetComponent<UILabel>().text = (item.buyable_part.orb_c_cost - item.buyable_part.orb_c_inned).ToString();
            }


            // Only the A totals at the top of the shop are refreshed, since only A orbs change
            // here.
            transform.Find("ShopPanel/orb_A_label").GetComponent<UILabel>().text = pers.orb_a_count.ToString();
            transform.Find("ShopPanel/orb_A_add_label2").GetComponent<UILabel>().text = pers.orb_a_new.ToString();
            transform.Find("ShopPanel/orb_A_label2").GetComponent<UILabel>().text = pers.orb_a_total.ToString();

        }
	}

	/// <summary>
	/// Same flow as BuyOrbA, for B orbs, with B's sound and B's top labels.
	/// </summary>
	public void BuyOrbB(GameObject f)
	{
        int index = GetBuyablePartIndexFromGameObject(f.transform.parent.gameObject);
        if (index != -1) {
            BuyablePartItem item = buyablepart_items[index];

            if (item.buyable_part.orb_b_inned < item.buyable_part.orb_b_cost && pers.orb_b_count > 0) {
                Camera.main.transform.Find("buyparts_source").audio.PlayOneShot(buy_orb_B_sound);
                item.buyable_part.orb_b_inned++;
                pers.orb_b_count--;
            }

            if (item.buyable_part.orb_a_inned >= item.buyable_part.orb_a_cost && item.buyable_part.orb_b_inned >= item.buyable_part.orb_b_cost && item.buyable_part.orb_c_inned >= item.buyable_part.orb_c_cost) {
                Camera.main.transform.Find("buyparts_source").audio.PlayOneShot(buy_part_sound);
                pers.AddUnlockedPart(item.buyable_part.part_name);


                foreach (UnlockedPart p in pers.unlocked_parts) {
                    if (p.part_name == item.buyable_part.part_name) {
                        f.transform.parent.Find("CountLabel").GetComponent<UILabel>().text = p.part_count.ToString();
                        break;
                    }
                }
                item.buyable_part.orb_a_inned = 0;
                item.buyable_part.orb_b_inned = 0;
                item.buyable_part.orb_c_inned = 0;

            }
            if (item.buyable_part.orb_a_cost > 0) {
                f.transform.parent.Find("orb_A_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_a_inned / (float)item.buyable_part.orb_a_cost;
                f.transform.parent.Find("orb_A_label").GetComponent<UILabel>().text = (item.buyable_part.orb_a_cost - item.buyable_part.orb_a_inned).ToString();
            }
            if (item.buyable_part.orb_b_cost > 0) {
                f.transform.parent.Find("orb_B_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_b_inned / (float)item.buyable_part.orb_b_cost;
                f.transform.parent.Find("orb_B_label").GetComponent<UILabel>().text = (item.buyable_part.orb_b_cost - item.buyable_part.orb_b_inned).ToString();
            }
            if (item.buyable_part.orb_c_cost > 0) {
                f.transform.parent.Find("orb_C_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_c_inned / (float)item.buyable_part.orb_c_cost;
                f.transform.parent.Find("orb_C_label").GetComponent<UILabel>().text = (item.buyable_part.orb_c_cost - item.buyable_part.orb_c_inned).ToString();
            }

            transform.Find("ShopPanel/orb_B_label").GetComponent<UILabel>().text = pers.orb_b_count.ToString();
            transform.Find("ShopPanel/orb_B_label2").GetComponent<UILabel>().text = pers.orb_b_total.ToString();
            transform.Find("ShopPanel/orb_B_add_label2").GetComponent<UILabel>().text = pers.orb_b_new.ToString();

        }
	}

	/// <summary>
	/// Same flow as BuyOrbA, for C orbs.
	/// </summary>
	public void BuyOrbC(GameObject f)
	{
        int index = GetBuyablePartIndexFromGameObject(f.transform.parent.gameObject);
        if (index != -1) {
            BuyablePartItem item = buyablepart_items[index];


            if (item.buyable_part.orb_c_inned < item.buyable_part.orb_c_cost && pers.orb_c_count > 0) {
                Camera.main.transform.Find("buyparts_source").audio.PlayOneShot(buy_orb_C_sound);
                item.buyable_part.orb_c_inned++;
                pers.orb_c_count--;
            }

            if (item.buyable_part.orb_a_inned >= item.buyable_part.orb_a_cost && item.buyable_part.orb_b_inned >= item.buyable_part.orb_b_cost && item.buyable_part.orb_c_inned >= item.buyable_part.orb_c_cost) {
                Camera.main.transform.Find("buyparts_source").audio.PlayOneShot(buy_part_sound);
                pers.AddUnlockedPart(item.buyable_part.part_name);


                foreach (UnlockedPart p in pers.unlocked_parts) {
                    if (p.part_name == item.buyable_part.part_name) {
                        f.transform.parent.Find("CountLabel").GetComponent<UILabel>().text = p.part_count.ToString();
                        break;
                    }
                }
                item.buyable_part.orb_a_inned = 0;
                item.buyable_part.orb_b_inned = 0;
                item.buyable_part.orb_c_inned = 0;

            }

            if (item.buyable_part.orb_a_cost > 0) {
                f.transform.parent.Find("orb_A_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_a_inned / (float)item.buyable_part.orb_a_cost;
                f.transform.parent.Find("orb_A_label").GetComponent<UILabel>().text = (item.buyable_part.orb_a_cost - item.buyable_part.orb_a_inned).ToString();
            }

            if (item.buyable_part.orb_b_cost > 0) {
                f.transform.parent.Find("orb_B_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_b_inned / (float)item.buyable_part.orb_b_cost;
                f.transform.parent.Find("orb_B_label").GetComponent<UILabel>().text = (item.buyable_part.orb_b_cost - item.buyable_part.orb_b_inned).ToString();
            }

            if (item.buyable_part.orb_c_cost > 0) {
                f.transform.parent.Find("orb_C_progress").GetComponent<UISlider>().sliderValue = (float)item.buyable_part.orb_c_inned / (float)item.buyable_part.orb_c_cost;
                f.transform.parent.Find("orb_C_label").GetComponent<UILabel>().text = (item.buyable_part.orb_c_cost - item.buyable_part.orb_c_inned).ToString();
            }

            transform.Find("ShopPanel/orb_C_label2").GetComponent<UILabel>().text = pers.orb_c_total.ToString();
            transform.Find("ShopPanel/orb_C_label").GetComponent<UILabel>().text = pers.orb_c_count.ToString();
            transform.Find("ShopPanel/orb_C_add_label2").GetComponent<UILabel>().text = pers.orb_c_new.ToString();

        }
	}

    /// <summary>
    /// f sits beside "lock" and "show" under one parent. The previously revealed part is locked
    /// again first, so only one part shows its unlock details at a time.
    /// </summary>
    public void ShowShopUnlockPart(GameObject f) {

        if (last_shown_unlock_info != null) {
            SetActiveRecursively(last_shown_unlock_info.transform.parent.Find("lock/lock_icon").gameObject, true);
            SetActiveRecursively(last_shown_unlock_info.transform.parent.Find("show").gameObject, false);
        }

        SetActiveRecursively(f.transform.parent.Find("lock/lock_icon").gameObject, false);
        SetActiveRecursively(f.transform.parent.Find("show").gameObject, true);

        // Remembered so the next call can hide this part's details.
        last_shown_unlock_info = f;

    }

    /// <summary>
    /// Hides the details of the given part without touching last_shown_unlock_info.
    /// </summary>
    public void UnShowShopUnlockPart(GameObject f) {

        SetActiveRecursively(f.transform.parent.Find("lock/lock_icon").gameObject, true);
        SetActiveRecursively(f.transform.parent.Find("show").gameObject, false);

    }

    public void OpenShopManual(GameObject f) {
        // The InfoButton is looked up from its parent, like the orb buttons, and exists only for
        // parts that have an info asset.
        int index = GetBuyablePartIndexFromGameObject(f.transform.parent.gameObject);
        if (index != -1) {

            SwitchToPanel("ManualShopPanel");

            BuyablePartItem item = buyablepart_items[index];

            // The info text is split on '*': the part before the first '*' is the title and the
            // part after it is the body. It needs at least one '*', or result[1] does not exist.
            string[] result = item.widget.Find("unlocked_container/InfoButton").GetComponent<info_holder>().info.text.Split('*');

            transform.Find("ManualShopPanel/Title").GetComponent<UILabel>().text = result[0];
            transform.Find("ManualShopPanel/Info").GetComponent<UILabel>().text = result[1];
        }
    }

    public void CloseShopManual() {
        SwitchToPanel("ShopPanel");
    }
	
//
// KEYBINDINGS BUSSINESS
//

    private int FindKeyBindItemIndex(GameObject f) {

        // Matches the clicked control's parent against each binding widget root, and returns -1
        // when none matches.
        for (int i = 0; i < keybind_items.Count; i++) {
            if (keybind_items[i].keybind_item == f.transform.parent)
                return i;
        }

        return -1;

    }

    /// <summary>
    /// Toggles the advanced view of one binding and closes it on all the others, so at most one
    /// binding is expanded.
    /// </summary>
    public void InputAdvanced(GameObject f) {

        int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }

        foreach (KeyBindItem it in keybind_items) {
            if (keybind_items[index] != it) {
                it.adv = false;
            }
        }

        // Toggled after the others are cleared, so clicking an open binding closes it.
        keybind_items[index].adv = !keybind_items[index].adv;

        RefreshKeyBindItems();

        // After the refresh, both grids receive Play with true, the same value ClosePanel uses.
        player_keybind_grid.BroadcastMessage("Play", true);
        vehicle_keybind_grid.BroadcastMessage("Play", true);
    }
	
	/// <summary>
	/// The callback name given to input.ChangeButtonInput, so the grids refresh once a new key has
	/// been captured.
	/// </summary>
	public void ChangedInput()
	{
		RefreshKeyBindItems();
		player_keybind_grid.BroadcastMessage("Play", true);
		vehicle_keybind_grid.BroadcastMessage("Play", true);
	}

    public void KeyboardInvert(GameObject f) {

        int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }

        // Flips the stored keyboard invert flag through the input object, then redraws the
        // sprites.
        input.SetInvertAxis(keybind_items[index].button, "keyboard_axis_invert", !keybind_items[index].button.keyboard_axis_invert);

        RefreshKeyBindItems();

    }

    public void JoystickInvert(GameObject f) {

        int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }

        input.SetInvertAxis(keybind_items[index].button, "joystick_axis_invert", !keybind_items[index].button.joystick_axis_invert);

        RefreshKeyBindItems();

    }

	/// <summary>
	/// The first click starts capturing a key for "keyboard_key" and plays the button's background.
	/// If a capture is already waiting, the click instead clears the pending binding to none and
	/// returns.
	/// </summary>
	public void ChangeKeyboardKey (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }
		
		
        if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        }
		
		// This transform and "ChangedInput" are passed so the input object can call back here
		// after the key is captured.
		input.ChangeButtonInput( keybind_items[index].button, "keyboard_key", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);
		
	}
	
	/// <summary>
	/// Same capture pattern, for the left key of an axis driven by keys.
	/// </summary>
	public void ChangeKeyboardAxisLeftKey (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }
		
	   
       if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        }
		
		input.ChangeButtonInput( keybind_items[index].button, "keyboard_axis_left_key", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);
	}
	
	/// <summary>
	/// Same capture pattern, for the right key of a key-driven axis.
	/// </summary>
	public void ChangeKeyboardAxisRightKey (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }

        if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        }
		
		input.ChangeButtonInput( keybind_items[index].button, "keyboard_axis_right_key", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);
	}
	
	/// <summary>
	/// Same capture pattern, for a true keyboard axis.
	/// </summary>
	public void ChangeKeyboardAxis (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }

        if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        }
		
		input.ChangeButtonInput( keybind_items[index].button, "keyboard_axis", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);

	}
	
	/// <summary>
	/// Same capture pattern, for a joystick button.
	/// </summary>
	public void ChangeJoystickKey (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }
		
		
        if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        } 
		
		input.ChangeButtonInput( keybind_items[index].button, "joystick_key", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);
		
	}
	
	/// <summary>
	/// Same capture pattern, for the left key of a joystick axis driven by keys.
	/// </summary>
	public void ChangeJoystickAxisLeftKey (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }

        if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        }
		
		input.ChangeButtonInput( keybind_items[index].button, "joystick_axis_left_key", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);
	}
	
	/// <summary>
	/// Same capture pattern, for the right key of a joystick axis driven by keys.
	/// </summary>
	public void ChangeJoystickAxisRightKey (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }
		
		
       if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        }
		
		input.ChangeButtonInput( keybind_items[index].button, "joystick_axis_right_key", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);
	}
	
	/// <summary>
	/// Same capture pattern, for a joystick axis.
	/// </summary>
	public void ChangeJoystickAxis (GameObject f)
	{ 
		 
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }
		
		
       if (input.binding) {
            //set to none first
            input.SetInputToNone(input.change_button, input.change_input_name);
            return;
        }
		
		input.ChangeButtonInput( keybind_items[index].button, "joystick_axis", transform, "ChangedInput" );
		
		f.transform.Find("Background").SendMessage("Play", false);
	}
	
	public void ChangeKeyboardAxisType(GameObject f)
	{
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }
		
		// Toggles whether the keyboard side of an axis comes from two keys or from a real axis.
		// RefreshKeyBindItems then shows either the two key fields or the single axis field.
		input.SetInputAxisType(keybind_items[index].button, "keyboard_axis_via_keys", !keybind_items[index].button.keyboard_axis_via_keys );
		
		ChangedInput();
	}
	
	/// <summary>
	/// Joystick counterpart of ChangeKeyboardAxisType.
	/// </summary>
	public void ChangeJoystickAxisType(GameObject f)
	{
		int index = FindKeyBindItemIndex(f);
        if (index == -1) {
            return;
        }
		
		input.SetInputAxisType(keybind_items[index].button, "joystick_axis_via_keys", !keybind_items[index].button.joystick_axis_via_keys );
		
		ChangedInput();
	}
	
	public void ResetKeyBindings()
	{ 
		input.ResetButtons();
		
		// The widgets are rebuilt rather than only refreshed after the buttons reset.
		ReCreateKeyBindItems();
	}
	
//
// MAP STUFF
//

	public void SetWaypoint()
	{
	    // There is only one waypoint: the old marker is destroyed before the new one is placed.
	    if(waypoint_indicator)
        {
            Destroy(waypoint_indicator.gameObject);
        }
		
		waypoint_indicator = Instantiate(map_waypoint_indicator) as Transform;
        // The mouse is converted to map coordinates, then to world x and z with y set to 0.
        Vector3 map_pos = MapToWorldCoords(MouseToMapCoords());
			
		RaycastHit hit;
        // A ray cast straight down from 5000 units above, over 10000 units, puts the marker on the
        // ground. If nothing is hit, the height stays at 0.
        if (Physics.Raycast(map_pos + (Vector3.up * 5000.0f), -Vector3.up, out hit, 10000))
        {
            map_pos.y = hit.point.y;
		}
			
		waypoint_indicator.position = map_pos;
    }

    /// <summary>
    /// Places the objective marker at a world position as given. The label panel is played in only
    /// when objective_info is not empty.
    /// </summary>
    public void SetObjective(Vector3 pos, string objective_info) {
        if (objective_indicator) {
            Destroy(objective_indicator.gameObject);
        }

        objective_indicator = Instantiate(map_objective_indicator) as Transform;

        Vector3 map_pos = pos; 

        objective_indicator.position = map_pos;

        if (objective_info != string.Empty) {
            map_objective_panel.SendMessage("Play", false);
            map_objective_panel.Find("Label").GetComponent<UILabel>().text = objective_info;
        }
    }

    /// <summary>
    /// Removes the marker if there is one, plays the objective panel out and clears its text.
    /// </summary>
    public void ClearObjective() {
        if (objective_indicator) {
            Destroy(objective_indicator.gameObject);
        }

        map_objective_panel.SendMessage("Play", true);
        map_objective_panel.Find("Label").GetComponent<UILabel>().text = string.Empty;

    }
	
	public void MapZoom()
	{
		// The map point under the screen centre is taken before the scale changes, so the view can
		// be recentred on it afterwards.
		Vector3 screen_pos = new Vector3(Screen.width*0.5f, Screen.height*0.5f, 0.0f);
		Vector3 map_pos = ScreenSpaceToMapCoords(screen_pos);
		
		
		// Cycles the zoom 0, 1, 2, 0. For example, a press at state 2 returns to state 0, scale
		// 1.5.
		map_zoom_state++;
		
		if(map_zoom_state > 2)
			map_zoom_state = 0;
		
		map_pivot.localScale = Vector3.one * (1.0f / (((float)map_zoom_state+1.0f)/1.5f));
		
		
		// Refocusing on the remembered point keeps the same spot in the middle of the screen at
		// the new scale.
		MapFocusInstant( MapToWorldCoords(map_pos) );
	}
	
	public void MapTowardsOrWaypoint()
	{
			
		// If button 14 was released this frame, the map pans to the clicked point. Otherwise the
		// click places a waypoint.
		if(input.GetButtonUp(14))
		{
			MapFocus(MapToWorldCoords(MouseToMapCoords()));
		}else
		{
			SetWaypoint();
		}
		
		
	}
	
	public void MapFocus(Vector3 pos)
	{
		// The scale is set again from map_zoom_state so that the scaling below matches it.
		map_pivot.localScale = Vector3.one * (1.0f / (((float)map_zoom_state+1.0f)/1.5f));
		
				
		Vector3 map_pos = WorldToMapCoords(pos);
		
		Vector3 s =  map_pivot.localScale;
		
		map_pos.x = map_pos.x * s.x;
		map_pos.y = map_pos.y * s.y;
		
		
		// The target is the negated, scaled map position, so that point ends up at the pivot's
		// origin. World (100, 0, 40) at scale 1.5 gives map (150, 60) and a target of (-150, -60).
		// Update then glides toward it.
		map_towards = -map_pos;
		
		
		// A marker is made at the clicked map point, as a child of the pivot so it moves with the
		// map, with scale 32.
		Vector3 from_pos = MouseToMapCoords();
		
		cur_map_action_indicator = Instantiate(map_action_indicator) as Transform;
		cur_map_action_indicator.parent = map_pivot;
		cur_map_action_indicator.localPosition = from_pos;
		cur_map_action_indicator.localScale = Vector3.one*32;
		
	}
	
	/// <summary>
	/// Same target as MapFocus, but the pivot is moved at once and no marker is made.
	/// </summary>
	public void MapFocusInstant(Vector3 pos)
	{
		map_pivot.localScale = Vector3.one * (1.0f / (((float)map_zoom_state+1.0f)/1.5f));
		
				
		Vector3 map_pos = WorldToMapCoords(pos);
		
		Vector3 s =  map_pivot.localScale;
		
		map_pos.x = map_pos.x * s.x;
		map_pos.y = map_pos.y * s.y;
		
		map_pivot.localPosition = -map_pos;
		map_towards = -map_pos;
	
	}
	
	
	/// <summary>
	/// The black fader plays in. FadeFromBlack plays the same fader out.
	/// </summary>
	public void FadeToBlack()
	{
		transform.Find("CenterGUI/Faders/Black").SendMessage("Play", false);
	}
	
	public void FadeFromBlack()
	{
		transform.Find("CenterGUI/Faders/Black").SendMessage("Play", true);
	}
	
//
// NETWORK STUFF
//
	
	public void StartServer()
	{
		net.StartServer();
	}
	
	public void StopServer()
	{
		net.StopServer();
	}
	
	public void DisconnectFromServer()
	{
		net.DisconnectFromServer();
	}
	
	public void ConnectToLanServer()
	{
		// The IP comes from the direct-connect input as typed, and the port is always 14808.
		ConnectData data = new ConnectData();
		
		data.ip = transform.Find("NetworkPanel/DirectIPConnect/Input").GetComponent<UIInput>().text;
		data.port = 14808;
		
		net.ConnectToServer(data);
	}



//
// MAP FUNCTIONS
//

	
	
	public Vector3 WorldToMapCoords(Vector3 pos)
	{
		// The world x and z become the map's x and y, and the height is dropped.
		Vector3 new_pos = new Vector3(pos.x, pos.z, 0);
		
		return new_pos;
	}
	
	private Vector3 MapToWorldCoords(Vector3 pos)
	{
		// The inverse of WorldToMapCoords, with the world height set to 0.
		Vector3 new_pos = new Vector3(pos.x, 0, pos.y);
		
		return new_pos;
	}
	
	private Vector3 MouseToMapCoords()
	{
		Vector3 pos = Input.mousePosition;
		return ScreenSpaceToMapCoords(pos);
	}
	
	/// <summary>
	/// Converts a pixel position to a point on the unscaled map, measured from the pivot.
	/// </summary>
	private Vector3 ScreenSpaceToMapCoords(Vector3 pos)
	{
		// These three steps turn pixels into an offset from the screen centre. On a 1920-wide
		// screen, x 1200 becomes 0.625, then 0.25, then 240.
		pos.x = pos.x / Screen.width;
		pos.y = pos.y / Screen.height;
		
		pos.x = pos.x * 2.0f-1.0f;
		pos.y = pos.y * 2.0f-1.0f;
		
		pos.x = pos.x * Screen.width * 0.5f;
		pos.y = pos.y * Screen.height * 0.5f;
		
		Vector3 s = map_pivot.localScale;
		
		// Dividing by the pivot scale and subtracting the pivot offset undoes the map's pan and
		// zoom. At scale 1.5 with pivot x at -150, 240 becomes 160, then 260.
		pos.x = pos.x / s.x;
		pos.y = pos.y / s.y;
		
		
		
		Vector3 c = map_pivot.localPosition;
		
		pos.x += -c.x / s.x;
		pos.y += -c.y / s.y;
		
		
		
		return pos;
	}
	
//
// HELPER FUNCTIONS
//

    private bool CheckKeyBindForPlayerCategory(string nam) {

        // The listed names go to the player grid and every other input button goes to the vehicle
        // grid.
        switch (nam) {
            case "Back":
            case "LeftClick":
            case "RightClick":
            case "MiddleClick":
            case "Control":
            case "Shift":

            case "LookHorizontal":
            case "LookVertical":
            case "Move":
            case "Strafe":
            case "Zoom":

            case "Action":
            case "Inventory":
            case "Run":
            case "Jump":
            case "SwitchCamera":

            case "SwitchWeaponLeft":
            case "SwitchWeaponRight":
            case "Fire":
            case "Map":
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Creates one widget per input button, each under its grid, then gives each grid's pager its
    /// own widgets in creation order.
    /// </summary>
    public void CreateKeyBindItems() {

        // The items are appended to keybind_items without clearing it, so a second call needs
        // ReCreateKeyBindItems to clear the list first.
        foreach (eInputButton b in input.buttons) {

            Transform parent = vehicle_keybind_grid;

            if (CheckKeyBindForPlayerCategory(b.name)) {
                parent = player_keybind_grid;
            }

            Transform w = SpawnWidget(keybind_item, parent);

            KeyBindItem ki = new KeyBindItem();
            ki.button = b;
            ki.keybind_item = w;

            keybind_items.Add(ki);

        }

        // The widgets are sorted by the parent they were given, so each pager only receives its
        // own grid's items.
        List<Transform> player_kb_items = new List<Transform>();

        foreach (KeyBindItem ki in keybind_items) {
            if (ki.keybind_item.parent == player_keybind_grid) {
                player_kb_items.Add(ki.keybind_item);
            }
        }


        List<Transform> vehicle_kb_items = new List<Transform>();

        foreach (KeyBindItem ki in keybind_items) {
            if (ki.keybind_item.parent == vehicle_keybind_grid) {
                vehicle_kb_items.Add(ki.keybind_item);
            }
        }

        player_keybind_grid.GetComponent<grid_page_maker>().Refresh( player_kb_items.ToArray() );
        vehicle_keybind_grid.GetComponent<grid_page_maker>().Refresh( vehicle_kb_items.ToArray() );

    }

    /// <summary>
    /// Destroys every binding widget, empties the list, then creates and fills the widgets again
    /// from the current input buttons.
    /// </summary>
    public void ReCreateKeyBindItems() {

        foreach (KeyBindItem ki in keybind_items) {

            if (ki.keybind_item != null) {
                Destroy(ki.keybind_item.gameObject);
            }

        }

        keybind_items.Clear();

        CreateKeyBindItems();
        RefreshKeyBindItems();
    }

    /// <summary>
    /// Redraws each binding widget from its input button. Widgets inactive in the hierarchy are
    /// skipped and keep their old look until a later refresh.
    /// </summary>
    public void RefreshKeyBindItems() {

        foreach (KeyBindItem item in keybind_items) {

            Transform widget = item.keybind_item;
            eInputButton b = item.button;

            if (widget.gameObject.activeInHierarchy) {

                string actname = b.name;

                widget.Find("NameLabel").GetComponent<UILabel>().text = actname;


                // A digital button shows its keyboard key, and its joystick key only in advanced
                // mode. All the axis fields are hidden.
                if (b.is_axis == false) {

                    widget.Find("type").GetComponent<UISlicedSprite>().spriteName = "digital_icon";

                    SetActiveRecursively(widget.Find("KeyboardAxis").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickAxis").gameObject, false);

                    SetActiveRecursively(widget.Find("KeyboardAxisLeftKey").gameObject, false);
                    SetActiveRecursively(widget.Find("KeyboardAxisRightKey").gameObject, false);

                    SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, false);


                    SetActiveRecursively(widget.Find("KeyboardType").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickType").gameObject, false);

                    SetActiveRecursively(widget.Find("KeyboardInvert").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickInvert").gameObject, false);

                    SetActiveRecursively(widget.Find("KeyboardKey").gameObject, true);
                    SetActiveRecursively(widget.Find("JoystickKey").gameObject, item.adv);

                    widget.Find("KeyboardKey/Label").GetComponent<UILabel>().text = b.keyboard_key;
                    widget.Find("JoystickKey/Label").GetComponent<UILabel>().text = b.joystick_key;

                    if (item.adv == false) {
                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, false);
                    } else {

                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, true);

                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelC").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelD").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelE").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelF").gameObject, false);


                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerC").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerD").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerE").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerF").gameObject, false);

                    }
                } else {
                    // An analog button hides the key fields. Advanced mode adds the type and
                    // invert toggles, whose sprites show the current flags.
                    widget.Find("type").GetComponent<UISlicedSprite>().spriteName = "analog_icon";

                    SetActiveRecursively(widget.Find("KeyboardKey").gameObject, false);
                    SetActiveRecursively(widget.Find("JoystickKey").gameObject, false);

                    if (item.adv == false) {
                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, false);
                    } else {
                        SetActiveRecursively(widget.Find("AdvancedContainer").gameObject, true);
                    }

                    if (item.adv == true) {
                        SetActiveRecursively(widget.Find("KeyboardType").gameObject, true);

                        if (b.keyboard_axis_via_keys) {
                            widget.Find("KeyboardType/type").GetComponent<UISlicedSprite>().spriteName = "axis_keys";
                        } else {
                            widget.Find("KeyboardType/type").GetComponent<UISlicedSprite>().spriteName = "axis_axis";
                        }


                        SetActiveRecursively(widget.Find("JoystickType").gameObject, true);

                        if (b.joystick_axis_via_keys) {
                            widget.Find("JoystickType/type").GetComponent<UISlicedSprite>().spriteName = "axis_keys";
                        } else {
                            widget.Find("JoystickType/type").GetComponent<UISlicedSprite>().spriteName = "axis_axis";
                        }

                        SetActiveRecursively(widget.Find("KeyboardInvert").gameObject, true);

                        if (b.keyboard_axis_invert) {
                            widget.Find("KeyboardInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert_invert";
                        } else {
                            widget.Find("KeyboardInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert";
                        }

                        SetActiveRecursively(widget.Find("JoystickInvert").gameObject, true);

                        if (b.joystick_axis_invert) {
                            widget.Find("JoystickInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert_invert";
                        } else {
                            widget.Find("JoystickInvert/type").GetComponent<UISlicedSprite>().spriteName = "invert";
                        }

                    } else {

                        SetActiveRecursively(widget.Find("KeyboardType").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickType").gameObject, false);

                        SetActiveRecursively(widget.Find("KeyboardInvert").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickInvert").gameObject, false);

                        SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, false);
                        SetActiveRecursively(widget.Find("JoystickAxis").gameObject, false);


                    }

                    // The keyboard side is shown in both modes: either two key fields or one axis
                    // field, depending on keyboard_axis_via_keys.
                    if (b.keyboard_axis_via_keys) {
                        SetActiveRecursively(widget.Find("KeyboardAxisLeftKey").gameObject, true);
                        SetActiveRecursively(widget.Find("KeyboardAxisRightKey").gameObject, true);
                        SetActiveRecursively(widget.Find("KeyboardAxis").gameObject, false);

                        widget.Find("KeyboardAxisLeftKey/Label").GetComponent<UILabel>().text = b.keyboard_axis_left_key;
                        widget.Find("KeyboardAxisRightKey/Label").GetComponent<UILabel>().text = b.keyboard_axis_right_key;
                    } else {
                        SetActiveRecursively(widget.Find("KeyboardAxisLeftKey").gameObject, false);
                        SetActiveRecursively(widget.Find("KeyboardAxisRightKey").gameObject, false);
                        SetActiveRecursively(widget.Find("KeyboardAxis").gameObject, true);

                        widget.Find("KeyboardAxis/Label").GetComponent<UILabel>().text = b.keyboard_axis;
                    }

                    // The joystick fields are shown only in advanced mode, with the same choice
                    // between two keys and an axis.
                    if (item.adv) {

                        if (b.joystick_axis_via_keys) {
                            SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, true);
                            SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, true);
                            SetActiveRecursively(widget.Find("JoystickAxis").gameObject, false);

                            widget.Find("JoystickAxisLeftKey/Label").GetComponent<UILabel>().text = b.joystick_axis_left_key;
                            widget.Find("JoystickAxisRightKey/Label").GetComponent<UILabel>().text = b.joystick_axis_right_key;
                        } else {
                            SetActiveRecursively(widget.Find("JoystickAxisLeftKey").gameObject, false);
                            SetActiveRecursively(widget.Find("JoystickAxisRightKey").gameObject, false);
                            SetActiveRecursively(widget.Find("JoystickAxis").gameObject, true);

                            widget.Find("JoystickAxis/Label").GetComponent<UILabel>().text = b.joystick_axis;
                        }

                    }


                }


                // The lock overlays are applied last so they override the type-specific step: a
                // locked keyboard hides its type toggle and, in advanced mode, info label F and
                // its pointer.
                if (b.keyboard_key_locked) {

                    SetActiveRecursively(widget.Find("lockKeyboard").gameObject, true);



                    SetActiveRecursively(widget.Find("KeyboardType").gameObject, false);

                    if (item.adv) {
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelF").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerF").gameObject, false);
                    }

                } else {
                    SetActiveRecursively(widget.Find("lockKeyboard").gameObject, false);
                }

                // A locked joystick hides its type toggle and, in advanced mode, info label E and
                // its pointer.
                if (b.joystick_key_locked) {

                    SetActiveRecursively(widget.Find("lockJoystick").gameObject, true);

                    SetActiveRecursively(widget.Find("JoystickType").gameObject, false);

                    if (item.adv) {
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvInfoLabelE").gameObject, false);
                        SetActiveRecursively(widget.Find("AdvancedContainer/AdvPointerE").gameObject, false);
                    }

                } else {
                    SetActiveRecursively(widget.Find("lockJoystick").gameObject, false);
                }

            }
        }


    }

    /// <summary>
    /// A save grid entry: its widget, the save name, and the screenshot loaded from
    /// &lt;name&gt;.png.
    /// </summary>
    private class GameItem {
        public Transform widget;
        public string filename;

        public Texture2D save_image;
    }

    /// <summary>
    /// Rebuilds the save grid: one widget per save, then a trailing tile for a new save.
    /// </summary>
    private List<GameItem> InitializeSaveGameItems(string[] filenames) {

        List<GameItem> items = new List<GameItem>();

        // Destroy takes effect at the end of the frame, so the old children are still there during
        // this call. The pager is given an explicit list of new widgets for that reason.
        if (savegame_grid.childCount > 0) {
            foreach (Transform tform in savegame_grid) {
                Destroy(tform.gameObject);
            }
        }

        foreach (string f in filenames) {

            GameItem nn = new GameItem();

            // Each entry has the form name*date. The part before the first '*' is the file name
            // and the part after it is shown as the date.
            nn.filename = f.Split('*')[0];

            Texture2D result = new Texture2D(256, 256);
            // The screenshot is read without an existence check, so every listed save needs its
            // .png in root_url.
            result.LoadImage(System.IO.File.ReadAllBytes(root_url + nn.filename + ".png"));
            nn.save_image = result;

            nn.widget = SpawnWidget(savegame_item, savegame_grid);

            nn.widget.Find("NameLabel").GetComponent<UILabel>().text = nn.filename;
            nn.widget.Find("DateLabel").GetComponent<UILabel>().text = f.Split('*')[1];
            nn.widget.Find("SaveGameButton/sprite").GetComponent<UITexture>().mainTexture = nn.save_image;
            nn.widget.Find("SaveGameButton/sprite").GetComponent<UITexture>().MarkAsChanged();

            items.Add(nn);


        }



        //add the new one to the end
        GameItem n = new GameItem();
        // The trailing tile gets a freshly generated name. SaveNewGame then saves straight to it.
        n.filename = pers.GetNewSaveGameName();
        n.widget = SpawnWidget(newsavegame_item, savegame_grid);

        n.widget.Find("NameLabel").GetComponent<UILabel>().text = n.filename;

        items.Add(n);


        List<Transform> forgrid = new List<Transform>();

        foreach (GameItem it in items)
            forgrid.Add(it.widget);

        savegame_grid.GetComponent<grid_page_maker>().Refresh(forgrid.ToArray());

        return items;
    }

    /// <summary>
    /// Same build as InitializeSaveGameItems, without the trailing new-save tile.
    /// </summary>
    private List<GameItem> InitializeLoadGameItems(string[] filenames) {

        List<GameItem> items = new List<GameItem>();

        if (loadgame_grid.childCount > 0) {
            foreach (Transform tform in loadgame_grid) {
                Destroy(tform.gameObject);
            }
        }

        foreach (string f in filenames) {

            GameItem nn = new GameItem();

            nn.filename = f.Split('*')[0];

            Texture2D result = new Texture2D(256, 256);
            result.LoadImage(System.IO.File.ReadAllBytes(root_url + nn.filename + ".png"));
            nn.save_image = result;

            nn.widget = SpawnWidget(loadgame_item, loadgame_grid);

            nn.widget.Find("NameLabel").GetComponent<UILabel>().text = nn.filename;
            nn.widget.Find("DateLabel").GetComponent<UILabel>().text = f.Split('*')[1];
            nn.widget.Find("LoadGameButton/sprite").GetComponent<UITexture>().mainTexture = nn.save_image;
            nn.widget.Find("LoadGameButton/sprite").GetComponent<UITexture>().MarkAsChanged();

            items.Add(nn);


        }

        

        List<Transform> forgrid = new List<Transform>();

        foreach (GameItem it in items)
            forgrid.Add(it.widget);

        loadgame_grid.GetComponent<grid_page_maker>().Refresh(forgrid.ToArray());

        return items;
    }

    // The orbs gathered so far reach every unlock threshold of the part.
    private bool UnlockReached(BuyablePart part) {
        // For example, totals of 50, 0 and 10 against thresholds of 40, 0 and 10 meet all three. A
        // threshold of 0 is always met.
        return pers.orb_a_total >= part.orb_a_unlock && pers.orb_b_total >= part.orb_b_unlock && pers.orb_c_total >= part.orb_c_unlock;
    }

    /// <summary>
    /// Rebuilds the shop grid from pers.buyable_parts, sets each widget's locked or unlocked look
    /// from UnlockReached, then orders the widgets by a weighted unlock key.
    /// </summary>
    private List<BuyablePartItem> InitializeBuyablePartItems() {

        List<BuyablePartItem> items = new List<BuyablePartItem>();

        if (shop_grid.childCount > 0) {
            foreach (Transform tform in shop_grid) {
                Destroy(tform.gameObject);
            }
        }

        foreach (BuyablePart b in pers.buyable_parts) {

            BuyablePartItem nn = new BuyablePartItem();

            nn.widget = SpawnWidget(shop_item, shop_grid);

            nn.buyable_part = b;

            // Image and info are loaded from Resources under Cparts/<part_name>_img and _info. If
            // the image is missing, both image nodes are removed.
            Texture2D img = Resources.Load("Cparts/" + nn.buyable_part.part_name + "_img") as Texture2D;

            if (img != null) {
                nn.widget.Find("unlocked_container/Image").GetComponent<UITexture>().mainTexture = img;
                nn.widget.Find("locked_container/Image").GetComponent<UITexture>().mainTexture = img;
            } else {
                Destroy( nn.widget.Find("unlocked_container/Image").gameObject );
                Destroy( nn.widget.Find("locked_container/Image").gameObject );
            }


            TextAsset info = Resources.Load("Cparts/" + nn.buyable_part.part_name + "_info") as TextAsset;

            string partname = nn.buyable_part.part_name;

            // The shown name is the info text before its first '*', or the raw part_name when
            // there is no info asset.
            if (info != null) {
                partname = info.text.Split('*')[0];
            }

            // Without info there is nothing for OpenShopManual to show, so the InfoButton is
            // removed.
            if (info != null) {
                nn.widget.Find("unlocked_container/InfoButton").GetComponent<info_holder>().info = info;
            } else {
                Destroy( nn.widget.Find("unlocked_container/InfoButton").gameObject );
            }

            nn.widget.Find("locked_container/NameLabel").GetComponent<UILabel>().text = partname;
            nn.widget.Find("unlocked_container/NameLabel").GetComponent<UILabel>().text = partname;

            // A colour with unlock threshold 0 has its progress bar and icon removed.
            // ShopRoutine's later Find calls then return null and skip that colour.
            if (nn.buyable_part.orb_a_unlock > 0) {
                nn.widget.Find("locked_container/show/orb_A_progress").GetComponent<UISlider>().sliderValue = (float)pers.orb_a_total / (float)nn.buyable_part.orb_a_unlock;
            } else {
                Destroy( nn.widget.Find("locked_container/show/orb_A_progress").gameObject );
                Destroy( nn.widget.Find("locked_container/show/orb_A_icon").gameObject );
            }

            if (nn.buyable_part.orb_b_unlock > 0) {
                nn.widget.Find("locked_container/show/orb_B_progress").GetComponent<UISlider>().sliderValue = (float)pers.orb_b_total / (float)nn.buyable_part.orb_b_unlock;
            } else {
                Destroy( nn.widget.Find("locked_container/show/orb_B_progress").gameObject );
                Destroy( nn.widget.Find("locked_container/show/orb_B_icon").gameObject );
            }

            if (nn.buyable_part.orb_c_unlock > 0) {
                nn.widget.Find("locked_container/show/orb_C_progress").GetComponent<UISlider>().sliderValue = (float)pers.orb_c_total / (float)nn.buyable_part.orb_c_unlock;
            } else {
                Destroy( nn.widget.Find("locked_container/show/orb_C_progress").gameObject );
                Destroy( nn.widget.Find("locked_container/show/orb_C_icon").gameObject );
            }



            // A colour with cost 0 loses its label, bar and buy button, and the Buy handlers then
            // skip it. Otherwise the label shows the amount still owed.
            if (nn.buyable_part.orb_a_cost > 0) {
                nn.widget.Find("unlocked_container/orb_A_label").GetComponent<UILabel>().text = (nn.buyable_part.orb_a_cost - nn.buyable_part.orb_a_inned).ToString();
                // The bar is paid times 1/cost: 3 paid of 4 gives 0.75.
                nn.widget.Find("unlocked_container/orb_A_progress").GetComponent<UISlider>().sliderValue = nn.buyable_part.orb_a_inned * (1.0f / nn.buyable_part.orb_a_cost);
            } else {
                Destroy( nn.widget.Find("unlocked_container/orb_A_progress").gameObject );
                Destroy( nn.widget.Find("unlocked_container/orb_A_label").gameObject );
                Destroy( nn.widget.Find("unlocked_container/orb_A_button").gameObject );
            }

            if (nn.buyable_part.orb_b_cost > 0) {
                nn.widget.Find("unlocked_container/orb_B_label").GetComponent<UILabel>().text = (nn.buyable_part.orb_b_cost - nn.buyable_part.orb_b_inned).ToString();
                nn.widget.Find("unlocked_container/orb_B_progress").GetComponent<UISlider>().sliderValue = nn.buyable_part.orb_b_inned * (1.0f / nn.buyable_part.orb_b_cost);
            } else {
                Destroy( nn.widget.Find("unlocked_container/orb_B_progress").gameObject );
                Destroy( nn.widget.Find("unlocked_container/orb_B_label").gameObject );
                Destroy( nn.widget.Find("unlocked_container/orb_B_button").gameObject );
            }

            if (nn.buyable_part.orb_c_cost > 0) {
                nn.widget.Find("unlocked_container/orb_C_label").GetComponent<UILabel>().text = (nn.buyable_part.orb_c_cost - nn.buyable_part.orb_c_inned).ToString();
                nn.widget.Find("unlocked_container/orb_C_progress").GetComponent<UISlider>().sliderValue = nn.buyable_part.orb_c_inned * (1.0f / nn.buyable_part.orb_c_cost);
            } else {
                Destroy( nn.widget.Find("unlocked_container/orb_C_progress").gameObject );
                Destroy( nn.widget.Find("unlocked_container/orb_C_label").gameObject );
                Destroy( nn.widget.Find("unlocked_container/orb_C_button").gameObject );
            }

            // The count starts at "0" and is replaced by the matching unlocked part's count when
            // one exists.
            nn.widget.Find("unlocked_container/CountLabel").GetComponent<UILabel>().text = "0";

            foreach (UnlockedPart p in pers.unlocked_parts) {
                if (p.part_name == nn.buyable_part.part_name) {
                    nn.widget.Find("unlocked_container/CountLabel").GetComponent<UILabel>().text = p.part_count.ToString();
                    break;
                }
            }

            // Exactly one of the two containers ends up active. ShopRoutine relies on this when it
            // looks for newly unlocked parts.
            bool is_unlocked = UnlockReached(nn.buyable_part);
            SetActiveRecursively(nn.widget.Find("locked_container").gameObject, !is_unlocked);
            SetActiveRecursively(nn.widget.Find("unlocked_container").gameObject, is_unlocked);

            items.Add(nn);


        }

        // The items are inserted one by one into temp_items, ordered by unlock A + 3×B + 6×C.
        List<BuyablePartItem> temp_items = new List<BuyablePartItem>();

        //sort the items based on their first unlock method
        foreach (BuyablePartItem it in items) {

            // The first item goes in as is, and the second goes after it only if its key is
            // strictly larger.
            if (temp_items.Count == 0) {
                temp_items.Add(it);
            } else {
                // For example, unlock thresholds of 30 A, 10 B and 0 C give a key of 30 + 30 + 0 =
                // 60.
                int val = it.buyable_part.orb_a_unlock + (it.buyable_part.orb_b_unlock * 3) + (it.buyable_part.orb_c_unlock * 6);

                if (temp_items.Count < 2) {

                    if (val > temp_items[0].buyable_part.orb_a_unlock + (temp_items[0].buyable_part.orb_b_unlock * 3) + (temp_items[0].buyable_part.orb_c_unlock * 6)) {
                        temp_items.Add(it);
                    } else {
                        temp_items.Insert(0, it);
                    }


                } else {

                    bool inserted = false;

                    // Adjacent pairs are scanned. A key below the left key of the pair goes to the
                    // front, a key strictly between the two goes between them, and otherwise the
                    // item is appended. Keys 60, 20, 40, 10 give [60], then [20,60], then
                    // [20,40,60], then [10,20,40,60].
                    for (int j = 0; j < (temp_items.Count - 1); j++) {

                        int a = temp_items[j].buyable_part.orb_a_unlock + (temp_items[j].buyable_part.orb_b_unlock * 3) + (temp_items[j].buyable_part.orb_c_unlock * 6);
                        int b = temp_items[j + 1].buyable_part.orb_a_unlock + (temp_items[j + 1].buyable_part.orb_b_unlock * 3) + (temp_items[j + 1].buyable_part.orb_c_unlock * 6);

                        if (val < a) {
                            temp_items.Insert(0, it);
                            inserted = true;
                            break;
                        } else if (val > a && val < b) {
                            temp_items.Insert(j + 1, it);
                            inserted = true;
                            break;
                        }
                    }

                    if (!inserted) {
                        temp_items.Add(it);
                    }


                }
            }

        }

        // The ordered list replaces items, so the item indices match the grid order the pager
        // receives.
        items.Clear();

        foreach (BuyablePartItem it in temp_items) {
            items.Add(it);
        }

        temp_items.Clear();


        List<Transform> forgrid = new List<Transform>();

        foreach (BuyablePartItem it in items)
            forgrid.Add(it.widget);

        shop_grid.GetComponent<grid_page_maker>().Refresh(forgrid.ToArray());

        return items;
    }

    /// <summary>
    /// Picks one '/'-separated word. With 5 words and Random.value 0.43, floor(2.15) is 2 and the
    /// third word is returned.
    /// </summary>
    private string GetRandomName() {

        string[] words = random_names_text.text.Split('/');

        return words[Mathf.FloorToInt(UnityEngine.Random.value * words.Length)];
    }


    /// <summary>
    /// Returns an empty list when vehicles.txt does not exist. Otherwise each line, blank lines
    /// included, becomes one entry in file order.
    /// </summary>
    private List<string> ReadVehicleNames() {
		List<string> paths = new List<string>();
		
		if(!File.Exists(root_url+"vehicles.txt")){
			
			return paths;
		}
		
		StreamReader file = new StreamReader (root_url+"vehicles.txt");
	
		
		string s = file.ReadLine();
		while(s != null)
		{
			paths.Add( s );
			s = file.ReadLine();
		}
		
		file.Close();
		
		return paths;
	}
	
	/// <summary>
	/// Creates the file with this one name if it is missing. Otherwise it reads every name, appends
	/// this one and rewrites the whole file. Duplicates are not checked.
	/// </summary>
	private void WriteNewVehicleName(string filen)
	{
		if(!File.Exists(root_url+"vehicles.txt"))
		{
			StreamWriter file = new StreamWriter(root_url+"vehicles.txt");
			
			file.WriteLine( filen );
			
			file.Close();
		}else
		{
			List<string> names = ReadVehicleNames();
			names.Add( filen );
			
			
			StreamWriter file = new StreamWriter(root_url+"vehicles.txt", false);
			
			foreach (string name in names) {
				file.WriteLine( name );
			}
			
			
			
			file.Close();
		}
	}
	
	/// <summary>
	/// Rewrites vehicles.txt without the matching entries. Nothing happens if the file is missing.
	/// </summary>
	private void RemoveVehicleName(string filen)
	{
		if(File.Exists(root_url+"vehicles.txt"))
		{
			List<string> names = ReadVehicleNames();
			
			for(int i=0; i < names.Count; i++)
			{
				if(names[i] == filen)
				{
					names.RemoveAt(i);
				}
			}
			
			StreamWriter file = new StreamWriter(root_url+"vehicles.txt", false);
			
			foreach (string name in names) {
				file.WriteLine( name );
			}
			
			
			
			file.Close();
		}
	}
	
	/// <summary>
	/// Only the first entry equal to the old name is replaced, and then the whole file is
	/// rewritten.
	/// </summary>
	private void ChangeVehicleName(string old_filen, string filen)
	{
		if(File.Exists(root_url+"vehicles.txt"))
		{
			List<string> names = ReadVehicleNames();
			
			for(int i=0; i < names.Count; i++)
			{
				if(names[i] == old_filen)
				{
					names[i] = filen;
					break;
				}
			}
			
			StreamWriter file = new StreamWriter(root_url+"vehicles.txt", false);
			
			foreach (string name in names) {
				file.WriteLine( name );
			}
			
			
			file.Close();
		}
	}
	
	/// <summary>
	/// Reads vehicles.txt again and rebuilds the ActionPanel grid.
	/// </summary>
	public void RefreshActionItems()
	{
		vehicle_names = ReadVehicleNames();
		action_items = InitializeActionItems( vehicle_names.ToArray() );
	}
	
	/// <summary>
	/// Builds one action widget per vehicle name, with a thumbnail from
	/// &lt;root&gt;/&lt;name&gt;/Vehicles/&lt;name&gt;_img.png or the default icon from Resources.
	/// </summary>
	private List<VehicleItem> InitializeActionItems(string[] paths)
	{
        List<VehicleItem> items = new List<VehicleItem>();

        if (action_grid.childCount > 0) {
            foreach (Transform tform in action_grid) {
                Destroy(tform.gameObject);
            }
        }

		foreach (string f in paths) {
			
			VehicleItem nn = new VehicleItem();
			nn.filename = f;
			
			nn.widget = SpawnWidget(action_item, action_grid);
			
			nn.widget.Find("NameLabel").GetComponent<UILabel>().text = nn.filename;
			
			
			string thumb_path = root_url+f+"/Vehicles/"+f+"_img.png";
			
			if(File.Exists(thumb_path))
			{
                Texture2D result = new Texture2D(256, 256);
                result.LoadImage(System.IO.File.ReadAllBytes(thumb_path));
				
				nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().mainTexture = result;
				nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().MarkAsChanged();
				
			}else
			{
				// Missing thumbnails fall back to this resource, so every tile shows a picture.
				Texture2D t = Resources.Load("Images/Misc/default_picture_icon") as Texture2D;
				
				nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().mainTexture = t;
				nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().MarkAsChanged();
			}
			
			items.Add(nn);
		}
		
		// The new-vehicle tile is added here only when fast travel is unlocked. It has no
		// filename, which the handlers use to skip it.
		if(pers.unlocked_fast_travel){
			
			VehicleItem new_item = new VehicleItem();
			new_item.widget = SpawnWidget(new_vehicle_item, action_grid);
			items.Add(new_item);
		
		}

        List<Transform> forgrid = new List<Transform>();

        foreach (VehicleItem it in items)
            forgrid.Add(it.widget);

        action_grid.GetComponent<grid_page_maker>().Refresh(forgrid.ToArray());
		
		return items;
	}
	
	/// <summary>
	/// Same build as InitializeActionItems, except that the new-vehicle tile is always appended.
	/// </summary>
	private List<VehicleItem> InitializeVehicleItems(string[] paths)
	{
        List<VehicleItem> items = new List<VehicleItem>();

        if (vehicle_grid.childCount > 0) {
            foreach (Transform tform in vehicle_grid) {
                Destroy(tform.gameObject);
            }
        }

        foreach (string f in paths) {

            VehicleItem nn = new VehicleItem();
            nn.filename = f;

            nn.widget = SpawnWidget(vehicle_item, vehicle_grid);

            nn.widget.Find("NameLabel").GetComponent<UILabel>().text = nn.filename;


            string thumb_path = root_url + f + "/Vehicles/" + f + "_img.png";

            if (File.Exists(thumb_path)) {
                Texture2D result = new Texture2D(256, 256);
                result.LoadImage(System.IO.File.ReadAllBytes(thumb_path));

                nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().mainTexture = result;
                nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().MarkAsChanged();

            } else {
                Texture2D t = Resources.Load("Images/Misc/default_picture_icon") as Texture2D;

                nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().mainTexture = t;
                nn.widget.Find("SelectButton/sprite").GetComponent<UITexture>().MarkAsChanged();
            }

            items.Add(nn);
        }

        VehicleItem new_item = new VehicleItem();
        new_item.widget = SpawnWidget(new_vehicle_item, vehicle_grid);
        items.Add(new_item);

        List<Transform> forgrid = new List<Transform>();

        foreach (VehicleItem it in items)
            forgrid.Add(it.widget);

        vehicle_grid.GetComponent<grid_page_maker>().Refresh(forgrid.ToArray());

        return items;
	}
	
	/// <summary>
	/// Returns base_name followed by the first number from 2 upward that is not in names. The
	/// number is always appended, even when base_name itself is free.
	/// </summary>
	private string GetCloneName(string base_name, string[] names)
	{
		string new_name = base_name;
		bool invalid_name = true;
		int cur_number = 2;
		
		string attempted_name = new_name;
		
		while(invalid_name)
		{
			attempted_name = new_name + cur_number.ToString();
			invalid_name = false;
			foreach (string s in names) {
				if(s == attempted_name)
				{
					invalid_name = true;
				}
			}
			cur_number++;
		}
		
		new_name = attempted_name;
		
		return new_name;
			
	}
	
	
	private bool CreateNewVehicleFolderStructure(string filen)
	{
		// An existing folder makes creation fail, which is how duplicate names are refused.
		if(Directory.Exists(root_url+filen)){
			Debug.Log("vehicle folder already exists");
			return false;
		}
		
		Directory.CreateDirectory(root_url+filen);
		
		string path = root_url+filen+"/";
		
		Directory.CreateDirectory(path+"Bodies");
		Directory.CreateDirectory(path+"BodiesEditable");
		Directory.CreateDirectory(path+"BodiesEditable/temp");
		Directory.CreateDirectory(path+"Loadouts");
		Directory.CreateDirectory(path+"Parts");
		Directory.CreateDirectory(path+"Vehicles");
		Directory.CreateDirectory(path+"VehiclesEditable");
		Directory.CreateDirectory(path+"VehiclesEditable/temp");
		
		string parts_path = path+"Parts";
		// Every .txt file in StreamingAssets/DefaultParts and DefaultBodies is copied into the new
		// vehicle's Parts and Bodies folders, overwriting any file of the same name.
		string[] files = Directory.GetFiles(Application.streamingAssetsPath+"/DefaultParts", "*.txt");
		
		foreach (string s in files) {
			File.Copy(s, Path.Combine (parts_path, Path.GetFileName(s)), true);
		}
		
		string body_path = path+"Bodies";
		string[] bodies = Directory.GetFiles(Application.streamingAssetsPath+"/DefaultBodies", "*.txt");
		
		foreach (string s in bodies) {
			File.Copy(s, Path.Combine (body_path, Path.GetFileName(s)), true);
		}
		
		return true;
	}
	
	/// <summary>
	/// Deletes the vehicle folder with all its contents and returns whether it existed.
	/// </summary>
	private bool RemoveVehicleContent(string filen)
	{
		if(Directory.Exists(root_url+filen)){
			
			Directory.Delete(root_url+filen, true);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Copies the whole folder tree to the new name and returns false when the source folder is
	/// missing.
	/// </summary>
	private bool CloneVehicleContent(string filen, string filen_to)
	{
		if(Directory.Exists(root_url+filen)){
			DirectoryCopy(root_url+filen, root_url+filen_to);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Refused if the new folder exists or the old one is missing. Otherwise the inner vehicle file
	/// and thumbnail are renamed while still in the old folder, and then the folder itself is
	/// moved.
	/// </summary>
	private bool ChangeVehicleFolderStructure(string old_filen, string filen)
	{
		if(Directory.Exists(root_url+filen)){
			Debug.Log("vehicle folder already exists");
			return false;
		}
		
		if(!Directory.Exists(root_url+old_filen)){
			Debug.Log("vehicle folder does not exist");
			return false;
		}
		
		// For "Car" to "Bus": Car/Vehicles/Car.txt becomes Car/Vehicles/Bus.txt, and then the
		// folder Car becomes Bus.
		string path = root_url+old_filen+"/Vehicles/"+old_filen+".txt";
		string path_to = root_url+old_filen+"/Vehicles/"+filen+".txt";
		
		if(File.Exists(path))
		{
			File.Move(path, path_to);
		}
		
		if(File.Exists(root_url+old_filen+"/Vehicles/"+old_filen+"_img.png"))
			File.Move(root_url+old_filen+"/Vehicles/"+old_filen+"_img.png", root_url+old_filen+"/Vehicles/"+filen+"_img.png");
		
		Directory.Move(root_url+old_filen, root_url+filen);
		
		return true;
	}
	
	/// <summary>
	/// Shows an error for 5 s with player input turned off, then turns input back on and closes the
	/// menu. The player is looked up again each time and skipped if absent.
	/// </summary>
	public IEnumerator ShowError(string error_txt)
	{
		
		Debug.Log("showed error:"+error_txt);
		
		if(GameObject.FindGameObjectWithTag("Player"))
			GameObject.FindGameObjectWithTag("Player").SendMessage("DisablePlayerInput");
		
		SwitchToPanel("ErrorPanel");
		transform.Find("ErrorPanel/Info").GetComponent<UILabel>().text = error_txt;
		
		yield return new WaitForSeconds(5.0f);
		
		if(GameObject.FindGameObjectWithTag("Player"))
			GameObject.FindGameObjectWithTag("Player").SendMessage("EnablePlayerInput");
		
		CloseMenu();
	}
	
	/// <summary>
	/// Same as ShowError, with a caller-chosen duration.
	/// </summary>
	public IEnumerator ShowErrorTimed(string error_txt, float time)
	{
		
		Debug.Log("showed error:"+error_txt);
		
		if(GameObject.FindGameObjectWithTag("Player"))
			GameObject.FindGameObjectWithTag("Player").SendMessage("DisablePlayerInput");
		
		SwitchToPanel("ErrorPanel");
		transform.Find("ErrorPanel/Info").GetComponent<UILabel>().text = error_txt;
		
		yield return new WaitForSeconds(time);
		
		if(GameObject.FindGameObjectWithTag("Player"))
			GameObject.FindGameObjectWithTag("Player").SendMessage("EnablePlayerInput");
		
		CloseMenu();
	}
	
	/// <summary>
	/// Shows an error for 3 s, then switches to the given panel and leaves the menu open, unlike
	/// ShowError.
	/// </summary>
	public IEnumerator ShowErrorAndSwitchToPanel(string error_txt, string panelname)
	{
		
		SwitchToPanel("ErrorPanel");
		transform.Find("ErrorPanel/Info").GetComponent<UILabel>().text = error_txt;
		
		yield return new WaitForSeconds(3.0f);
		
		SwitchToPanel(panelname);
		
		in_menu = true;
		Camera.main.transform.GetComponent<BlurEffect>().enabled = true;
		cur_open_panel = panelname;
	}
	
	/// <summary>
	/// Plays out every listed panel, plays in the target, picks the background, then marks the menu
	/// open with blur on. The target must be a direct path under this transform.
	/// </summary>
	public void SwitchToPanel(string panelname)
	{
		foreach (Transform t in panel_transforms) {
			t.SendMessage("Play", true);
		}
		
		transform.Find(panelname).SendMessage("Play", false);
		
		// "Map" is checked before "Manual": the map hides both backgrounds, names containing
		// "Manual" such as ManualShopPanel get the manual background, and every other panel gets
		// the main one.
		if(panelname.Contains("Map")){
			transform.Find("ManualBackgroundPanel").SendMessage("Play", true);
	        transform.Find("MainBackgroundPanel").SendMessage("Play", true);
		}else if(panelname.Contains("Manual")){
			transform.Find("ManualBackgroundPanel").SendMessage("Play", false);
	        transform.Find("MainBackgroundPanel").SendMessage("Play", true);
		}else{
			transform.Find("MainBackgroundPanel").SendMessage("Play", false);
	        transform.Find("ManualBackgroundPanel").SendMessage("Play", true);
		}
		
		in_menu = true;
		Camera.main.transform.GetComponent<BlurEffect>().enabled = true;
		cur_open_panel = panelname;
	}
	
	/// <summary>
	/// Only the named panel is played out. The menu flag, blur and current name are cleared
	/// whatever else is open.
	/// </summary>
	public void ClosePanel(string panelname)
	{
		transform.Find(panelname).SendMessage("Play", true);
		
		in_menu = false;
		Camera.main.transform.GetComponent<BlurEffect>().enabled = false;
		cur_open_panel = string.Empty;
	}
	
	/// <summary>
	/// The usual full close: player out of menu mode, main background played out, then the open
	/// panel closed.
	/// </summary>
	public void CloseMenu()
	{
		player.SendMessage("OutOfMenu");
		transform.Find("MainBackgroundPanel").SendMessage("Play", true);
		ClosePanel(cur_open_panel);
	}
	
	/// <summary>
	/// Instantiates the widget under the parent with a reset local position, rotation and scale.
	/// </summary>
	private Transform SpawnWidget(Transform wid, Transform par)
	{
		Transform trans = Instantiate(wid) as Transform;
		trans.parent = par;
		trans.localPosition = Vector3.zero;
		trans.localEulerAngles = Vector3.zero;
		trans.localScale = Vector3.one;
		
		// Pointing every UIButtonMessage at this object is what routes widget clicks to the public
		// handlers here.
		foreach (UIButtonMessage b in trans.GetComponentsInChildren<UIButtonMessage>()) {
			b.target = this.gameObject;
		}
		
		return trans;
	}
	
	/// <summary>
	/// The clicked control must be a direct child of the widget root. The index is the item's
	/// position in action_items, or -1.
	/// </summary>
	private int GetActionIndexFromGameObject(GameObject f)
	{
        for (int i = 0; i < action_items.Count; i++) {
            if (action_items[i].widget.gameObject == f.transform.parent.gameObject)
                return i;
        }

        return -1;
		
	}
	
	/// <summary>
	/// Same matching rule, over vehicle_items.
	/// </summary>
	private int GetVehicleIndexFromGameObject(GameObject f)
	{
        for (int i = 0; i < vehicle_items.Count; i++) {
            if (vehicle_items[i].widget.gameObject == f.transform.parent.gameObject)
                return i;
        }

        return -1;
		
	}
	
	/// <summary>
	/// Same matching rule, over the shop items. The Buy handlers pass the button's parent, so the
	/// widget root is one level further up.
	/// </summary>
	private int GetBuyablePartIndexFromGameObject(GameObject f)
	{
        for (int i = 0; i < buyablepart_items.Count; i++) {
            if (buyablepart_items[i].widget.gameObject == f.transform.parent.gameObject)
                return i;
        }

        return -1;

	}
	
	/// <summary>
	/// Same matching rule, over the load grid items.
	/// </summary>
	private int GetLoadGameIndexFromGameObject(GameObject f)
	{
        for (int i = 0; i < loadgame_items.Count; i++) {
            if (loadgame_items[i].widget.gameObject == f.transform.parent.gameObject)
                return i;
        }

        return -1;

	}
	
	/// <summary>
	/// Same matching rule, over the save grid items, including the trailing new-save tile.
	/// </summary>
	private int GetSaveGameIndexFromGameObject(GameObject f)
	{
        for (int i = 0; i < savegame_items.Count; i++) {
            if (savegame_items[i].widget.gameObject == f.transform.parent.gameObject)
                return i;
        }

        return -1;

	}
	
	/// <summary>
	/// Returns the first selected action item, or -1. The select handlers keep at most one
	/// selected.
	/// </summary>
	private int GetSelectedActionVehicleIndex()
	{
        for (int i = 0; i < action_items.Count; i++) {
            if (action_items[i].selected)
                return i;
        }

        return -1;
    }
	
	/// <summary>
	/// Returns the first selected VehiclePanel item, or -1.
	/// </summary>
	private int GetSelectedVehicleIndex()
	{
        for (int i = 0; i < vehicle_items.Count; i++) {
            if (vehicle_items[i].selected)
                return i;
        }

        return -1;
    }
	
	/// <summary>
	/// One vehicle tile: its widget, its vehicle name (null for the new-vehicle tile) and its
	/// selection flag.
	/// </summary>
	private class VehicleItem
	{
		public Transform widget;
		public string filename;
		public bool selected;
		
		public void Select()
		{
			// The "Sel" child plays in on select and out on deselect. Tiles without it only change
			// the flag.
			if(widget.Find("Sel")){
				widget.Find("Sel").SendMessage("Play", false, SendMessageOptions.DontRequireReceiver);
			}
			
			selected = true;
		}
		
		public void Deselect()
		{
			if(widget.Find("Sel")){
				widget.Find("Sel").SendMessage("Play", true, SendMessageOptions.DontRequireReceiver);
			}
			
			selected = false;
		}
	}
	
	private class ArtifactItem
	{
		public Transform widget;
		public string filename;
		public int reward;
	}
	
	/// <summary>
	/// Pairs a part's shop data with its widget. The Buy handlers change its paid-in counts through
	/// this item.
	/// </summary>
	private class BuyablePartItem
	{
		public BuyablePart buyable_part;
		public Transform widget;
	}
	
	//http://msdn.microsoft.com/en-us/library/bb762914.aspx
	private void DirectoryCopy(string fromurl, string tourl)
	{
		
		// Copies a folder tree: creates the target if needed, copies every file with overwrite,
		// then repeats for each subfolder into a subfolder of the same name.
		DirectoryInfo dinfo = new DirectoryInfo(fromurl);
        DirectoryInfo[] dirs = dinfo.GetDirectories();
        // If the destination directory doesn't exist, create it. 
        if (!Directory.Exists(tourl))
		{
			Directory.CreateDirectory(tourl);
        }

        // Get the file contents of the directory to copy.
        FileInfo[] files = dinfo.GetFiles();
        foreach (FileInfo file in files)
		{
			// Create the path to the new copy of the file.
			string temppath = Path.Combine(tourl, file.Name);

			// Copy the file.
			file.CopyTo(temppath, true);
		}
		
        // Copy the subdirectories.
        foreach (DirectoryInfo subdir in dirs)
		{
			// Create the subdirectory.
			string temppath = Path.Combine(tourl, subdir.Name);

			// Copy the subdirectories.
			DirectoryCopy(subdir.FullName, temppath);
			
			
			
		}
		
			
	}
	
	/// <summary>
	/// Sets the object and every descendant to the same state. Children that were inactive on their
	/// own also become active when bl is true.
	/// </summary>
	private void SetActiveRecursively(GameObject obj, bool bl)
	{
		obj.SetActive(bl);
		
		foreach (Transform t in obj.transform) {
			SetActiveRecursively(t.gameObject, bl);
		}
	}
	

}
