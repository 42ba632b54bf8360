/*
 * Runs a numbered step-by-step tutorial keyed on cur_task_index. After each level load,
 * StartWorldTutorial finds the player, the menu camera and the danny object. If LevelCheck accepts
 * the index for the current scene, it shows the task text and objective and restarts the
 * TutorialUpdate loop. TutorialUpdate polls one condition per index, such as a UI panel's
 * position, player_controler flags, persistant counters, an input button or the distance to a
 * point. When the condition is met it calls NextTask, which moves the objective marker, increments
 * the index and shows the next text. Text, objective point and objective label are parallel switch
 * tables per index that must stay in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class world_tutorial_controler : MonoBehaviour {
	/// <summary>
	/// Index of the current step; every lookup and the TutorialUpdate switch key off it, and an
	/// index with no case (such as 20) shows no text and never advances.
	/// </summary>
	public int cur_task_index=0;
	
	/// <summary>
	/// Last text given to DisplayTask; empty means DisplayTask took its silent branch that sends
	/// Play with true to the panel.
	/// </summary>
	public string cur_text=string.Empty;

	public Transform player ;
	public Transform menu_camera;
	public Transform danny;
	
	private persistant pers;
	
	private eInput input;
	
	/// <summary>
	/// Called after every level load; the player is looked up twice, once before the delay to place
	/// it and once after the delay to read its menu camera.
	/// </summary>
	public IEnumerator StartWorldTutorial(){
		if(GameObject.FindGameObjectWithTag("Player") != null){
			player = GameObject.FindGameObjectWithTag("Player").transform;
			// A fresh run at index 0 in freeland_sea puts the player at the fixed start position
			// before the delay.
			if(cur_task_index == 0 && Application.loadedLevelName.Contains("freeland_sea")){
				Debug.Log("spawned player at beginning");
				GameObject.FindGameObjectWithTag("Player").transform.position=new Vector3(4187.27f,254.2f,-2049.2f);
			}
		}
		
		Debug.Log("initializing tutorial");
		
		// The lookups below happen one frame plus three seconds after this coroutine starts.
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(3);
		
		input = gameObject.GetComponent<eInput>();
		
		pers = gameObject.GetComponent<persistant>();
		// danny is optional; once the index is past 12, its danny_controler is enabled on every
		// load.
		if(GameObject.FindGameObjectWithTag("danny")){
			danny = GameObject.FindGameObjectWithTag("danny").transform;
			if(cur_task_index>12){
				danny.GetComponent<danny_controler>().enabled=true;
			}
		}
		if(GameObject.FindGameObjectWithTag("Player")){
			player = GameObject.FindGameObjectWithTag("Player").transform;
			menu_camera = player.GetComponent<player_controler>().menu_camera;
			// Index 0 in freeland_sea restarts from scratch: TutorialReset sets the index to 0
			// again and starts copying the default vehicles. Stopping by name before starting
			// keeps a single TutorialUpdate chain running.
			if(cur_task_index==0&&Application.loadedLevelName.Contains("freeland_sea")){
				Debug.Log("started tutorial from beginning");	
				TutorialReset();
				DisplayTask(GetTaskText(cur_task_index));
				StopCoroutine("TutorialUpdate");
				StartCoroutine("TutorialUpdate");
			}else{
				Debug.Log("contineu tutorial");
				// If the index does not belong to this scene, no text is shown and the loop is not
				// started, so progress waits until a matching scene loads.
				if(LevelCheck()){
					DisplayTask(GetTaskText(cur_task_index));
					// NextTask sets markers only at transitions, so after a load the marker for
					// the current index is set again here.
					if(ObjectiveExists(cur_task_index)){
						menu_camera.GetComponent<worldmenu_controler>().SetObjective(GetObjectivePoint(cur_task_index),GetObjectiveText(cur_task_index));
					}
					StopCoroutine("TutorialUpdate");
					StartCoroutine("TutorialUpdate");
				}
			}
		}
		
	}
	void OnLevelWasLoaded(){

		StartCoroutine(StartWorldTutorial());
	
	}
	/// <summary>
	/// Maps the index to the scenes it may run in. For example, index 5 in freeland_sea or index 10
	/// in dannyjoe_dome gives true, index 10 in freeland_sea gives false, 16 and 17 run in any
	/// scene, and 18 and above run only in a demo build.
	/// </summary>
	private bool LevelCheck(){
		if(cur_task_index > 17 ){
			if(IsDemo()){
				return true;
			}
			return false;
		}
		if(cur_task_index>15){
			return true;	
		}
		if(cur_task_index>=9 && Application.loadedLevelName.Contains("dannyjoe_dome")){
			return true;
		}
		if(cur_task_index<9 && Application.loadedLevelName.Contains("freeland_sea")){
			return true;
		}					
		return false;
	}
	
	/// <summary>
	/// A build counts as a demo when the "login" scene cannot be loaded.
	/// </summary>
	private bool IsDemo(){
		return !Application.CanStreamedLevelBeLoaded("login");
	}
	
	/// <summary>
	/// Handles the current index once, then restarts itself by name after end of frame, which forms
	/// the loop. Cases without a wait (8, 16 and a non-advancing 9) poll once per frame. A panel
	/// counts as shown when its localPosition magnitude is under 2.
	/// </summary>
	private IEnumerator TutorialUpdate(){
		if(player == null){
			StopCoroutine("TutorialUpdate");
			yield break;
		}
		switch(cur_task_index){
			case 0:
				// Captures the position, waits one second and compares. Moving more than 6 units
				// in that second, or opening ActionPanel, advances the step.
				Vector3 player_pos = player.position;
				yield return new WaitForSeconds(1.0f);
				// While either keybinding panel is shown, a hint replaces the step 0 text; it is
				// written straight to the label without changing cur_text.
				if(menu_camera.Find("VehicleKeyBindingsPanel").localPosition.magnitude < 2.0f){
					menu_camera.Find("TopGUI/TutorialPanel/Label").GetComponent<UILabel>().text="There is no need to assign a key to all inputs, you won't need all of them.";
				}else if(menu_camera.Find("PlayerKeyBindingsPanel").localPosition.magnitude < 2.0f){
					menu_camera.Find("TopGUI/TutorialPanel/Label").GetComponent<UILabel>().text="Click an input-field, when it turns red hold down your key to assign.";	
				}else{
					menu_camera.Find("TopGUI/TutorialPanel/Label").GetComponent<UILabel>().text= GetTaskText(cur_task_index);	
				}

					if(Vector3.Distance(player_pos,player.position) > 6.0f || menu_camera.Find("ActionPanel").localPosition.magnitude < 2.0f){

						NextTask(GetTaskText(cur_task_index+1));
						// Music track 0 starts as step 0 is left.
						GameObject.FindGameObjectWithTag("music_controler").GetComponent<music_controler>().PlaySpecificTrack(0);
					}
				
				
				break;
			case 1:
				if(menu_camera.Find("ActionPanel").localPosition.magnitude < 2.0f){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 2:
				// Any non-empty current_vehicle_name counts as a selection.
				if(player.GetComponent<player_controler>().current_vehicle_name != string.Empty){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 3:
				if(!player.GetComponent<player_controler>().in_menu){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 4:
				// Advances once persistant holds at least one vehicle.
				if(pers.vehicle_list.Count>0){
					NextTask(GetTaskText(cur_task_index+1));	
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 5:
				if(player.GetComponent<player_controler>().in_seat){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 6:
				if(input.GetButton(input.FindButtonIndex("Activate1"))){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 7:
				// Checks only every 30 seconds. The sum of orb_a_total and orb_a_new must exceed
				// 25; for example 20 + 6 = 26 advances, while 20 + 5 does not.
				yield return new WaitForSeconds(30.0f);
				if(transform.GetComponent<persistant>().orb_a_total+transform.GetComponent<persistant>().orb_a_new>25){
					NextTask(GetTaskText(cur_task_index+1));
				}
				break;
			case 8:
				// Distance is to the step 8 objective point; within 9 units advances.
				if(Vector3.Distance(player.position,GetObjectivePoint(cur_task_index)) < 9.0f){
					NextTask(GetTaskText(cur_task_index+1));
				}
				break;
			case 9:
			
				// Advances only once the dome scene is loaded; the three end-of-frame yields delay
				// the music start by three frames after the new text appears.
				if(Application.loadedLevelName.Contains("dannyjoe_dome")){

					NextTask(GetTaskText(cur_task_index+1));
					yield return new WaitForEndOfFrame();
					yield return new WaitForEndOfFrame();
					yield return new WaitForEndOfFrame();
					GameObject.FindGameObjectWithTag("music_controler").GetComponent<music_controler>().PlaySpecificTrack(0);
				}
				break;				
			case 10:
				// Within 8 units of the step 10 point advances.
				if(Vector3.Distance(player.position,GetObjectivePoint(cur_task_index)) < 8.0f){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 11:
				if(menu_camera.Find("ShopPanel").localPosition.magnitude < 2.0f){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;	
			case 12:
				if(!player.GetComponent<player_controler>().in_menu){
					NextTask(GetTaskText(cur_task_index+1));
					// Registers a Talk action targeting danny, with its action sound, as step 13
					// begins.
					player.GetComponent<player_controler>().AddActionButton("Talk",danny,danny.GetComponent<danny_controler>().danny_action_sound);
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 13:
				// Advances when danny's controller reports in_scinematic.
				if(danny.GetComponent<danny_controler>().in_scinematic){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;		
			case 14:
				if(pers.finished_danny_dialoge){
					danny.GetComponent<danny_controler>().last_move_time = Time.time+10; //spent 10 second moving to new location
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;
			case 15:
				if(menu_camera.Find("ActionPanel").localPosition.magnitude < 2.0f){
					NextTask(GetTaskText(cur_task_index+1));
				}
				yield return new WaitForSeconds(0.1f);
				break;											
			case 16:
				// Advances when the player leaves the dome scene.
				if(!Application.loadedLevelName.Contains("dannyjoe_dome")){
					NextTask(GetTaskText(cur_task_index+1));
				}
				break;
			case 17:
				// After 60 seconds the text is cleared and the index moves straight to 18 without
				// NextTask, so no objective changes. Outside a demo, the index jumps to 20, which
				// has no case, and the loop is stopped by name.
				yield return new WaitForSeconds(60.0f);
				cur_task_index ++;
				DisplayTask(string.Empty);
				if(!IsDemo()){
					cur_task_index =20;
					StopCoroutine("TutorialUpdate"); // skip demo part
				}
				break;	
			case 18:
				// Steps 18 and 19 alternate in a demo. Step 18 shows the closing message as step
				// 19 after 120 seconds, and step 19 clears it after 60 seconds and returns to 18.
				yield return new WaitForSeconds(120.0f);
				NextTask("For more parts, visit [ffdd00]www.sandboxcars.example[-] and play the [ffdd00]pre-alpha[-]");
				break;	
			case 19:
				yield return new WaitForSeconds(60.0f);
				ToTask(string.Empty, 18);
				break;
		}
		// Restarting by name lets StopCoroutine("TutorialUpdate") end the chain.
		yield return new WaitForEndOfFrame();
		StartCoroutine("TutorialUpdate");

		
	}
	
	/// <summary>
	/// Builds each step's text from the key names in input. "[ffdd00]…[-]" are colour tags read by
	/// UILabel, and ConvertFromUtf32(10) is a newline.
	/// </summary>
	private string GetTaskText(int index){
		switch(index){
			case 0:
				// Step 0 reads buttons at fixed positions 3, 4 and 8 instead of by name, so it
				// depends on the order of input.buttons.
				return "Use the [ffdd00]"+
					input.buttons[3].keyboard_axis_right_key+
					input.buttons[4].keyboard_axis_left_key+
					input.buttons[3].keyboard_axis_left_key+
					input.buttons[4].keyboard_axis_right_key+
					"[-] keys to move, hold [ffdd00]"+
					input.buttons[8].keyboard_key+
					"[-] to run"+System.Char.ConvertFromUtf32(10)+
					"press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Back")].keyboard_key+
					"[-] to open the menu and go to [ffdd00]keybindings[-] to change controls";
			case 1:
				return "Homebrew is all about inventing vehicles, you already have a few"+System.Char.ConvertFromUtf32(10)+
					"press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Inventory")].keyboard_key+
					"[-] to open your inventory";
			case 2:
				return "Select a vehicle";
			case 3:
				return "Now that you've selected a vehicle press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Back")].keyboard_key+
					"[-] or [ffdd00]"+
					input.buttons[input.FindButtonIndex("Inventory")].keyboard_key+
					"[-] to close your inventory";
			case 4:
				return "Your tool can spawn vehicles!"+System.Char.ConvertFromUtf32(10)+
					"press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Fire")].keyboard_key+
					"[-] to throw it [ffdd00]up[-] in the air";
			case 5:
				return "You can always spawn a new vehicle"+System.Char.ConvertFromUtf32(10)+
					"press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Action")].keyboard_key+
					"[-] to enter your seat";
			case 6:
				return "Hold [ffdd00]"+
					input.buttons[input.FindButtonIndex("AxisVertical1")].keyboard_axis_right_key+
					"[-] to throttle, hold [ffdd00]"+
					input.buttons[input.FindButtonIndex("Brake")].keyboard_key+
					"[-] to brake, use [ffdd00]"+
					input.buttons[input.FindButtonIndex("AxisHorizontal1")].keyboard_axis_left_key+" "+
					input.buttons[input.FindButtonIndex("AxisHorizontal1")].keyboard_axis_right_key+
					"[-] to steer"+System.Char.ConvertFromUtf32(10)+
					"press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Activate1")].keyboard_key+
					"[-] to start your engine and procceed";
			case 7:
				return "[ffdd00]Roam[-] the lands of Homebrew and [ffdd00]pick up[-] some [ffdd00]orbs[-]"+System.Char.ConvertFromUtf32(10)+
					"hold [ffdd00]F1[-] to see controls, Press [ffdd00]"+
					input.buttons[input.FindButtonIndex("SwitchCamera")].keyboard_key+
					"[-] to switch camera view "+System.Char.ConvertFromUtf32(10)+
					"Use [ffdd00]"+
					input.buttons[input.FindButtonIndex("Zoom")].keyboard_axis_left_key+" "+
					input.buttons[input.FindButtonIndex("Zoom")].keyboard_axis_right_key+
					"[-] to zoom in and out"+System.Char.ConvertFromUtf32(10)+
					"press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Back")].keyboard_key+
					"[-] to exit your vehicle";
			case 8:
				return "You've collected enough orbs to get some new parts"+System.Char.ConvertFromUtf32(10)+
						"Get to the dome or cruise around a bit more if you want";
			case 9:
				return "Press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Action")].keyboard_key+
					"[-] at the console to enter the dome";
			case 10:
				return "Get to the warehouse to retrieve additional parts";
			case 11:
				return "Press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Action")].keyboard_key+
					"[-] at the console to open the warehouse";
			case 12:
				return "Spend orbs by clicking on the orb buttons"+
						System.Char.ConvertFromUtf32(10)+
						" to get more info press the [00ddff]info button[-] at the top-right corner of a part"+
						System.Char.ConvertFromUtf32(10)+
						"press [ffdd00]"+
						input.buttons[input.FindButtonIndex("Back")].keyboard_key+
						"[-] to close the warehouse";
			case 13:
				return "Meet up with Danny"+
					System.Char.ConvertFromUtf32(10)+
					"press [ffdd00]"+
					input.buttons[input.FindButtonIndex("Action")].keyboard_key+
					"[-] to talk with him";
			case 14:
				// An empty text makes DisplayTask take its silent branch while the dialogue runs.
				return string.Empty;
			case 15:
				return "You are now free to build your own vehciles"+System.Char.ConvertFromUtf32(10)+
					"press: [ffdd00]"+
					input.buttons[input.FindButtonIndex("Inventory")].keyboard_key+"[-] to open your inventory";
			case 16:
				return "If you want a tutorial to explain you how to build vehicles, go talk with Danny and fix his polished ride"+
					System.Char.ConvertFromUtf32(10)+
				"To start from scratch, press the [ffdd00]new[-] button at the end of your inventory"+System.Char.ConvertFromUtf32(10)+
				"To edit a vehicle, first select it, then click it again for more options and click [ffdd00]fast edit[-]"+
					System.Char.ConvertFromUtf32(10)+
					"Already have a vehicle and want to test it? Just leave the dome and have fun! ";
			case 17:
				return "This concludes the tutorial, be free and creative"+
					System.Char.ConvertFromUtf32(10)+
					"Don't forget to save your game";
			default:
				return string.Empty;
		}		
	}
	/// <summary>
	/// Only indices 8, 9, 10 and 13 have a marker; GetObjectivePoint and GetObjectiveText must
	/// cover the same indices.
	/// </summary>
	private bool ObjectiveExists(int index){
		switch(index){
			case 8:
				return true;
			case 9:
				return true;
			case 10:
				return true;
			case 13:
				return true;
			default:
				return false;
		}
		
	}
	private Vector3 GetObjectivePoint(int index){
		switch(index){
			case 8:
				return new Vector3(2548.544f,305.665f,-3832.360f);
			case 9:
				return new Vector3(2548.544f,305.665f,-3832.360f);
			case 10:
				return new Vector3(5.20f,.51f,-37.10f);
			case 13:
				// Follows danny's position at the moment the objective is set, 0.3 units lower.
				return danny.position-Vector3.up*.3f;
			default:
				return Vector3.zero;
		}		
	}
	
	private string GetObjectiveText(int index){
		switch(index){
			case 8:
				return "Go to the dome";
			case 9:
				return "Go to the dome";
			case 10:
				return "Go to warehouse";
			case 13:
				return "Go to Danny";
			default:
				return string.Empty;
		}		
	}
	
	/// <summary>
	/// Clears the text and index and starts the default-vehicle copy; StartWorldTutorial calls it
	/// before showing the step 0 text.
	/// </summary>
	public void TutorialReset(){
		cur_text = string.Empty;
		cur_task_index = 0;
		menu_camera.Find("TopGUI/TutorialPanel").SendMessage("Play",true);
		menu_camera.Find("TopGUI/TutorialPanel/Label").GetComponent<UILabel>().text=string.Empty;
		StartCoroutine(CopyDefaultVehicles());

	}
	/// <summary>
	/// For each folder under StreamingAssets/DefaultVehicles, builds the same folder tree in
	/// persistentDataPath and copies the .txt files, plus .png files for Vehicles, overwriting
	/// existing ones. It then rewrites vehicles.txt with the default names first and the other
	/// names kept in their order. For example, defaults A and B with an old list of B and X gives
	/// A, B, X.
	/// </summary>
	private IEnumerator CopyDefaultVehicles(){	
		string root_url = Application.persistentDataPath+"/";
		string streaming_url = Application.streamingAssetsPath+"/DefaultVehicles/";
		string[] streaming_vehicles = Directory.GetDirectories(streaming_url);
		List<string> default_vehicles = new List<string>();
		foreach(string streaming_vehicle in streaming_vehicles){
			// GetFileNameWithoutExtension on a folder path gives its last segment, cut at any dot.
			Directory.CreateDirectory(root_url + System.IO.Path.GetFileNameWithoutExtension(streaming_vehicle));
			string infolder = root_url + System.IO.Path.GetFileNameWithoutExtension(streaming_vehicle)+"/";
			System.IO.Directory.CreateDirectory(infolder+"Bodies");
			Directory.CreateDirectory(infolder+"BodiesEditable");
			Directory.CreateDirectory(infolder+"BodiesEditable/temp");
			Directory.CreateDirectory(infolder+"Loadouts");
			Directory.CreateDirectory(infolder+"Parts");
			Directory.CreateDirectory(infolder+"Vehicles");
			Directory.CreateDirectory(infolder+"VehiclesEditable");
			Directory.CreateDirectory(infolder+"VehiclesEditable/temp");
			
			string target = infolder+"Bodies";
            // Each default vehicle folder must contain all eight subfolders, since
            // Directory.GetFiles throws DirectoryNotFoundException for a missing one.
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/Bodies", "*.txt"))
            {
                // Overwriting restores shipped files each time the tutorial resets.
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"BodiesEditable";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/BodiesEditable", "*.txt"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"BodiesEditable/temp";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/BodiesEditable/temp", "*.txt"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"Loadouts";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/Loadouts", "*.txt"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"Parts";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/Parts", "*.txt"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"Vehicles";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/Vehicles", "*.txt"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"Vehicles";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/Vehicles", "*.png"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"VehiclesEditable";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/VehiclesEditable", "*.txt"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			target = infolder+"VehiclesEditable/temp";
            foreach (string file in  System.IO.Directory.GetFiles(streaming_vehicle+"/VehiclesEditable/temp", "*.txt"))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)),true);
            }
			
			default_vehicles.Add(Path.GetFileNameWithoutExtension(streaming_vehicle));			
		}
		
		
		List<string> mymade_vehiclenames= new List<string>();
		
		if(File.Exists(root_url+"vehicles.txt")){
			StreamReader sr = new StreamReader(root_url+"vehicles.txt");
			string line = sr.ReadLine();
			while(line != null){
				// Default names are skipped here because they are written first below, which keeps
				// them from being listed twice.
				if(!default_vehicles.Contains(line)){
					mymade_vehiclenames.Add(line);
				}
				line = sr.ReadLine();
			}
			sr.Close();	
		}

		// false truncates the file instead of appending.
		StreamWriter sw = new StreamWriter(root_url+"vehicles.txt",false);
		foreach(string dn in default_vehicles){
			sw.WriteLine(dn);	
		}
		foreach(string mmv in mymade_vehiclenames){
			sw.WriteLine(mmv);
		}
		sw.Close();
		// After a frame, the menu's action items are refreshed so they include the rewritten list.
		yield return new WaitForEndOfFrame();
		
		player.GetComponent<player_controler>().menu_camera.GetComponent<worldmenu_controler>().RefreshActionItems();
	}
	/// <summary>
	/// Jumps directly to an index without touching the objective marker.
	/// </summary>
	private void ToTask(string txt, int index){
		cur_task_index = index;
		DisplayTask(txt);
	}
	/// <summary>
	/// The order matters: the marker lookups use cur_task_index+1 before the increment. Callers
	/// pass the new step's text, usually GetTaskText(cur_task_index+1).
	/// </summary>
	private void NextTask(string txt){
		menu_camera.GetComponent<worldmenu_controler>().ClearObjective();
		if(ObjectiveExists(cur_task_index+1)){
			menu_camera.GetComponent<worldmenu_controler>().SetObjective(GetObjectivePoint(cur_task_index+1),GetObjectiveText(cur_task_index+1));
		}
		cur_task_index++;
		DisplayTask(txt);
	}
	/// <summary>
	/// Empty text sends Play with true to the panel and stays silent. Any other text plays the
	/// new_task_source child of the main camera and sends Play with false.
	/// </summary>
	private void DisplayTask(string txt){
		cur_text = txt;
		if(cur_text == string.Empty){
			menu_camera.Find("TopGUI/TutorialPanel").SendMessage("Play",true);
			menu_camera.Find("TopGUI/TutorialPanel/Label").GetComponent<UILabel>().text=txt;

		}else{
			
			Camera.main.transform.Find("new_task_source").audio.Play();
			menu_camera.Find("TopGUI/TutorialPanel").SendMessage("Play",false);
			menu_camera.Find("TopGUI/TutorialPanel/Label").GetComponent<UILabel>().text=txt;						
		}

	}
}
