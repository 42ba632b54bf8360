/*
 * Keeps a part's editable settings as two parallel string arrays: each values entry is a
 * space-separated "type id [default]" descriptor, and vals holds the current setting at the same
 * index. Initialize or InitializeWithID fills vals from the defaults, and the Get/Set helpers find
 * entries by splitting each descriptor and matching its words. The ApplyComponent coroutine walks
 * the entries and pushes each setting into child scripts, joints, wheels, tanks or linked parts,
 * which it finds in the bodies array by their "ID" value. Linking cases clear old links, usually
 * wait a frame, then re-add. WriteComponentToBytes and ReadComponentFromBytes round-trip each
 * entry's type, id and current setting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.IO;
using Math = System.Math;

public class workshop_component : MonoBehaviour {

	/// <summary>
	/// One descriptor per setting, split on single spaces: word 0 is the type, word 1 the id, and
	/// an optional word 2 the default. Index i always pairs with vals[i]. Every lookup reads word
	/// 1, so each descriptor needs at least two words. For example, "x speed 5" has type "x", id
	/// "speed" and default "5".
	/// </summary>
	public string[] values;
	/// <summary>
	/// Current settings, parallel to values. "-" marks an entry that had no default. ApplyComponent
	/// skips only entries equal to string.Empty, so "-" still reaches the case bodies.
	/// </summary>
	public string[] vals;
	/// <summary>
	/// Bodies searched when a setting refers to other parts by ID. Only the direct children of each
	/// Bodie's bodie transform are scanned, and each must carry a workshop_component to match.
	/// </summary>
	public Bodie[] bodies;
	/// <summary>
	/// Set through JointEnlist. The motor_speed case passes it on to the joint motor, and the
	/// damp_force and force cases cast it to ConfigurableJoint for WheelSuspention parts.
	/// </summary>
	public Joint enlisted_joint;

	private bool my_vehicle = true;
	/// <summary>
	/// True when a Player-tagged object was found. It decides whether the screen case builds
	/// widgets itself or hands the data to the menu widget panel.
	/// </summary>
	private bool ingame;
	/// <summary>
	/// Root under which widget panels are looked up. In game it comes from the player's controller;
	/// otherwise it comes from workshop_controler on the main camera.
	/// </summary>
	private Transform menu_camera;
	
	/// <summary>
	/// Widgets built by CreateWidgets. They are destroyed and cleared on every rebuild and shown or
	/// hidden by ActivateScreen and DeactivateScreen.
	/// </summary>
	public List<Transform> widgets = new List<Transform>();

	//--- don't edit bellow
	static Dictionary<string,int> jm;
	//--- don't edit upper

	void Start(){
		// Picks the menu camera source once. Without a Player-tagged object, the main camera must
		// carry a workshop_controler for the else branch to find one.
		GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null){
            ingame = true;
            menu_camera = player.GetComponent<player_controler>().menu_camera;
        }
        else{
            ingame = false;
            menu_camera = Camera.main.transform.GetComponent<workshop_controler>().menu_camera;
        }
	}
	/// <summary>
	/// After a scene load, switches to in-game mode only if a Player is found. When none is found,
	/// ingame and menu_camera keep whatever Start or an earlier load set.
	/// </summary>
	void OnLevelWasLoaded(){
		GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null){
            ingame = true;
            menu_camera = player.GetComponent<player_controler>().menu_camera;
        }
	}

	//when bodies are set usure to call MyVehicle(bool) a second time since it discretes the version for previous bodies.
	public void MyVehicle(bool mv){
		my_vehicle = mv;
	}
	//used when first spawned usualy no need to update this
	//this is for default Dpart "values and "vals"
	public void Initialize(){
		// Allocates vals fresh at the length of values and takes word 2 of each descriptor as its
		// default. Because the array is new, vals[i] is always null when the else branch is
		// checked, so two-word descriptors get "-". For example, "x speed 5" yields "5" and "x
		// speed" yields "-". Any words after the third are ignored.
		vals = new string[values.Length];
        for (int i = 0; i < values.Length; i++) {
            string[] type_id_val = values[i].Split(' ');
            if (type_id_val.Length > 2) {
                vals[i] = type_id_val[2];
            } else if (vals[i] == null) {
                vals[i] = "-";
            }
        }
	}
	//it gets called automatically when this is just spawned dont call this when applying to Dpart
	//it divides id's like ID ids per Dpart
	public void InitializeWithID(){
		// Works like Initialize, then gives every entry whose id is exactly "ID" a fresh GetNewID
		// string, replacing any default. Link settings on other parts name this part by that
		// value, so calling this again breaks existing links.
		vals = new string[values.Length];
        for (int i = 0; i < values.Length; i++) {
            string[] type_id_val = values[i].Split(' ');
            if (type_id_val.Length > 2) {
                vals[i] = type_id_val[2];
            } else if (vals[i] == null) {
                vals[i] = "-";
            }
            // Reading word 1 needs at least two words in the descriptor. A one-word descriptor
            // throws IndexOutOfRangeException here.
            if (type_id_val[1] == "ID") {
                vals[i] = GetNewID();
            }
        }
	}

	//you can change/Dpart your vehicle at runtime, pot features here if any bodie gets changed apply this so other Dpart features can diferentiate with them.
	public void SetBodies(Bodie[] bb){
		//set members new bodie array
		bodies = bb;
	}

	//creates a system unique id for ID ids
	string GetNewID(){
		// Joins a random integer from 0 up to, but not including, 1000000000 (the int overload of
		// Random.Range excludes its maximum) with the local year, month and day, hour, minute,
		// second and millisecond, separated by underscores. Month and day are joined with no
		// separator. Link cases match IDs by substring, so the underscores and the long random
		// prefix keep one ID from appearing inside another in most cases.
		DateTime t = DateTime.Now;
		return UnityEngine.Random.Range(0,1000000000).ToString()+
		"_"+t.Year.ToString()+"_"+t.Month.ToString()+t.Day.ToString()+
		"_"+t.Hour+"_"+
		t.Minute+"_"+
		t.Second+"_"+
		t.Millisecond;
	}
	

	//set values should be used after workshop is initialized to change values.
	//this sets all Dpart variations off this Dpart if it founds the same id
	public void SetValue(string val_id,string str){
		//search value array for wanted id's
		for (int i = 0; i < values.Length; i++) {
			// Writes str into every entry whose id matches, whatever its type, so duplicate ids
			// across types all change. An unknown id changes nothing. vals must already be
			// allocated by Initialize, InitializeWithID or ReadComponentFromBytes.
			string[] vv = values[i].Split(' ');
			if(vv[1] == val_id){
				vals[i] = str;
			}
		}
	}
	//sets specific values to Dpart's spesific prefabs values instead of all the Dpart's values
	public void SetValueWithType(string val_type,string val_id,string str){
		// Writes only where both the type and the id match. Note the argument order here is type
		// then id, while GetValueWithType takes id then type.
		for (int i = 0; i < values.Length; i++) {
			string[] vv = values[i].Split(' ');
			if(vv[0] == val_type && vv[1] == val_id){
				vals[i] = str;
			}
		}
	}

	//get values does not need Initialize workshop
	//gets first encountered Dpart's values off the id
	public string GetValue(string val_id){
		// Returns the current setting of the first entry with this id, or string.Empty if none;
		// callers compare against string.Empty to mean "not present". Each call splits every
		// descriptor again, and ApplyComponent calls this once or more per case, so the cost grows
		// with the entry count.
		for (int i = 0; i < values.Length; i++) {
			string[] vv = values[i].Split(' ');
			if(vv[1] == val_id){
				return vals[i];
			}
		}
		return string.Empty;
	}
	//same as GetValue but gets the value of a type values off a value_id
	//think this as spesifing in ids the value of a spesific value_id
	public string GetValueWithType(string val_id,string type){
		// Returns the first entry matching both id and type, or string.Empty. MakeupWidgetData
		// uses it to fetch the "drawdata"-typed entry that shares an id with a "drawlink" entry.
		for (int i = 0; i < values.Length; i++) {
			string[] vv = values[i].Split(' ');
			if(vv[1] == val_id && vv[0] == type){
				return vals[i];
			}
		}
		return string.Empty;
	}
	//returns values_id's count with spesific value_type
	public int[] GetValueTypeIndexes(string val_type){
		// Returns the indexes into values and vals (not a count) of every entry with this type, in
		// ascending order, or an empty array. Callers can then read vals directly without another
		// search.
		List<int> val_types = new List<int>();
		for (int i = 0; i < values.Length; i++) {
			string[] vv = values[i].Split(' ');
			if(vv[0] == val_type){
				val_types.Add(i);
			}
		}
		return val_types.ToArray();
	}
	//loads a Dpart from spesified in filename value
	public void LoadFromFilename(){
		// For each entry with id "filename", instantiates Resources "Dparts/<value>" as a child
		// with zero local position and rotation. The instance keeps Unity's "(Clone)" name suffix,
		// which the wheel_type case relies on when it looks up filename+"(Clone)/axal/pivot". A
		// missing resource only logs, and the loop moves on.
		for (int i = 0; i < values.Length; i++) {
			string[] vv = values[i].Split(' ');
			if(vv[1] == "filename"){
				if(Resources.Load("Dparts/"+vals[i],typeof(Transform)) != null){
					Transform filename_obj = Instantiate(Resources.Load("Dparts/"+vals[i],typeof(Transform)),Vector3.zero,Quaternion.identity) as Transform;
					filename_obj.parent = transform;
					filename_obj.localEulerAngles = Vector3.zero;
					filename_obj.localPosition = Vector3.zero;
				}
				else{
					Debug.Log("could not find Dpart to load from filename value in workshop_component :Dparts/"+vals[i]);
				}
			}
		}
	}
	
	//applies our modifications to Dparts
	//usure when loaded from file you have to reset bodies with update bodies
	public IEnumerator ApplyComponent(){
		// Run with StartCoroutine. It first waits for the end of the current frame, then
		// dispatches each entry on its id word, not its type. Most cases act only when this part's
		// own "HBname" value names the matching part kind. Several cases yield again mid-loop, so
		// later entries are applied in later frames.
		yield return new WaitForEndOfFrame();
		for (int i = 0; i < values.Length; i++) {
			string[] type_id_val = values[i].Split(' ');
			// Only string.Empty is skipped. A "-" value passes through to the case below, where
			// the parsing cases hand it to float.Parse or bool.Parse.
			if(vals[i] != string.Empty){
				switch(type_id_val[1]){
					case "screen":
						// MakeupWidgetData rewrites this part's "screen" entry through SetValue,
						// so the vals[i] read next is the freshly built widget string, not the
						// stored one. In game the widgets are built and then hidden; in the
						// workshop the string goes to the menu's CenterAnchor/WidgetPanel via
						// SetData.
						if(GetValue("HBname")=="Player"){
							//collect in game widget input datas
							MakeupWidgetData();
							//create widgets if ingame == true 
							//or set widget data for menu widget panel depending on ingame value
							if(ingame == true){
								CreateWidgets(vals[i]);
								DeactivateScreen();
							}
							else{
								menu_camera.Find("CenterAnchor/WidgetPanel").SendMessage("SetData",vals[i]);
							}
						}
						break;
					case "look_around":
						if(GetValue("HBname") == "Player"){
							// Applies to every hb_seat under this part. bool.Parse accepts "True"
							// or "false" in any letter case.
							hb_seat[] ss = GetComponentsInChildren<hb_seat>();
							foreach(hb_seat s in ss){
								s.lookaround = bool.Parse(vals[i]);
							}
						}
						break;
					case "zoom":
						if(GetValue("HBname") == "Player"){
							hb_seat[] ss = GetComponentsInChildren<hb_seat>();
							foreach(hb_seat s in ss){
								// float.Parse and the ToString calls below use the current
								// culture, so stored decimals follow the machine's number format.
								s.zoom = float.Parse(vals[i]);
							}
						}
						break;
					//HBname == PressurePump
					case "auto_pressurize":
						// Applied to every pressure pump under this part.
						if(GetValue("HBname") == "PressurePump"){
							hb_pressure_pump[] pumps  = GetComponentsInChildren<hb_pressure_pump>();
							foreach(hb_pressure_pump pump in pumps){
								pump.auto_pressurize = bool.Parse(vals[i]);
							}
						}
						break;
					case "motor_speed":
						// Only the first hb_joint_motor found is set, and the enlisted joint is
						// handed to it on every apply.
						if(GetValue("HBname") == "HingeJoint"){
							hb_joint_motor hm_scr = GetComponentInChildren<hb_joint_motor>();
							hm_scr.motor_speed = float.Parse(vals[i]);
							hm_scr.SetHingeJoint(enlisted_joint);
						}
						break;
					case "free_spin":
						if(GetValue("HBname") == "HingeJoint"){
							hb_joint_motor hm_scr = GetComponentInChildren<hb_joint_motor>();
							hm_scr.free_spin = bool.Parse(vals[i]);
						}
						break;
					case "damp_force":
						// Clamps to 0..100000 and writes the clamped text back into vals before
						// any HBname check, so the stored setting is normalised even when no
						// target matches. For example, "250000" is stored as "100000" and then
						// parsed again for the target.
						float df_fl = float.Parse(vals[i]);
						df_fl = Mathf.Clamp(df_fl,0f,100000f);
						vals[i] = df_fl.ToString();
						if(GetValue("HBname") == "WheelSuspention"){
							// SoftJointLimit is a struct: the copy is changed and then assigned
							// back, or the joint would keep its old damper.
							ConfigurableJoint jj = enlisted_joint as ConfigurableJoint;
							SoftJointLimit jjm = jj.linearLimit;
							jjm.damper = float.Parse(vals[i]);
							jj.linearLimit = jjm;
						}
						if(GetValue("HBname") == "Spring"){
							// For Spring parts, only the first hb_joint_spring found receives the
							// damping.
							GetComponentInChildren<hb_joint_spring>().damp_force = float.Parse(vals[i]);
						}
						break;
					case "force":
						// Same clamp-and-store pattern as damp_force, but it sets the suspension
						// limit's spring, or the Spring part's spring_force.
						float f_fl = float.Parse(vals[i]);
						f_fl = Mathf.Clamp(f_fl,0f,100000f);
						vals[i] = f_fl.ToString();
						if(GetValue("HBname") == "WheelSuspention"){
							ConfigurableJoint jj = enlisted_joint as ConfigurableJoint;
							SoftJointLimit jjm = jj.linearLimit;
							jjm.spring = float.Parse(vals[i]);
							jj.linearLimit = jjm;
						}
						if(GetValue("HBname") == "Spring"){
							GetComponentInChildren<hb_joint_spring>().spring_force = float.Parse(vals[i]);
						}
						break;
					case "brake_force":
						float bf_fl = float.Parse(vals[i]);
						// Clamped to 0..10000 before use. For example, "-3" becomes "0", and every
						// hb_wheel under the part gets that brake torque.
						bf_fl = Mathf.Clamp(bf_fl,0f,10000f);
						vals[i] = bf_fl.ToString();
						if(GetValue("HBname") == "Wheel"){
							hb_wheel[] whs_scrs = GetComponentsInChildren<hb_wheel>();
							foreach(hb_wheel whs in whs_scrs){whs.brake_torque = float.Parse(vals[i]);}
						}
						break;
					case "target_distance":
						float ta_fl = float.Parse(vals[i]);
						// Clamped to -5..5, so "7" is stored and applied as "5".
						ta_fl = Mathf.Clamp(ta_fl,-5f,5f);
						vals[i] = ta_fl.ToString();
						if(GetValue("HBname") == "Spring"){
							GetComponentInChildren<hb_joint_spring>().spring_target_distance = float.Parse(vals[i]);
						}
						break;
					// For a Spring part, finds every linked part whose ID appears anywhere in this
					// value (substring match, so one string can list several IDs). It broadcasts
					// SetNob into this part's hierarchy once for each of that part's direct
					// children tagged "nob".
					case "connection_nob-nob":
						//hb_joint_spring
						if(GetValue("HBname") == "Spring"){
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(Transform child in comp){
												if(child.gameObject.tag == "nob"){
													BroadcastMessage("SetNob",child);
												}
											}
										}
									}
								}
							}
						}
						break;
					case "pressure_tanks-hydrolic_tank":
						//console_string_data_bridge
						if(GetValue("HBname") == "PressurePump"){
							// Clears hydraulic tank links across all bodies; DontRequireReceiver
							// lets parts without a handler ignore the message. A one-frame yield
							// follows before the tanks of the linked parts are broadcast to this
							// pump.
							foreach(Bodie body in bodies){
								//pressure_node, hydrolic_tank, susu_pump, crane_pivot
								body.bodie.BroadcastMessage("ClearHydrolicTanks",SendMessageOptions.DontRequireReceiver);
							}
							//wait for broadcast
							yield return new WaitForEndOfFrame();
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(hb_hydrolic_tank pp in comp.GetComponentsInChildren<hb_hydrolic_tank>()){
												BroadcastMessage("AddHydrolicTank",pp);
											}
										}
									}
								}
							}
						}
						break;
					//HBname == CombustionEngine or Motor
					case "wheels-wheel":
						// Clears wheels only inside this part, yields a frame, then sends AddWheel
						// for every WheelCollider under each linked part.
						if(GetValue("HBname") == "CombustionEngine" || GetValue("HBname") == "Motor"){
							BroadcastMessage("ClearWheels",SendMessageOptions.DontRequireReceiver);
							yield return new WaitForEndOfFrame();
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(WheelCollider wc in comp.GetComponentsInChildren<WheelCollider>()){
												BroadcastMessage("AddWheel",wc);
											}
										}
									}
								}
							}
						}
						break;
					//CussionBlower
					case "cussion_nodes-cussion_node":
						// Clears cushion nodes on all bodies, then splits the value on '-' so
						// nodes are added in the order their IDs are listed. For example, "a-b"
						// adds part a's node before part b's, and a repeated ID adds that node
						// twice. Only the first hb_cussion_blower receives them, and CreateTire
						// runs a frame later.
						if(GetValue("HBname") == "CussionBlower"){
							foreach(Bodie body in bodies){body.bodie.BroadcastMessage("ClearCussionNodes",SendMessageOptions.DontRequireReceiver);}
							hb_cussion_blower cussion_blower = GetComponentInChildren<hb_cussion_blower>();
							//create cussion_node array
							string[] cronological_node_ids = vals[i].Split('-');
							for(int ci = 0; ci < cronological_node_ids.Length; ci++){
								foreach(Bodie body in bodies){
									foreach(Transform comp in body.bodie){
										workshop_component c_scr = comp.GetComponent<workshop_component>();
										if(c_scr != null){
											if(c_scr.GetValue("ID") == cronological_node_ids[ci] ){
												cussion_blower.AddCussionNode(comp.GetComponentInChildren<hb_cussion_node>());
											}
										}
									}
								}
							}
							//---
							yield return new WaitForEndOfFrame();
							cussion_blower.CreateTire();
						}
						break;
					case "reverse_direction":
						// Direction is set on blowers for CussionBlower parts and on nodes for
						// CussionNode parts.
						if(GetValue("HBname") == "CussionBlower"){
							hb_cussion_blower[] cb_scrs = GetComponentsInChildren<hb_cussion_blower>();
							foreach(hb_cussion_blower cb in cb_scrs){cb.SetDirection(bool.Parse(vals[i]));}
						}
						if(GetValue("HBname") == "CussionNode"){
							hb_cussion_node[] cn_scrs = GetComponentsInChildren<hb_cussion_node>();
							foreach(hb_cussion_node cn in cn_scrs){cn.SetDirection(bool.Parse(vals[i]));}
						}
						break;
					case "consumers-battery":
						//hb_solarpower_array
						if(GetValue("HBname") == "SolarPannel"){
							hb_solarpower_array[] my_solararrays = GetComponentsInChildren<hb_solarpower_array>();
							foreach(hb_solarpower_array sa in my_solararrays){sa.ClearBatteries();}
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(hb_battery bt in comp.GetComponentsInChildren<hb_battery>()){
												foreach(hb_solarpower_array sa in my_solararrays){sa.AddBattery(bt);}
											}
										}
									}
								}
							}
						}
						break;
					case "consumers-engine-jetengine-thruster":
						//fueltanks, vtol
						if(GetValue("HBname") == "FuelTank" || GetValue("HBname") == "NosTank"){
							foreach(Bodie body in bodies){
								body.bodie.BroadcastMessage("ClearFuelTanks",SendMessageOptions.DontRequireReceiver);
							}
							yield return new WaitForEndOfFrame();
							hb_fuel_tank[] my_fueltanks = GetComponentsInChildren<hb_fuel_tank>();
							//wait for broadcast
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(hb_fuel_tank ft in my_fueltanks){
												comp.BroadcastMessage("AddFuelTank",ft);
											}
										}
									}
								}
							}
						}
						break;
					case "consumers-motor-user":
						//batteries
						if(GetValue("HBname") == "Battery"){
							foreach(Bodie body in bodies){
								body.bodie.BroadcastMessage("ClearBatteries",SendMessageOptions.DontRequireReceiver);
							}
							yield return new WaitForEndOfFrame();
							hb_battery[] my_batteries = GetComponentsInChildren<hb_battery>();
							//wait for broadcast
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(hb_battery bb in my_batteries){
												comp.BroadcastMessage("AddBattery",bb,SendMessageOptions.DontRequireReceiver);
											}
										}
									}
								}
							}
						}
						break;
					case "consumers-autocontrole":
						//hb_hydrolic_tank
						if(GetValue("HBname") == "PressureTank"){
							foreach(Bodie body in bodies){
								body.bodie.BroadcastMessage("ClearHydrolicTanks",SendMessageOptions.DontRequireReceiver);
							}
							yield return new WaitForEndOfFrame();
							hb_hydrolic_tank[] my_hydrolic_tanks = GetComponentsInChildren<hb_hydrolic_tank>();
							//wait for broadcast
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(hb_hydrolic_tank bb in my_hydrolic_tanks){
												comp.BroadcastMessage("AddHydrolicTank",bb);
											}
										}
									}
								}
							}
						}
						break;
					case "camera_mode":
						//camera_mode
						if(GetValue("HBname") == "Player"){
							hb_seat[] se_scrs = GetComponentsInChildren<hb_seat>();
							// The mode string is stored on every seat verbatim, with no parsing.
							foreach(hb_seat se in se_scrs){se.camera_mode = vals[i];}
						}
						break;
					//workshop_wheel
					case "wheel_type":
						// Swaps the tire mesh under filename+"(Clone)/axal/pivot", so
						// LoadFromFilename must already have built that path. Old children are
						// destroyed (Destroy takes effect at the end of the frame), and the new
						// tire is parented with zero local pose.
						if(GetValue("HBname") == "Wheel"){
							if(Resources.Load("Wheels/"+vals[i],typeof(Transform)) != null){
								//destroy older tire mesh
								if(transform.Find(GetValue("filename")+"(Clone)/axal/pivot").childCount > 0){
									foreach(Transform child in transform.Find(GetValue("filename")+"(Clone)/axal/pivot")){
										Destroy(child.gameObject);
									}
								}
								//instantiate new tire mesh
								Transform new_obj = Instantiate(Resources.Load("Wheels/"+vals[i],typeof(Transform)),Vector3.zero,Quaternion.identity) as Transform;
								new_obj.parent = transform.Find(GetValue("filename")+"(Clone)/axal/pivot");
								new_obj.localEulerAngles = Vector3.zero;
								new_obj.localPosition = Vector3.zero;
								//wait for tire meshes shadertools to be setup
								yield return new WaitForEndOfFrame();
								// Unity's == reports a destroyed object as null. break then leaves
								// the switch, and the loop goes on to the next entry without
								// enabling colliders.
								if(new_obj == null){break;}
								//activate all colliders
								foreach(WheelCollider wc in new_obj.GetComponentsInChildren<WheelCollider>()){
									wc.enabled = true;
								}
							}
							else{
								Debug.Log("could not find Wheel to load from wheel_type value in workshop_component :Wheels/"+vals[i]);
							}
						}
						break;
					case "centerpoint_shift":
						if(GetValue("HBname") == "Blimp"){
							hb_blimp[] blimp_scrs = GetComponentsInChildren<hb_blimp>();
							foreach(hb_blimp blimp in blimp_scrs){
								blimp.center_shift = float.Parse(vals[i]);
							}
						}
						break;
					case "max_throttle_effect":
						// Clamped to 0.001..1, so "0" is stored as "0.001" and the throttle effect
						// never reaches zero.
						float te_fl = float.Parse(vals[i]);
						te_fl = Mathf.Clamp(te_fl,0.001f,1f);
						vals[i] = te_fl.ToString();
						if(GetValue("HBname") == "RocketEngine"){
							hb_rocketengine[] rocket_scrs = GetComponentsInChildren<hb_rocketengine>();
							foreach(hb_rocketengine rock in rocket_scrs){
								rock.max_throttle_effect = float.Parse(vals[i]);
							}
						}
						break;
					case "max_angle":
						// Flap and BrakeFlap both write hb_flap.max_angle, while wheel parts map
						// the same setting onto steer_angle.
						if(GetValue("HBname") == "Flap"){
							hb_flap[] flap_scrs = GetComponentsInChildren<hb_flap>();
							foreach(hb_flap flap in flap_scrs){
								flap.max_angle = float.Parse(vals[i]);
							}
						}
						if(GetValue("HBname") == "BrakeFlap"){
							hb_flap[] flap_scrs = GetComponentsInChildren<hb_flap>();
							foreach(hb_flap flap in flap_scrs){
								flap.max_angle = float.Parse(vals[i]);
							}
						}
						if(GetValue("HBname") == "Wheel" || GetValue("HBname") == "SuspentionWheel"){
							hb_wheel[] wheel_scrs = GetComponentsInChildren<hb_wheel>();
							foreach(hb_wheel wh in wheel_scrs){
								wh.steer_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "offset_angle":
						if(GetValue("HBname") == "Flap"){
							hb_flap[] flap_scrs = GetComponentsInChildren<hb_flap>();
							foreach(hb_flap flap in flap_scrs){
								flap.offset_angle = float.Parse(vals[i]);
							}
						}
						// For wheels, the offset goes to hb_wheel.offset_angle, alongside the Flap
						// mapping above.
						if(GetValue("HBname") == "Wheel" || GetValue("HBname") == "SuspentionWheel"){
							hb_wheel[] wheel_scrs = GetComponentsInChildren<hb_wheel>();
							foreach(hb_wheel wh in wheel_scrs){
								wh.offset_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "invert":
						if(GetValue("HBname") == "Flap"){
							hb_flap[] flap_scrs = GetComponentsInChildren<hb_flap>();
							foreach(hb_flap flap in flap_scrs){
								// true maps to a multiplier of -1 and false to 1. Flaps and tail
								// rotors use the same convention.
								if(bool.Parse(vals[i])){
									flap.invert = -1;
								}else{
									flap.invert = 1;
								}
							}
						}
						if(GetValue("HBname") == "TailRotor"){
							hb_helicopter_back_rotor[] br_scrs = GetComponentsInChildren<hb_helicopter_back_rotor>();
							foreach(hb_helicopter_back_rotor br in br_scrs){
								if(bool.Parse(vals[i])){
									br.invert = -1;
								}else{
									br.invert = 1;
								}
							}
						}
						break;
					case "invert_input":
						if(GetValue("HBname") == "BrakeFlap"){
							hb_flap[] flap_scrs = GetComponentsInChildren<hb_flap>();
							foreach(hb_flap flap in flap_scrs){
								// BrakeFlap uses invert_input, not invert, for the same -1/1
								// field.
								if(bool.Parse(vals[i])){
									flap.invert = -1;
								}else{
									flap.invert = 1;
								}
							}
						}
						break;
					case "can_steer":
						if(GetValue("HBname") == "Wheel" || GetValue("HBname") == "SuspentionWheel"){
							hb_wheel[] wheel_scr = GetComponentsInChildren<hb_wheel>();
							foreach(hb_wheel wc in wheel_scr){
								// Sets can_steer on every wheel script under Wheel and
								// SuspentionWheel parts.
								wc.can_steer = bool.Parse(vals[i]);
							}
						}
						break;
					case "manual_drive":
						//HBname == CombustionEngine
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] engine_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine en in engine_scrs){
								// The same manual flag is set on hb_engine for CombustionEngine
								// parts and on hb_motor for Motor parts.
								en.manual = bool.Parse(vals[i]);
							}
						}
						//HBname == Motor
						if(GetValue("HBname") == "Motor"){
							hb_motor[] motor_scrs = GetComponentsInChildren<hb_motor>();
							foreach(hb_motor mo in motor_scrs){
								mo.manual = bool.Parse(vals[i]);
							}
						}
						break;
					case "manual_clutch":
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] engine_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine en in engine_scrs){
								// The clutch setting lands in hb_engine.manual_ambri.
								en.manual_ambri = bool.Parse(vals[i]);
							}
						}
						break;
					case "invert_spin":
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hr in heli_scrs){
								// Rotors, propeller engines and hovercraft propellers all use the
								// -1/1 invert multiplier.
								if(bool.Parse(vals[i])){
									hr.invert = -1;
								}else{
									hr.invert = 1;
								}
							}
						}
						if(GetValue("HBname") == "PropellorEngine"){
							hb_propellor_engine[] prop_scrs = GetComponentsInChildren<hb_propellor_engine>();
							foreach(hb_propellor_engine pe in prop_scrs){
								if(bool.Parse(vals[i])){
									pe.invert = -1;
								}else{
									pe.invert = 1;
								}
							}
						}
						if(GetValue("HBname") == "HovercraftPropellor"){
							hb_hovercraft_propellor_engine[] hov_scrs = GetComponentsInChildren<hb_hovercraft_propellor_engine>();
							foreach(hb_hovercraft_propellor_engine hrp in hov_scrs){
								if(bool.Parse(vals[i])){
									hrp.invert = -1;
								}else{
									hrp.invert = 1;
								}
							}
						}
						break;
					case "left_wheel":
						if(GetValue("HBname") == "Wheel" || GetValue("HBname") == "SuspentionWheel"){
							hb_wheel[] wheel_scr = GetComponentsInChildren<hb_wheel>();
							foreach(hb_wheel wc in wheel_scr){
								// Unlike the invert cases, true maps to 1 and false to 0 here.
								if(bool.Parse(vals[i])){wc.invert = 1;}else{wc.invert = 0;}
							}
						}
						break;
					case "tail_rotors-tailrotor":
						//Rotor
						if(GetValue("HBname") == "Rotor"){
							//free my tail rotors cuz they are gonna be assigned again... and killing for no reason is bad bad bad...
							BroadcastMessage("ClearTailRotors");
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(hb_helicopter_back_rotor hbr in comp.GetComponentsInChildren<hb_helicopter_back_rotor>()){
												BroadcastMessage("AddTailRotor",hbr);
											}
										}
									}
								}
							}
						}
						break;
					case "tail_drift_fix_angle":
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hr in heli_scrs){
								// The rotor angle cases assign the parsed float directly, with no
								// clamping.
								hr.tail_drift_fix_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "max_roll_angle":
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hr in heli_scrs){
								hr.max_roll_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "max_pitch_angle":
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hr in heli_scrs){
								hr.max_pitch_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "offset_roll_angle":
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hr in heli_scrs){
								hr.offset_roll_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "offset_pitch_angle":
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hr in heli_scrs){
								hr.offset_pitch_angle = float.Parse(vals[i]);
							}
						}
						if(GetValue("HBname") == "AutoCanon"){
							hb_autocanon[] au_scrs = GetComponentsInChildren<hb_autocanon>();
							foreach(hb_autocanon au in au_scrs){
								au.offset_pitch_angle = float.Parse(vals[i]);
								// ResetOffsetAngles is called after each new offset, so cannons
								// pick up the pitch offset immediately.
								au.ResetOffsetAngles();
							}
						}
						if(GetValue("HBname") == "Canon"){
							hb_canon[] acc_scrs = GetComponentsInChildren<hb_canon>();
							foreach(hb_canon acc in acc_scrs){
								acc.offset_pitch_angle = float.Parse(vals[i]);
								acc.ResetOffsetAngles();
							}
						}
						break;
					case "offset_yaw_angle":
						if(GetValue("HBname") == "AutoCanon"){
							hb_autocanon[] at_scrs = GetComponentsInChildren<hb_autocanon>();
							foreach(hb_autocanon at in at_scrs){
								at.offset_yaw_angle = float.Parse(vals[i]);
								// The yaw offset is also followed by ResetOffsetAngles on every
								// autocanon and canon.
								at.ResetOffsetAngles();
							}
						}
						if(GetValue("HBname") == "Canon"){
							hb_canon[] ac_scrs = GetComponentsInChildren<hb_canon>();
							foreach(hb_canon ac in ac_scrs){
								ac.offset_yaw_angle = float.Parse(vals[i]);
								ac.ResetOffsetAngles();
							}
						}
						break;
					case "auto_aim-seat_cam":
						if(GetValue("HBname") == "AutoCanon"){
							// Clears aimers, then adds every hb_seat under each linked part as an
							// aimer for this autocanon.
							BroadcastMessage("ClearAimers");
							foreach(Bodie body in bodies){
								foreach(Transform comp in body.bodie){
									workshop_component c_scr = comp.GetComponent<workshop_component>();
									if(c_scr != null){
										if(vals[i].Contains(c_scr.GetValue("ID"))){
											foreach(hb_seat hbs in comp.GetComponentsInChildren<hb_seat>()){
												BroadcastMessage("AddAimer",hbs);
											}
										}
									}
								}
							}
						}
						break;
					case "compensation_force":
						float cf_fl = float.Parse(vals[i]);
						// Clamped to -100..100, so "-150" is applied as "-100".
						cf_fl = Mathf.Clamp(cf_fl,-100f,100f);
						vals[i] = cf_fl.ToString();
						if(GetValue("HBname") == "TailRotor"){
							hb_helicopter_back_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_back_rotor>();
							foreach(hb_helicopter_back_rotor hbr in heli_scrs){
								hbr.compensation_force = float.Parse(vals[i]);
							}
						}
						break;
					case "controle_force":
						float ccf_fl = float.Parse(vals[i]);
						// Clamped to -200..200, then stored into effect_force on each tail rotor.
						ccf_fl = Mathf.Clamp(ccf_fl,-200f,200f);
						vals[i] = ccf_fl.ToString();
						if(GetValue("HBname") == "TailRotor"){
							hb_helicopter_back_rotor[] heli_scrs = GetComponentsInChildren<hb_helicopter_back_rotor>();
							foreach(hb_helicopter_back_rotor hbr in heli_scrs){
								hbr.effect_force = float.Parse(vals[i]);
							}
						}
						break;
					case "max_flap_angle":
						if(GetValue("HBname") == "HovercraftPropellor"){
							hb_flap[] flap_scrs = GetComponentsInChildren<hb_flap>();
							foreach(hb_flap flap in flap_scrs){
								// Hovercraft propeller flaps reuse hb_flap.max_angle under their
								// own setting id.
								flap.max_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "offset_flap_angle":
						if(GetValue("HBname") == "HovercraftPropellor"){
							hb_flap[] flap_scrs = GetComponentsInChildren<hb_flap>();
							foreach(hb_flap flap in flap_scrs){
								flap.offset_angle = float.Parse(vals[i]);
							}
						}
						break;
					case "global_gear_ratio":
						float gr_fl = float.Parse(vals[i]);
						// Clamped to 0.1..5. For example, "10" becomes "5" for both engines and
						// motors.
						gr_fl = Mathf.Clamp(gr_fl,0.1f,5f);
						vals[i] = gr_fl.ToString();
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] e_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine e in e_scrs){
								e.global_gear_ratio = float.Parse(vals[i]);
							}
						}
						if(GetValue("HBname") == "Motor"){
							hb_motor[] e_scrs = GetComponentsInChildren<hb_motor>();
							foreach(hb_motor e in e_scrs){
								e.global_gear_ratio = float.Parse(vals[i]);
							}
						}
						break;
					case "input_controler-seat_cam":
						// No HBname check. For each linked part, broadcasts SetInputControler with
						// its direct child named "seat_cam(Clone)", which is null when that child
						// does not exist.
						foreach(Bodie body in bodies){
							foreach(Transform comp in body.bodie){
								workshop_component c_scr = comp.GetComponent<workshop_component>();
								if(c_scr != null){
									if(vals[i].Contains(c_scr.GetValue("ID"))){
										BroadcastMessage("SetInputControler",comp.Find("seat_cam(Clone)"));
									}
								}
							}
						}
						break;
					case "pop_parachutte":
						// The input-binding cases from here on pass the stored value verbatim
						// together with the case's own id, so one SetInputFor method on each
						// script can tell the bindings apart.
						hb_parachutte_popper[] ppopper_scrs = GetComponentsInChildren<hb_parachutte_popper>();
						foreach(hb_parachutte_popper ppopper in ppopper_scrs){
							ppopper.SetInputFor(vals[i],"pop_parachutte");
						}
						break;
					case "flap_input":
						// No HBname check: every hb_flap under the part receives the binding.
						hb_flap[] flap_scrs1 = GetComponentsInChildren<hb_flap>();
						foreach(hb_flap f in flap_scrs1){
							f.SetInputFor(vals[i],"flap_input");
						}
						break;
					case "tailblade_controle":
						hb_helicopter_back_rotor[] hbr_scrs = GetComponentsInChildren<hb_helicopter_back_rotor>();
						foreach(hb_helicopter_back_rotor hbr in hbr_scrs){
							hbr.SetInputFor(vals[i],"tailblade_controle");
						}
						break;
					case "rotor_roll":
						// Roll and pitch bindings go to every helicopter rotor under the part.
						hb_helicopter_rotor[] hrr_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
						foreach(hb_helicopter_rotor hrr in hrr_scrs){
							hrr.SetInputFor(vals[i],"rotor_roll");
						}
						break;
					case "rotor_pitch":
						hb_helicopter_rotor[] hrp_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
						foreach(hb_helicopter_rotor hrp in hrp_scrs){
							hrp.SetInputFor(vals[i],"rotor_pitch");
						}
						break;
					case "pressurize_input":
						// Every pressure pump under the part receives the pressurize binding.
						hb_pressure_pump[] pp_scrs = GetComponentsInChildren<hb_pressure_pump>();
						foreach(hb_pressure_pump hrt in pp_scrs){
							hrt.SetInputFor(vals[i],"pressurize_input");
						}
						break;
					case "increase_throttle":
						//HBname == Rotor
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] hrti_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hrti in hrti_scrs){
								hrti.SetInputFor(vals[i],"increase_throttle");
							}
						}
						//HBname == HovercraftPropellor
						if(GetValue("HBname") == "HovercraftPropellor"){
							hb_hovercraft_propellor_engine[] hpe_scrs = GetComponentsInChildren<hb_hovercraft_propellor_engine>();
							foreach(hb_hovercraft_propellor_engine hpe in hpe_scrs){
								hpe.SetInputFor(vals[i],"increase_throttle");
							}
						}
						//HBname == JetEngine
						if(GetValue("HBname") == "JetEngine"){
							hb_jetengine[] je_scrs = GetComponentsInChildren<hb_jetengine>();
							foreach(hb_jetengine je in je_scrs){
								je.SetInputFor(vals[i],"increase_throttle");
							}
						}
						//HBname == PropellorEngine
						if(GetValue("HBname") == "PropellorEngine"){
							hb_propellor_engine[] pro_scrs = GetComponentsInChildren<hb_propellor_engine>();
							foreach(hb_propellor_engine pro in pro_scrs){
								pro.SetInputFor(vals[i],"increase_throttle");
							}
						}
						//HBname == CussionBlower
						if(GetValue("HBname") == "CussionBlower"){
							hb_cussion_blower[] cb_scrs = GetComponentsInChildren<hb_cussion_blower>();
							foreach(hb_cussion_blower cb in cb_scrs){
								cb.SetInputFor(vals[i],"increase_throttle");
							}
						}
						break;
					case "decrease_throttle":
						//HBname == Rotor
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] hrtd_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hrtd in hrtd_scrs){
								hrtd.SetInputFor(vals[i],"decrease_throttle");
							}
						}
						//HBname == HovercraftPropellor
						if(GetValue("HBname") == "HovercraftPropellor"){
							hb_hovercraft_propellor_engine[] hpe_scrs = GetComponentsInChildren<hb_hovercraft_propellor_engine>();
							foreach(hb_hovercraft_propellor_engine hpe in hpe_scrs){
								hpe.SetInputFor(vals[i],"decrease_throttle");
							}
						}
						//HBname == JetEngine
						if(GetValue("HBname") == "JetEngine"){
							hb_jetengine[] je_scrs = GetComponentsInChildren<hb_jetengine>();
							foreach(hb_jetengine je in je_scrs){
								je.SetInputFor(vals[i],"decrease_throttle");
							}
						}
						//HBname == PropellorEngine
						if(GetValue("HBname") == "PropellorEngine"){
							hb_propellor_engine[] pro_scrs = GetComponentsInChildren<hb_propellor_engine>();
							foreach(hb_propellor_engine pro in pro_scrs){
								pro.SetInputFor(vals[i],"decrease_throttle");
							}
						}
						//HBname == CussionBlower
						if(GetValue("HBname") == "CussionBlower"){
							hb_cussion_blower[] cb_scrs = GetComponentsInChildren<hb_cussion_blower>();
							foreach(hb_cussion_blower cb in cb_scrs){
								cb.SetInputFor(vals[i],"decrease_throttle");
							}
						}
						break;
					case "activation_input":
						//HBname == Canon
						if(GetValue("HBname") == "Canon"){
							hb_canon[] cc_scrs = GetComponentsInChildren<hb_canon>();
							foreach(hb_canon cc in cc_scrs){
								cc.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == Rotor
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] hrtd_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hrtd in hrtd_scrs){
								hrtd.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == HellfireLaunsher
						if(GetValue("HBname") == "HellfireLaunsher"){
							hb_hellfire_missile_launsher[] hml_scrs = GetComponentsInChildren<hb_hellfire_missile_launsher>();
							foreach(hb_hellfire_missile_launsher hml in hml_scrs){
								hml.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == HovercraftPropellor
						if(GetValue("HBname") == "HovercraftPropellor"){
							hb_hovercraft_propellor_engine[] hpe_scrs = GetComponentsInChildren<hb_hovercraft_propellor_engine>();
							foreach(hb_hovercraft_propellor_engine hpe in hpe_scrs){
								hpe.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == JetEngine
						if(GetValue("HBname") == "JetEngine"){
							hb_jetengine[] je_scrs = GetComponentsInChildren<hb_jetengine>();
							foreach(hb_jetengine je in je_scrs){
								je.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == CombustionEngine
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] e_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine e in e_scrs){
								e.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == PropellorEngine
						if(GetValue("HBname") == "PropellorEngine"){
							hb_propellor_engine[] pro_scrs = GetComponentsInChildren<hb_propellor_engine>();
							foreach(hb_propellor_engine pro in pro_scrs){
								pro.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == CussionBlower
						if(GetValue("HBname") == "CussionBlower"){
							hb_cussion_blower[] cb_scrs = GetComponentsInChildren<hb_cussion_blower>();
							foreach(hb_cussion_blower cb in cb_scrs){
								cb.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == Motor
						if(GetValue("HBname") == "Motor"){
							hb_motor[] m_scrs = GetComponentsInChildren<hb_motor>();
							foreach(hb_motor m in m_scrs){
								m.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == AutoCanon
						if(GetValue("HBname") == "AutoCanon"){
							hb_autocanon[] hacv_scrs = GetComponentsInChildren<hb_autocanon>();
							foreach(hb_autocanon acv in hacv_scrs){
								acv.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == HingeJoint
						if(GetValue("HBname") == "HingeJoint"){
							hb_joint_motor hm_scr = GetComponentInChildren<hb_joint_motor>();
							hm_scr.SetInputFor(vals[i],"activation_input");
						}
						//HBname == RocketEngine
						if(GetValue("HBname") == "RocketEngine"){
							hb_rocketengine[] re_scrs = GetComponentsInChildren<hb_rocketengine>();
							foreach(hb_rocketengine re in re_scrs){
								re.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == GyroDisc
						if(GetValue("HBname") == "GyroDisc"){
							hb_gyro_disc[] gr_scrs = GetComponentsInChildren<hb_gyro_disc>();
							foreach(hb_gyro_disc gr in gr_scrs){
								gr.SetInputFor(vals[i],"activation_input");
							}
						}
						//HBname == NosTank
						if(GetValue("HBname") == "NosTank"){
							hb_fuel_tank[] ft_scrs = GetComponentsInChildren<hb_fuel_tank>();
							foreach(hb_fuel_tank ft in ft_scrs){
								ft.SetInputFor(vals[i],"activation_input");
							}
						}
						//PressurePump
						if(GetValue("HBname") == "PressurePump"){
							hb_pressure_pump[] ppu_scrs = GetComponentsInChildren<hb_pressure_pump>();
							foreach(hb_pressure_pump pp in ppu_scrs){
								pp.SetInputFor(vals[i],"activation_input");
							}
						}
						//Extractor
						if(GetValue("HBname") == "Extractor"){
							hb_extractor[] e_scrs = GetComponentsInChildren<hb_extractor>();
							foreach(hb_extractor e in e_scrs){
								e.SetInputFor(vals[i],"activation_input");
							}
						}
						break;
					case "fire_all_input":
						//HBname == HellfireLaunsher
						hb_hellfire_missile_launsher[] hmlfa_scrs = GetComponentsInChildren<hb_hellfire_missile_launsher>();
						foreach(hb_hellfire_missile_launsher hmlfa in hmlfa_scrs){
							hmlfa.SetInputFor(vals[i],"fire_all_input");
						}
						break;
					case "fire_input":
						//HBname == HellfireLaunsher
						if(GetValue("HBname") == "HellfireLaunsher"){
							hb_hellfire_missile_launsher[] hmlf_scrs = GetComponentsInChildren<hb_hellfire_missile_launsher>();
							foreach(hb_hellfire_missile_launsher hmlf in hmlf_scrs){
								hmlf.SetInputFor(vals[i],"fire_input");
							}
						}
						//HBname == Canon
						if(GetValue("HBname") == "Canon"){
							hb_canon[] cb_scrs = GetComponentsInChildren<hb_canon>();
							foreach(hb_canon cb in cb_scrs){
								cb.SetInputFor(vals[i],"fire_input");
							}
						}
						//HBname == AutoCanon
						if(GetValue("HBname") == "AutoCanon"){
							hb_autocanon[] acb_scrs = GetComponentsInChildren<hb_autocanon>();
							foreach(hb_autocanon acb in acb_scrs){
								acb.SetInputFor(vals[i],"fire_input");
							}
						}
						break;
					case "burn_gas":
						//HBname == HotairBalloon
						hb_hotair_balloon[] hb_scrs = GetComponentsInChildren<hb_hotair_balloon>();
						foreach(hb_hotair_balloon hb in hb_scrs){
							hb.SetInputFor(vals[i],"burn_gas");
						}
						break;
					case "lose_gas":
						//HBname == HotairBalloon
						hb_hotair_balloon[] hbl_scrs = GetComponentsInChildren<hb_hotair_balloon>();
						foreach(hb_hotair_balloon hbl in hbl_scrs){
							hbl.SetInputFor(vals[i],"lose_gas");
						}
						break;
					case "afterburner_input":
						{
						// The braces give je_scrs its own scope, so the name can be reused by
						// other cases in the same switch.
						hb_jetengine[] je_scrs = GetComponentsInChildren<hb_jetengine>();
						foreach(hb_jetengine je in je_scrs){
							je.SetInputFor(vals[i],"afterburner_input");
						}
						}
						break;
					case "throttle_axis_input":
						//HBname == RamJet
						if(GetValue("HBname") == "RamJet"){
							hb_ramjet[] rj_scrs = GetComponentsInChildren<hb_ramjet>();
							foreach(hb_ramjet rj in rj_scrs){
								rj.SetInputFor(vals[i],"throttle_axis_input");
							}
						}
						//HBname == RocketEngine
						if(GetValue("HBname") == "RocketEngine"){
							hb_rocketengine[] re_scrs = GetComponentsInChildren<hb_rocketengine>();
							foreach(hb_rocketengine re in re_scrs){
								re.SetInputFor(vals[i],"throttle_axis_input");
							}
						}
						//HBname == HovercraftPropellor
						if(GetValue("HBname") == "HovercraftPropellor"){
							hb_hovercraft_propellor_engine[] pr_scrs = GetComponentsInChildren<hb_hovercraft_propellor_engine>();
							foreach(hb_hovercraft_propellor_engine pr in pr_scrs){
								pr.SetInputFor(vals[i],"throttle_axis_input");
							}
						}
						//HBname == PropellorEngine
						if(GetValue("HBname") == "PropellorEngine"){
							hb_propellor_engine[] pro_scrs = GetComponentsInChildren<hb_propellor_engine>();
							foreach(hb_propellor_engine pro in pro_scrs){
								pro.SetInputFor(vals[i],"throttle_axis_input");
							}
						}
						//HBname == Rotor
						if(GetValue("HBname") == "Rotor"){
							hb_helicopter_rotor[] hrt_scrs = GetComponentsInChildren<hb_helicopter_rotor>();
							foreach(hb_helicopter_rotor hrt in hrt_scrs){
								hrt.SetInputFor(vals[i],"throttle_axis_input");
							}
						}
						break;
					case "throttle_button_input":
						//HBname == RamJet
						if(GetValue("HBname") == "RamJet"){
							hb_ramjet[] rj_scrs = GetComponentsInChildren<hb_ramjet>();
							foreach(hb_ramjet rj in rj_scrs){
								rj.SetInputFor(vals[i],"throttle_button_input");
							}
						}
						//HBname == RocketEngine
						if(GetValue("HBname") == "RocketEngine"){
							hb_rocketengine[] re_scrs = GetComponentsInChildren<hb_rocketengine>();
							foreach(hb_rocketengine re in re_scrs){
								re.SetInputFor(vals[i],"throttle_button_input");
							}
						}
						break;
					case "throttle_input":
						//HBname == CombustionEngine
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] e_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine e in e_scrs){
								e.SetInputFor(vals[i],"throttle_input");
							}
						}
						//HBname == Motor
						if(GetValue("HBname") == "Motor"){
							hb_motor[] m_scrs = GetComponentsInChildren<hb_motor>();
							foreach(hb_motor m in m_scrs){
								m.SetInputFor(vals[i],"throttle_input");
							}
						}
						break;
					case "clutch_input":
						//HBname == CombustionEngine
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] e_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine e in e_scrs){
								e.SetInputFor(vals[i],"clutch_input");
							}
						}
						//HBname == Motor
						if(GetValue("HBname") == "Motor"){
							hb_motor[] m_scrs = GetComponentsInChildren<hb_motor>();
							foreach(hb_motor m in m_scrs){
								m.SetInputFor(vals[i],"clutch_input");
							}
						}
						break;
					case "steer_input":
						//HBname == Wheel or other
						hb_wheel[] w_scrs = GetComponentsInChildren<hb_wheel>();
						foreach(hb_wheel w in w_scrs){
							w.SetInputFor(vals[i],"steer_input");
						}
						//Stearing Wheel
						hb_stearingwheel[] s_scrs = GetComponentsInChildren<hb_stearingwheel>();
						foreach(hb_stearingwheel s in s_scrs){
							s.SetInputFor(vals[i],"steer_input");
						}
						break;
					case "horizontal_input":
						//HBname == AutoCanon
						{
						hb_autocanon[] ac_scrs = GetComponentsInChildren<hb_autocanon>();
						foreach(hb_autocanon ac in ac_scrs){
							ac.SetInputFor(vals[i],"horizontal_input");
						}
						}
						break;
					case "vertical_input":
						//HBname == AutoCanon
						hb_autocanon[] acv_scrs = GetComponentsInChildren<hb_autocanon>();
						foreach(hb_autocanon acv in acv_scrs){
							acv.SetInputFor(vals[i],"vertical_input");
						}
						break;
					case "brake_input":
						// Brake and handbrake bindings go to every hb_wheel under the part.
						hb_wheel[] wb_scrs = GetComponentsInChildren<hb_wheel>();
						foreach(hb_wheel wb in wb_scrs){
							wb.SetInputFor(vals[i],"brake_input");
						}
						break;
					case "handbrake_input":
						hb_wheel[] whb_scrs = GetComponentsInChildren<hb_wheel>();
						foreach(hb_wheel whb in whb_scrs){
							whb.SetInputFor(vals[i],"handbrake_input");
						}
						break;
					case "gear_up":
						//CombustionEngine
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] eu_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine eu in eu_scrs){
								eu.SetInputFor(vals[i],"gear_up");
							}
						}
						//HBname == Motor
						if(GetValue("HBname") == "Motor"){
							hb_motor[] m_scrs = GetComponentsInChildren<hb_motor>();
							foreach(hb_motor m in m_scrs){
								m.SetInputFor(vals[i],"gear_up");
							}
						}
						break;
					case "gear_down":
						//CombustionEngine
						if(GetValue("HBname") == "CombustionEngine"){
							hb_engine[] ed_scrs = GetComponentsInChildren<hb_engine>();
							foreach(hb_engine ed in ed_scrs){
								ed.SetInputFor(vals[i],"gear_down");
							}
						}
						//HBname == Motor
						if(GetValue("HBname") == "Motor"){
							hb_motor[] m_scrs = GetComponentsInChildren<hb_motor>();
							foreach(hb_motor m in m_scrs){
								m.SetInputFor(vals[i],"gear_down");
							}
						}
						break;
					case "controle_input":
						//hb_joint_motor
						if(GetValue("HBname") == "HingeJoint"){
							hb_joint_motor hm_scr = GetComponentInChildren<hb_joint_motor>();
							hm_scr.SetInputFor(vals[i],"controle_input");
						}
						break;
					case "toggle_light":
						//general
						hb_light[] l_scrs = GetComponentsInChildren<hb_light>();
						foreach(hb_light l in l_scrs ){
							l.SetInputFor(vals[i],"toggle_light");
						}
						break;
					case "light_on":
						//general
						hb_light[] l2_scrs = GetComponentsInChildren<hb_light>();
						foreach(hb_light l in l2_scrs ){
							l.SetInputFor(vals[i],"light_on");
						}
						break;
					case "light_off":
						//general
						hb_light[] l3_scrs = GetComponentsInChildren<hb_light>();
						foreach(hb_light l in l3_scrs ){
							l.SetInputFor(vals[i],"light_off");
						}
						break;
					case "light_down":
						//general
						hb_light[] l4_scrs = GetComponentsInChildren<hb_light>();
						foreach(hb_light l in l4_scrs ){
							l.SetInputFor(vals[i],"light_down");
						}
						break;
				}
			}
		}
	}
	//activates client widgets 
	public void ActivateScreen(){
		// Rebuilds widgets from the stored screen string when the part has one; string.Empty means
		// no screen entry. A "-" value passes this check but yields no widgets in CreateWidgets.
		// Every widget and all of its descendants are then activated.
		if(GetValue("screen") != string.Empty){
			//widgets creation used when spawning on game instead of workshop
			CreateWidgets(GetValue("screen"));
		}
		foreach(Transform tt in widgets){
			SetActiveRecursively(tt.gameObject,true);
		}
	}
	//deactivates client widgets
	public void DeactivateScreen(){
		// Hides every widget and all of its descendants.
		foreach(Transform tt in widgets){
			SetActiveRecursively(tt.gameObject,false);
		}
	}
	//widget data  parser // used to create widgets
	void CreateWidgets(string data){
		// Destroys the previous widgets first; the implicit bool check skips any that were already
		// destroyed.
		foreach(Transform tr in widgets){
			if(tr){
				Destroy(tr.gameObject);
			}
		}
		//client data stats with *
		widgets.Clear();
		// Strings shorter than two characters, such as "-", build nothing. Otherwise entries are
		// separated by '/' and each must hold eight '*' fields: bodie ID, value id, widget name,
		// panel, x, y, scale x and scale y.
		if(data.Length>1){
			string[] vvvs = data.Split('/');
			foreach(string wd in vvvs){
				string[] vvs = wd.Split('*');
				string bodie_id = vvs[0];
				string val_id = vvs[1];
				Transform bodi_trans = null;
				//search bodies to match id's
				foreach(Bodie body in bodies){
					foreach(Transform thing in body.bodie){
						workshop_component c_scr = thing.GetComponent<workshop_component>();
						if(c_scr != null){
							if(c_scr.GetValue("ID") == bodie_id){
								bodi_trans = thing;
							}
						}
					}
				}
				string name_str = vvs[2];
				string panel_str = vvs[3];
				float pos_x = float.Parse(vvs[4]);
				float pos_y = float.Parse(vvs[5]);
				float sca_x = float.Parse(vvs[6]);
				float sca_y = float.Parse(vvs[7]);
				//create widget
				Transform widget_transform =  Instantiate(Resources.Load("Widgets/"+name_str,typeof(Transform))) as Transform;
				widget_transform.name = name_str;
				widget_transform.parent = menu_camera.Find("WidgetPanel/"+panel_str+"/Panel");
				widget_transform.localPosition = new Vector3(pos_x,pos_y,0f); 
				widget_transform.localScale = new Vector3(sca_x,sca_y,1f);
				//send widgets data
				widget_transform.SendMessage("SetWidgetTarget",bodi_trans);
				widget_transform.SendMessage("SetWidgetTargetVarId",val_id);
				widgets.Add(widget_transform);
		   }
		}
	}

	//widgets gets the widget variables from the parent that has this component script 
	void MakeupWidgetData(){
		// For every part, looks at each "drawlink"-typed entry whose value is not "-" and contains
		// this part's ID. It takes the text of that entry's id before its first '-' (an id "rpm-x"
		// gives "rpm"), then emits "partID*rpm*" plus that part's "drawdata" value of the same id.
		string wd_str = string.Empty;
		string id = GetValue("ID");
		foreach(Bodie body in bodies){
			foreach(Transform thing in body.bodie){
				workshop_component c_scr = thing.GetComponent<workshop_component>();
				if(c_scr != null){
					int[] indexes = c_scr.GetValueTypeIndexes("drawlink");
					for (int e = 0; e < indexes.Length; e++) {
						string vval = c_scr.vals[indexes[e]];
						if(vval != "-" && vval.Contains(id)){
							string b_id = c_scr.GetValue("ID");
							string vid = c_scr.values[indexes[e]].Split(' ')[1].Split('-')[0];
							string drawdt = c_scr.GetValueWithType(vid,"drawdata");
							string endwd = b_id+"*"+vid+"*"+drawdt;
							wd_str +=endwd+"/";
						}
					}
				}
			}
		}
		// Drops the trailing '/'. When nothing links to this part, "-" is stored instead, which
		// CreateWidgets treats as empty.
		if(wd_str.Length>0){
			wd_str = wd_str.Remove(wd_str.Length-1);
		}else{
			wd_str = "-";
		}
		SetValue("screen",wd_str);
	}
	//chooses what joint component to set once when its created on a workshop_component
	public void JointEnlist(Joint j){
		// Stores the joint that the suspension and joint-motor cases in ApplyComponent read later.
		enlisted_joint = j;
	}


	/// <summary>
	/// Logs the source joint, then copies connection, motion modes, limits, targets, drives and
	/// projection mode one property at a time, covering the same list as SetConfigJoint.
	/// </summary>
	ConfigurableJoint CopyConfigJoint(ConfigurableJoint jj){
		Debug.Log(jj.ToString());
		ConfigurableJoint configJoint = new ConfigurableJoint ();
		configJoint.connectedBody = jj.connectedBody;
		configJoint.anchor = jj.anchor;
		configJoint.axis = jj.axis;
		configJoint.secondaryAxis = jj.secondaryAxis;
		configJoint.xMotion = jj.xMotion;
		configJoint.yMotion = jj.yMotion;
		configJoint.zMotion = jj.zMotion;
		configJoint.angularXMotion = jj.angularXMotion;
		configJoint.angularYMotion = jj.angularYMotion;
		configJoint.angularZMotion = jj.angularZMotion;
		configJoint.linearLimit = jj.linearLimit;
		configJoint.lowAngularXLimit = jj.lowAngularXLimit;
		configJoint.highAngularXLimit = jj.highAngularXLimit;
		configJoint.angularYLimit = jj.angularYLimit;
		configJoint.angularZLimit = jj.angularZLimit;
		configJoint.targetPosition = jj.targetPosition;
		configJoint.targetVelocity = jj.targetVelocity;
		configJoint.xDrive = jj.xDrive;
		configJoint.yDrive = jj.yDrive;
		configJoint.zDrive = jj.zDrive;
		configJoint.targetRotation = jj.targetRotation;
		configJoint.targetVelocity = jj.targetVelocity;
		configJoint.rotationDriveMode = jj.rotationDriveMode;
		configJoint.angularXDrive = jj.angularXDrive;
		configJoint.angularYZDrive = jj.angularYZDrive;
		configJoint.slerpDrive = jj.slerpDrive;
		configJoint.projectionMode = jj.projectionMode;
		return configJoint;
	}
	/// <summary>
	/// Copies the same properties onto an existing joint. Limits and drives are structs, so they
	/// are copied by value, while connectedBody ends up as the same Rigidbody reference on both
	/// joints.
	/// </summary>
	void SetConfigJoint(ConfigurableJoint joint,ConfigurableJoint jj){
		joint.connectedBody = jj.connectedBody;
		joint.anchor = jj.anchor;
		joint.axis = jj.axis;
		joint.secondaryAxis = jj.secondaryAxis;
		joint.xMotion = jj.xMotion;
		joint.yMotion = jj.yMotion;
		joint.zMotion = jj.zMotion;
		joint.angularXMotion = jj.angularXMotion;
		joint.angularYMotion = jj.angularYMotion;
		joint.angularZMotion = jj.angularZMotion;
		joint.linearLimit = jj.linearLimit;
		joint.lowAngularXLimit = jj.lowAngularXLimit;
		joint.highAngularXLimit = jj.highAngularXLimit;
		joint.angularYLimit = jj.angularYLimit;
		joint.angularZLimit = jj.angularZLimit;
		joint.targetPosition = jj.targetPosition;
		joint.targetVelocity = jj.targetVelocity;
		joint.xDrive = jj.xDrive;
		joint.yDrive = jj.yDrive;
		joint.zDrive = jj.zDrive;
		joint.targetRotation = jj.targetRotation;
		joint.targetVelocity = jj.targetVelocity;
		joint.rotationDriveMode = jj.rotationDriveMode;
		joint.angularXDrive = jj.angularXDrive;
		joint.angularYZDrive = jj.angularYZDrive;
		joint.slerpDrive = jj.slerpDrive;
		joint.projectionMode = jj.projectionMode;
	}
	/// <summary>
	/// Layout: a ushort entry count, then for each entry three strings (type, id, current value).
	/// Each string is a ushort byte length followed by UTF-16 little-endian bytes. Every vals entry
	/// must be set, and any default word in the descriptor is replaced by the current value. For
	/// example, two entries give a 2-byte header followed by six length-prefixed strings.
	/// </summary>
	public byte[] WriteComponentToBytes(){
		MemoryStream writer_stream = new MemoryStream();
		BinaryWriter buf = new BinaryWriter(writer_stream);
		ushort aal = (ushort)values.Length;
		buf.Write(aal);
		for(int ib = 0; ib < values.Length; ib++){
			string[] type_id_val = values[ib].Split(' ');
			string[] stringarray = new string[]{type_id_val[0],type_id_val[1],vals[ib]};
			WriteStringArrayBytes(stringarray,buf);
		}
		// Closing the writer flushes it. MemoryStream.ToArray still works after the stream is
		// closed.
		buf.Close();
		return writer_stream.ToArray();
	}
	/// <summary>
	/// Rebuilds values as two-word "type id" descriptors, with vals taken from the third string. No
	/// default word survives, so a later Initialize call would reset every loaded setting to "-".
	/// </summary>
	public void ReadComponentFromBytes(byte[] bytes){
		MemoryStream reader_stream = new MemoryStream(bytes);
		BinaryReader buf = new BinaryReader(reader_stream);
		// The count is read as an unsigned 16-bit value, matching the writer, so it ranges from 0
		// to 65535.
		int c_sl = buf.ReadUInt16();
		values = new string[c_sl];
		vals = new string[c_sl];
		for(int ic = 0; ic < c_sl; ic++){
			string[] stringarray = new string[3];
			ReadStringArrayBytes(stringarray,buf);
			values[ic] = stringarray[0]+" "+stringarray[1];
			vals[ic] = stringarray[2];
		}
		buf.Close();
	}
	/// <summary>
	/// Each string is prefixed by its UTF-16 byte length as a ushort, so one string fits only up to
	/// 65535 bytes (32767 UTF-16 code units). For example, "ab" is written as length 4 followed by
	/// 4 bytes.
	/// </summary>
	private static void WriteStringArrayBytes(string[] arr, BinaryWriter buf) {
		foreach (string str in arr) {
			var bys = Encoding.Unicode.GetBytes(str);
			ushort al = (ushort)bys.Length;
			buf.Write(al);
			foreach (byte by in bys)buf.Write(by);
		}
	}
	/// <summary>
	/// Fills the caller's array in place, reading exactly the prefixed number of bytes per string.
	/// A stream that ends early makes ReadUInt16 or ReadByte throw EndOfStreamException.
	/// </summary>
	private static void ReadStringArrayBytes(string[] arr, BinaryReader buf) {
		int l = arr.Length;
		for (int i = 0; i < l; i++) {
			var arl = buf.ReadUInt16();
			byte[] ch = new byte[arl];
			for (int j = 0; j < ch.Length; j++) {
				ch[j] = buf.ReadByte();
			}
			arr[i] = Encoding.Unicode.GetString(ch);
		}
	}
	/// <summary>
	/// Sets the flag on the object itself and then on every descendant. Children that were switched
	/// off on their own are therefore switched on too, which SetActive on the root alone would not
	/// do.
	/// </summary>
	void SetActiveRecursively(GameObject obj, bool state){
		obj.SetActive(state);
		foreach(Transform tran in obj.transform)
		{
			SetActiveRecursively(tran.gameObject, state);
		}
	}
}
