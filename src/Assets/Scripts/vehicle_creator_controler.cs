/*
 * Runs an in-game vehicle editor. Each frame it reads input to select connectors on parts, attach
 * a loose physics-driven part to the kinematic assembly, rotate or break a joint, or drag out a
 * measure tool. It also tints whatever is hovered and moves a ghost preview of the selected part.
 * Parts come from mesh and node files under the persistent data path or from Resources prefabs,
 * and all of them sit under vehicle_container next to fixed_node, the root that every saved pose
 * is measured from. Saving writes an editable file of part names, poses and rotator paths. Baking
 * asks workshop_controler for combined bodies, writes their meshes, masses, colliders, components
 * and joints to a binary file, then reloads the editable temp copy. The write helpers at the end
 * fix the byte layout, so changing the order of writes changes the file format.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Selection, hover, ghost and measure-tool state lives in private fields that persist between
/// Update calls. Those fields are cleared only by the input handling and the clear/load routines,
/// so any new path that destroys parts should also reset the references it invalidates.
/// </summary>
public class vehicle_creator_controler : MonoBehaviour {

	//public stuff is all handled in the inspector...
	public LayerMask connector_layer;

	public Transform menu_camera;
	public Transform vehicle_container; //where all parts are connected to
	public Transform baking_container;
	/// <summary>
	/// Prefab cloned by CreateChassis; it must carry a MeshFilter, a MeshCollider and a Rigidbody,
	/// because the loaded mesh is assigned to the first two and the rigidbody is switched between
	/// kinematic and physics later.
	/// </summary>
	public Transform empty_chassis;
	/// <summary>
	/// Prefab cloned by CreatePart, with the same component requirements as empty_chassis.
	/// </summary>
	public Transform empty_chassis_part;
	/// <summary>
	/// Measure prefab. Update looks up "Joint/Joint.1", "Joint/digit" and four arrow children under
	/// Joint.1, each arrow with its own "Joint/Joint.1" and a "Joint/digit" holding a TextMesh, so
	/// the prefab must keep exactly that hierarchy.
	/// </summary>
	public Transform measure_tool;
	public Transform empty_gameObject;

	/// <summary>
	/// Single material that CreateGhost puts on every MeshRenderer of a ghost copy.
	/// </summary>
	public Material ghost_mat;

	//connector rotator
	public Transform connector_rotator;
	public Transform connector_rotator_joint;
	/// <summary>
	/// Prefab cloned once per stored node position and named "node" plus its index. Many loops find
	/// these children by a name containing "node", and saved rotator paths refer to them by name.
	/// </summary>
	public Transform chassis_node;

	//when a part is called fixed node it means that that is what this script is gonna fix in an open rigidbody space.
	public Transform fixed_node_replacer;
	/// <summary>
	/// Kinematic root of the assembly. Saved positions and rotations are relative to it, baked
	/// joint frames use its rotation, and neither ClearAll nor ClearAllInPhysics destroys it.
	/// </summary>
	public Transform fixed_node;

	//sound stuff
	public AudioClip connect_sound;
	public AudioClip break_sound;
	public AudioClip rotate_sound;
	public AudioClip side_select_sound;
	public AudioClip side_deselect_sound;

	//private store states
	private Transform selected_connector = null;
	/// <summary>
	/// Connector tinted on the previous frame, kept so its tint can be restored when the hover
	/// moves. It is left alone while it is also the selected connector, so a selection keeps its
	/// highlight.
	/// </summary>
	private Transform pre_hover_connector = null;
	/// <summary>
	/// Rotator highlighted last frame. Rotators use "_Color", with dark blue as the idle colour and
	/// white on hover.
	/// </summary>
	private Transform pre_hover_connector_rotator = null;
	/// <summary>
	/// Connector-joint hovered last frame, restored when the hover leaves it.
	/// </summary>
	private Transform pre_hover_connector_joint = null;

	//effect stuff
	public Transform vehicle_bake_indicator;
	/// <summary>
	/// Both indicators get SendMessage("Play", false) after an edit and ("Play", true) after a save
	/// or bake.
	/// </summary>
	public Transform vehicle_save_indicator;

	//measure tool stuff
	private Transform measure_tool_side = null;
	/// <summary>
	/// Screen position where button 14 went down on a connector of a kinematic part. The tool is
	/// spawned only after the mouse moves more than 5 pixels from here.
	/// </summary>
	private Vector3 measure_start_mousepos = Vector3.zero;
	/// <summary>
	/// Live measure-tool instance, destroyed when button 14 is released.
	/// </summary>
	private Transform current_measure_tool = null;
	/// <summary>
	/// Two planes through the measured connector, with normals up and right, fixed when the tool
	/// spawns. The mouse ray is intersected with them to read how far along the connector's local z
	/// the cursor lies.
	/// </summary>
	private	Plane measure_tool_plane_a;
	private	Plane measure_tool_plane_b;

	/// <summary>
	/// Root of the translucent copy built by CreateGhost. When no preview is wanted it is parked at
	/// y = -1000 instead of being destroyed.
	/// </summary>
	private Transform cur_ghost = null;
	/// <summary>
	/// The ghost's copy of the selected connector, found by the same "node/connector" path. It is
	/// what workshop_scr.Connect snaps onto a hovered connector to show the preview.
	/// </summary>
	private Transform cur_ghost_connector = null;

	//private read only stuff
	private string asset_part_url = "";
	/// <summary>
	/// Set in OnEnable to the Parts, Bodies, Vehicles and VehiclesEditable folders under
	/// persistentDataPath/current_vehiclename. Each path ends in a slash, so file names are
	/// appended directly.
	/// </summary>
	private string asset_chassis_url = "";
	private string asset_vehicle_url = "";
	private string asset_vehicle_editable_url = "";
	/// <summary>
	/// workshop_controler on the main camera, which supplies every geometry, hierarchy, mesh,
	/// progress-bar and sound helper used here.
	/// </summary>
	private workshop_controler workshop_scr;

	//private other stuff
	Transform pers;
	/// <summary>
	/// Name of the newest temp editable save. SaveVehicleFinal reloads this file when it finishes,
	/// so it must be assigned before a bake starts.
	/// </summary>
	string temp_filename = string.Empty;
	/// <summary>
	/// Set by each edit and consumed by HandleSaveIndicators on the next Update.
	/// </summary>
	bool changed_someting = false;
	/// <summary>
	/// Moves from 0 to 1 on the first enable and from 1 to 2 on the second, which is the only
	/// enable that restores the temp file. Once it is 2, neither branch in OnEnable runs again.
	/// </summary>
	private int first_enable_since_run = 0;

	/// <summary>
	/// Input source taken from the "persistant" object. Buttons 14 and 16 are the only ids queried
	/// here.
	/// </summary>
	eInput input;

	void OnEnable (){

		// Nothing is set up unless an object tagged "persistant" exists. All folder paths, the
		// input source and workshop_scr come from it or from the main camera.
		if(GameObject.FindGameObjectWithTag("persistant")!=null){

			pers = GameObject.FindGameObjectWithTag ("persistant").transform;
			input = pers.GetComponent<eInput>();

			asset_part_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Parts/";
			asset_chassis_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Bodies/";
			asset_vehicle_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Vehicles/";
			asset_vehicle_editable_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/VehiclesEditable/";

			workshop_scr = Camera.main.GetComponent<workshop_controler>();

			// Because of the ordering below, the first enable only advances the counter and the
			// second one restores the session. On that second enable, the first *.txt found in
			// VehiclesEditable/temp is reloaded and the counter goes to 2.
			if(first_enable_since_run==1){
				string[] bestanden = Directory.GetFiles(asset_vehicle_editable_url + "temp","*.txt");
				if(bestanden.Length>=1){
					// The extension is dropped because LoadVehicleEditable appends ".txt" itself.
					StartCoroutine(LoadVehicleEditable("temp/"+Path.GetFileNameWithoutExtension(bestanden[0])));
				}
				first_enable_since_run = 2;
			}
			if(first_enable_since_run==0){
				first_enable_since_run = 1;
			}
		}
	} 

	void OnApplicationQuit(){
		// The vehicle hierarchy is reactivated and the temp folder emptied, then the current
		// assembly is written as a fresh temp file so the next run can restore it.
		// SaveVehicleEditable first destroys loose non-kinematic parts, so only attached parts end
		// up in that file.
		workshop_scr.SetActiveRecursivelyVehicle(true);
		string[] bestanden = Directory.GetFiles(asset_vehicle_editable_url + "temp");
		foreach(string bestand in bestanden) { File.Delete(bestand); }
		temp_filename = GetNewFilename();
		SaveVehicleEditable("temp/"+temp_filename);
	}

	void Update () {

		// Hover tinting and the save indicators run every frame, even when the mouse is outside
		// the game view.
		HandleHoverMaterials();
		HandleSaveIndicators();

		// This teardown comes before the MouseIngame check, so releasing button 14 outside the
		// view still removes the measure tool and ends the measure.
		if(input.GetButtonUp(14))
		{
			if(current_measure_tool!=null){	Destroy(current_measure_tool.gameObject);}
			measure_tool_side = null;
		}

		if(!workshop_scr.MouseIngame()){
			return;
		}

		// One hover query serves release of 14, release of 16 and press of 14 in the same frame.
		if(input.GetButtonUp(14) || input.GetButtonUp(16) || input.GetButtonDown(14))
		{
			Transform cur_hover = workshop_scr.GetHoverConnectorPriority();

			// Releasing 14 over empty space drops the selection, returns its tint to the idle
			// alpha of 0.07, discards the ghost and plays the deselect sound.
			if(cur_hover==null && selected_connector!= null && input.GetButtonUp(14)){
				selected_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));
				selected_connector = null;
				if(cur_ghost!=null){Destroy(cur_ghost.gameObject);}
				workshop_scr.PlayLocalSound(side_deselect_sound);
			}

			if(cur_hover !=null)
			{
				if(input.GetButtonUp(14))
				{
					// Clicking a rotator turns the part it holds by 90 degrees and also cancels
					// any current selection and its ghost.
					if(cur_hover.gameObject.layer==LayerMask.NameToLayer("connector_rotator")){

						RotatePart(cur_hover);

						if(selected_connector!=null){
							selected_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));
							selected_connector = null;
							if(cur_ghost!=null){Destroy(cur_ghost.gameObject);}
							workshop_scr.PlayLocalSound(side_deselect_sound);
						}
					}
					else if(cur_hover.gameObject.layer==LayerMask.NameToLayer("connector")){

						//if nothing is selected
						if(selected_connector==null){ selected_connector = cur_hover;
							// Full alpha on the grey tint is how a selected connector is shown.
							selected_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,1.0f));
							workshop_scr.PlayLocalSound(side_select_sound);

							// A connector sits two levels below its part (part/node/connector),
							// which is why the part is reached with parent.parent. A ghost is
							// built only when the selected part is non-kinematic, meaning a loose
							// part that can be attached to the assembly.
							if(!selected_connector.parent.parent.rigidbody.isKinematic){ //temporary switch in Kinematic rigidbody native so that the check parts on fixed and unfixed parts.
								if(cur_ghost!=null){Destroy(cur_ghost.gameObject);}
								cur_ghost = CreateGhost( selected_connector.parent.parent );
								cur_ghost_connector = cur_ghost.Find(selected_connector.parent.gameObject.name+"/"+selected_connector.gameObject.name);
							}
						}

						// A connection is attempted only when a different connector on a different
						// part is already selected, and MakeConnection still ignores pairs whose
						// parts share the same kinematic state. Either way the selection is
						// cleared afterwards.
						if(selected_connector !=null && cur_hover!=selected_connector && cur_hover.parent.parent!=selected_connector.parent.parent) //make connection, disable selected
						{
							MakeConnection(selected_connector, cur_hover);

							selected_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));
							selected_connector = null;
						}
						else
						{

							// Otherwise the hovered connector replaces the selection, including a
							// click on another connector of the same part. The ghost is rebuilt
							// for the new part.
							selected_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));

							//cur_hover becoms selected.
							selected_connector = cur_hover;
							selected_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,1.0f));
							workshop_scr.PlayLocalSound(side_select_sound);

							if(!selected_connector.parent.parent.rigidbody.isKinematic){
								if(cur_ghost!=null){Destroy(cur_ghost.gameObject);}
								cur_ghost = CreateGhost( selected_connector.parent.parent );
								cur_ghost_connector = cur_ghost.Find(selected_connector.parent.gameObject.name+"/"+selected_connector.gameObject.name);
							}
						}
					}
				}
				else if(input.GetButtonUp(16)) //if brake connection
				{
					// Only rotators respond to button 16; releasing it over a plain connector does
					// nothing.
					if(cur_hover.gameObject.layer == LayerMask.NameToLayer("connector_rotator")){ BreakConnections(cur_hover); }
				}

				if(input.GetButtonDown(14)) //left down start measure tool
				{
					// A measure can start only from a connector on a kinematic, already attached
					// part. Only the starting connector and mouse position are recorded here; the
					// tool itself appears once the drag passes the threshold.
					if(cur_hover.gameObject.layer==LayerMask.NameToLayer("connector") && cur_hover.parent.parent.rigidbody.isKinematic){
						measure_tool_side = cur_hover;
						measure_start_mousepos = Input.mousePosition;
					}
				}
			}
		}

		if(input.GetButton(14) && measure_tool_side!=null) //left hold
		{
			// The 5-pixel threshold keeps ordinary clicks from spawning a tool. The planes are
			// captured at spawn and not updated while dragging.
			if(current_measure_tool == null && Vector3.Distance(Input.mousePosition,measure_start_mousepos)>5.0f){
				current_measure_tool = Instantiate(measure_tool,measure_tool_side.position,measure_tool_side.rotation) as Transform;
				measure_tool_plane_a = new Plane(measure_tool_side.up,measure_tool_side.position);
				measure_tool_plane_b = new Plane(measure_tool_side.right,measure_tool_side.position);
			}
			if(current_measure_tool != null){
				// The mouse ray is intersected with both planes, and each hit is moved into the
				// connector's local space with only z kept. The reading is therefore the distance
				// along the connector's forward axis, whichever direction the camera looks from.
				Ray mousRay = Camera.main.ScreenPointToRay(Input.mousePosition);

				float rayDist = 0.0f; float rayDist2=0.0f;
				measure_tool_plane_a.Raycast(mousRay,out rayDist);
				measure_tool_plane_b.Raycast(mousRay,out rayDist2);
				
				Vector3 localHit = measure_tool_side.InverseTransformPoint(mousRay.origin + mousRay.direction * rayDist);
				Vector3 localHit2 = measure_tool_side.InverseTransformPoint(mousRay.origin + mousRay.direction * rayDist2);
				localHit.x=0.0f; localHit.y=0.0f; localHit2.x=0.0f; localHit2.y=0.0f;
				
				current_measure_tool.Find("Joint/digit").renderer.enabled=false;
				// Plane a is preferred and plane b is used only when the ray meets plane a at zero
				// or negative distance. When neither is hit in front of the camera the tool keeps
				// last frame's length.
				if(rayDist>0.0f){
				    // Length is floored to 0.1 steps and clamped at zero. For example, localHit.z
				    // = 0.37 gives Floor(3.7) = 3, so Joint.1 moves to 0.3 and the digit reads
				    // "3", placed halfway at 0.15. The digit shows only from 0.1 upward.
				    current_measure_tool.Find("Joint/Joint.1").localPosition = new Vector3(0f,0f,Mathf.Max(0f,(Mathf.Floor(localHit.z*10f)/10f)));
					if(localHit.z>=0.1f){	
						current_measure_tool.Find("Joint/digit").GetComponent<TextMesh>().text=((int)Mathf.Max(0f,Mathf.Floor(localHit.z*10f))).ToString();
						current_measure_tool.Find("Joint/digit").localPosition = new Vector3(0f,0f,(Mathf.Max(0f,Mathf.Floor(localHit.z*10f)/10f))*0.5f);
						current_measure_tool.Find("Joint/digit").renderer.enabled=true;
					}
				}
				else if(rayDist2>0.0f){
				    current_measure_tool.Find("Joint/Joint.1").localPosition = new Vector3(0f,0f,Mathf.Max(0f,(Mathf.Floor(localHit2.z*10f)/10f)));
					if(localHit2.z>=0.1f){	
						current_measure_tool.Find("Joint/digit").GetComponent<TextMesh>().text=((int)Mathf.Max(0f,Mathf.Floor(localHit2.z*10f))).ToString();
						current_measure_tool.Find("Joint/digit").localPosition = new Vector3(0f,0f,(Mathf.Max(0f,Mathf.Floor(localHit2.z*10f)/10f))*0.5f);
						current_measure_tool.Find("Joint/digit").renderer.enabled=true;
					}
				}
				else { Debug.Log("raycast for measure tool is not hitting any planes"); }
				
				// The four arrows are children of Joint.1, so they ride at the tool's tip. Each
				// arrow is reset to zero length with its digit hidden every frame before its
				// raycast.
				Transform arrowUp = current_measure_tool.Find("Joint/Joint.1/arrow_up");
				Transform arrowDown = current_measure_tool.Find("Joint/Joint.1/arrow_down");
				Transform arrowLeft = current_measure_tool.Find("Joint/Joint.1/arrow_left");
				Transform arrowRight = current_measure_tool.Find("Joint/Joint.1/arrow_right");

				arrowUp.Find("Joint/Joint.1").localPosition = Vector3.zero;
				arrowDown.Find("Joint/Joint.1").localPosition = Vector3.zero;
				arrowLeft.Find("Joint/Joint.1").localPosition = Vector3.zero;
				arrowRight.Find("Joint/Joint.1").localPosition = Vector3.zero;

				arrowUp.Find("Joint/digit").renderer.enabled=false;
				arrowDown.Find("Joint/digit").renderer.enabled=false;
				arrowLeft.Find("Joint/digit").renderer.enabled=false;
				arrowRight.Find("Joint/digit").renderer.enabled=false;
				
				RaycastHit hit;
				// Each arrow casts up to 100 units along its forward axis against connector_layer,
				// and hits closer than 0.095 are ignored. On a hit, its Joint.1 is placed at twice
				// the distance and its digit at the distance, labelled Floor(d*10 + 1). For
				// example, d = 0.25 gives Floor(3.5) = 3.
				if( Physics.Raycast(arrowUp.position,arrowUp.forward,out hit,100.0f,connector_layer) && hit.distance>0.095f){
				    arrowUp.Find("Joint/Joint.1").localPosition = new Vector3(0f,0f,hit.distance*2.0f);
					arrowUp.Find("Joint/digit").GetComponent<TextMesh>().text=((int)Mathf.Floor(hit.distance*10f+1.0f)).ToString();
					arrowUp.Find("Joint/digit").localPosition = new Vector3(0f,0f,hit.distance);
					arrowUp.Find("Joint/digit").renderer.enabled=true;
				}
				if( Physics.Raycast(arrowDown.position,arrowDown.forward,out hit,100.0f,connector_layer) && hit.distance>0.095f){
				    arrowDown.Find("Joint/Joint.1").localPosition = new Vector3(0f,0f,hit.distance*2.0f);
					arrowDown.Find("Joint/digit").GetComponent<TextMesh>().text=((int)Mathf.Floor(hit.distance*10f+1.0f)).ToString();
					arrowDown.Find("Joint/digit").localPosition = new Vector3(0f,0f,hit.distance);
					arrowDown.Find("Joint/digit").renderer.enabled=true;
				}
				if( Physics.Raycast(arrowLeft.position,arrowLeft.forward,out hit,100.0f,connector_layer) && hit.distance>0.095f){
				    arrowLeft.Find("Joint/Joint.1").localPosition = new Vector3(0f,0f,hit.distance*2.0f);
					arrowLeft.Find("Joint/digit").GetComponent<TextMesh>().text=((int)Mathf.Floor(hit.distance*10f+1.0f)).ToString();
					arrowLeft.Find("Joint/digit").localPosition = new Vector3(0f,0f,hit.distance);
					arrowLeft.Find("Joint/digit").renderer.enabled=true;
				}
				if( Physics.Raycast(arrowRight.position,arrowRight.forward,out hit,100.0f,connector_layer) && hit.distance>0.095f){
				    arrowRight.Find("Joint/Joint.1").localPosition = new Vector3(0f,0f,hit.distance*2.0f);
					arrowRight.Find("Joint/digit").GetComponent<TextMesh>().text=((int)Mathf.Floor(hit.distance*10f+1.0f)).ToString();
					arrowRight.Find("Joint/digit").localPosition = new Vector3(0f,0f,hit.distance);
					arrowRight.Find("Joint/digit").renderer.enabled=true;
				}
			}
		}
	}

	/// <summary>
	/// Restores and sets highlight colours for three kinds of hover target, told apart by layer:
	/// connectors use "_TintColor", rotators use "_Color", and connector-joints use both as shown.
	/// Whenever the mouse leaves the view or nothing is hovered, each previous highlight is
	/// restored and forgotten and the ghost is parked. The selected connector is skipped so it
	/// keeps its selection tint.
	/// </summary>
	void HandleHoverMaterials()
	{
		//handle hover color
		if(!workshop_scr.MouseIngame()){

			//when not ingame set everything to original
			if(pre_hover_connector!=null && pre_hover_connector!=selected_connector){
				pre_hover_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));
				pre_hover_connector = null;
				if(cur_ghost!=null){
					cur_ghost.position = new Vector3(0.0f, -1000.0f, 0.0f);
				}
			}
			
			if(pre_hover_connector_rotator!=null){
				pre_hover_connector_rotator.renderer.material.SetColor("_Color",new Color(0.0f,0.24f,0.37f));
				pre_hover_connector_rotator = null;
			}
			
			if(pre_hover_connector_joint!=null){
				pre_hover_connector_joint.renderer.material.SetColor("_Color",new Color(1.0f,0.8f,0.0f,0.07f));
				pre_hover_connector_joint = null;
			}
			return;
		}


		// The same priority query as in Update, so the tint always marks the object a click would
		// act on.
		Transform cur_hover = workshop_scr.GetHoverConnectorPriority();
		if(cur_hover == null)
		{
			if(pre_hover_connector!=null && pre_hover_connector!=selected_connector){
				pre_hover_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));
				pre_hover_connector = null;
				if(cur_ghost!=null){
					cur_ghost.position = new Vector3(0.0f, -1000.0f, 0.0f);
				}
			}
			if(pre_hover_connector_rotator!=null){ 
				pre_hover_connector_rotator.renderer.material.SetColor("_Color",new Color(0.0f,0.24f,0.37f));
				pre_hover_connector_rotator = null;
			}
			if(pre_hover_connector_joint!=null){ 
				pre_hover_connector_joint.renderer.material.SetColor("_Color",new Color(1.0f,0.8f,0.0f,0.07f));
				pre_hover_connector_joint = null;
			}
			return;
		}

		Transform hover_connector_rotator = null;
		Transform hover_connector = null;
		Transform hover_connector_joint = null;

		// A transform has a single layer, so at most one of these three locals ends up set.
		if(cur_hover.gameObject.layer == LayerMask.NameToLayer("connector_rotator")){ hover_connector_rotator = cur_hover; }
		if(cur_hover.gameObject.layer == LayerMask.NameToLayer("connector")){ hover_connector = cur_hover; }
		if(cur_hover.gameObject.layer == LayerMask.NameToLayer("connector_joint")){ hover_connector_joint = cur_hover; }

		// The rotator is repainted only when the hover moves to a different rotator, so an
		// unchanged hover is not reset every frame.
		if(hover_connector_rotator!=null && pre_hover_connector_rotator!=hover_connector_rotator)
		{
			if(pre_hover_connector_rotator!=null){ pre_hover_connector_rotator.renderer.material.SetColor("_Color",new Color(0.0f,0.24f,0.37f)); }
			hover_connector_rotator.renderer.material.SetColor("_Color",Color.white);
			pre_hover_connector_rotator = hover_connector_rotator;
		}
		if(hover_connector_rotator==null && pre_hover_connector_rotator!=null){
			pre_hover_connector_rotator.renderer.material.SetColor("_Color",new Color(0.0f,0.24f,0.37f));
			pre_hover_connector_rotator = null;
		}
		if(hover_connector!=null)
		{
			//check if this is a valid connection and make ghost appear.
			if(selected_connector!= null && selected_connector.parent.parent.rigidbody.isKinematic == false && pre_hover_connector!=hover_connector && hover_connector.parent.parent!=selected_connector.parent.parent && hover_connector.parent.parent.rigidbody.isKinematic == true) {
				workshop_scr.Connect(cur_ghost_connector,hover_connector);
			}

			if(pre_hover_connector!=null && pre_hover_connector!=selected_connector){ pre_hover_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));}

			// Yellow is used when the selection is on the connector_joint layer, the parts differ
			// and they are not both tagged "joint". Green is used when the two parts differ in
			// kinematic state, differ from each other and are not both "joint". Anything else is
			// red. For example, a loose part's connector selected while hovering an attached part
			// gives green, and two attached parts give red.
			if(selected_connector!=null && hover_connector!=selected_connector) {
				if( selected_connector.gameObject.layer == LayerMask.NameToLayer("connector_joint") && hover_connector.parent.parent!=selected_connector.parent.parent
				   && !(selected_connector.parent.parent.gameObject.tag == "joint" && hover_connector.parent.parent.gameObject.tag == "joint")){
					hover_connector.renderer.material.SetColor("_TintColor", Color.yellow);
				} else 
				if(hover_connector.parent.parent.rigidbody.isKinematic != selected_connector.parent.parent.rigidbody.isKinematic && hover_connector.parent.parent!=selected_connector.parent.parent
				   && !(selected_connector.parent.parent.gameObject.tag == "joint" && hover_connector.parent.parent.gameObject.tag == "joint")){
					hover_connector.renderer.material.SetColor("_TintColor", Color.green);
				} else {
					hover_connector.renderer.material.SetColor("_TintColor", Color.red);
				}
			}
			else {hover_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,1.0f));}
			pre_hover_connector = hover_connector;
		}
		// Leaving a connector restores its idle tint and parks the ghost out of view at y = -1000.
		if(hover_connector==null && pre_hover_connector!=null && pre_hover_connector!=selected_connector)
		{
			pre_hover_connector.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));
			pre_hover_connector = null;
			if(cur_ghost!=null){
				cur_ghost.position = new Vector3(0.0f, -1000.0f, 0.0f);
			}
		}
		if(hover_connector_joint!=null)
		{
			if(pre_hover_connector_joint!=null && pre_hover_connector_joint!=selected_connector){ pre_hover_connector_joint.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,0.07f));}
			if(selected_connector != null && hover_connector_joint!=selected_connector) {
				// A connector-joint turns yellow whenever something else is selected, with no
				// kinematic or tag test.
				hover_connector_joint.renderer.material.SetColor("_TintColor", Color.yellow);
			} else {hover_connector_joint.renderer.material.SetColor("_TintColor",new Color(0.5f,0.5f,0.5f,1.0f));}
			pre_hover_connector_joint = hover_connector_joint;
		}
		if(hover_connector_joint==null && pre_hover_connector_joint!=null && pre_hover_connector_joint!=selected_connector)
		{
			pre_hover_connector_joint.renderer.material.SetColor("_TintColor",new Color(1.0f,0.8f,0.0f,0.07f));
			pre_hover_connector_joint = null;
		} 
	}
	void HandleSaveIndicators()
	{
		// At most one pair of "Play" messages is sent per edit, because the flag is cleared here
		// and set again only by the next change.
		if(changed_someting){
			vehicle_save_indicator.SendMessage("Play",false);
			vehicle_bake_indicator.SendMessage("Play",false);
			changed_someting = false;
		}
	}

	Transform CreateGhost(Transform part){

		// The part is put first so that ghosts[0] is the copy of the part itself, and the copies
		// of everything GetConnected reports follow.
		List<Transform> connected_parts = workshop_scr.GetConnected(part,true);
		connected_parts.Insert(0,part);
		
		//start making ghost... 
		//ghost parts stored to connect later
		List<Transform> ghosts = new List<Transform>();
		
		foreach(Transform part_to_create in connected_parts)
		{
			// Each copy is stripped so it can only be seen. Node children are deactivated first,
			// so the GetComponentsInChildren calls below, which skip inactive objects, leave node
			// renderers, colliders and joints untouched but hidden. Visible meshes get ghost_mat,
			// colliders and joints are destroyed, and the rigidbody is made kinematic.
			Transform new_ghost = Instantiate(part_to_create, Vector3.zero , Quaternion.identity) as Transform;
			
			foreach(Transform child in new_ghost){
				if(child.gameObject.name.Contains("node")) { SetActiveRecursively(child.gameObject,false); }
			}
			
			Material[] ghost_materials = new Material[1];
			ghost_materials[0] = ghost_mat;
			
			MeshRenderer[] mesh_renderers=new_ghost.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer mr in mesh_renderers) { mr.materials = ghost_materials; }
			
			Collider[] colliders = new_ghost.GetComponentsInChildren<Collider>();
			foreach(Collider col in colliders) { Destroy(col); }
			
			Joint[] joints = new_ghost.GetComponentsInChildren<Joint>();
			foreach(Joint j in joints) {Destroy(j);}
			
			new_ghost.rigidbody.isKinematic = true;
			new_ghost.position = new Vector3(0.0f,-1000.0f,0.0f);	
			
			ghosts.Add(new_ghost);
		}
		
		// Every other copy is parented to the first, so moving the returned root, as Connect does
		// in the preview, moves the whole ghost group.
		for(int i=1;i<ghosts.Count;i++){
			ghosts[i].parent = ghosts[0];
		}
		
		return ghosts[0];
	}

	void MakeConnection(Transform connector_side_a, Transform connector_side_b){

		//if both parts are nonpyhsics or physics based, don't do anything...
		if(connector_side_a.parent.parent.rigidbody.isKinematic == connector_side_b.parent.parent.rigidbody.isKinematic){return;}

		workshop_scr.PlayLocalSound(connect_sound);
		//connect parts in hierarchy and snap it to good position
		Transform[] transforms = workshop_scr.Connect(connector_side_a,connector_side_b);
		Transform new_fixed_point = transforms[0];
		Transform last_point = transforms[1];
		Transform connector_node = transforms[2];

		//made all the changes... set all unity physics stuff back to normal, launch physics joint and destroy unity physics joint...
		new_fixed_point.gameObject.layer = LayerMask.NameToLayer("phy_part");
		last_point.gameObject.layer = LayerMask.NameToLayer("phy_part");
		
		// Everything connected to the held side moves to the phy_part layer, is lifted one level
		// up the hierarchy and is reactivated recursively.
		List<Transform> connected_bodies = workshop_scr.GetConnected(last_point,true);
		foreach(Transform conn_body in connected_bodies)
		{
			conn_body.gameObject.layer = LayerMask.NameToLayer("phy_part");
			
			conn_body.parent = conn_body.parent.parent;
			SetActiveRecursively(conn_body.gameObject,true);
		}

		FixedJoint new_fixed_joint = new_fixed_point.gameObject.AddComponent<FixedJoint>();
		new_fixed_joint.connectedBody = last_point.rigidbody;
		
		// The rotator marks the connection. It ends up at part/node/connector/rotator, the depth
		// that RotatePart and BreakConnections climb with three parents and that
		// SaveVehicleEditable scans for when it records connection paths.
		Transform new_rotator = Instantiate(connector_rotator, connector_node.position, connector_node.rotation) as Transform; //instantiate new rotator
		new_rotator.parent = connector_node;
		changed_someting = true;
	}

	void BreakConnections(Transform the_rotator){

		workshop_scr.PlayLocalSound(break_sound);
		// The rotator's third ancestor is the part held at this connection.
		Transform connectedSide = the_rotator.parent.parent.parent;
		
		Joint jointToDestroy = workshop_scr.GetJointThatHoldsTransform(connectedSide);
		
		// If no holding joint is found, this only logs and the rest of the teardown still runs.
		if(jointToDestroy==null){ Debug.Log("could not find joint that is connected to " + connectedSide.gameObject.name); }
		else { Destroy(jointToDestroy); }
		
		List<Transform> connected_parts = workshop_scr.GetConnected(connectedSide,true);
		connected_parts.Insert(0,connectedSide);
		
		for(int i=0;i<connected_parts.Count;i++)
		{
			// Every grandchild of every node child is destroyed, which removes the rotators on all
			// connectors of the part and of everything connected to it.
			foreach(Transform child in connected_parts[i]){ //destroy all connector rotators
				if(child.gameObject.name.Contains("node")){
					foreach(Transform child2 in child){
						foreach(Transform child3 in child2){ Destroy(child3.gameObject);}
					}
				}
			}
		}
		
		for(int i=0;i<connected_parts.Count;i++)
		{
			// Parts tagged "joint" lose only their FixedJoints, so their own hinge or other joint
			// components stay. Any other part loses every Joint.
			if(connected_parts[i].gameObject.tag == "joint"){
				FixedJoint[] joints = connected_parts[i].GetComponents<FixedJoint>();
				foreach(FixedJoint J in joints){ Destroy(J); }
			} else {
				Component[] joints = connected_parts[i].GetComponents(typeof(Joint));
				foreach(Component J in joints){ Destroy(J); }
			}
		}
		
		// The whole detached group becomes non-kinematic and moves to the Default layer, so it
		// falls back into physics as one loose group.
		for(int i=0;i<connected_parts.Count;i++)
		{
			Rigidbody connected_rb = connected_parts[i].rigidbody;
			connected_rb.isKinematic = false;
		}
		
		foreach(Transform conn_part in connected_parts){
			conn_part.gameObject.layer = LayerMask.NameToLayer("Default"); //set to normal collision detection
			// For joint-tagged parts, node children are hidden when a joint_mapper is present and
			// shown otherwise.
			if(conn_part.gameObject.tag == "joint"){

				if( conn_part.GetComponent<joint_mapper>() != null)
				{
					foreach(Transform child in conn_part){
						if(child.gameObject.name.Contains("node")){SetActiveRecursively(child.gameObject,false);}
					}
				}
				else
				{
					foreach(Transform child in conn_part){
						if(child.gameObject.name.Contains("node")){SetActiveRecursively(child.gameObject,true);}
					}
				}
			}
		}
		
		changed_someting = true;
	}

	public void RotatePart(Transform rotator)
	{
		workshop_scr.PlayLocalSound(rotate_sound);
		Transform cur_connected = rotator.parent.parent.parent;
		// The held part turns 90 degrees about the rotator's forward axis through the rotator's
		// position. RotateConnected applies the same pivot to the parts hanging off it, so four
		// clicks return the group to where it started.
		cur_connected.RotateAround(rotator.position,rotator.forward,90.0f);
		workshop_scr.RotateConnected(rotator.position , rotator.forward, cur_connected);
		changed_someting = true;
	}

	public void MovePart(Vector3 direction){
		// The direction is taken in this component's local space, converted to world space, and
		// then applied to fixed_node and everything MoveConnected reports for it.
		direction = transform.TransformDirection(direction);
		fixed_node.Translate(direction, Space.World);
		workshop_scr.MoveConnected(direction,fixed_node);
	}

	//Private functions for loading and saving things
	//create functions will automatically instantiate parts, they also return the root transform of the part
	private Transform CreatePart(string filename)
	{
		// Only the mesh file is checked. The matching "_nodepositions.txt" is read without a
		// check.
		if(!File.Exists(asset_part_url + filename + ".txt")){ workshop_scr.ShowError("could not load part :" + filename);	return null; }
		
		byte[] body_bytes = File.ReadAllBytes(asset_part_url + filename + ".txt");
		Mesh meshEdit = workshop_scr.ReadMesh(body_bytes);

		Transform new_part = Instantiate(empty_chassis_part,Vector3.zero,Quaternion.identity) as Transform;
		// The "type1_ycsf_" prefix is 11 characters long. LoadVehicleEditable tests for this
		// prefix and strips it with Remove(0,11) to get the file name back.
		new_part.name = "type1_ycsf_"+filename;
		// The same mesh is used for rendering and for the MeshCollider, so clicks and raycasts hit
		// the shape that is drawn.
		new_part.GetComponent<MeshFilter>().mesh = meshEdit;
		new_part.GetComponent<MeshCollider>().sharedMesh = meshEdit;
		
		
		Vector3[] part_node_positions=workshop_scr.ReadNodes(File.ReadAllBytes(asset_part_url + filename + "_nodepositions.txt"));
		// Nodes are created in file order and named node0, node1, and so on. Saved rotator paths
		// depend on that order staying the same between save and load.
		for(int j=0;j<part_node_positions.Length;j++){
			Transform new_node = Instantiate(chassis_node,Vector3.zero,new_part.rotation) as Transform;
			new_node.parent = new_part;
			new_node.name = "node"+j.ToString();
			new_node.localPosition = part_node_positions[j];
		}
		return new_part;
	}

	private Transform CreateChassis(string filename)
	{
		// Same as CreatePart, but reads from the Bodies folder and uses the "type2_ycsf_" prefix.
		if(!File.Exists(asset_chassis_url + filename + ".txt")){ workshop_scr.ShowError("could not load chassis :" + filename); return null; }
		
		byte[] chassis_bytes = File.ReadAllBytes(asset_chassis_url + filename + ".txt");
		Mesh meshBody = workshop_scr.ReadMesh(chassis_bytes);

		Transform new_chassis = Instantiate(empty_chassis,Vector3.zero,Quaternion.identity) as Transform;
		new_chassis.name = "type2_ycsf_"+filename;
		new_chassis.GetComponent<MeshFilter>().mesh = meshBody;
		new_chassis.GetComponent<MeshCollider>().sharedMesh = meshBody;
		
		
		Vector3[] chassis_node_positions=workshop_scr.ReadNodes(File.ReadAllBytes(asset_chassis_url + filename + "_nodepositions.txt"));
		for(int j=0;j<chassis_node_positions.Length;j++){
			Transform new_node = Instantiate(chassis_node,Vector3.zero,new_chassis.rotation) as Transform;
			new_node.parent = new_chassis;
			new_node.name = "node"+j.ToString();
			new_node.localPosition = chassis_node_positions[j];
		}
		
		return new_chassis;
	}

	private Transform CreateCPart(string filename)
	{
		// Clones the "Cparts/<name>" prefab from Resources. The "type3_ycsf_" prefix is what marks
		// a part as carrying workshop components when the vehicle is reloaded.
		Transform new_CPart = Instantiate(Resources.Load("Cparts/"+filename, typeof(Transform)) ,Vector3.zero,Quaternion.identity) as Transform;
		new_CPart.name = "type3_ycsf_"+filename;
		
		return new_CPart;
	}

	//First functions for saving function ///////////////////////////////////////////
	public void OpenBrowser()
	{
		// The browser panel under menu_camera gets "Play" with false, then "OpenBrowser".
		menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("Play",false);
		menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("OpenBrowser");
	}

	public void SpawnPart()
	{
		// The browser selection is expected to look like "dir/name", with the folder first.
		string[] selection_names = menu_camera.Find("LeftTopAnchor/BrowserPanel").GetComponent<workshop_browser>().selection.Split('/');
		string dir = selection_names[0];
		string name = selection_names[1];

		Transform new_part = null;
		switch(dir)
		{
		case "Parts":
			// For Parts and Bodies, GetNewestFile chooses which file to load for the selected name
			// in that folder.
			new_part = CreatePart(workshop_scr.GetNewestFile(asset_part_url,name));
			break;
		case "Bodies":
			new_part = CreateChassis(workshop_scr.GetNewestFile(asset_chassis_url,name));
			break;
		case "Cparts":
			//create part
			//count number of already used parts

			int cur_ammount = 0;
			// Only direct children of vehicle_container with the exact prefixed name are counted
			// as already spawned.
			foreach(Transform part in vehicle_container)
			{
				if(part.gameObject.name == "type3_ycsf_"+name){
					cur_ammount++;
				}
			}

			int spawn_ammount = menu_camera.Find("LeftTopAnchor/BrowserPanel").GetComponent<workshop_browser>().selection_count;
			// A selection_count of 0 means no limit. Otherwise a part spawns only while fewer are
			// present: with a count of 2, one existing copy allows a second, and two existing
			// copies give the error.
			if( spawn_ammount == 0 || spawn_ammount > cur_ammount){
				new_part = CreateCPart(name);
				workshop_component[] comp_scrs = new_part.GetComponentsInChildren<workshop_component>();
				foreach(workshop_component wsc in comp_scrs) {
					wsc.InitializeWithID();
				}
			} else {
				workshop_scr.ShowError("You do not own enough parts of that type.");
			}

			break;
		}

		if(new_part!=null) //works for any part
		{
			// The new part appears 2 units in front of the camera, facing the same way, and starts
			// non-kinematic. It is therefore a loose part that ClearAllInPhysics would remove on
			// the next save unless it has been connected.
			new_part.position = Camera.main.transform.position + Camera.main.transform.forward * 2.0f;
			new_part.rotation = Camera.main.transform.rotation;

			//put it under the vehicle container and let it be physics based
			new_part.parent = vehicle_container;
			new_part.rigidbody.isKinematic = false;
		}
	}

	public void BuildVehicle()
	{
		//build vehicle from all parts found under vehicle_container and all parts connected to fixed node
		if(vehicle_container.childCount>1)
		{
			//get last file available and load that file as an editable file in again...
			string[] bestanden = Directory.GetFiles(asset_vehicle_editable_url + "/temp","*.txt");
			foreach(string bestand in bestanden) { File.Delete(bestand); }
			temp_filename = GetNewFilename();
			// A fresh temp editable save is written before baking because SaveVehicleFinal clears
			// the scene and rebuilds it from temp_filename when it ends.
			SaveVehicleEditable("temp/"+temp_filename);
			
			StartCoroutine(SaveVehicleFinal(pers.GetComponent<persistant>().current_vehiclename));

			workshop_scr.SetVehicleIsChanged(true);
		} else {
			workshop_scr.ShowError("nothing to save");
		}
	}


	public void SaveVehicle()
	{
		//open another window to save
		if(vehicle_container.childCount>1)
		{
			// Opens the save panel on this vehicle's VehiclesEditable folder, with this transform
			// as the return target.
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play",false);
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetPath",pers.GetComponent<persistant>().current_vehiclename + "/VehiclesEditable");
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetReturn",transform);
		} else {
			workshop_scr.ShowError("nothing to save");
		}
	}

	public void LoadVehicle()
	{
		//open another window to load from
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("Play",false);
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("SetPath",pers.GetComponent<persistant>().current_vehiclename + "/VehiclesEditable");
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("SetReturn",transform);
	}

	public void SaveItB(string filename)
	{
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play",true);
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Cleanup");
		// The panel is closed before validation, so a name containing "/" or shorter than 2
		// characters closes it with only a log entry. A valid name refreshes the temp save and
		// then bakes under that name.
		if(filename.Contains("/") || filename.Length <2){ Debug.Log("invalid filename when saving part"); return; }
		string[] bestanden = Directory.GetFiles(asset_vehicle_editable_url + "temp","*.txt");
		foreach(string bestand in bestanden) { File.Delete(bestand); }
		temp_filename = GetNewFilename();
		SaveVehicleEditable("temp/"+temp_filename);
		StartCoroutine(SaveVehicleFinal(filename));
	}

	public void SaveIt(string filename)
	{
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play",true);
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Cleanup");
		// Same validation as SaveItB, but only the editable file is written, with no bake.
		if(filename.Contains("/") || filename.Length <2){ Debug.Log("invalid filename when saving part"); return; }
		SaveVehicleEditable(filename);
	}

	public void LoadIt(string filename)
	{
		// The coroutine runs up to its first yield right away, so ClearAll has already run by the
		// time the panel is closed.
		StartCoroutine(LoadVehicleEditable(filename));
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("Play",true);
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("Cleanup");
	}

	//this thing will save all MeshCombined rigidbodies with joints, and their meshes into eachother as a a file.
	private IEnumerator SaveVehicleFinal(string filename)
	{
		// Baking runs as a coroutine spread over several frames and updates the progress bar at
		// each step. Loose parts are destroyed first, and the frame wait lets those deferred
		// Destroy calls finish before bodies are gathered.
		float progress = 0.0f;
		workshop_scr.InitializeProgressBar("Baking vehicle");
		ClearAllInPhysics();
		yield return new WaitForEndOfFrame();
		
		//get a list of all combined physics objects
		List<CombinedBodie> bodies = workshop_scr.GetCombinedBodies(fixed_node);

		//delete meshfilters so that nothing gets broken.
		MeshFilter[] fm = fixed_node.GetComponentsInChildren<MeshFilter>();
		
		// Mesh filters under fixed_node and under every node child of each body part are removed.
		// The frame wait after this lets the removals take effect before Flatten reads the meshes.
		foreach(MeshFilter m in fm) {
			Destroy(m);
		}
		
		foreach(CombinedBodie body in bodies)
		{
			Transform[] flatten_parts = body.parts.ToArray();
			
			foreach(Transform part in flatten_parts)
			{
				foreach(Transform node in part)
				{
					MeshFilter[] mm = node.GetComponentsInChildren<MeshFilter>();
					foreach(MeshFilter m in mm) {
						Destroy(m);
					}
				}
			}
		}
		
		yield return new WaitForEndOfFrame();
		progress = 0.1f;
		workshop_scr.SetProgress(progress);
		
		//lists to store all the shit in relational informations
		List<int> components_bodie_indexes = new List<int>();
		List<Transform> component_transforms = new List<Transform>();
		
		//make a list of all workshop components and store it along the index of their bodie they are connected to
		workshop_component[] components_found = vehicle_container.GetComponentsInChildren<workshop_component>();
		
		// Every workshop_component under the container is recorded with the index of the first
		// body whose parts contain the component's parent transform. If no body contains it, -1 is
		// logged and stored.
		foreach(workshop_component wcbi in components_found){
			Transform component_bodie = wcbi.transform.parent;
			component_transforms.Add(wcbi.transform);
			int bodie_index = -1;
			int cc = 0;
			foreach(CombinedBodie bb in bodies){
				if(bb.parts.Contains(component_bodie)){ bodie_index = cc; break;} cc++;
			}
			if(bodie_index==-1) {Debug.Log("could not find index of bodie : " + component_bodie.ToString()); }
			components_bodie_indexes.Add(bodie_index);
		}
		
		yield return new WaitForEndOfFrame();
		progress = 0.2f;
		workshop_scr.SetProgress(progress);
		
		//make a list of all joints that interconnect bodies.
		List<HingeJoint> hinge_joints = new List<HingeJoint>();
		List<int> hinge_from_index = new List<int>();
		List<int> hinge_to_index = new List<int>();
		List<int> hinge_component_index = new List<int>();
		
		List<SpringJoint> spring_joints = new List<SpringJoint>();
		List<int> spring_from_index = new List<int>();
		List<int> spring_to_index = new List<int>();
		List<int> spring_component_index = new List<int>();
		
		List<CharacterJoint> char_joints = new List<CharacterJoint>();
		List<int> char_from_index = new List<int>();
		List<int> char_to_index = new List<int>();
		List<int> char_component_index = new List<int>();
		
		List<ConfigurableJoint> config_joints = new List<ConfigurableJoint>();
		List<int> config_from_index = new List<int>();
		List<int> config_to_index = new List<int>();
		List<int> config_component_index = new List<int>();
		
		// Each joint is recorded with three indices. The from index is the body being scanned. The
		// to index is the position of the first body containing connectedBody's transform, which
		// equals bodies.Count when none does. The component index is the position in
		// component_transforms of the last joint-tagged workshop_component under the joint's
		// transform.
		int cur_bodie_index=0;
		foreach(CombinedBodie body in bodies)
		{
			Transform[] flatten_parts = body.parts.ToArray();
			foreach(Transform part in flatten_parts)
			{
				HingeJoint[] h_j = part.GetComponents<HingeJoint>();
				foreach(HingeJoint h in h_j) { hinge_joints.Add(h); hinge_from_index.Add(cur_bodie_index);
					int h_to_index=0;
					foreach(CombinedBodie b in bodies){ if(b.parts.Contains(h.connectedBody.transform)){break;} h_to_index++;}
					hinge_to_index.Add(h_to_index);
					
					int h_component_index = -1;
					foreach(workshop_component wc in h.transform.GetComponentsInChildren<workshop_component>()){
						if(wc.gameObject.tag == "joint" ){
							int h_cc = 0; 
							foreach(Transform c in component_transforms){ 
								if(c==wc.transform){break;} h_cc++;
							}
							h_component_index = h_cc;
						}
					}
					if(h_component_index==-1){Debug.Log("could not find hinge component index");}
					hinge_component_index.Add(h_component_index);
				}
				
				SpringJoint[] s_j = part.GetComponents<SpringJoint>();
				foreach(SpringJoint s in s_j) { spring_joints.Add(s); spring_from_index.Add(cur_bodie_index);
					int s_to_index=0;
					foreach(CombinedBodie b in bodies){ if(b.parts.Contains(s.connectedBody.transform)){break;} s_to_index++;}
					spring_to_index.Add(s_to_index);
					
					int s_component_index = -1;
					foreach(workshop_component wc in s.transform.GetComponentsInChildren<workshop_component>()){
						if(wc.gameObject.tag == "joint" ){
							int s_cc = 0; 
							foreach(Transform c in component_transforms){ 
								if(c==wc.transform){break;} s_cc++;
							}
							s_component_index = s_cc;
						}
					}
					if(s_component_index==-1){Debug.Log("could not find spring component index");}
					spring_component_index.Add(s_component_index);
					
				}
				
				CharacterJoint[] c_j = part.GetComponents<CharacterJoint>();
				foreach(CharacterJoint c in c_j) { char_joints.Add(c); char_from_index.Add(cur_bodie_index);
					int c_to_index=0;
					foreach(CombinedBodie b in bodies){ if(b.parts.Contains(c.connectedBody.transform)){break;} c_to_index++;}
					char_to_index.Add(c_to_index);

					int c_component_index = -1;
					foreach(workshop_component wc in c.transform.GetComponentsInChildren<workshop_component>()){
						if(wc.gameObject.tag == "joint" ){
							int c_cc = 0; 
							foreach(Transform ch in component_transforms){ 
							if(ch==wc.transform){break;} c_cc++;}
							c_component_index = c_cc;
						}
					}
					if(c_component_index==-1){Debug.Log("could not find char component index");}
					char_component_index.Add(c_component_index);
				}

				ConfigurableJoint[] cn_j = part.GetComponents<ConfigurableJoint>();
				foreach(ConfigurableJoint cn in cn_j) { config_joints.Add(cn); config_from_index.Add(cur_bodie_index);
					int cn_to_index=0;
					foreach(CombinedBodie b in bodies){ if(b.parts.Contains(cn.connectedBody.transform)){break;} cn_to_index++;}
					config_to_index.Add(cn_to_index);
					
					int cf_component_index = -1;
					foreach(workshop_component wc in cn.transform.GetComponentsInChildren<workshop_component>()){
						if(wc.gameObject.tag == "joint" ){
							int cf_cc = 0; 
							foreach(Transform cf in component_transforms){ 
								if(cf==wc.transform){break;} cf_cc++;
							}
							cf_component_index = cf_cc;
						}
					}
					if(cf_component_index==-1){Debug.Log("could not find char component index");}
					config_component_index.Add(cf_component_index);
				}

			}
			cur_bodie_index+=1;			
		}
		
		yield return new WaitForEndOfFrame();
		progress = 0.3f;
		workshop_scr.SetProgress(progress);
		
		
		//make a list of all meshes... to create a list of mesh conjunctions in the next frame...
		Mesh[] bodie_meshes = new Mesh[bodies.Count];
		for(int i =0;i<bodie_meshes.Length;i++){
			bodie_meshes[i] = workshop_scr.Flatten(bodies[i].parts.ToArray()) ;
		}
		

		//create all positions (centers of gravity)
		Vector3[] bodie_offsets = new Vector3[bodies.Count];
		// Body positions are the part centre from GetCenterFromParts, expressed in fixed_node's
		// space. The same centre is used as the origin of each joint frame below.
		for(int i =0;i<bodie_offsets.Length;i++){
			bodie_offsets[i] = fixed_node.InverseTransformPoint(workshop_scr.GetCenterFromParts(bodies[i].parts.ToArray()));
		}
		
		//calc total mass of all bodies
		float[] bodie_masses = new float[bodies.Count];
		Vector3[] bodie_center_of_mass = new Vector3[bodies.Count];
		// A body's mass starts at 1.0. Each part adds mass_mapper.my_mass if it has one, otherwise
		// collider bounds volume times 15, and parts with neither add nothing. For example, one
		// part with 0.5 x 0.2 x 1 bounds adds 1.5, giving 2.5. The centre of mass is the
		// unweighted mean of the parts' world centres of mass.
		for(int i=0;i<bodie_masses.Length;i++)
		{
			float tot_mass = 1.0f;
			Vector3 center_of_mass = Vector3.zero;
			
			foreach(Transform bodie_part in bodies[i].parts){
				float cur_mass = 0.1f;
				if(bodie_part.GetComponent<mass_mapper>()==null){
					Collider cur_collider = bodie_part.GetComponent<Collider>();
					if(cur_collider!=null){
						cur_mass =  (cur_collider.bounds.size.x*cur_collider.bounds.size.y*cur_collider.bounds.size.z) *15.0f;
						tot_mass+=cur_mass;
					}
				}
				else {
					cur_mass = bodie_part.GetComponent<mass_mapper>().my_mass;
					tot_mass+=cur_mass;
				}

				center_of_mass+= bodie_part.TransformPoint(bodie_part.rigidbody.centerOfMass);
			}
			center_of_mass /= bodies[i].parts.Count;
			center_of_mass = fixed_node.InverseTransformPoint(center_of_mass);
			
			bodie_masses[i] = tot_mass;
			bodie_center_of_mass[i] = center_of_mass;
		}
		
		//make a list of all colliders and what bodie they are attached to
		//make a list of their positions and their size as well
		yield return new WaitForEndOfFrame();
		progress = 0.3f;
		workshop_scr.SetProgress(progress);
		
		// The three collider lists are flat and parallel, with one entry per collider across all
		// bodies. Each entry holds the owning body's index, the bounds centre in fixed_node space
		// and the world bounds size.
		List<int> bodie_collider_index = new List<int>();
		List<Vector3> bodie_collider_localpos = new List<Vector3>();
		List<Vector3> bodie_collider_size = new List<Vector3>();
		
		for(int i =0;i<bodies.Count;i++){
			Collider[] cols = bodies[i].GetColliders().ToArray();
			
			int[] col_bodie_index = new int[cols.Length];
			Vector3[] col_localpos = new Vector3[cols.Length];
			Vector3[] col_size = new Vector3[cols.Length];
			
			for(int j=0;j<cols.Length;j++){
				col_bodie_index[j]=i;
				col_localpos[j] = fixed_node.InverseTransformPoint( cols[j].bounds.center );
				col_size[j] = cols[j].bounds.size;		
				
			}
			bodie_collider_index.AddRange(col_bodie_index);
			bodie_collider_localpos.AddRange(col_localpos);
			bodie_collider_size.AddRange(col_size);		
		}

		//create a binary writer and push in the data		
		MemoryStream stream = new MemoryStream();
		BinaryWriter buf = new BinaryWriter(stream);
		
		//save mesh data
		buf.Write((ushort)bodies.Count);
		for(int i=0;i<bodies.Count;i++){
			byte[] body_bytes = workshop_scr.WriteMesh(bodie_meshes[i]);
			buf.Write((uint)body_bytes.Length);
			foreach(byte b in body_bytes){
				buf.Write(b);
			}
		}
		
		// Array helpers write nothing at all for an empty array, so a reader must already know
		// each count from an earlier field.
		WriteVector3Array16bit(bodie_offsets, buf);
		
		WriteFloatArray16bit(bodie_masses, buf);
		WriteVector3Array16bit(bodie_center_of_mass, buf);
		
		buf.Write((ushort)bodie_collider_index.Count);
		for(int i=0;i<bodie_collider_index.Count;i++){
			buf.Write((ushort)bodie_collider_index[i]);
		}
		
		WriteVector3Array16bit(bodie_collider_localpos.ToArray(), buf);
		
		WriteVector3Array16bit(bodie_collider_size.ToArray(), buf);
		
		buf.Write((ushort)component_transforms.Count);

		//**********************************OFFSETS
		Vector3[] workshop_component_offsets = new Vector3[component_transforms.Count];//pretend workshop_components
		Vector3[] workshop_component_eulers = new Vector3[component_transforms.Count];
		for(int i =0;i<components_bodie_indexes.Count;i++){
			workshop_component_offsets[i] = fixed_node.InverseTransformPoint(component_transforms[i].position);
			// Rotation is stored as a plain difference of euler angles, the same form
			// LoadVehicleEditable adds back for parts. For example, 350 minus 10 is stored as 340,
			// with no wrapping.
			workshop_component_eulers[i] = component_transforms[i].eulerAngles - fixed_node.eulerAngles;
			buf.Write((ushort)components_bodie_indexes[i]);
		}
		
		WriteVector3Array16bit(workshop_component_offsets, buf);
		WriteVector3Array16bit(workshop_component_eulers, buf);
		
		foreach(Transform t in component_transforms){
			byte[] workshop_component_bytes = t.GetComponent<workshop_component>().WriteComponentToBytes();
			buf.Write((uint)workshop_component_bytes.Length);
			foreach(byte b in workshop_component_bytes){ buf.Write(b); }
		}
		

		yield return new WaitForEndOfFrame();
		progress = 0.5f;
		workshop_scr.SetProgress(progress);
		
		// Each joint section has a ushort count, then three ushorts per joint (from body, to body,
		// component), then one array per property in the order written below.
		buf.Write((ushort)hinge_joints.Count);
		Vector3[] hinge_anchors = new Vector3[hinge_joints.Count];
		Vector3[] hinge_axiss = new Vector3[hinge_joints.Count];
		bool[] hinge_usesprings = new bool[hinge_joints.Count];
		JointSpring[] hinge_springs = new JointSpring[hinge_joints.Count];
		bool[] hinge_usemotors = new bool[hinge_joints.Count];
		JointMotor[] hinge_motors = new JointMotor[hinge_joints.Count];
		bool[] hinge_uselimits = new bool[hinge_joints.Count];
		JointLimits[] hinge_limits = new JointLimits[hinge_joints.Count];
		
		for(int i=0;i<hinge_joints.Count;i++)
		{
			// Anchor and axis are converted to world space and then into a frame at the
			// from-body's centre with fixed_node's rotation and unit scale. The saved values are
			// therefore relative to the baked body rather than the original part.
			Vector3 hinge_from_bodie_center = workshop_scr.GetCenterFromParts(bodies[hinge_from_index[i]].parts.ToArray());
			Vector3 hinge_from_global_pos = hinge_joints[i].transform.TransformPoint(hinge_joints[i].anchor);
			Vector3 hinge_from_global_dir = hinge_joints[i].transform.TransformDirection(hinge_joints[i].axis);
			
			Matrix4x4 hinge_matrix = Matrix4x4.TRS(hinge_from_bodie_center,fixed_node.rotation,Vector3.one);
			hinge_anchors[i] = hinge_matrix.inverse.MultiplyPoint3x4(hinge_from_global_pos);
			hinge_axiss[i] = hinge_matrix.inverse.MultiplyVector(hinge_from_global_dir);	
			
			hinge_usesprings[i] = hinge_joints[i].useSpring;
			hinge_springs[i] = hinge_joints[i].spring;
			
			hinge_usemotors[i] = hinge_joints[i].useMotor;
			hinge_motors[i] = hinge_joints[i].motor;
			
			hinge_uselimits[i] = hinge_joints[i].useLimits;
			hinge_limits[i] = hinge_joints[i].limits;
			
			//and store bodie indexes
			buf.Write((ushort)hinge_from_index[i]);
			buf.Write((ushort)hinge_to_index[i]);
			buf.Write((ushort)hinge_component_index[i]);
			
		}
		
		WriteVector3Array16bit(hinge_anchors, buf);
		WriteVector3Array16bit(hinge_axiss, buf);
		WriteBoolArrayBytes(hinge_usesprings,buf);
		
		WriteJointSpringArrayBytes(hinge_springs,buf);
		
		WriteBoolArrayBytes(hinge_usemotors,buf);
		
		WriteJointMotorArrayBytes(hinge_motors,buf);
		
		WriteBoolArrayBytes(hinge_uselimits,buf);
		
		WriteJointLimitsArrayBytes(hinge_limits,buf);
		
		buf.Write((ushort)spring_joints.Count);
		Vector3[] spring_anchors = new Vector3[spring_joints.Count];
		float[] spring_springs = new float[spring_joints.Count];
		float[] spring_dampers = new float[spring_joints.Count];
		float[] spring_mindist = new float[spring_joints.Count];
		float[] spring_maxdist = new float[spring_joints.Count];
		
		for(int i=0;i<spring_joints.Count;i++)
		{
			// Same frame conversion as for hinges; a spring joint stores only its anchor, with no
			// axis.
			Vector3 spring_from_bodie_center = workshop_scr.GetCenterFromParts(bodies[spring_from_index[i]].parts.ToArray());
			Vector3 spring_from_global_pos = spring_joints[i].transform.TransformPoint(spring_joints[i].GetComponent<SpringJoint>().anchor);

			Matrix4x4 spring_matrix = Matrix4x4.TRS(spring_from_bodie_center,fixed_node.rotation,Vector3.one);
			spring_anchors[i] = spring_matrix.inverse.MultiplyPoint3x4(spring_from_global_pos);
			
			spring_springs[i] = spring_joints[i].spring;
			spring_dampers[i] = spring_joints[i].damper;
			spring_mindist[i] = spring_joints[i].minDistance;
			spring_maxdist[i] = spring_joints[i].maxDistance;
			
			//and store bodie indexes
			buf.Write((ushort)spring_from_index[i]);
			buf.Write((ushort)spring_to_index[i]);
			buf.Write((ushort)spring_component_index[i]);
		}
		
		WriteVector3Array16bit(spring_anchors, buf);
		WriteFloatArray16bit(spring_springs, buf);
		WriteFloatArray16bit(spring_dampers, buf);
		WriteFloatArray16bit(spring_mindist, buf);
		WriteFloatArray16bit(spring_maxdist, buf);
		
		buf.Write((ushort)char_joints.Count);
		Vector3[] char_anchors = new Vector3[char_joints.Count];
		Vector3[] char_axiss = new Vector3[char_joints.Count];
		SoftJointLimit[] char_lowtwistlimit = new SoftJointLimit[char_joints.Count];
		SoftJointLimit[] char_hightwistlimit = new SoftJointLimit[char_joints.Count];
		SoftJointLimit[] char_swing1limit = new SoftJointLimit[char_joints.Count];
		SoftJointLimit[] char_swing2limit = new SoftJointLimit[char_joints.Count];
		
		for(int i=0;i<char_joints.Count;i++)
		{
			// Anchor and axis use the same body-centred frame as the hinge section.
			Vector3 char_from_bodie_center = workshop_scr.GetCenterFromParts(bodies[char_from_index[i]].parts.ToArray());
			Vector3 char_from_global_pos = char_joints[i].transform.TransformPoint( char_joints[i].GetComponent<CharacterJoint>().anchor );
			Vector3 char_from_global_dir = char_joints[i].transform.TransformDirection( char_joints[i].GetComponent<CharacterJoint>().axis );
			
			Matrix4x4 char_matrix = Matrix4x4.TRS(char_from_bodie_center, fixed_node.rotation,Vector3.one);
			char_anchors[i] = char_matrix.inverse.MultiplyPoint3x4(char_from_global_pos);
			char_axiss[i] = char_matrix.inverse.MultiplyVector(char_from_global_dir);	
			
			char_lowtwistlimit[i] = char_joints[i].lowTwistLimit;
			char_hightwistlimit[i] = char_joints[i].highTwistLimit;
			char_swing1limit[i] = char_joints[i].swing1Limit;
			char_swing2limit[i] = char_joints[i].swing2Limit;
			
			//and store bodie indexes
			buf.Write((ushort)char_from_index[i]);
			buf.Write((ushort)char_to_index[i]);
			buf.Write((ushort)char_component_index[i]);
			
		}
		
		WriteVector3Array16bit(char_anchors, buf);
		WriteVector3Array16bit(char_axiss, buf);
		
		WriteSoftJointLimitsArrayBytes(char_lowtwistlimit,buf);
		
		WriteSoftJointLimitsArrayBytes(char_hightwistlimit,buf);
		
		WriteSoftJointLimitsArrayBytes(char_swing1limit,buf);
		
		WriteSoftJointLimitsArrayBytes(char_swing2limit,buf);
		
		
		buf.Write((ushort)config_joints.Count);
		Vector3[] config_anchors = new Vector3[config_joints.Count];
		Vector3[] config_axiss = new Vector3[config_joints.Count];
		Vector3[] config_secaxis = new Vector3[config_joints.Count];
		
		ConfigurableJointMotion[] config_xmotions = new ConfigurableJointMotion[config_joints.Count];
		ConfigurableJointMotion[] config_ymotions = new ConfigurableJointMotion[config_joints.Count];
		ConfigurableJointMotion[] config_zmotions = new ConfigurableJointMotion[config_joints.Count];
		
		ConfigurableJointMotion[] config_angxmotions = new ConfigurableJointMotion[config_joints.Count];
		ConfigurableJointMotion[] config_angymotions = new ConfigurableJointMotion[config_joints.Count];
		ConfigurableJointMotion[] config_angzmotions = new ConfigurableJointMotion[config_joints.Count];
		
		SoftJointLimit[] config_linearlimit = new SoftJointLimit[config_joints.Count];
		SoftJointLimit[] config_lowangularxlimits = new SoftJointLimit[config_joints.Count];
		SoftJointLimit[] config_highangularxlimits = new SoftJointLimit[config_joints.Count];
		SoftJointLimit[] config_angularylimits = new SoftJointLimit[config_joints.Count];
		SoftJointLimit[] config_angularzlimits = new SoftJointLimit[config_joints.Count];
		
		Vector3[] config_targetpositions = new Vector3[config_joints.Count];
		Vector3[] config_targetvelocitys = new Vector3[config_joints.Count];
		JointDrive[] config_xdrives = new JointDrive[config_joints.Count];
		JointDrive[] config_ydrives = new JointDrive[config_joints.Count];
		JointDrive[] config_zdrives = new JointDrive[config_joints.Count];
		
		Quaternion[] config_targetrotations = new Quaternion[config_joints.Count];
		Vector3[] config_targetangvelocities = new Vector3[config_joints.Count];		
		RotationDriveMode[] config_rotationdrivemodes = new RotationDriveMode[config_joints.Count];
		JointDrive[] config_angularxdrives = new JointDrive[config_joints.Count];
		JointDrive[] config_angularyzdrives = new JointDrive[config_joints.Count];
		JointDrive[] config_slerpdrives = new JointDrive[config_joints.Count];
		JointProjectionMode[] config_projectionmodes = new JointProjectionMode[config_joints.Count];
		
		for(int i=0;i<config_joints.Count;i++)
		{
			// Anchor, primary axis and secondary axis all use the same body-centred frame.
			Vector3 config_from_bodie_center = workshop_scr.GetCenterFromParts(bodies[config_from_index[i]].parts.ToArray());
			Vector3 config_from_global_pos = config_joints[i].transform.TransformPoint( config_joints[i].GetComponent<ConfigurableJoint>().anchor );
			Vector3 config_from_global_dir = config_joints[i].transform.TransformDirection( config_joints[i].GetComponent<ConfigurableJoint>().axis );
			Vector3 config_from_global_dir2 = config_joints[i].transform.TransformDirection( config_joints[i].GetComponent<ConfigurableJoint>().secondaryAxis );
			
			Matrix4x4 config_matrix = Matrix4x4.TRS(config_from_bodie_center,fixed_node.rotation,Vector3.one);
			config_anchors[i] = config_matrix.inverse.MultiplyPoint3x4(config_from_global_pos);
			config_axiss[i] = config_matrix.inverse.MultiplyVector(config_from_global_dir);	
			config_secaxis[i] = config_matrix.inverse.MultiplyVector(config_from_global_dir2);	
			
			config_xmotions[i] = config_joints[i].xMotion;
			config_ymotions[i] = config_joints[i].yMotion;
			config_zmotions[i] = config_joints[i].zMotion;
			config_angxmotions[i] = config_joints[i].angularXMotion;
			config_angymotions[i] = config_joints[i].angularYMotion;
			config_angzmotions[i] = config_joints[i].angularZMotion;
			
			config_linearlimit[i] = config_joints[i].linearLimit;
			config_lowangularxlimits[i] = config_joints[i].lowAngularXLimit;
			config_highangularxlimits[i] = config_joints[i].highAngularXLimit;
			config_angularylimits[i] = config_joints[i].angularYLimit;
			config_angularzlimits[i] = config_joints[i].angularZLimit;
			
			config_targetpositions[i] = config_joints[i].targetPosition;
			config_targetvelocitys[i] = config_joints[i].targetVelocity;
			config_xdrives[i] = config_joints[i].xDrive;
			config_ydrives[i] = config_joints[i].yDrive;
			config_zdrives[i] = config_joints[i].zDrive;
			
			//target rotations should not be euler angles!
			config_targetrotations[i] = config_joints[i].targetRotation;
			config_targetangvelocities[i] = config_joints[i].targetAngularVelocity;
			config_rotationdrivemodes[i] = config_joints[i].rotationDriveMode;
			config_angularxdrives[i] = config_joints[i].angularXDrive;
			config_angularyzdrives[i] = config_joints[i].angularYZDrive;
			config_slerpdrives[i] = config_joints[i].slerpDrive;
			
			config_projectionmodes[i] = config_joints[i].projectionMode;
			
			//and store bodie indexes
			buf.Write((ushort)config_from_index[i]);
			buf.Write((ushort)config_to_index[i]);
			buf.Write((ushort)config_component_index[i]);
		}
		
		WriteVector3Array16bit(config_anchors, buf);
		WriteVector3Array16bit(config_axiss, buf);
		WriteVector3Array16bit(config_secaxis, buf);
		
		WriteJointMotionArrayBytes(config_xmotions,buf);
		
		WriteJointMotionArrayBytes(config_ymotions,buf);
		
		WriteJointMotionArrayBytes(config_zmotions,buf);

		WriteJointMotionArrayBytes(config_angxmotions,buf);

		WriteJointMotionArrayBytes(config_angymotions,buf);

		WriteJointMotionArrayBytes(config_angzmotions,buf);
		
		WriteSoftJointLimitsArrayBytes(config_linearlimit,buf);

		WriteSoftJointLimitsArrayBytes(config_lowangularxlimits,buf);

		WriteSoftJointLimitsArrayBytes(config_highangularxlimits,buf);

		WriteSoftJointLimitsArrayBytes(config_angularylimits,buf);

		WriteSoftJointLimitsArrayBytes(config_angularzlimits,buf);
		
		WriteVector3Array16bit(config_targetpositions, buf);
		WriteVector3Array16bit(config_targetvelocitys, buf);
		
		WriteJointDriveArrayBytes(config_xdrives,buf);

		WriteJointDriveArrayBytes(config_ydrives,buf);

		WriteJointDriveArrayBytes(config_zdrives,buf);
		
		WriteQuaternionArray16bit(config_targetrotations,buf);

		WriteVector3Array16bit(config_targetangvelocities, buf);
		
		WriteRotationDriveModeArrayBytes(config_rotationdrivemodes,buf);

		WriteJointDriveArrayBytes(config_angularxdrives,buf);

		WriteJointDriveArrayBytes(config_angularyzdrives,buf);

		WriteJointDriveArrayBytes(config_slerpdrives,buf);
		
		WriteProjectionModeArrayBytes(config_projectionmodes,buf);
		
		// Closing flushes the writer. MemoryStream.ToArray still returns the buffered bytes after
		// the stream is closed.
		buf.Close();

		yield return new WaitForEndOfFrame();
		progress = 0.8f;
		workshop_scr.SetProgress(progress);
	
		// FileMode.Create overwrites any earlier bake with the same name.
		FileStream fs_mesh = new FileStream(asset_vehicle_url + filename+".txt",FileMode.Create);
		fs_mesh.Write(stream.ToArray(),0,stream.ToArray().Length);
		fs_mesh.Close();

		//Cleanup...
		ClearAll();
		yield return new WaitForEndOfFrame();
		
		workshop_scr.EndProgressBar();
		StartCoroutine(LoadVehicleEditable("/temp/"+temp_filename));

		vehicle_bake_indicator.SendMessage("Play",true);
	}

	//this saves all vehicle information like position, rotation, and which parts are connected to which parts so that it can later be loaded, changed or put into a cvf file.
	private void SaveVehicleEditable(string filename)
	{
		Debug.Log("started saveing editable vehciel");
		// Loose physics parts are destroyed first, and only what GetConnected reports from
		// fixed_node is recorded, so unattached parts are not saved.
		ClearAllInPhysics();
		List<Transform> all_parts = workshop_scr.GetConnected(fixed_node,true);
		List<Vector3> parts_positions = new List<Vector3>();
		List<Vector3> parts_rotations = new List<Vector3>();
		List<string> parts_names = new List<string>();
		List<string> parts_paths = new List<string>();
		List<string> component_IDs = new List<string>();

		//save component informations into binary arrays so that they can later be loaded and used

		foreach(Transform part in all_parts)
		{
			//save position rotation and name in arrays
			Vector3 part_pos = fixed_node.InverseTransformPoint(part.position);
			Vector3 part_rot = part.eulerAngles - fixed_node.eulerAngles;
			string part_name = part.gameObject.name;

			parts_positions.Add(part_pos);
			parts_rotations.Add(part_rot);
			parts_names.Add(part_name);

			//save paths and store in arrays
			string partRotators = string.Empty;

			// Every connector holding a child on the connector_rotator layer adds
			// "node/connector*" to the part's path string. A part with two connections gives
			// "nodeA/x*nodeB/y*", and the trailing '*' leaves an empty last element that the
			// loader skips.
			foreach(Transform child in part){
				foreach(Transform child2 in child){
					foreach(Transform child3 in child2){
						if(child3.gameObject.layer == LayerMask.NameToLayer("connector_rotator")){ partRotators += child.gameObject.name + "/" + child2.gameObject.name + "*";	//unnessecary child at end...
						}
					}
				}
			}
			parts_paths.Add(partRotators);

			//find components and save their ID's as well
			workshop_component[] components = part.GetComponentsInChildren<workshop_component>();
			// IDs are collected in part order and then child order. The loader hands them back in
			// the same order across type3 parts only, so that order must match between save and
			// load.
			foreach(workshop_component wc in components) {
				component_IDs.Add(wc.GetValue("ID"));
			}
		}

		//write file and start saveing to editable.
		MemoryStream stream = new MemoryStream();
		BinaryWriter buf = new BinaryWriter(stream);

		//save total pieces of all parts this is supposed to contain and total amount of workshop components
		ushort total_pieces = (ushort)parts_positions.Count;
		buf.Write(total_pieces);

		ushort total_components = (ushort)component_IDs.Count;
		buf.Write(total_components);

		//save all in a binary file.
		WriteVector3Array16bit(parts_positions.ToArray(), buf);
		WriteVector3Array16bit(parts_rotations.ToArray(), buf);

		WriteStringArrayBytes(parts_names.ToArray(), buf);
		WriteStringArrayBytes(parts_paths.ToArray(), buf);
		WriteStringArrayBytes(component_IDs.ToArray(),buf);
				
		buf.Close();

		FileStream fs = new FileStream(asset_vehicle_editable_url + filename+".txt",FileMode.Create);
		fs.Write(stream.ToArray(),0,stream.ToArray().Length);
		fs.Close();
		
		vehicle_save_indicator.SendMessage("Play",true);
		Debug.Log("ended saveing editable vehciel" + total_pieces.ToString());
	}

	//this loads a editable vehicle. seperated from previous function
	private IEnumerator LoadVehicleEditable(string filename)
	{
		float progress = 0.0f;
		workshop_scr.InitializeProgressBar("Loading Editable vehicle");
		// The current assembly is cleared and one frame is waited so the old parts are gone before
		// new ones spawn.
		ClearAll();
		yield return new WaitForEndOfFrame();

		//open file and push everything inside a stream
		byte[] text = File.ReadAllBytes(asset_vehicle_editable_url + filename+".txt");		
		BinaryReader buf = new BinaryReader(new MemoryStream(text));
		
		// Reads the layout that SaveVehicleEditable writes, field by field in the same order.
		int part_count = buf.ReadUInt16();
		int comp_count = buf.ReadUInt16();

		Vector3[] local_positions = new Vector3[part_count];
		ReadVector3Array16bit(local_positions, buf);
		Vector3[] local_eulers = new Vector3[part_count];
		ReadVector3Array16bit(local_eulers, buf);

		string[] part_filenames = new string[part_count];
		ReadStringArrayBytes(part_filenames, buf);
		string[] rotator_paths = new string[part_count];
		ReadStringArrayBytes(rotator_paths, buf);
		string[] component_IDs = new string[comp_count];
		ReadStringArrayBytes(component_IDs, buf);

		buf.Close();

		yield return new WaitForEndOfFrame();
		progress = 0.3f;
		workshop_scr.SetProgress(progress);

		//spawn vehicle
		Transform[] parts = new Transform[part_count + 1];
		List<Transform> parts_list = new List<Transform>();

		int wsc_i = 0;
		for(int i = 0 ;i<part_count;i++)
		{
			Transform new_part = null;
			string filen = part_filenames[i];
			// The prefix is matched with Contains, but Remove(0,11) strips the first 11
			// characters, which is correct only when the prefix starts the name.
			if(filen.Contains("type1_ycsf_")){ 
				new_part = CreatePart(filen.Remove(0,11));
			}
			else if(filen.Contains("type2_ycsf_")){
				new_part = CreateChassis(filen.Remove(0,11));
			}
			else if(filen.Contains("type3_ycsf_")){
				new_part = CreateCPart(filen.Remove(0,11));

				//setting workshop settings...
				workshop_component[] comp_scrs = new_part.GetComponentsInChildren<workshop_component>();
				// wsc_i runs across all type3 parts, handing out the saved IDs in the order their
				// components are found.
				foreach(workshop_component wsc in comp_scrs) { 
					wsc.Initialize();
					wsc.SetValue("ID",component_IDs[wsc_i]);
					wsc_i++;
				}

				//get all parts connected joints if its a joint
				if(new_part.gameObject.tag == "joint")
				{
					Transform[] connected_joint_parts = workshop_scr.GetConnected(new_part,true).ToArray();
					foreach(Transform connected_joint_part in connected_joint_parts)
					{
						connected_joint_part.rigidbody.isKinematic = true;
						parts_list.Add(connected_joint_part);
					}
				}

			}

			if(new_part != null)
			{
				//set position, rotation, let it be a non phy part (set) and put it in the editable thing...
				new_part.position = fixed_node.TransformPoint(local_positions[i]);
				new_part.eulerAngles = fixed_node.eulerAngles + local_eulers[i];
				new_part.parent = vehicle_container;
				new_part.rigidbody.isKinematic = true;
				new_part.gameObject.layer = LayerMask.NameToLayer("phy_part");

				parts_list.Add(new_part);
			}

			parts[i] = new_part;
		}
		parts[part_count] = fixed_node;
		parts_list.Add(fixed_node);


		//connect all connectors that were made previously
		yield return new WaitForEndOfFrame();
		progress = 0.6f;
		workshop_scr.SetProgress(progress);

		//setting every part parent... doublechecking
		foreach(Transform part in parts_list){
			if(part!=null && part.parent!=vehicle_container){ part.parent = vehicle_container; }
		}

		//activating node children that should be active at start
		foreach(Transform part in vehicle_container){
			foreach(Transform child in part){
				if( child.gameObject.name.Contains("node") && child.GetComponent<set_active_at_start>()!=null)
				{ SetActiveRecursively(child.gameObject,true); }
			}

		}

		// For each saved "node/connector" path, a rotator is placed at that connector.
		// GetConnectedSideFromPosition then finds the matching connector among parts_list, and a
		// FixedJoint on that connector's part holds parts[i]. Looping to Length-1 skips the empty
		// element after the final '*', and an empty path string yields no iterations.
		for(int i = 0;i<part_count;i++)
		{
			string[] paths = rotator_paths[i].Split('*');
			if(parts[i]!=null)
			{
				for(int e=0;e<paths.Length-1;e++)
				{
					string path = paths[e];
					Transform new_rotator = Instantiate(connector_rotator,Vector3.zero,Quaternion.identity) as Transform;
					new_rotator.parent = parts[i].Find(path);
					new_rotator.localPosition = Vector3.zero;
					new_rotator.localEulerAngles = Vector3.zero;
					
					Transform connector_side = workshop_scr.GetConnectedSideFromPosition(new_rotator.position, new_rotator.parent, parts_list.ToArray());
					if(connector_side!=null)
					{
						FixedJoint new_fixedjoint = connector_side.parent.parent.gameObject.AddComponent<FixedJoint>();
						new_fixedjoint.connectedBody = parts[i].rigidbody;
					}
				}
			}
		}
		
		yield return new WaitForEndOfFrame();
		progress = 0.8f;
		workshop_scr.SetProgress(progress);

		yield return new WaitForEndOfFrame();
		progress = 0.9f;
		workshop_scr.SetProgress(progress);

		yield return new WaitForEndOfFrame();
		workshop_scr.EndProgressBar();
	}

	private bool CheckVehiclePartbyName(string nam)
	{
		// Returns true when a Transform prefab under Resources/Cparts has exactly this name; the
		// comparison is case-sensitive.
		Object[] resources = Resources.LoadAll("Cparts",typeof(Transform));
		foreach(Transform part in resources)
		{
			if(nam == part.gameObject.name) { return true; }
		}
		return false;
	}

	public void ClearAllInPhysics()
	{
		// Only direct children of the container are checked. Non-kinematic ones other than
		// fixed_node are destroyed, and the destruction takes effect at the end of the frame.
		foreach(Transform child in vehicle_container){
			if( child != fixed_node && child.rigidbody.isKinematic==false ) { Destroy(child.gameObject); }
		}
	}

	public void ClearAll()
	{
		// The ghost, fixed_node's FixedJoints and every other direct child of the container are
		// destroyed, leaving only fixed_node in place.
		if(cur_ghost!=null){Destroy(cur_ghost.gameObject);}

		FixedJoint[] joints = fixed_node.GetComponents<FixedJoint>(); 	//destroy all things that connect to rigidbodies
		foreach(FixedJoint fj in joints){ Destroy(fj); }
		
		foreach(Transform child in vehicle_container){ //destroy all parts.
			if(child != fixed_node){
				Destroy(child.gameObject);
			}
		}
	}

	public void ClearAllAsk(){

		// Shows a confirmation prompt and names ShureClearAll on this transform as its target.
		workshop_scr.AskIfShure("clear all");
		workshop_scr.SetShureTarget("ShureClearAll",transform);
	}

	void ShureClearAll(){
		// Confirmed clear: everything is removed and the prompt is acknowledged.
		ClearAll();
		workshop_scr.OkShure();
	}

	public string GetNewFilename()
	{
		// Builds year_monthday_hour_minute_second_millisecond_random. Month and day are joined
		// without a separator or padding, and the last field is a random integer in [0,
		// 1000000000).
		System.DateTime mt = System.DateTime.Now;
		return mt.Year.ToString()+"_"+mt.Month.ToString()+mt.Day.ToString()+"_"+mt.Hour.ToString()+"_"+mt.Minute.ToString()+"_"+mt.Second.ToString()+"_"+mt.Millisecond.ToString() +"_"+ Random.Range(0,1000000000).ToString() ;
	}

	////////////////////////////compression functions /////////////////////////////////////////////////////////////////////////
	///Simple way older mainmem usage friendly version:
	private static void WriteProjectionModeArrayBytes(JointProjectionMode[] arr, BinaryWriter buf)
	{
		// Each mode is written as its UTF-16 name after a ushort byte length, with "None" for any
		// value not listed. For example, "PositionOnly" is 12 characters, so it writes 24 and then
		// 24 bytes.
		foreach(JointProjectionMode pm in arr){
			string v="None"; switch(pm){ case JointProjectionMode.PositionAndRotation: v = "PositionAndRotation"; break; case JointProjectionMode.PositionOnly: v="PositionOnly"; break;}
			byte[] str = System.Text.Encoding.Unicode.GetBytes(v);
			buf.Write((ushort)str.Length);
			foreach(byte b in str){buf.Write(b);}
		}
	}

	private static void WriteJointMotionArrayBytes(ConfigurableJointMotion[] arr, BinaryWriter buf)
	{
		foreach(ConfigurableJointMotion cm in arr){
			// Same string encoding as above, with "Free" for values other than Limited and Locked.
			string v="Free"; switch(cm){ case ConfigurableJointMotion.Limited: v = "Limited"; break; case ConfigurableJointMotion.Locked: v="Locked"; break;}
			byte[] str = System.Text.Encoding.Unicode.GetBytes(v);
			buf.Write((ushort)str.Length);
			foreach(byte b in str){buf.Write(b);}
		}
	}

	private static void WriteRotationDriveModeArrayBytes(RotationDriveMode[] arr, BinaryWriter buf)
	{
		foreach(RotationDriveMode rm in arr){
			// Same string encoding, with "Slerp" for every mode except XYAndZ.
			string v="Slerp"; switch(rm){ case RotationDriveMode.XYAndZ: v = "XYAndZ"; break;}
			byte[] str = System.Text.Encoding.Unicode.GetBytes(v);
			buf.Write((ushort)str.Length);
			foreach(byte b in str){buf.Write(b);}
		}
	}

	private static void WriteJointDriveArrayBytes(JointDrive[] arr, BinaryWriter buf)
	{
		foreach(JointDrive jd in arr){
			// Each drive is written as its mode name (UTF-16, length-prefixed, "None" by default)
			// followed by spring, damper and maximum force as 32-bit floats.
			string v="None"; switch(jd.mode){ case JointDriveMode.Position: v="Position"; break; case JointDriveMode.PositionAndVelocity: v="PositionAndVelocity"; break; case JointDriveMode.Velocity: v="Velocity"; break;}
			byte[] str = System.Text.Encoding.Unicode.GetBytes(v);
			buf.Write((ushort)str.Length);
			foreach(byte b in str){buf.Write(b);}
			buf.Write(jd.positionSpring);
			buf.Write(jd.positionDamper);
			buf.Write(jd.maximumForce);
		}
	}

	private static void WriteJointSpringArrayBytes(JointSpring[] arr, BinaryWriter buf)
	{
		foreach(JointSpring js in arr){
			// Three 32-bit floats per spring, 12 bytes each.
			buf.Write(js.spring);
			buf.Write(js.damper);
			buf.Write(js.targetPosition);
		}
	}

	private static void WriteJointMotorArrayBytes(JointMotor[] arr, BinaryWriter buf)
	{
		foreach(JointMotor jd in arr){
			// Two floats followed by freeSpin as a ushort 0 or 1, 10 bytes each.
			buf.Write(jd.targetVelocity);
			buf.Write(jd.force);
			
			int jmb=0;
			if(jd.freeSpin==true) {jmb = 1;}
			buf.Write(((ushort)jmb));
		}
	}

	private static void WriteJointLimitsArrayBytes(JointLimits[] arr, BinaryWriter buf)
	{
		foreach(JointLimits jl in arr){
			// Four floats per limit, in min, minBounce, max, maxBounce order.
			buf.Write(jl.min);
			buf.Write(jl.minBounce);
			buf.Write(jl.max);
			buf.Write(jl.maxBounce);
		}
	}
	
	private static void WriteSoftJointLimitsArrayBytes(SoftJointLimit[] arr, BinaryWriter buf)
	{
		foreach(SoftJointLimit jl in arr){
			// Four floats per limit, in limit, bounciness, spring, damper order.
			buf.Write(jl.limit);
			buf.Write(jl.bounciness);
			buf.Write(jl.spring);
			buf.Write(jl.damper);
		}
	}

	private static void WriteBoolArrayBytes(bool[] arr, BinaryWriter buf)
	{
		foreach(bool bl in arr)
		{
			// Each bool takes a 2-byte ushort, 1 or 0.
			int val = 0;
			if (bl==true){val=1;}
			buf.Write((ushort)val);
		}
	}

	private static void WriteStringArrayBytes(string[] arr, BinaryWriter buf)
	{
		foreach(string str in arr)
		{
			// Encoding.Unicode writes UTF-16 little-endian, so the ushort prefix counts bytes, two
			// per character here: "ab" is written as 4 followed by 4 bytes.
			byte[] cs = System.Text.Encoding.Unicode.GetBytes(str);
			ushort csl = (ushort)cs.Length;
			buf.Write((ushort)csl);
			foreach(byte b in cs) { buf.Write(b); }
		}
	}

	//short version of 3 vector compression.. , only 3 bytes pear vectors (range of plus minus 1)
	private static void WriteVector3ArrayBytes(Vector3[] arr, BinaryWriter buf)
	{
		foreach(Vector3 vec in arr)
		{
			byte cx = (byte)Mathf.Clamp(vec.x*127.0f+128.0f,0.0f,255.0f);
			byte cy = (byte)Mathf.Clamp(vec.y*127.0f+128.0f,0.0f,255.0f);
			byte cz = (byte)Mathf.Clamp(vec.z*127.0f+128.0f,0.0f,255.0f);
			buf.Write(cx);
			buf.Write(cy);
			buf.Write(cz);
		}
	}


	//Compression function suitable for small mesh stuff and such of several hundreds of vertices...
	//stores the bounds once and every vector as 3 ushorts within those bounds
	private static void WriteVector3Array16bit(Vector3[] arr, BinaryWriter buf)
	{
		// Nothing is written for an empty array, not even the bounds, and the reader returns early
		// the same way.
		if(arr.Length==0) {return;}
		
		// The bounds start 0.001 wide around the first element, so no axis range is ever zero and
		// the divisions below stay finite even when all values are equal.
		Bounds bnds = new Bounds(arr[0], new Vector3(0.001f,0.001f,0.001f));
		
		for(int i = 0;i<arr.Length;i++){
			bnds.Encapsulate(arr[i]);
		}
		Vector3 lowBound = bnds.min;
		Vector3 highBound = bnds.max;
		
		// Min and max are interleaved per axis as floats (low.x, high.x, low.y, and so on), the
		// order ReadVector3Array16bit expects.
		buf.Write(lowBound.x);
		buf.Write(highBound.x);
		buf.Write(lowBound.y);
		buf.Write(highBound.y);
		buf.Write(lowBound.z);
		buf.Write(highBound.z);
		
		for(int i = 0;i<arr.Length;i++){
			// Each component becomes its fraction of the range times 65535, clamped and truncated.
			// For example, with x bounds -0.0005 to 2, x = 1 gives 1.0005/2.0005 * 65535, which
			// truncates to 32775 and decodes back to about 0.99998. The error is at most one step
			// of range/65535.
			float cumx = (arr[i].x-lowBound.x)/(highBound.x-lowBound.x);
			float cumy = (arr[i].y-lowBound.y)/(highBound.y-lowBound.y);
			float cumz = (arr[i].z-lowBound.z)/(highBound.z-lowBound.z);
			
			cumx = Mathf.Clamp(cumx*65535.0f,0.0f,65535.0f);
			cumy = Mathf.Clamp(cumy*65535.0f,0.0f,65535.0f);
			cumz = Mathf.Clamp(cumz*65535.0f,0.0f,65535.0f);
			
			ushort sumx = (ushort) cumx;
			ushort sumy = (ushort) cumy;
			ushort sumz = (ushort) cumz;
			
			buf.Write(sumx);
			buf.Write(sumy);
			buf.Write(sumz);
		}
	}

	private static void WriteVector2Array16bit(Vector2[] arr, BinaryWriter buf)
	{
		if(arr.Length==0) {return;}
		
		Vector2 lowBound = arr[0] - new Vector2(0.001f,0.001f);
		Vector2 highBound = arr[0] + new Vector2(0.001f,0.001f);
		
		for(int i = 0;i<arr.Length;i++){
			lowBound.x = Mathf.Min(lowBound.x,arr[i].x);
			lowBound.y = Mathf.Min(lowBound.y,arr[i].y);
			
			highBound.x = Mathf.Max(highBound.x,arr[i].x);
			highBound.y = Mathf.Max(highBound.y,arr[i].y);
		}
		
		buf.Write(lowBound.x);
		buf.Write(highBound.x);
		buf.Write(lowBound.y);
		buf.Write(highBound.y);
		
		for(int i = 0;i<arr.Length;i++){
			float cumx = (arr[i].x-lowBound.x)/(highBound.x-lowBound.x);
			float cumy = (arr[i].y-lowBound.y)/(highBound.y-lowBound.y);

			cumx = cumx*65535.0f;
			cumy = cumy*65535.0f;
			
			ushort sumx = (ushort) cumx;
			ushort sumy = (ushort) cumy;
			
			buf.Write(sumx);
			buf.Write(sumy);			
		}
	}

	private static void WriteQuaternionArray16bit(Quaternion[] arr, BinaryWriter buf)
	{
		if(arr.Length==0) {return;}
		// Writes x, y, z and w as full 32-bit floats, 16 bytes per quaternion, with no range
		// compression.
		for(int i=0;i<arr.Length;i++){
			float vx = arr[i].x;
			float vy = arr[i].y;
			float vz = arr[i].z;
			float vw = arr[i].w;
			
			buf.Write(vx);
			buf.Write(vy);
			buf.Write(vz);
			buf.Write(vw);
		}
	}

	private static void WriteFloatArray16bit(float[] arr, BinaryWriter buf)
	{
		if(arr.Length==0) {return;}

		// Writes each value as a full 32-bit float, 4 bytes, with nothing at all for an empty
		// array.
		foreach(float f in arr)
		{
			buf.Write(f);
		}
	}

	private static void ReadJointMotionArrayBytes(ConfigurableJointMotion[] arr, BinaryReader buf)
	{
		// Reverses the motion string encoding. An unrecognised name leaves that element at its
		// existing value.
		for(int i=0,n=arr.Length;i<n;i++){
			ushort str_l = buf.ReadUInt16();
			byte[] b = new byte[str_l];
			for(int j=0;j<str_l;j++) { b[j] = buf.ReadByte(); }
			string str = System.Text.Encoding.Unicode.GetString(b);
			switch(str){case "Free": arr[i] = ConfigurableJointMotion.Free; break; case "Limited": arr[i] = ConfigurableJointMotion.Limited; break; case "Locked": arr[i] = ConfigurableJointMotion.Locked; break; }
		}
	}
	
	private static void ReadProjectionModeArrayBytes(JointProjectionMode[] arr, BinaryReader buf)
	{
		// Reverses the projection-mode string encoding, leaving unknown names untouched.
		for(int i=0,n=arr.Length;i<n;i++){
			ushort str_l = buf.ReadUInt16();
			byte[] b = new byte[str_l];
			for(int j=0;j<str_l;j++) { b[j] = buf.ReadByte(); }
			string str = System.Text.Encoding.Unicode.GetString(b);
			switch(str){case "None": arr[i] = JointProjectionMode.None; break; case "PositionAndRotation": arr[i] = JointProjectionMode.PositionAndRotation; break; case "PositionOnly": arr[i] = JointProjectionMode.PositionOnly; break; }
		}
	}

	private static void ReadRotationDriveModeArrayBytes(RotationDriveMode[] arr, BinaryReader buf)
	{
		// Reverses the rotation-drive string encoding, leaving unknown names untouched.
		for(int i=0,n=arr.Length;i<n;i++){
			ushort str_l = buf.ReadUInt16();
			byte[] b = new byte[str_l];
			for(int j=0;j<str_l;j++) { b[j] = buf.ReadByte(); }
			string str = System.Text.Encoding.Unicode.GetString(b);
			switch(str){case "Slerp": arr[i] = RotationDriveMode.Slerp; break; case "XYAndZ": arr[i] = RotationDriveMode.XYAndZ; break; }
		}
	}
	
	private static void ReadJointDriveArrayBytes(JointDrive[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++){
			
			// Reads the mode name first, then the three floats in the order
			// WriteJointDriveArrayBytes writes them.
			ushort str_l = buf.ReadUInt16();
			byte[] b = new byte[str_l];
			for(int j=0;j<str_l;j++) { b[j] = buf.ReadByte(); }
			string str = System.Text.Encoding.Unicode.GetString(b);
			switch(str){case "None": arr[i].mode = JointDriveMode.None; break; case "Position": arr[i].mode =  JointDriveMode.Position; break; case "PositionAndVelocity": arr[i].mode = JointDriveMode.PositionAndVelocity; break;
				case "Velocity": arr[i].mode = JointDriveMode.Velocity; break; }

			arr[i].positionSpring = buf.ReadSingle();
			arr[i].positionDamper = buf.ReadSingle();
			arr[i].maximumForce = buf.ReadSingle();
		}
	}
	
	private static void ReadJointSpringArrayBytes(JointSpring[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++){

			// Reads three floats per spring, in the writer's order.
			arr[i].spring = buf.ReadSingle();
			arr[i].damper = buf.ReadSingle();
			arr[i].targetPosition = buf.ReadSingle();
		} 
	}
	
	private static void ReadJointMotorArrayBytes(JointMotor[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++){
			

				arr[i].targetVelocity = buf.ReadSingle();
				arr[i].force = buf.ReadSingle();
				
				// Any nonzero ushort is read as freeSpin true.
				int b = buf.ReadUInt16();
				arr[i].freeSpin=true;
				if(b == 0){arr[i].freeSpin = false;}

		} 

	}
	
	private static void ReadJointLimitsArrayBytes(JointLimits[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++){
			// Reads four floats per limit, in the writer's order.
			arr[i].min = buf.ReadSingle();
			arr[i].minBounce = buf.ReadSingle();
			arr[i].max = buf.ReadSingle();
			arr[i].maxBounce = buf.ReadSingle();
		}
	}

	private static void ReadSoftJointLimitsArrayBytes(SoftJointLimit[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++){
			// Reads four floats per soft limit, in the writer's order.
			arr[i].limit = buf.ReadSingle();
			arr[i].bounciness = buf.ReadSingle();
			arr[i].spring = buf.ReadSingle();
			arr[i].damper = buf.ReadSingle();
		}
	}


	private static void ReadBoolArrayBytes(bool[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++)
		{
			
			arr[i] = true;
			// Any nonzero ushort is read as true.
			int val = buf.ReadUInt16();
			if (val==0){arr[i]=false;}
		}
	}

	private static void ReadStringArrayBytes(string[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++)
		{
			// Reads a ushort byte count and then that many bytes decoded as UTF-16 little-endian,
			// mirroring WriteStringArrayBytes.
			ushort arrlen=buf.ReadUInt16();
			byte[] bgets = new byte[arrlen];
			for(int j=0;j<bgets.Length;j++){ bgets[j] = buf.ReadByte();	}
			arr[i] = System.Text.Encoding.Unicode.GetString(bgets);
		}
	}

	//positional compression
	private static void ReadVector3ArrayBytes(Vector3[] arr, BinaryReader buf)
	{
		for(int i=0,n=arr.Length;i<n;i++)
		{
			byte x = buf.ReadByte();
			byte y = buf.ReadByte();
			byte z = buf.ReadByte();
			
			float fvx = (float)(x-128.0f)/127.0f;
			float fvy = (float)(y-128.0f)/127.0f;
			float fvz = (float)(z-128.0f)/127.0f;
			
			arr[i] = new Vector3(fvx,fvy,fvz);
		}
	}

	//compression for large arrays.. favours precision over performance
	private static void ReadVector3Array16bit(Vector3[] arr, BinaryReader buf)
	{
		// The caller sizes the array from a count read earlier. An empty array reads nothing,
		// matching the writer.
		int n = arr.Length;
		if(n==0){return;}
		
		Vector3 lowBound;
		lowBound.x = buf.ReadSingle();
		Vector3 highBound;
		highBound.x = buf.ReadSingle();
		
		lowBound.y = buf.ReadSingle();
		highBound.y = buf.ReadSingle();
		
		lowBound.z = buf.ReadSingle();
		highBound.z = buf.ReadSingle();
		
		for(int i=0;i<n;i++) 
		{
			ushort fvx = buf.ReadUInt16();
			ushort fvy = buf.ReadUInt16();
			ushort fvz = buf.ReadUInt16();
			
			// Each ushort is scaled back into its axis range. For example, 32775 with range
			// -0.0005 to 2 gives about 0.99998.
			float x = (((float)fvx/65535.0f) *(highBound.x-lowBound.x)) + lowBound.x;
			float y = (((float)fvy/65535.0f) *(highBound.y-lowBound.y)) + lowBound.y;
			float z = (((float)fvz/65535.0f) *(highBound.z-lowBound.z)) + lowBound.z;
			
			arr[i] = new Vector3(x,y,z);
		}
	}

	private static void ReadVector2Array16bit(Vector2[] arr, BinaryReader buf)
	{
		int n = arr.Length;
		if(n==0){return;}
		
		Vector2 lowBound;
		lowBound.x = buf.ReadSingle();
		Vector2 highBound;
		highBound.x = buf.ReadSingle();
		
		lowBound.y = buf.ReadSingle();
		highBound.y = buf.ReadSingle();
		
		for(int i=0;i<n;i++) 
		{
			ushort fvx = buf.ReadUInt16();
			ushort fvy = buf.ReadUInt16();
			
			float x = (((float)fvx/65535.0f) *(highBound.x-lowBound.x)) + lowBound.x;
			float y = (((float)fvy/65535.0f) *(highBound.y-lowBound.y)) + lowBound.y;

			arr[i] = new Vector2(x,y);
		}
	}

	private static void ReadQuaternionArray16bit(Quaternion[] arr, BinaryReader buf)
	{
		int n = arr.Length;
		// Reads four floats per quaternion in x, y, z, w order.
		if(n==0){return;}
		
		for(int i=0;i<n;i++) 
		{
			float cvx = buf.ReadSingle();
			float cvy = buf.ReadSingle();
			float cvz = buf.ReadSingle();
			float cvw = buf.ReadSingle();

			arr[i] = new Quaternion(cvx,cvy,cvz,cvw);
		}
	}

	private static void ReadFloatArray16bit(float[] arr, BinaryReader buf)
	{
		int n = arr.Length;
		// Reads one 32-bit float per element, and nothing when the array is empty.
		if(n==0){return;}
		
		for(int i=0;i<n;i++) 
		{
			arr[i] = buf.ReadSingle();
		}
	}

	void SetActiveRecursively(GameObject obj, bool bl)
	{
		// Sets every descendant's own active flag as well, so later code that checks a child's
		// activeSelf sees the same state as the root.
		obj.SetActive(bl);
		foreach(Transform t in obj.transform){
			SetActiveRecursively(t.gameObject, bl);
		}
	}
}
