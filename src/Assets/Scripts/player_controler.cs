/*
 * Drives the local player: each frame it routes custom input and a few keys to chat, menus, the
 * map, weapon switching, firing, grabbing and seat controls. These are gated by the in_seat,
 * in_menu, is_dead, in_scinematic and chat_open flags, which the other methods set and clear. Much
 * of the work is done with SendMessage and BroadcastMessage to the camera, the menu camera's GUI
 * and sibling components, so receivers are matched by method name at runtime. State that must
 * survive a scene change (weapon index, vehicle name, orb counts) is written to the persistant
 * component on the object tagged "persistant", and Start reads it back. A coroutine that restarts
 * itself polls every 0.2 seconds to show a prompt widget over the nearest registered action
 * button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class player_controler : MonoBehaviour
{

	private int water_layer = 16;
	/// <summary>
	/// Layers the LeaveSeat clearance search treats as blocking when lifting the player out of a
	/// vehicle.
	/// </summary>
	public LayerMask leave_seat_layer;

	/// <summary>
	/// Overwritten in Start with the online name from persistant; it prefixes each chat line this
	/// player sends.
	/// </summary>
	public string my_name = "Tasja";
	
	public Transform menu_camera;
	public game_controler gamecontroler_code;
	public player_input_controler playerinput_code;
	private player_cam_controler player_camera;
	public Transform tasja;            //Local gameobject
	/// <summary>
	/// Chat is sent through this object's other_player_controler when it is set; seat enter and
	/// leave use it whenever the game is a network client or server.
	/// </summary>
	public Transform network_tasja;    //Networkobject

	public AudioSource o_audio;
	public AudioClip open_map_sound;
	public AudioClip map_disabled_sound;
	public AudioClip open_actionpanel_sound;
	public AudioClip open_menu_sound;
	public AudioClip switch_weapon_sound;
	public AudioClip[] die_sounds;
	public AudioClip[] vaporize_sounds;
	
	/// <summary>
	/// True while the chat input line is open; Update returns early then, so no other player input
	/// is handled.
	/// </summary>
	public bool chat_open = false;
	public AudioSource chat_audio;
	private bool chat_showing = false;
	private UIInput chat_input;
	private UILabel chat_text;
	private Transform chat_panel;
	private Transform chat_input_panel;
	/// <summary>
	/// Time of the last received chat line; the history panel stays visible for 10 seconds after
	/// it. Starting at -11 keeps the panel hidden at launch, since Time.time &lt; -1 never holds.
	/// </summary>
	private float last_chat_time = -11;
	/// <summary>
	/// Last six chat lines, oldest first, each starting with a newline; AddChatMessage trims and
	/// redraws it.
	/// </summary>
	private List<string> chat = new List<string>();
	
	public List<Transform> weapons = new List<Transform>();
	/// <summary>
	/// Index into weapons of the item currently parented to trigger_hand; SwitchWeapon only acts
	/// when the requested index differs from it.
	/// </summary>
	public int weapon_index;
	public Transform trigger_hand;
	public Transform left_bag;
	public Transform right_bag;
	
	public string spawn_path = "";
	
	public int earned_eaytoobtainium;
	
	public Transform action_button_widget;
	/// <summary>
	/// Action button whose widget is currently shown, so HandleActionButtonRender can destroy that
	/// widget when the nearest button changes or the prompt must hide.
	/// </summary>
	private ActionButton pre_ab;
	/// <summary>
	/// Interactable targets registered through AddActionButton, at most one entry per target
	/// transform from that method. Entries whose target was destroyed are pruned before each
	/// nearest-button search.
	/// </summary>
	public List<ActionButton> action_buttons = new List<ActionButton>();
	
	//in seat
	private hb_seat cur_seat;

	//Underwater
	float underwater_time = 0.0f;
	/// <summary>
	/// underwater_time counts seconds spent continuously under water; together with the time of the
	/// last drowning sound, Update uses it to pace sounds and trigger death.
	/// </summary>
	float last_drown_sound_time = 0.0f;
	public AudioSource drown_audio;
	public AudioClip[] drown_sounds;
	public AudioClip[] drown_heavy_sounds;

	//checkers
	public bool is_dead = false;
	public bool in_seat = false;
	public bool in_menu = false;
	public bool in_scinematic = false;
	/// <summary>
	/// in_tps only matters while in_seat, where it selects the vehicle's third-person view over the
	/// first-person seat view.
	/// </summary>
	public bool in_tps = false;
	/// <summary>
	/// Field of view saved by EnterSeat and restored by LeaveSeat, because a seat's zoom replaces
	/// it while seated.
	/// </summary>
	private float initial_camera_fieldofview = 60;
	/// <summary>
	/// Rigidbody position saved by IntoScinematic and restored by OutOfScinematic.
	/// </summary>
	Vector3 pre_scinematic_position = Vector3.zero;

	//prepared variables
	public string current_vehicle_name = "";
	
	private eInput input;
	Transform pers;
	
	static Dictionary<string, int> iv = new Dictionary<string, int>();
	/// <summary>
	/// Reads saved state from the persistant object first, because SwitchWeapon writes the weapon
	/// index back into it. A non-zero travel_location respawns the player there and restores the
	/// last vehicle name and weapon; zero is treated as no travel location and equips the first
	/// weapon. It then caches the input, camera and chat GUI references, starts the action-button
	/// loop, locks the cursor and puts the camera in the first-person player view with the body
	/// hidden.
	/// </summary>
	void Start ()
	{
		pers = GameObject.FindGameObjectWithTag("persistant").transform;
		my_name = pers.GetComponent<persistant>().online_name;
		//initialize the inventory
		this.weapon_index = -1; //so that 0 is done for real
		
		if(pers.GetComponent<persistant>().travel_location != Vector3.zero)
		{
			//respawn
			this.RespawnPlayer(pers.GetComponent<persistant>().travel_location);
			this.current_vehicle_name = pers.GetComponent<persistant>().last_vehicle_name;
			this.SwitchWeapon(pers.GetComponent<persistant>().last_weapon_index);
		}
		else
		{
			this.SwitchWeapon(0);
		}
		
		input = pers.GetComponent<eInput>();
		menu_camera.Find("LeftTopGUI/Panel").BroadcastMessage("Play", false);
		player_camera = Camera.main.GetComponent<player_cam_controler>();
		
		chat_panel = menu_camera.Find("LeftBottomGUI/ChatPanel");
		chat_input_panel = menu_camera.Find("LeftBottomGUI/ChatInputPanel");
		chat_input = chat_input_panel.GetComponentInChildren<UIInput>();
		chat_text = chat_panel.Find("Label").GetComponent<UILabel>();
		
		// The coroutine starts a new run of itself at the end of each pass, so this single call
		// keeps it going.
		StartCoroutine(this.HandleActionButtonRender());
		
		Screen.lockCursor = true;
		Screen.showCursor = false;
		Camera.main.transform.SendMessage("SetMayLook", true);
		Camera.main.SendMessage("SwitchToView", "fps-player");
		HideTasja();
	}
	
	/// <summary>
	/// Chat is handled first, and while the chat line is open the method returns before anything
	/// else so typed keys do not also trigger menus or weapons. On-foot controls apply only when
	/// not seated, in a menu, dead or in a cinematic; seat controls apply only while seated; the
	/// drowning timer runs whenever the player is alive and the camera reports being under water.
	/// </summary>
	void Update ()
	{
		//first: if we are not in a scinematic or menu we can chat.
		if(!this.in_scinematic && !this.in_menu)
		{
			this.HandleChat();
		}
		else
		{
			// Without this, chat_open would stay true while HandleChat is skipped, and the early
			// return below would block all input.
			if(this.chat_open) //close chat if we fall into a menu or scinematic
				this.CloseChat();
		}
		
		//handle input if not chatting
		if(this.chat_open == true)
			return;
		
		//player things
		if(!this.in_seat && !this.in_menu && !this.is_dead && !this.in_scinematic)
		{
			// The main menu opens from input button 0, Escape or F11; the same keys leave the seat
			// in the seated branch.
			if(input.GetButtonDown(0) 
			  || Input.GetKeyDown(KeyCode.Escape)  
			  || Input.GetKeyDown(KeyCode.F11))
			{
				this.StartCoroutine(this.OpenMainMenu());
			}
		  
			if(input.GetButtonDown(19))
			{
				this.StartCoroutine(this.OpenMap());
			}
		
			// The action menu and interact/grab are only available with weapon index 0 in hand.
			if(this.weapon_index == 0)
			{
				if(input.GetButtonDown(7))
				{
					this.StartCoroutine(this.OpenActionMenu());
				}
				// Interaction wins over grabbing: a registered action button within 4 units is
				// executed, and only when none is that close is GrabObject sent.
				if(input.GetButtonDown(6))
				{
					//if we are near an interactive element, dont pick up
					ActionButton ab = this.GetClosestActionButton(4);
					
					if(ab != null)
					{
						//first drop the pickup thing. in a hacky but efficient way.
						this.SendMessage("Drop", SendMessageOptions.DontRequireReceiver);
						//then execute the action.
						ab.ExecuteAction();
					}
					else
					base.SendMessage("GrabObject");
				}
			}
			
			// Cycling wraps at both ends; the switch sound plays even when the list holds a single
			// item and nothing changes.
			if(input.GetButtonDown(11))
			{
				this.SwitchWeaponUp();
				o_audio.PlayOneShot(this.switch_weapon_sound);
			}
			if(input.GetButtonDown(12))
			{
				this.SwitchWeaponDown();
				o_audio.PlayOneShot(this.switch_weapon_sound);
			}
			
			// Fire is broadcast to trigger_hand and every object beneath it, so whichever weapon
			// is parented there receives it.
			if(input.GetButtonDown(13))
			{
				trigger_hand.BroadcastMessage("Fire");
			}
		}
		
		if(this.in_seat)
		{
			// Toggles between the seat's first-person view and the vehicle's third-person view;
			// the body is shown and the seat's screen switched off in third person, and the
			// reverse in first person.
			if(input.GetButtonDown(10))
			{
				if(!this.in_tps)
				{
					// A camera_mode other than loose, action or fixed leaves the camera view
					// unchanged, though the body is still shown and in_tps set.
					cur_seat.transform.parent.GetComponent<workshop_component>().DeactivateScreen();
					//Put camera to tps
					switch(cur_seat.camera_mode)
					{
						case "loose": Camera.main.SendMessage("SwitchToView", "tps-vehicle-loose"); break;
						case "action":Camera.main.SendMessage("SwitchToView", "tps-vehicle-action"); break;
						case "fixed": Camera.main.SendMessage("SwitchToView", "tps-vehicle-fixed"); break;
					}
					this.ShowTasja();
					this.in_tps = true;
					
				}
				else
				{
					this.HideTasja();
					cur_seat.transform.parent.GetComponent<workshop_component>().ActivateScreen();
					//Put camera back to fps
					Camera.main.SendMessage("SwitchToView", "fps-vehicle");
					this.in_tps = false;
				}
			}
		}
		
		if(this.in_seat)
		{
			// Leaving the seat uses the same keys that open the main menu on foot.
			if(input.GetButtonDown(0) 
			  	|| Input.GetKeyDown(KeyCode.Escape)  
			  	|| Input.GetKeyDown(KeyCode.F11))
			{
				this.LeaveSeat();
			}
		}
		
		//underwater
		if(!this.is_dead && this.player_camera.is_underwater)
		{
			underwater_time += Time.deltaTime;
			// Example: at 12 seconds under water a normal drowning clip plays at most every 3
			// seconds; past 15 seconds heavy clips play every 1.5 seconds; past 25 seconds the
			// player dies.
			if(underwater_time > 15.0f)
			{
				if(Time.time > last_drown_sound_time + 1.5f)
				{
					drown_audio.PlayOneShot(drown_heavy_sounds[(int)Mathf.Floor(UnityEngine.Random.value*drown_heavy_sounds.Length)]);
					last_drown_sound_time = Time.time;
				}
			}
			else if(underwater_time > 10.0f)
			{
				if(Time.time > last_drown_sound_time + 3.0f)
				{
					drown_audio.PlayOneShot(drown_sounds[(int)Mathf.Floor(UnityEngine.Random.value*drown_sounds.Length)]);
					last_drown_sound_time = Time.time;
				}
			}
			// The death coroutine sets is_dead before its first yield, so on the next frame this
			// block is skipped and the message is not sent again.
			if(underwater_time > 25.0f)
			{
				this.transform.SendMessage("OnKineticDie", transform.position);
			}
		}
		else
		{
			// Surfacing or being dead resets the timer, so drowning needs another 10 seconds under
			// water before the first sound.
			underwater_time = 0;
		}
	}
	/// <summary>
	/// Clears and hides the chat line without sending anything; unlike closing with Return it does
	/// not re-enable player input or camera look.
	/// </summary>
	private void CloseChat()
	{
		chat_input.text = "";
		chat_input_panel.SendMessage("Play", true);
		chat_open = false;
	}
	/// <summary>
	/// Shows the history panel for 10 seconds after the last received line or while F12 is held,
	/// and hides it otherwise; chat_showing makes each show or hide play only when the state
	/// changes. Return opens the input line and disables player input and camera look; Return again
	/// sends any non-empty text, closes the line and restores control.
	/// </summary>
	private void HandleChat()
	{
		if(Time.time < this.last_chat_time + 10.0f)
		{
			if(!this.chat_showing)
			{
				this.chat_panel.SendMessage("Play", false);
				this.chat_showing = true;
			}
		}
		else
		if(Input.GetKey(KeyCode.F12))
		{
			if(!this.chat_showing)
			{
				this.chat_panel.SendMessage("Play", false);
				this.chat_showing = true;
			}
		}
		else
		{
			if(this.chat_showing)
			{
				this.chat_panel.SendMessage("Play", true);
				this.chat_showing = false;
			}
		}
		
		if(!this.chat_open)
		{
			// Keeps the text field unfocused while closed so keystrokes are not typed into it.
			this.chat_input.selected = false;
			if(Input.GetKeyDown(KeyCode.Return))
			{
				this.chat_input_panel.SendMessage("Play", false);
				this.chat_open = true;
				this.SendMessage("DisablePlayerInput");
				Camera.main.GetComponent<player_cam_controler>().SetMayLook(false);
			}
		}
		else
		{
			this.chat_input.selected = true;
			if(Input.GetKeyDown(KeyCode.Return))
			{
				// Empty text is dropped. The else pairs with the network check, so with
				// network_tasja set the line goes over the network, otherwise straight into the
				// local history.
				if(this.chat_input.text.Length > 0)
				if(this.network_tasja)
				{
					// Each line starts with a newline character so the concatenated history in
					// AddChatMessage shows one message per line.
					this.network_tasja.GetComponent<other_player_controler>().SendChatMessage(((char)10)+this.my_name+": "+this.chat_input.text);
				}
				else
				{
					this.AddChatMessage(((char)10)+this.my_name+": "+this.chat_input.text);
				}
				
				this.chat_input.text = "";
				this.chat_input_panel.SendMessage("Play", true);
				this.chat_open = false;
				// A seated player gets back only the look permission the seat allows, and player
				// input is not re-enabled here since EnterSeat disabled it.
				if(this.in_seat)
				{
					Debug.Log("Seted look via chat to "+this.cur_seat.GetComponent<hb_seat>().lookaround);
					Camera.main.GetComponent<player_cam_controler>().SetMayLook(this.cur_seat.GetComponent<hb_seat>().lookaround);
				}
				else
				{
					Camera.main.GetComponent<player_cam_controler>().SetMayLook(true);
					this.SendMessage("EnablePlayerInput");
				}
			}
		}
	}
	/// <summary>
	/// Plays the chat sound, appends the line, drops the oldest once there are more than six and
	/// rebuilds the label from what remains; the seventh message removes the first, leaving
	/// messages two to seven. Updating last_chat_time makes HandleChat show the panel for 10
	/// seconds.
	/// </summary>
	public void AddChatMessage(string text)
	{
		this.chat_audio.Play();
		this.chat.Add(text);
		if(this.chat.Count > 6)
		{
			this.chat.RemoveAt(0);
		}
		this.chat_text.text = "";
		foreach(string chats in this.chat)
		{
			this.chat_text.text += chats;
		}
		this.last_chat_time = Time.time;
	}
	/// <summary>
	/// Adds one orb of type 0, 1 or 2 to the pending count in persistant and shows the orb panel
	/// with all three icons set to that type; other indices do nothing. The label shows stored plus
	/// pending, e.g. orb_a_count 10 with orb_a_new going from 2 to 3 displays 13.
	/// </summary>
	public void AddOrb(int index)
	{
		if(index == 0)
		{
			//First add the orb to the current collection
			pers.GetComponent<persistant>().orb_a_new ++;
			//Play GUI stuff
			menu_camera.Find("LeftTopGUI/Panel").BroadcastMessage("Play", true);
			menu_camera.Find("LeftTopGUI/Panel/orb_icon").GetComponent<UISlicedSprite>().spriteName = "orb_A";
			menu_camera.Find("LeftTopGUI/Panel/orb_icon2").GetComponent<UISlicedSprite>().spriteName = "orb_A";
			menu_camera.Find("LeftTopGUI/Panel/orb_icon3").GetComponent<UISlicedSprite>().spriteName = "orb_A";
			menu_camera.Find("LeftTopGUI/Panel/Label").GetComponent<UILabel>().text = (pers.GetComponent<persistant>().orb_a_count + pers.GetComponent<persistant>().orb_a_new).ToString();
		}
		else if(index == 1)
		{
			//First add the orb to the current collection
			pers.GetComponent<persistant>().orb_b_new ++;
			//Play GUI stuff
			menu_camera.Find("LeftTopGUI/Panel").BroadcastMessage("Play", true);
			menu_camera.Find("LeftTopGUI/Panel/orb_icon").GetComponent<UISlicedSprite>().spriteName = "orb_B";
			menu_camera.Find("LeftTopGUI/Panel/orb_icon2").GetComponent<UISlicedSprite>().spriteName = "orb_B";
			menu_camera.Find("LeftTopGUI/Panel/orb_icon3").GetComponent<UISlicedSprite>().spriteName = "orb_B";
			menu_camera.Find("LeftTopGUI/Panel/Label").GetComponent<UILabel>().text = (pers.GetComponent<persistant>().orb_b_count + pers.GetComponent<persistant>().orb_b_new).ToString();
		}
		else if(index == 2)
		{
			//First add the orb to the current collection
			pers.GetComponent<persistant>().orb_c_new ++;
			//Play GUI stuff
			menu_camera.Find("LeftTopGUI/Panel").BroadcastMessage("Play", true);
			menu_camera.Find("LeftTopGUI/Panel/orb_icon").GetComponent<UISlicedSprite>().spriteName = "orb_C";
			menu_camera.Find("LeftTopGUI/Panel/orb_icon2").GetComponent<UISlicedSprite>().spriteName = "orb_C";
			menu_camera.Find("LeftTopGUI/Panel/orb_icon3").GetComponent<UISlicedSprite>().spriteName = "orb_C";
			menu_camera.Find("LeftTopGUI/Panel/Label").GetComponent<UILabel>().text = (pers.GetComponent<persistant>().orb_c_count + pers.GetComponent<persistant>().orb_c_new).ToString();
		}
	}
	/// <summary>
	/// Adds to a running total kept on this component rather than in persistant.
	/// </summary>
	public void PickupEasytoobtainium(int amount)
	{
		earned_eaytoobtainium += amount;
	}
	/// <summary>
	/// Like AddOrb but adds amount at once and sets only the first icon's sprite; the amount is
	/// added as given, so a negative value lowers the pending count.
	/// </summary>
	public void AddOrbs(int amount, int index)
	{
		if(index == 0)
		{
			//First add the orb to the current collection
			pers.GetComponent<persistant>().orb_a_new+=amount;
			//Play GUI stuff
			menu_camera.Find("LeftTopGUI/Panel").BroadcastMessage("Play", true);
			menu_camera.Find("LeftTopGUI/Panel/orb_icon").GetComponent<UISlicedSprite>().spriteName = "orb_A";
			menu_camera.Find("LeftTopGUI/Panel/Label").GetComponent<UILabel>().text = (pers.GetComponent<persistant>().orb_a_count + pers.GetComponent<persistant>().orb_a_new).ToString();
		}
		else if(index == 1)
		{
			//First add the orb to the current collection
			pers.GetComponent<persistant>().orb_b_new+=amount;
			//Play GUI stuff
			menu_camera.Find("LeftTopGUI/Panel").BroadcastMessage("Play", true);
			menu_camera.Find("LeftTopGUI/Panel/orb_icon").GetComponent<UISlicedSprite>().spriteName = "orb_B";
			menu_camera.Find("LeftTopGUI/Panel/Label").GetComponent<UILabel>().text = (pers.GetComponent<persistant>().orb_b_count + pers.GetComponent<persistant>().orb_b_new).ToString();
		}
		else if(index == 2)
		{
			//First add the orb to the current collection
			pers.GetComponent<persistant>().orb_c_new+=amount;
			//Play GUI stuff
			menu_camera.Find("LeftTopGUI/Panel").BroadcastMessage("Play", true);
			menu_camera.Find("LeftTopGUI/Panel/orb_icon").GetComponent<UISlicedSprite>().spriteName = "orb_C";
			menu_camera.Find("LeftTopGUI/Panel/Label").GetComponent<UILabel>().text = (pers.GetComponent<persistant>().orb_c_count + pers.GetComponent<persistant>().orb_c_new).ToString();
		}
	}
	/// <summary>
	/// Next weapon with wrap-around: with three weapons, index 2 goes to 0. With an empty list the
	/// result 0 fails SwitchWeapon's range check and nothing happens.
	/// </summary>
	public void SwitchWeaponUp()
	{
		int new_weapon_index = this.weapon_index;
		new_weapon_index ++;
		if(new_weapon_index >= this.weapons.Count)
		{
			new_weapon_index = 0;
		}
		this.SwitchWeapon(new_weapon_index);
	}
	
	/// <summary>
	/// Previous weapon with wrap-around: index 0 goes to Count-1; an empty list gives -1, which
	/// SwitchWeapon ignores.
	/// </summary>
	public void SwitchWeaponDown()
	{
		int new_weapon_index = this.weapon_index;
		new_weapon_index --;
		if(new_weapon_index < 0)
		{
			new_weapon_index = this.weapons.Count-1;
		}
		this.SwitchWeapon(new_weapon_index);
	}
	
	/// <summary>
	/// Ignores out-of-range or current indices. Otherwise it stows whatever is in trigger_hand and
	/// sends it DisableUse, sets the quantum_cube and verrekijker HUD icons by the chosen object's
	/// name, parents the chosen weapon to the hand at zero local offset, records the index in
	/// persistant and sends EnableUse. Weapons with other names leave the HUD icons as they were.
	/// </summary>
	public void SwitchWeapon(int index)
	{
		if(index < 0) return;
		if(index >= this.weapons.Count) return;
		if(index != weapon_index)
		{
			//pre weapon_stuff
			this.weapon_index = index;
			//first empty the hand
			if(trigger_hand.childCount > 0)
			{
				Transform child_obj = trigger_hand.GetChild(0);
				//we need to move it to the left bag if the child_bag has only one thing. this will be the background. so if its empty or has a background, the new shit needs to move to the left bag. othewise, move it to the child bag.
				if(left_bag.childCount <= 1)
					child_obj.parent = left_bag;
				else
					child_obj.parent = right_bag;
				//reset the transform
				child_obj.localPosition = Vector3.zero;
				child_obj.localEulerAngles = Vector3.zero;
				//disable if needed
				child_obj.SendMessage("DisableUse", SendMessageOptions.DontRequireReceiver);
			}
			
			Transform quantumcube_icon = menu_camera.Find("LeftBottomGUI/Panel/quantumcube_icon");
			Transform verrekijker_icon = menu_camera.Find("LeftBottomGUI/Panel/verrekijker_icon");
			if(weapons[weapon_index].gameObject.name == "quantum_cube")
			{
				//show stuff
				quantumcube_icon.SendMessage("Play", true);
				verrekijker_icon.SendMessage("Play", false);
			}
			else if(weapons[weapon_index].gameObject.name == "verrekijker")
			{
				//show stuff
				verrekijker_icon.SendMessage("Play", true);
				quantumcube_icon.SendMessage("Play", false);
			}
			
			//then show the new weapon
			weapons[weapon_index].parent = trigger_hand;
			weapons[weapon_index].localPosition = Vector3.zero;
			weapons[weapon_index].localEulerAngles = Vector3.zero;
			
			//save gear in persistant
			pers.GetComponent<persistant>().last_weapon_index = this.weapon_index;
			
			//enable it if needed
			weapons[weapon_index].SendMessage("EnableUse", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void SetCurrentVehicleName(string vehiclename)
	{
		this.current_vehicle_name = vehiclename;
		pers.GetComponent<persistant>().last_vehicle_name = vehiclename;
	}
	
	/// <summary>
	/// Every 0.2 seconds it looks for an action button within 4 units and, when the player is free
	/// to act with weapon 0, spawns a prompt widget showing the button's text in brackets under its
	/// target. A widget exists only for pre_ab: a new nearest button gets a fresh widget and the
	/// old one is destroyed, and when the conditions fail the current one is destroyed and pre_ab
	/// cleared. The last line starts a new run of this coroutine, which is how the loop continues.
	/// </summary>
	IEnumerator HandleActionButtonRender()
	{
		yield return new WaitForSeconds(0.2f);
		
		ActionButton ab = this.GetClosestActionButton(4);
		
		//only go when not in seat, scinematic or menu
		if(!this.in_seat && !this.in_scinematic && !this.is_dead && !this.in_menu && this.weapon_index == 0 && ab != null)
		{
			// The same button as on the last pass keeps its widget, so nothing is rebuilt every
			// 0.2 seconds.
			if(this.pre_ab != ab)
			{
				//spawn in a new button
				var new_widget = Instantiate(this.action_button_widget) as Transform;
				foreach(TextMesh ttext in new_widget.GetComponentsInChildren<TextMesh>())
				{
					ttext.text = "["+ab.button_text+"]";
				}
				new_widget.parent = ab.button_target;
				new_widget.localPosition = Vector3.zero;
				// Stored on the button so the widget can be found and destroyed on a later pass.
				ab.widget = new_widget;
				
				//delete the current active text
				if(this.pre_ab != null && this.pre_ab.widget != null)
				{
					Destroy(this.pre_ab.widget.gameObject);
				}
				//set the current
				this.pre_ab = ab;
			}
		}
		//restore previous button
		else
		{
			if(this.pre_ab != null)
			{
				if(this.pre_ab.widget != null)
				{
					Destroy(this.pre_ab.widget.gameObject);
				}
				this.pre_ab = null;
			}
		}
		StartCoroutine(this.HandleActionButtonRender());
	}
	
	/// <summary>
	/// Registers an interactable target with its prompt text and sound; a second call for the same
	/// target is ignored, so the first text and sound stay.
	/// </summary>
	public void AddActionButton(string txt, Transform target, AudioClip sound)
	{
		//check existing
		for(int i =0;i<this.action_buttons.Count;i++)
		{
			if(this.action_buttons[i].button_target == target)
			{
				//already is in the list
				return;
			}
		}
		
		ActionButton ab = new ActionButton();
		ab.button_text = txt;
		ab.button_target = target;
		ab.button_sound = sound;
		this.action_buttons.Add(ab);
	}
	/// <summary>
	/// Removes the first entry for target, which is the only one when entries come from
	/// AddActionButton; unknown targets are ignored.
	/// </summary>
	public void RemoveActionButton(Transform target)
	{
		for(int i =0;i<this.action_buttons.Count;i++)
		{
			if(this.action_buttons[i].button_target == target)
			{
				this.action_buttons.RemoveAt(i);
				return;
			}
		}
	}
	/// <summary>
	/// Returns the nearest registered button whose target is closer than minimum, or null. dist
	/// tracks the nearest seen so far, and result changes only when that nearest one is also in
	/// range; targets at 5, 3 and 2 units with minimum 4 yield the 2-unit one, while targets at 6
	/// and 5 yield null. On equal distance the earlier entry wins.
	/// </summary>
	private ActionButton GetClosestActionButton(float minimum)
	{
		// Pruned first because reading the position of a destroyed target below would throw.
		this.CleanActionButtonList();
		
		float dist = 9999999;
		ActionButton result = null;
		foreach(ActionButton ab in this.action_buttons)
		{
			float new_dist = Vector3.Distance(ab.button_target.position, this.transform.position);
			if(new_dist < dist)
			{
				if(new_dist < minimum)
					result = ab;
				dist = new_dist;
			}
		}
		return result;
	}
	private void CleanActionButtonList()
	{
		for(int i =0;i<this.action_buttons.Count;i++)
		{
			if(this.action_buttons[i].button_target == null)
			{
				this.action_buttons.RemoveAt(i);
				// Steps back so the entry that slid into slot i is checked too.
				i--;
			}
		}
	}
	//dont know why this is needed.. but it is
	public void ShowTasja()
	{
		// Activates the tasja object and each descendant one by one through SetActiveRecursively.
		SetActiveRecursively(tasja.gameObject, true);
	}
	public void HideTasja()
	{
		SetActiveRecursively(tasja.gameObject, false);
	}
	/// <summary>
	/// Seats the player in seat_cam's hb_seat if can_enter_seat allows, claiming the seat by
	/// clearing that flag. It equips weapon 0, hides the body, applies the seat's zoom and look
	/// settings, turns on the vehicle's screen, stops collisions with the vehicle's enabled
	/// colliders, disables player input and physics and parents the player to the seat. After one
	/// physics step it positions the player, tells the vehicle's bodies to take input and, on a
	/// network, announces the seat and ownership; in_seat is set only at the very end.
	/// </summary>
	public IEnumerator EnterSeat(Transform seat_cam)
	{
		//Define
		hb_seat s = seat_cam.GetComponent<hb_seat>();
		this.cur_seat = s;
		
		//Make sure we can enter
		if(!s.can_enter_seat){yield break;}
		s.can_enter_seat = false;
		
		//Hide Player things
		this.SwitchWeapon(0); //If we dont do this, weapons dont work.
		this.HideTasja();
		
		//Put camera to FPS
		this.in_tps = false;
		this.initial_camera_fieldofview = Camera.main.fieldOfView;
		// The seat's zoom becomes the field of view, clamped to 30 to 90; a zoom of 120 gives 90.
		Camera.main.fieldOfView = Mathf.Clamp(s.zoom, 30, 90);
		Camera.main.SendMessage("SetMayLook", s.lookaround);
		Camera.main.SendMessage("SwitchToView", "fps-vehicle");
		this.cur_seat.transform.parent.GetComponent<workshop_component>().ActivateScreen();
		
		//disable colliders
		foreach(Bodie bb in seat_cam.parent.GetComponent<workshop_component>().bodies)
		{
			foreach(Collider col in bb.bodie.GetComponentsInChildren<Collider>())
			{
				// Skips disabled colliders and the player's own; this runs before the player's
				// collider is disabled below, which would otherwise fail the first test for every
				// pair.
				if(base.collider.enabled && col.enabled && base.collider != col)
					Physics.IgnoreCollision(base.collider, col, true);
			}
		}
		
		//Disable Player stuff
		this.SendMessage("DisablePlayerInput");
		Camera.main.SendMessage("SetMayLook", s.lookaround);
		
		//Make me kinematic
		this.rigidbody.isKinematic = true;
		this.collider.enabled = false;
		this.transform.Find("player_pivot").localEulerAngles = Vector3.zero;
		// Parented before waiting one physics step; the local offset and rotation are applied
		// after the wait.
		this.transform.parent = seat_cam;
		yield return new WaitForFixedUpdate();
		// Puts the player 1.8 units below the seat transform's origin.
		this.transform.localPosition = Vector3.zero + (Vector3.up * -1.8f);
		this.transform.rotation = seat_cam.rotation;
		
		//inform all on the current vehicle
		foreach(Bodie b in seat_cam.parent.GetComponent<workshop_component>().bodies)
		{
			b.bodie.BroadcastMessage("ActivateInput", seat_cam, SendMessageOptions.DontRequireReceiver);
		}
		
		//inform all on the network
		if(Network.isClient || Network.isServer)
		{
			// Identifies the seat by the names of its grandparent, its parent and itself, joined
			// with slashes.
			network_tasja.GetComponent<other_player_controler>().SendEnterSeat(seat_cam.parent.parent.gameObject.name + "/" + seat_cam.parent.gameObject.name + "/" + seat_cam.gameObject.name);
			seat_cam.SendMessage("InitializeOwnership", network_tasja);
		}
		
		//Go.
		in_seat = true;
	}
	/// <summary>
	/// Undoes EnterSeat: frees the seat, restores the field of view and the first-person player
	/// view, and, if the player is still parented to a seat, turns off the vehicle's input and
	/// screens, unparents, finds clear space above, restores collisions and carries over the
	/// vehicle's velocity. It checks both cur_seat and the parent for null, so it also works when
	/// called from the death and respawn paths.
	/// </summary>
	public void LeaveSeat()
	{ 
		this.HideTasja();
		
		//Make sure seat is seatable again
		if(this.cur_seat != null)
		{
			cur_seat.MakeSeatable();
		}
		//MAke sure cur_seat is null so we can stop sending data when leaving localy
		cur_seat = null;
		
		//Put camera back to 3rd person
		this.in_tps = false;
		Camera.main.fieldOfView = this.initial_camera_fieldofview;
		Camera.main.transform.SendMessage("SetMayLook", true);
		Camera.main.SendMessage("SwitchToView", "fps-player");
		
		//We dont want to do this when on a server and there is no seat.
		Transform tempseat = this.transform.parent;
		// tempseat is the seat transform; its parent holds the workshop_component and its
		// grandparent's rigidbody supplies the velocity further down.
		if(tempseat)
		{
			//Inform all other bodies like shields that we left
			foreach(Bodie b in tempseat.parent.GetComponent<workshop_component>().bodies)
			{
				b.bodie.BroadcastMessage("DeactivateInput", this.transform.parent, SendMessageOptions.DontRequireReceiver);
				b.bodie.BroadcastMessage("DeactivateScreen", SendMessageOptions.DontRequireReceiver);
			}
			
			this.transform.parent = null;
			this.transform.localEulerAngles = Vector3.zero;
			
			//last check to see if a teleport is needed to stop falling off the map
			this.transform.position += Vector3.up*2;
			// Clearance search: after the 2-unit lift, the target rises one unit at a time while a
			// sphere of radius 2 overlaps leave_seat_layer or a 3-unit downward ray hits it, for
			// at most 100 steps. If the spot stops being blocked after 3 steps, the player ends 5
			// units above the seat.
			int c = 0;
			Vector3 final_pos = this.transform.position;
			while((Physics.CheckSphere(final_pos, 2, leave_seat_layer.value)
					|| (
						Physics.Raycast(new Ray(final_pos, -Vector3.up), 3, leave_seat_layer.value)
					))
					&& c < 100)
			{
				final_pos = final_pos + Vector3.up;
				c++;
			}
			// The body is still kinematic at this point; isKinematic is cleared further down.
			this.rigidbody.MovePosition(final_pos);
			this.collider.enabled = true;
			
			//Make seat colliders enabled again
			foreach(Bodie bb in tempseat.parent.GetComponent<workshop_component>().bodies)
			{
				foreach(Collider col in bb.bodie.GetComponentsInChildren<Collider>())
				{
					// Restores collisions for the enabled colliders that EnterSeat told physics to
					// ignore.
					if(this.collider.enabled && col.enabled && this.collider.enabled && col.enabled)
					Physics.IgnoreCollision(this.collider, col, false);
				}
			}
		}
		
		//Re-enable player stuff
		this.SendMessage("EnablePlayerInput");
		
		//Unkinematize me
		this.rigidbody.isKinematic = false;
		this.collider.enabled = true;
		
		//Add vehicle speed to player
		if(tempseat)
		{
			// VelocityChange adds the vehicle's velocity directly, regardless of mass, so the
			// player keeps the vehicle's motion when stepping off.
			this.rigidbody.AddForce(tempseat.parent.parent.rigidbody.velocity, ForceMode.VelocityChange);
		}
		
		//inform all on the network
		if(Network.isClient || Network.isServer)
		{
			network_tasja.GetComponent<other_player_controler>().SendLeaveSeat();
			if(tempseat)
			{
				// Ownership is released only if the player was actually parented to a seat.
				tempseat.SendMessage("ReleaseOwnership", network_tasja);
			}
		}
		
		this.in_seat = false;
	}
	
	/// <summary>
	/// Returns at once if already dead; otherwise it leaves any seat, plays a random vaporize clip,
	/// fades to black and freezes input and look. After 5 seconds it heals, resets the drowning
	/// timer, respawns at the object tagged Respawn and restores control. is_dead stays true for
	/// the whole wait, which blocks the on-foot controls in Update and a second death.
	/// </summary>
	public IEnumerator OnVaporizeDie()
	{
		if(this.is_dead){yield break;}
		this.is_dead = true;
		if(this.in_seat)
		{
			LeaveSeat();
		}
		o_audio.PlayOneShot(this.vaporize_sounds[(int)Mathf.Floor(UnityEngine.Random.value*this.vaporize_sounds.Length)]);
		this.menu_camera.SendMessage("FadeToBlack");
		this.SendMessage("DisablePlayerInput");
		Camera.main.transform.GetComponent<player_cam_controler>().may_look = false;
		yield return new WaitForSeconds(5);
		this.transform.SendMessage("HealKinetic");
		this.underwater_time = 0.0f;
		this.RespawnPlayer(GameObject.FindGameObjectWithTag("Respawn").transform.position);
		this.menu_camera.SendMessage("FadeFromBlack");
		Camera.main.transform.GetComponent<player_cam_controler>().SetMayLook(true);
		this.SendMessage("EnablePlayerInput");
		this.is_dead = false;
	}
	
	/// <summary>
	/// Both overloads start the same coroutine, so the OnKineticDie message works with or without a
	/// hit point; the point is not used.
	/// </summary>
	public void OnKineticDie(Vector3 hit_point)
	{
		this.StartCoroutine(this.OnKineticDieFinal());
	}
	public void OnKineticDie()
	{
		this.StartCoroutine(this.OnKineticDieFinal());
	}
	
	/// <summary>
	/// Same sequence as OnVaporizeDie, apart from the clip set and the sound playing after the fade
	/// starts.
	/// </summary>
	public IEnumerator OnKineticDieFinal()
	{
		if(this.is_dead){yield break;}
		this.is_dead = true;
		if(this.in_seat)
		{
			LeaveSeat();
		}
		this.menu_camera.SendMessage("FadeToBlack");
		this.SendMessage("DisablePlayerInput");
		o_audio.PlayOneShot(this.die_sounds[(int)Mathf.Floor(UnityEngine.Random.value*this.die_sounds.Length)]);
		Camera.main.transform.GetComponent<player_cam_controler>().may_look = false;
		yield return new WaitForSeconds(5);
		this.transform.SendMessage("HealKinetic");
		this.underwater_time = 0.0f;
		this.RespawnPlayer(GameObject.FindGameObjectWithTag("Respawn").transform.position);
		this.menu_camera.SendMessage("FadeFromBlack");
		Camera.main.transform.GetComponent<player_cam_controler>().SetMayLook(true);
		this.SendMessage("EnablePlayerInput");
		this.is_dead = false;
	}
		
	/// <summary>
	/// Drops the target onto the ground: a ray cast straight down from height 5000 for 8000 units
	/// sets y to 2 above the first hit, so ground at y 120 gives 122. With no hit the given y is
	/// kept. Ignored during a cinematic, and any seat is left first.
	/// </summary>
	public void RespawnPlayerAutoHeight(Vector3 pos)
	{
		if(this.in_scinematic) return;
		if(this.in_seat)
		{
			LeaveSeat();
		}
		Vector3 b = pos;
		b.y = 5000.0f;
		RaycastHit hinfo;
		if(Physics.Raycast(b, -Vector3.up, out hinfo, 8000.0f))
		{
			pos.y = hinfo.point.y + 2f;
		}
		this.rigidbody.velocity = Vector3.zero;
		this.rigidbody.MovePosition(pos);
	}
	
	/// <summary>
	/// Ignored during a cinematic, where OutOfScinematic would put the body back at the saved
	/// position anyway.
	/// </summary>
	public void RespawnPlayer(Vector3 pos)
	{
		if(this.in_scinematic) return;
		if(this.in_seat)
		{
			LeaveSeat();
		}
		
		// Zeroing the velocity stops the player carrying its old speed to the new spot.
		this.rigidbody.velocity = Vector3.zero;
		
		this.rigidbody.MovePosition(pos);
	}
	
	/// <summary>
	/// Each Open coroutine enters menu mode at once and opens its panel only after the end of the
	/// frame.
	/// </summary>
	public IEnumerator OpenShopMenu()
	{
		this.InToMenu();
		yield return new WaitForEndOfFrame();
		this.menu_camera.GetComponent<worldmenu_controler>().OpenShopPanel();
	}
	
	public IEnumerator OpenActionMenu()
	{
		this.o_audio.PlayOneShot(this.open_actionpanel_sound);
		this.InToMenu();
		yield return new WaitForEndOfFrame();
		this.menu_camera.GetComponent<worldmenu_controler>().OpenActionPanel();
	}
	
	public IEnumerator OpenVehicleMenu()
	{
		this.InToMenu();
		yield return new WaitForEndOfFrame();
		this.menu_camera.GetComponent<worldmenu_controler>().SwitchToPanel("VehiclePanel");
	}
	
	public IEnumerator OpenMainMenu()
	{
		this.o_audio.PlayOneShot(this.open_menu_sound);
		this.InToMenu();
		yield return new WaitForEndOfFrame();
		this.menu_camera.GetComponent<worldmenu_controler>().SwitchToPanel("MainMenuPanel");
	}
	
	/// <summary>
	/// When the map is disabled only the refusal sound plays and menu mode is not entered.
	/// </summary>
	public IEnumerator OpenMap()
	{
		if(this.menu_camera.GetComponent<worldmenu_controler>().map_disabled == false)
		{
			this.o_audio.PlayOneShot(this.open_map_sound);
			this.InToMenu();
			yield return new WaitForEndOfFrame();
			this.menu_camera.GetComponent<worldmenu_controler>().OpenMapPanel();
		}
		else
		{
			this.o_audio.PlayOneShot(this.map_disabled_sound);
		}
	}
	
	public IEnumerator OpenEnlistMenu()
	{
		this.InToMenu();
		yield return new WaitForEndOfFrame();
		this.menu_camera.GetComponent<worldmenu_controler>().OpenEnlistPanel();
	}
	
	/// <summary>
	/// Frees the cursor and stops player input and camera look; in_menu then blocks the on-foot
	/// controls and chat in Update.
	/// </summary>
	public void InToMenu()
	{
		this.SendMessage("DisablePlayerInput");
		Camera.main.transform.SendMessage("SetMayLook", false);
		Screen.lockCursor = false;
		Screen.showCursor = true;
		this.in_menu = true;
	}
	
	/// <summary>
	/// Re-enables player input at once, but restores look, cursor lock and in_menu only after the
	/// end of the frame.
	/// </summary>
	public IEnumerator OutOfMenu()
	{
		this.SendMessage("EnablePlayerInput");
		yield return new WaitForEndOfFrame();
		Camera.main.transform.SendMessage("SetMayLook", true);
		Screen.lockCursor = true;
		Screen.showCursor = false;
		this.in_menu = false;
	}
	
	/// <summary>
	/// Saves the body's position, parks the kinematic body at the world origin and stops input and
	/// look until OutOfScinematic puts it back.
	/// </summary>
	public void IntoScinematic()
	{
		this.rigidbody.isKinematic = true;
		this.pre_scinematic_position = this.rigidbody.position;
		this.rigidbody.position = Vector3.zero;
		this.SendMessage("DisablePlayerInput");
		Camera.main.transform.SendMessage("SetMayLook", false);
		this.in_scinematic = true;
	}
	
	public void OutOfScinematic()
	{
		this.SendMessage("EnablePlayerInput");
		this.rigidbody.position = this.pre_scinematic_position;
		this.rigidbody.isKinematic = false;
		Camera.main.transform.SendMessage("SetMayLook", true);
		this.in_scinematic = false;
	}
	
	/// <summary>
	/// Sets obj and then recurses into each child, so every object in the hierarchy gets the same
	/// active state explicitly.
	/// </summary>
	private void SetActiveRecursively(GameObject obj, bool bl)
	{
		obj.SetActive(bl);
		foreach(Transform child in obj.transform)
		{
			this.SetActiveRecursively(child.gameObject, bl);
		}
	}
	
	/// <summary>
	/// Shows the subtitle panel and sets its label; StopSay plays the same panel with true.
	/// </summary>
	public void Say(string text)
	{
		this.menu_camera.Find("BottomGUI/SubtitlePanel").SendMessage("Play", false);
		this.menu_camera.Find("BottomGUI/SubtitlePanel/Label").GetComponent<UILabel>().text = text;
	}
	
	public void StopSay()
	{
		this.menu_camera.Find("BottomGUI/SubtitlePanel").SendMessage("Play", true);
	}
}
