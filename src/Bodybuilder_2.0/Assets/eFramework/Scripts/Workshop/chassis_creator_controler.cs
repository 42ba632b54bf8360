/*
 * Runs the chassis editor. Parts are built from mesh and node files in the current vehicle's
 * folder and dropped into chassis_container as loose physics bodies. Clicking two connectors, on
 * parts where exactly one is kinematic, joins them through workshop_controler.Connect, a
 * FixedJoint and a rotator marker. Update routes clicks to selection, connection, rotation,
 * breaking and a drag-to-measure tool, while HandleHoverMaterials tints hovered connectors and
 * passes a see-through ghost of the selected loose part to Connect as a preview. The selection,
 * ghost and hover fields are shared by both, and the clear methods reset them. Layouts are saved
 * relative to fixed_node in a compact binary editable format or baked into one flattened mesh;
 * OnEnable must run first, since it sets the input, paths and workshop_scr reference that
 * everything else uses.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;

public class chassis_creator_controler : MonoBehaviour
{
	/// <summary>
	/// Button ids passed to eInput: select drives picking, connecting, rotating and the measure
	/// drag, while deselect only breaks connections at a rotator.
	/// </summary>
	const int button_edit_select = 14;
	const int button_edit_deselect = 16;
	
	/// <summary>
	/// Layers that the measure tool's four arrows raycast against to find the distance to the
	/// nearest collider.
	/// </summary>
	public LayerMask connector_layer;
	
	public Transform menu_camera;
	public Transform empty_chassis;
	public Transform chassis_container;
	public Transform chassis_node;
	
	public Transform empty_chassis_part;
	public Transform connector_rotator;
	public Transform measure_tool;
	
	public Material ghost_mat;
	
	/// <summary>
	/// Root of the kinematic assembly. Saved positions and angles are stored relative to it, the
	/// clear methods never destroy it, and MovePart moves it together with everything connected.
	/// </summary>
	public Transform fixed_node;
	/// <summary>
	/// Prefab placed at fixed_node's pose during baking and flattened together with the parts in
	/// fixed_node's place.
	/// </summary>
	public Transform fixed_node_replacer;
	
	public AudioClip connect_sound;
	public AudioClip break_sound;
	public AudioClip rotate_sound;
	public AudioClip side_select_sound;
	public AudioClip side_deselect_sound;
	
	public Transform chassis_bake_indicator;
	public Transform chassis_save_indicator;
	
	/// <summary>
	/// Connector picked by the first click. While it is set it is drawn at full alpha, and a second
	/// click on a suitable connector connects the two.
	/// </summary>
	Transform selected_connector;
	/// <summary>
	/// Connector tinted by the last hover pass, kept so that the tint can be undone when the mouse
	/// leaves it. The selected connector is never dimmed by unhovering.
	/// </summary>
	Transform pre_hover_connector;
	
	/// <summary>
	/// Rotator turned white by the last hover pass; it goes back to its idle color when the hover
	/// moves off.
	/// </summary>
	Transform pre_hover_connector_rotator;
	
	/// <summary>
	/// Connector on a kinematic part where a select press started. It is non-null only while a
	/// measure drag may be in progress.
	/// </summary>
	Transform measure_tool_side;
	
	/// <summary>
	/// Screen position of that press. The tool is spawned only once the mouse has moved more than 5
	/// pixels from it, so a plain click does not measure.
	/// </summary>
	Vector3 measure_start_mousepos;
	Transform current_measure_tool;
	
	/// <summary>
	/// Two planes through the start connector, normal to its up and right axes. Both contain its
	/// forward axis, along which the measured length runs.
	/// </summary>
	Plane measure_tool_plane_a;
	Plane measure_tool_plane_b;
	
	/// <summary>
	/// Translucent copy of the selected loose part, and the connector inside it found at the same
	/// side/connector path as selected_connector.
	/// </summary>
	Transform cur_ghost;
	Transform cur_ghost_connector;
	
	string asset_chassis_url;
	string asset_chassis_editable_url;
	string asset_part_url;
	
	/// <summary>
	/// Name of the last temp editable save. SaveChassisFinal reloads it once baking is done.
	/// </summary>
	string temp_filename = string.Empty;
	
	workshop_controler workshop_scr;
	
	
	/// <summary>
	/// Transform of the object tagged persistant, which provides eInput and the current vehicle
	/// name.
	/// </summary>
	Transform pers;
	/// <summary>
	/// Set by connect, break and rotate. The next Update sends Play false to both indicators and
	/// clears it.
	/// </summary>
	bool changed_someting;
	
	/// <summary>
	/// Holds 0 before the first OnEnable, 1 after it, and 2 once the temp save has been looked for.
	/// </summary>
	int first_enable_since_run;
	
	eInput input;
	
	
	/// <summary>
	/// All setup depends on an object tagged persistant. The three paths are the vehicle's Parts,
	/// Bodies and BodiesEditable folders under Application.persistentDataPath.
	/// </summary>
	private void OnEnable()
	{
		if ( GameObject.FindGameObjectWithTag ("persistant") != null )
		{
			pers = GameObject.FindGameObjectWithTag ("persistant" ).transform;
			input = pers.GetComponent<eInput>();
			
			asset_part_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Parts/";
			asset_chassis_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Bodies/";
			asset_chassis_editable_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/BodiesEditable/";
			
			workshop_scr = Camera.main.GetComponent<workshop_controler>();
			
			// Trace: the first enable sees 0, skips this block and sets 1 below. The second enable
			// sees 1, loads a temp save if there is one, and sets 2, so later enables do neither.
			if ( first_enable_since_run == 1 )
			{
				string[] files = System.IO.Directory.GetFiles( asset_chassis_editable_url + "temp", "*.txt" );
				
				if ( files.Length >= 1)
				{
					// Only the first file returned is loaded. OnApplicationQuit and SaveItB delete
					// the older temp files before writing a new one.
					StartCoroutine( LoadChassisEditable( ("temp/"+System.IO.Path.GetFileNameWithoutExtension( files[0] )) ) );
				}
				
				first_enable_since_run = 2;
			}
			
			if ( first_enable_since_run == 0 )
				first_enable_since_run = 1;
		}
	}
	
	/// <summary>
	/// Saves the current layout under a fresh name in the temp folder, where a later OnEnable picks
	/// it up. Older temp files are deleted first, so only this one remains.
	/// </summary>
	private void OnApplicationQuit()
	{
		SetActiveRecursively(gameObject,true);
		string[] files = System.IO.Directory.GetFiles( asset_chassis_editable_url + "temp", "*.txt" );
		
		foreach ( string f in files )
		{
			File.Delete( f );
		}
		
		temp_filename = GetNewFilename();
		SaveChassisEditable( ("temp/" + temp_filename));
	}
	
	/// <summary>
	/// Hover tints and indicators are refreshed every frame before input is read. The measure tool
	/// is torn down on select release even when the mouse is outside the game view, because that
	/// happens before the MouseIngame check returns.
	/// </summary>
	private void Update()
	{
		
		HandleHoverMaterials();
		HandleSaveIndicators();
		
		
		if ( input.GetButtonUp(button_edit_select) )
		{
			
			if ( current_measure_tool != null )
				Destroy( current_measure_tool.gameObject );
			
			measure_tool_side = null;
		}
		
		//checking for things cause we are in physics
		if ( workshop_scr.MouseIngame() == false )
			return;
		
		//checking for specific keys
		if ( input.GetButtonUp(button_edit_select) || input.GetButtonUp(button_edit_deselect) || input.GetButtonDown(button_edit_select) )
		{
			// Only frames with a select press, a select release or a deselect release get this
			// far. The hover is read once and used by every branch below.
			Transform fresh_hover = workshop_scr.GetHover();
			
			//deselect a connector
			if ( fresh_hover == null && selected_connector != null && input.GetButtonUp(button_edit_select) )
			{
				// Dropping back to the faint tint and removing the ghost undoes what selection set
				// up.
				selected_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f) );
				if ( cur_ghost != null )
				{
					Destroy( cur_ghost.gameObject );
				}
				
				selected_connector = null;
				workshop_scr.PlayLocalSound( side_deselect_sound );
			}
			
			//we hit something
			if ( fresh_hover != null ) 
			{
				//we are clicking and we hit a connector rotator
				if ( input.GetButtonUp(button_edit_select) )
				{
					//we are hitting a rotator, lets rotate it
					if ( fresh_hover.gameObject.layer == LayerMask.NameToLayer("connector_rotator") )
					{
						// Rotating through a rotator also cancels any selection and its ghost.
						RotatePart( fresh_hover );
						
						if ( selected_connector != null )
						{
							selected_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f) );
						
						
							if ( cur_ghost != null )
							{
								Destroy( cur_ghost.gameObject );
							}
						
							selected_connector = null;
						
							workshop_scr.PlayLocalSound( side_deselect_sound );
						}
					}
					
					//we are clicking on a connector
					if ( fresh_hover.gameObject.layer == LayerMask.NameToLayer("connector") )
					{
						//we dont have a side selected: select this one!
						if ( selected_connector == null )
						{
							// First pick. Connectors sit two levels under their part
							// (part/side/connector), so parent.parent is the part, and the ghost's
							// matching connector is found by the same side/connector names. A
							// ghost is built only for loose, non-kinematic parts.
							selected_connector = fresh_hover;
							
							selected_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,1f) );
							
							workshop_scr.PlayLocalSound( side_select_sound );
							
							if ( selected_connector.parent.parent.rigidbody.isKinematic == false )
							{
								cur_ghost = CreateGhost( selected_connector.parent.parent );
								cur_ghost_connector = cur_ghost.Find( selected_connector.parent.gameObject.name + "/" + selected_connector.gameObject.name );
							}
						}
						
						//we have a side selected and the newly picked side is on another part than selected_connector: Make connection
						else if ( selected_connector != null && fresh_hover != selected_connector && fresh_hover.parent.parent != selected_connector.parent.parent )
						{
							// Different connector on a different part. MakeConnection still does
							// nothing if both parts have the same kinematic state, but the
							// selection is cleared either way.
							MakeConnection( selected_connector, fresh_hover );
							
							if ( cur_ghost != null )
							{
								Destroy( cur_ghost.gameObject );
							}
							
							selected_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f) );
							selected_connector = null;
						}
						//we cant connect side - so we select the new connector
						else
						{
							// Reached when the click hits the selected connector itself or another
							// connector on the same part. The old one is dimmed and the clicked
							// one becomes the selection.
							selected_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f) );
							selected_connector = fresh_hover;
							
							selected_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,1f) );
							
							workshop_scr.PlayLocalSound( side_select_sound );
							
							if ( selected_connector.parent.parent.rigidbody.isKinematic == false )
							{
								cur_ghost = CreateGhost( selected_connector.parent.parent );
								cur_ghost_connector = cur_ghost.Find( selected_connector.parent.gameObject.name + "/" + selected_connector.gameObject.name );
							}
						}
					}
				}
				//we are deconnecting by deselecting
				else if ( input.GetButtonUp(button_edit_deselect) )
				{
					//we are hitting a rotator, deconnect it so you see the innergoods!
					if ( fresh_hover.gameObject.layer == LayerMask.NameToLayer("connector_rotator") )
					{
						// Breaking is offered only at a rotator, which marks an existing
						// connection.
						BreakConnections( fresh_hover );
					}
				}
				
				//we are initializing our measure_tool
				if ( input.GetButtonDown(button_edit_select) && fresh_hover.gameObject.layer == LayerMask.NameToLayer("connector") && fresh_hover.parent.parent.rigidbody.isKinematic == true )
				{
					// A select press on a connector of a kinematic part arms the measure tool. The
					// tool itself appears only after a drag.
					measure_tool_side = fresh_hover;
					measure_start_mousepos = Input.mousePosition;
				}
			}
		}
		
		if ( input.GetButton(button_edit_select) && measure_tool_side != null )
		{	
			// Spawned once per drag at the connector's pose. The planes are fixed here, so later
			// frames measure from the start connector even if the hover changes.
			if ( current_measure_tool == null && Vector3.Distance( Input.mousePosition, measure_start_mousepos ) > 5f )
			{
				current_measure_tool = Instantiate( measure_tool , measure_tool_side.position, measure_tool_side.rotation ) as Transform;
				
				measure_tool_plane_a = new Plane( measure_tool_side.up, measure_tool_side.position );
				measure_tool_plane_b = new Plane( measure_tool_side.right, measure_tool_side.position );
				
			}
			
			if ( current_measure_tool != null )
			{
				
				// Plane.Raycast leaves the distance at or below zero when the ray misses a plane
				// (parallel to it or behind it), and the checks below use this to choose a plane.
				Ray mouse_ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				
				float ray_hit_distance_a = 0f;
				float ray_hit_distance_b = 0f;
				
				measure_tool_plane_a.Raycast( mouse_ray, out ray_hit_distance_a );
				measure_tool_plane_b.Raycast( mouse_ray, out ray_hit_distance_b );
				
				// Hit points are taken into the connector's local space, and only z, the distance
				// along its forward axis, is kept.
				Vector3 tool_end_pos_a = measure_tool_side.InverseTransformPoint( mouse_ray.origin + mouse_ray.direction*ray_hit_distance_a );
				Vector3 tool_end_pos_b = measure_tool_side.InverseTransformPoint( mouse_ray.origin + mouse_ray.direction*ray_hit_distance_b );
				
				tool_end_pos_a.x = 0;
				tool_end_pos_a.y = 0;
				
				tool_end_pos_b.x = 0;
				tool_end_pos_b.y = 0;
				
				current_measure_tool.Find("Joint/digit").renderer.enabled = false;
				
				if ( ray_hit_distance_a > 0 )
				{	
					// The length is floored to tenths and never negative. For example, local z
					// 0.37 gives floor(3.7)=3, so Joint.1 sits at 0.3 and label 3 sits halfway, at
					// 0.15.
					current_measure_tool.Find("Joint/Joint.1").localPosition = new Vector3(0,0,Mathf.Max(0f,(Mathf.Floor(tool_end_pos_a.z*10f) / 10f)));
					
					// Below 0.1 the label stays hidden, as set above.
					if ( tool_end_pos_a.z >= 0.1f )
					{
						current_measure_tool.Find("Joint/digit").GetComponent<TextMesh>().text = ((int)Mathf.Max(0f,Mathf.Floor(tool_end_pos_a.z*10f))).ToString();
						current_measure_tool.Find("Joint/digit").localPosition = new Vector3(0,0,(Mathf.Max(0f,(Mathf.Floor(tool_end_pos_a.z*10f) / 10f))*0.5f));
						
						current_measure_tool.Find("Joint/digit").renderer.enabled = true;
					}
				}
				
				else if ( ray_hit_distance_b > 0 )
				{
					// Plane b is used only when plane a is missed, for example when the view ray
					// runs parallel to plane a.
					current_measure_tool.Find("Joint/Joint.1").localPosition = new Vector3(0,0,Mathf.Max(0f,(Mathf.Floor(tool_end_pos_b.z*10f) / 10f)));
					
					if ( tool_end_pos_b.z >= 0.1f )
					{
						current_measure_tool.Find("Joint/digit").GetComponent<TextMesh>().text = ((int)Mathf.Max(0f,Mathf.Floor(tool_end_pos_b.z*10f))).ToString();
						current_measure_tool.Find("Joint/digit").localPosition = new Vector3(0,0,(Mathf.Max(0f,(Mathf.Floor(tool_end_pos_b.z*10f) / 10f))*0.5f));
						
						current_measure_tool.Find("Joint/digit").renderer.enabled = true;
					}
				}
				else
				{
					Debug.Log("raycast for measure tool is not hitting any planes");
				}
				
				
				// All four arrows are reset each frame, and each then shows its own distance only
				// if its ray hits.
				Transform arrow_up = current_measure_tool.Find("Joint/Joint.1/arrow_up");
				Transform arrow_down = current_measure_tool.Find("Joint/Joint.1/arrow_down");
				Transform arrow_left = current_measure_tool.Find("Joint/Joint.1/arrow_left");
				Transform arrow_right = current_measure_tool.Find("Joint/Joint.1/arrow_right");
				
				arrow_up.Find("Joint/Joint.1").localPosition = Vector3.zero;
				arrow_down.Find("Joint/Joint.1").localPosition = Vector3.zero;
				arrow_left.Find("Joint/Joint.1").localPosition = Vector3.zero;
				arrow_right.Find("Joint/Joint.1").localPosition = Vector3.zero;
				
				arrow_up.Find("Joint/digit").renderer.enabled = false;
				arrow_down.Find("Joint/digit").renderer.enabled = false;
				arrow_left.Find("Joint/digit").renderer.enabled = false;
				arrow_right.Find("Joint/digit").renderer.enabled = false;
				
				RaycastHit tool_hit;
				

				// Each arrow casts up to 100 units along its forward axis on connector_layer and
				// ignores hits closer than 0.095. Joint.1 goes to twice the hit distance in local
				// units and the label to the distance itself, and the number is floor(d*10+1);
				// d=0.25 gives floor(3.5)=3.
				if ( Physics.Raycast(arrow_up.position,arrow_up.forward,out tool_hit,100,connector_layer) )
				{
					if ( tool_hit.distance > 0.095f )
					{
						arrow_up.Find("Joint/Joint.1").localPosition = new Vector3(0,0,tool_hit.distance*2f);
						arrow_up.Find("Joint/digit").GetComponent<TextMesh>().text = ((int)Mathf.Floor(tool_hit.distance*10f+1f)).ToString();
						arrow_up.Find("Joint/digit").localPosition = new Vector3(0,0,tool_hit.distance);
						
						arrow_up.Find("Joint/digit").renderer.enabled = true;
					}
					
					
				}
				if ( Physics.Raycast(arrow_down.position,arrow_down.forward,out tool_hit,100,connector_layer) )
				{
					if ( tool_hit.distance > 0.095f )
					{
						arrow_down.Find("Joint/Joint.1").localPosition = new Vector3(0,0,tool_hit.distance*2f);
						arrow_down.Find("Joint/digit").GetComponent<TextMesh>().text = ((int)Mathf.Floor(tool_hit.distance*10f+1f)).ToString();
						arrow_down.Find("Joint/digit").localPosition = new Vector3(0,0,tool_hit.distance);
						
						arrow_down.Find("Joint/digit").renderer.enabled = true;
					}
				}
				if ( Physics.Raycast(arrow_left.position,arrow_left.forward,out tool_hit,100,connector_layer) )
				{
					if ( tool_hit.distance > 0.095f )
					{
						arrow_left.Find("Joint/Joint.1").localPosition = new Vector3(0,0,tool_hit.distance*2f);
						arrow_left.Find("Joint/digit").GetComponent<TextMesh>().text = ((int)Mathf.Floor(tool_hit.distance*10f+1f)).ToString();
						arrow_left.Find("Joint/digit").localPosition = new Vector3(0,0,tool_hit.distance);
						
						arrow_left.Find("Joint/digit").renderer.enabled = true;
					}
				}
				if ( Physics.Raycast(arrow_right.position,arrow_right.forward,out tool_hit,100,connector_layer) )
				{
					if ( tool_hit.distance > 0.095f )
					{
						arrow_right.Find("Joint/Joint.1").localPosition = new Vector3(0,0,tool_hit.distance*2f);
						arrow_right.Find("Joint/digit").GetComponent<TextMesh>().text = ((int)Mathf.Floor(tool_hit.distance*10f+1f)).ToString();
						arrow_right.Find("Joint/digit").localPosition = new Vector3(0,0,tool_hit.distance);
						
						arrow_right.Find("Joint/digit").renderer.enabled = true;
					}
				}
			}
		}
		
		
	}
	
	
	/// <summary>
	/// Keeps connector and rotator tints in step with what the mouse is over, and parks the ghost
	/// at the origin whenever the hovered connector is left. While a loose part's connector is
	/// selected, hovering a new connector on a different, kinematic part passes the ghost's
	/// matching connector and the hovered one to workshop_controler.Connect. The selected connector
	/// is never dimmed here, so its full-alpha tint survives hover changes.
	/// </summary>
	private void HandleHoverMaterials()
	{
		//mouse not ingame
		if ( workshop_scr.MouseIngame() == false )
		{
			//if something was hovered we unhover it
			if ( pre_hover_connector != null && pre_hover_connector != selected_connector )
			{
				pre_hover_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f));
				
				if ( cur_ghost != null )
				{
					cur_ghost.position = Vector3.zero;
				}
				
				pre_hover_connector = null;
			}
			
			if ( pre_hover_connector_rotator != null )
			{
				pre_hover_connector_rotator.renderer.material.SetColor( "_Color", new Color(0f,0.24f,0.37f));
				pre_hover_connector_rotator = null;
			}
			
			return;
		}
		
		//mouse is ingame
		Transform hover_trans = workshop_scr.GetHover();
		
		//nothing got hit
		if ( hover_trans == null )
		{
			//if something was hovered we unhover it
			if ( pre_hover_connector != null && pre_hover_connector != selected_connector )
			{
				pre_hover_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f));
				pre_hover_connector = null;
				
				if ( cur_ghost != null )
				{
					cur_ghost.position = Vector3.zero;
				}
			}
			
			if ( pre_hover_connector_rotator != null )
			{
				pre_hover_connector_rotator.renderer.material.SetColor( "_Color", new Color(0f,0.24f,0.37f));
				pre_hover_connector_rotator = null;
			}
			
			return;
		}
		
		//something got hit, lets so what he is
		Transform pre_hover_connector_rotator_new = null;
		// A hit is sorted by layer. Anything on neither layer leaves both candidates null and
		// counts as no connector and no rotator.
		Transform hover_connector_new = null;
		
		//hmm its a rotator
		if ( hover_trans.gameObject.layer == LayerMask.NameToLayer("connector_rotator") )
		{
			pre_hover_connector_rotator_new = hover_trans;
		}
		//hmm its a connector
		if ( hover_trans.gameObject.layer == LayerMask.NameToLayer("connector") )
		{
			hover_connector_new = hover_trans;
		}
		
		//set the new rotator
		if ( pre_hover_connector_rotator_new != null && pre_hover_connector_rotator != pre_hover_connector_rotator_new )
		{
			//deselect old
			if ( pre_hover_connector_rotator != null )
			{
				// Switching rotators restores the old one before the new one turns white. Hovering
				// the same rotator again changes nothing.
				pre_hover_connector_rotator.renderer.material.SetColor( "_Color", new Color(0f,0.24f,0.37f));
			}
			
			//select new
			pre_hover_connector_rotator_new.renderer.material.SetColor( "_Color", Color.white);
			pre_hover_connector_rotator = pre_hover_connector_rotator_new;
		}
		
		//if we should deselect the rotator because we hit something else
		if ( pre_hover_connector_rotator_new == null && pre_hover_connector_rotator != null )
		{
			// The hover is now on something other than a rotator, so the last rotator goes back to
			// its idle color.
			pre_hover_connector_rotator.renderer.material.SetColor( "_Color", new Color(0f,0.24f,0.37f));
			pre_hover_connector_rotator = null;
		}
		
		//if we have hit something valid with our trace, lets work with it
		if ( hover_connector_new != null )
		{
			
			//if a part is selected, and the current selected one is not the hovered one throw some ghost mesh integration in
			if ( cur_ghost_connector != null && selected_connector != null && selected_connector.parent.parent.rigidbody.isKinematic == false
				&& pre_hover_connector != hover_connector_new && hover_connector_new.parent.parent != selected_connector.parent.parent 
				&& hover_connector_new.parent.parent.rigidbody.isKinematic == true )
			{
				//get info and set ghost
				workshop_scr.Connect( cur_ghost_connector, hover_connector_new );
			}
			
			//deselect
			if ( pre_hover_connector != null && pre_hover_connector != selected_connector )
			{
				// The previously hovered connector is dimmed before the new one is tinted, unless
				// it is the selection.
				pre_hover_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f));
			}
			
			//we have a selected connector
			if ( selected_connector != null && hover_connector_new != selected_connector )
			{
				//is one on a moving and the other on a non-moving part
				if ( hover_connector_new.parent.parent.rigidbody.isKinematic != selected_connector.parent.parent.rigidbody.isKinematic && hover_connector_new.parent.parent != selected_connector.parent.parent )
				{	
					// Green means MakeConnection would accept the pair: different parts, exactly
					// one of them kinematic. Red covers the same part or the same kinematic state.
					hover_connector_new.renderer.material.SetColor( "_TintColor", Color.green );
				}
				//other error case
				else
				{
					hover_connector_new.renderer.material.SetColor( "_TintColor", Color.red );
				}
			}
			//we havent
			else
			{
				// With no selection, or when hovering the selection itself, the connector gets the
				// plain full-alpha highlight.
				hover_connector_new.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,1f));
			}
			
			//remebering it
			pre_hover_connector = hover_connector_new;
		}
		
		//deselect the connector or restart transparency of selected tint if cur trace doesnt return a connector
		if ( hover_connector_new == null && pre_hover_connector != null && pre_hover_connector != selected_connector )
		{
			// Pointing at something that is not a connector drops the hover and the ghost's
			// preview position.
			pre_hover_connector.renderer.material.SetColor( "_TintColor", new Color( 0.5f,0.5f,0.5f,0.07f));
			pre_hover_connector = null;
			
			if ( cur_ghost != null )
			{
				cur_ghost.position = Vector3.zero;
			}
		}
		
	}
	/// <summary>
	/// After any edit, turns both indicators with Play false. SaveChassisEditable and
	/// SaveChassisFinal each send Play true to their own indicator when they finish.
	/// </summary>
	private void HandleSaveIndicators()
	{
		
		if ( changed_someting )
		{
			chassis_save_indicator.SendMessage("Play",false);
			chassis_bake_indicator.SendMessage("Play",false);
			
			changed_someting = false;
		}
	}
	
	
	
	
	
	
	
	/// <summary>
	/// The copy is made at the origin and its children are deactivated. GetComponentsInChildren
	/// skips inactive objects by default, so only the root part's renderer gets ghost_mat and only
	/// its active colliders are disabled. It is made kinematic so that it does not fall.
	/// </summary>
	private Transform CreateGhost( Transform part )
	{
		Transform ghost = Instantiate( part, Vector3.zero, Quaternion.identity ) as Transform;
		
		foreach ( Transform child in ghost )
		{
			SetActiveRecursively( child.gameObject, false );
		}
		
		Material[] mats = new Material[1];
		mats[0] = ghost_mat;
		
		MeshRenderer[] rends = ghost.GetComponentsInChildren<MeshRenderer>();
		
		foreach (MeshRenderer m in rends)
		{
			m.materials = mats;
		}
		
		Collider[] cols = ghost.GetComponentsInChildren<Collider>();
		
		foreach (Collider c in cols)
		{
			c.enabled = false;
		}
					
		ghost.rigidbody.isKinematic = true;
		ghost.position = Vector3.zero;
		
		return ghost;
	}
	
	/// <summary>
	/// Builds a part from two files in the Parts folder: &lt;name&gt;.txt holds the mesh for
	/// ReadMesh and &lt;name&gt;_nodepositions.txt holds the node positions. Only the mesh file is
	/// checked; if it is absent an error is shown and null is returned, which LoadChassisEditable
	/// treats as a failed load. The part is named after the file so that SaveChassisEditable can
	/// store the name and recreate it.
	/// </summary>
	private Transform CreatePart( string filename )
	{
		if ( File.Exists( asset_part_url + filename + ".txt" ) == false )
		{
			workshop_scr.ShowError("could not load part :" + filename);
			return null;
		}
		
		//loading mesh
		Mesh part_mesh = workshop_scr.ReadMesh( File.ReadAllBytes( asset_part_url + filename + ".txt" ) );

		//creating it
		Transform new_part = Instantiate( empty_chassis_part , Vector3.zero, Quaternion.identity ) as Transform;
		new_part.gameObject.name = filename;
		new_part.GetComponent<MeshFilter>().mesh = part_mesh;
		new_part.GetComponent<MeshCollider>().sharedMesh = part_mesh;
		
		//loading nodes
		Vector3[] node_pos = workshop_scr.ReadNodes( File.ReadAllBytes( asset_part_url + filename + "_nodepositions.txt" ) );

		for ( int i = 0; i < node_pos.Length; i ++ )
		{
			// One chassis_node child per stored position, named node0, node1 and so on, placed in
			// the part's local space.
			Transform new_node = Instantiate( chassis_node, Vector3.zero, new_part.rotation ) as Transform;
			new_node.parent = new_part;
			new_node.gameObject.name = "node" + i.ToString();
			new_node.localPosition = node_pos[i];
		}

		return new_part;									
	}
	
	/// <summary>
	/// Refuses pairs where both parts are kinematic or both are loose. Connect returns three
	/// transforms: the first gets a FixedJoint to the second's rigidbody, and a rotator is parented
	/// at the third so that the connection can later be rotated, broken and saved.
	/// </summary>
	private void MakeConnection( Transform connector_side_a, Transform connector_side_b )
	{
		//we do not connect to the same body
		if ( connector_side_a.parent.parent.rigidbody.isKinematic == connector_side_b.parent.parent.rigidbody.isKinematic )
			return;
		
		workshop_scr.PlayLocalSound( connect_sound );
		
		Transform[] connected_parts = workshop_scr.Connect( connector_side_a, connector_side_b);
		
		Transform new_card_joint = connected_parts[0];
		Transform other_card_joint = connected_parts[1];
		Transform new_part_rotator_add = connected_parts[2];
		
		new_card_joint.gameObject.AddComponent<FixedJoint>().connectedBody = other_card_joint.rigidbody;
		
		Transform new_rotator = Instantiate( connector_rotator , new_part_rotator_add.position, new_part_rotator_add.rotation ) as Transform;
		new_rotator.parent = new_part_rotator_add;
		
		changed_someting = true;
		
	}
	
	private void BreakConnections( Transform the_rotator )
	{

		workshop_scr.PlayLocalSound( break_sound );
		
		// The rotator sits under a connector, so three parents up is the part.
		Transform body = the_rotator.parent.parent.parent;

		//cycling through all parts in chassis_container and removing their joint to this body.
		foreach ( Transform part in chassis_container )
		{	
			// In each container part, at most one joint is removed per pass: the first one that
			// targets this body or has lost its target.
			Component[] joints = part.GetComponents<FixedJoint>();
			
			foreach( FixedJoint j in joints)
			{
				if ( j.connectedBody == null )
				{
					Debug.Log("found a null joint :" + part.gameObject.name );
				}
				
				if ( j.connectedBody == null || j.connectedBody.transform == body )
				{
					Destroy( j ); 
					break;
				}
			}
		}
		
		// The body and every part GetConnected links to it lose everything below their connectors
		// (where rotators are parented) and all their own FixedJoints. They then become loose with
		// colliders on, so they fall apart under physics.
		List<Transform> connected = workshop_scr.GetConnected( body, false );
		connected.Insert(0, body);
		
		for ( int i = 0; i < connected.Count; i++ )
		{
			foreach ( Transform side in connected[i] )
			{
				foreach ( Transform child in side )
				{
					foreach ( Transform grandchild in child )
					{
						Destroy( grandchild.gameObject );
					}
				}
			}
		}
		
		for ( int i = 0; i < connected.Count; i++ )
		{
			Component[] cur_joints = connected[i].GetComponents<FixedJoint>();
			
			foreach( Component j in cur_joints )
			{
				Destroy( j as FixedJoint );
			}
		}
		
		for ( int i = 0; i < connected.Count; i++ )
		{ 
			Rigidbody cur_rb = connected[i].rigidbody;
			cur_rb.GetComponent<MeshCollider>().enabled = true;
			cur_rb.isKinematic = false;
		}
		
		
		changed_someting = true;
	}
	
	
	//input buttons functionality
	public void MovePart( Vector3 direction )
	{	
		// The direction arrives in this object's local axes and is converted to world space.
		// fixed_node moves by it, and MoveConnected moves the attached parts the same way.
		direction = transform.TransformDirection( direction );
		fixed_node.Translate( direction, Space.World );
		
		workshop_scr.MoveConnected( direction, fixed_node );
	}
	
	public void RotatePart( Transform rotator )
	{
		
		workshop_scr.PlayLocalSound( rotate_sound );
		
		// Turns the part three levels above the rotator by 90 degrees about the rotator's forward
		// axis through its position. RotateConnected gets the same pivot and axis for the attached
		// parts.
		Transform body = rotator.parent.parent.parent;
		
		body.RotateAround( rotator.position, rotator.forward, 90f );
		
		workshop_scr.RotateConnected( rotator.position, rotator.forward, body );
		
		changed_someting = true;
	}
	
	
	public void OpenBrowser()
	{	
		// Opens the browser panel with only the parts tab; SpawnPart reads its selection
		// afterwards.
		menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("Play",false);
		menu_camera.Find("LeftTopAnchor/BrowserPanel").SendMessage("OpenPartsTabOnly");
	}
	public void SpawnPart()
	{
		// Uses the newest file matching the selected name, places the part 2 units in front of the
		// main camera with the camera's rotation, and leaves it loose so that it can be connected.
		string selection = menu_camera.Find("LeftTopAnchor/BrowserPanel").GetComponent<workshop_browser>().selection;
		string selection_no_extension =  Path.GetFileNameWithoutExtension( selection );
		
		Transform new_part = CreatePart( workshop_scr.GetNewestFile( asset_part_url, selection_no_extension) );
		
		new_part.position = Camera.main.transform.position + Camera.main.transform.forward*2;
		new_part.rotation = Camera.main.transform.rotation;
		
		new_part.parent = chassis_container;
		
		new_part.rigidbody.isKinematic = false;
	}
	 
	
	public void BuildChassis()
	{	
		// More than one child is required because fixed_node is itself a child of
		// chassis_container. This version points the save panel at Bodies with SetReturnB, while
		// SaveChassis uses BodiesEditable with SetReturn.
		if ( chassis_container.childCount > 1 )
		{
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play", false);
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetPath", pers.GetComponent<persistant>().current_vehiclename + "/Bodies");
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetReturnB", transform );
		}
		else
		{
			workshop_scr.ShowError("nothing to save");
		}
	}
	
	public void SaveChassis()
	{	
		if ( chassis_container.childCount > 1 ) 
		{
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play", false);
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetPath", pers.GetComponent<persistant>().current_vehiclename + "/BodiesEditable");
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetReturn", transform );
		
			
		}
		else
		{
			workshop_scr.ShowError("nothing to save");
		}
	}
	
	public void LoadChassis()
	{
		// Points the load panel at BodiesEditable, with this transform as its return target.
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("Play", false);
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("SetPath", pers.GetComponent<persistant>().current_vehiclename + "/BodiesEditable");
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("SetReturn", transform );
	}
	
	/// <summary>
	/// Rejects names that contain a slash or are shorter than two characters. Before baking, the
	/// current layout is written to a new temp editable file, replacing older temp files.
	/// SaveChassisFinal clears the scene and reloads that file, so the editor returns to the layout
	/// it had.
	/// </summary>
	public void SaveItB( string filename )
	{
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play", true);
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Cleanup");
		
		
		if ( filename.Contains("/") == true || filename.Length < 2 )
		{
			Debug.Log("invalid filename when saving part");
			return;
		}
	
		string[] files = System.IO.Directory.GetFiles( asset_chassis_editable_url + "/temp", "*.txt" );
		
		foreach ( string f in files )
		{
			File.Delete( f );
		}
		
		temp_filename = GetNewFilename();
		SaveChassisEditable( ("/temp/" + temp_filename) );
		
		StartCoroutine( SaveChassisFinal( filename ) );
	}
	
	
	/// <summary>
	/// Same filename check as SaveItB, then writes only the editable layout under BodiesEditable.
	/// </summary>
	public void SaveIt( string filename )
	{
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play", true);
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Cleanup");
		
		
		if ( filename.Contains("/") == true || filename.Length < 2 )
		{
			Debug.Log("invalid filename when saving part");
			return;
		}
		
		SaveChassisEditable( filename );
	}
	
	public void LoadIt( string filename )
	{
		// Loads asynchronously; the panel is closed right away, before loading finishes.
		StartCoroutine( LoadChassisEditable(filename) );
		
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("Play", true);
		menu_camera.Find("CenterAnchor/LoadPanel").SendMessage("Cleanup");
	}
	
	
	//load and save
	
	private void SaveChassisEditable( string filename )
	{
		// Loose parts are removed first, so only the assembly reachable from fixed_node is
		// written. Layout: a ushort part count, the positions block, the angles block, then the
		// part names and the rotator paths as length-prefixed UTF-16 strings. LoadChassisEditable
		// reads them back in this order.
		ClearAllInPhysics();
		
		List<Transform> all_parts = workshop_scr.GetConnected( fixed_node, false );
		
		List<Vector3> cur_positions = new List<Vector3>();
		List<Vector3> cur_eulers = new List<Vector3>();
		List<string> cur_part_paths = new List<string>();
		List<string> cur_rotator_paths = new List<string>();
		
		foreach (Transform part in all_parts)
		{
			// Positions are stored in fixed_node's local space, and angles as a plain Euler
			// difference that loading adds back to fixed_node's Euler angles.
			cur_positions.Add( fixed_node.InverseTransformPoint( part.position )  );
 			
			cur_eulers.Add( part.eulerAngles - fixed_node.eulerAngles ); 
			
			cur_part_paths.Add( part.gameObject.name );
			
			
			string cur_rotator_paths_string = string.Empty;
			
			// Every connector with any child is recorded as side/connector followed by '*'; two
			// rotators give "s/c*t/d*". Each part gets one such string, which may be empty.
			foreach (Transform side in part)
			{
				foreach ( Transform child in side )
				{
					if ( child.childCount > 0 )
					{
						cur_rotator_paths_string += side.gameObject.name + "/" + child.gameObject.name + "*";
					}
				}
			}
			
			cur_rotator_paths.Add( cur_rotator_paths_string );
		}
		
		MemoryStream mstr = new MemoryStream();
		BinaryWriter buf = new BinaryWriter(mstr) ;
		
		ushort lenght = (ushort)cur_positions.Count;
		
		buf.Write(lenght);
		
		WriteVector3Array16bit( cur_positions.ToArray(), buf );
		WriteVector3Array16bit( cur_eulers.ToArray(), buf );
		WriteStringArrayBytes( cur_part_paths.ToArray(), buf );
		WriteStringArrayBytes( cur_rotator_paths.ToArray(), buf );
		
		// Closing the writer flushes it, and MemoryStream.ToArray still works after the stream is
		// closed.
		buf.Close();
		
		FileStream fs = new FileStream( asset_chassis_editable_url + filename + ".txt" , FileMode.Create);
		fs.Write(mstr.ToArray(),0,mstr.ToArray().Length);
		fs.Close();	
		
		chassis_save_indicator.SendMessage("Play",true);
	}
	
	/// <summary>
	/// Bakes the chassis. Every part except fixed_node, plus a replacer at fixed_node's pose, is
	/// flattened into one mesh with node positions and written to Bodies as &lt;name&gt;.txt and
	/// &lt;name&gt;_nodepositions.txt, the same pair of files CreatePart reads for parts. Unity
	/// carries out Destroy after the current update and before the end of the frame, so each
	/// WaitForEndOfFrame lets earlier destruction finish before the next step.
	/// </summary>
	private IEnumerator SaveChassisFinal( string filename )
	{
		float progress = 0f;
		workshop_scr.InitializeProgressBar("Baking chassis");

		ClearAllInPhysics();
		yield return new WaitForEndOfFrame();

		// Sized by the child count including fixed_node, so after the loop i equals the number of
		// other parts and one slot is left for the replacer. For example, fixed_node plus 3 parts
		// gives length 4, parts in slots 0..2 and the replacer in 3.
		Transform[] flatten_parts = new Transform[chassis_container.childCount];
		
		int i = 0;
		
		foreach ( Transform p in chassis_container )
		{
			if ( p != fixed_node )
			{
				flatten_parts[i] = p;
				i++;
			}
		}

		yield return new WaitForEndOfFrame();
		
		progress = 0.3f;
		workshop_scr.SetProgress( progress );

		Transform replacer = Instantiate( fixed_node_replacer, fixed_node.position, fixed_node.rotation ) as Transform;
		replacer.parent = chassis_container;

		flatten_parts[i] = replacer;

		// MeshFilters on everything below each part's direct children are destroyed, so only the
		// parts' own meshes remain to be flattened.
		foreach ( Transform p in flatten_parts )
		{
			foreach ( Transform n in p )
			{
				foreach ( MeshFilter f in n.GetComponentsInChildren<MeshFilter>() )
				{
					Destroy(f);
				}
			}
		}

		yield return new WaitForEndOfFrame();
		

		progress = 0.7f;
		workshop_scr.SetProgress( progress );
		

		Mesh flattened_mesh = workshop_scr.Flatten( flatten_parts );
		Vector3[] node_positions = workshop_scr.GetPartNodePositions( flatten_parts );
		

		byte[] mesh_bytes = workshop_scr.WriteMesh(flattened_mesh);
		byte[] node_bytes = workshop_scr.WriteNodes(node_positions);
			
		FileStream fs_mesh = new FileStream(asset_chassis_url + filename + ".txt" , FileMode.Create);
		fs_mesh.Write(mesh_bytes,0,mesh_bytes.Length);
		fs_mesh.Close();
			
		FileStream fs_node = new FileStream(asset_chassis_url + filename + "_nodepositions.txt" , FileMode.Create);
		fs_node.Write(node_bytes,0,node_bytes.Length);
		fs_node.Close();
		
		
		// The scene is cleared after writing, and the temp editable copy saved by SaveItB is
		// reloaded at the end.
		ClearAll();
		
		chassis_bake_indicator.SendMessage("Play",true);
		
		yield return new WaitForEndOfFrame();
		
		progress = 0.9f;
		workshop_scr.SetProgress( progress );
		
		yield return new WaitForEndOfFrame();
		workshop_scr.EndProgressBar();
		
		StartCoroutine( LoadChassisEditable( ("/temp/"+temp_filename) ) );
		
	}
	
	
	
	/// <summary>
	/// Rebuilds a saved layout. It clears everything, reads the file in the order
	/// SaveChassisEditable wrote it, and creates each part as a kinematic child of
	/// chassis_container at fixed_node's pose plus its stored offset. It then recreates rotators
	/// and joints; if any part's file is missing, the scene is cleared and loading stops.
	/// </summary>
	private IEnumerator LoadChassisEditable( string filename )
	{
		Debug.Log("loading chassis");
		
		float progress = 0f;
		workshop_scr.InitializeProgressBar("Loading Editable chassis" );
		
		ClearAll();
		yield return new WaitForEndOfFrame();
		
		progress = 0.3f;
		workshop_scr.SetProgress( progress );
		
		byte[] bytes = File.ReadAllBytes( asset_chassis_editable_url + filename + ".txt" );
		
		BinaryReader buf = new BinaryReader(new MemoryStream( bytes ) );
		
		int part_count = (int)buf.ReadUInt16();
		
		Vector3[] local_positions = new Vector3[part_count];
		ReadVector3Array16bit( local_positions, buf );
		
		Vector3[] local_eulers = new Vector3[part_count];
		ReadVector3Array16bit( local_eulers, buf );
		
		string[] part_filenames = new string[part_count];
		ReadStringArrayBytes( part_filenames, buf );
		
		string[] rotator_paths = new string[part_count];
		ReadStringArrayBytes( rotator_paths, buf );
		
		buf.Close();
		
		// One extra slot holds fixed_node so that GetConnectedSideFromPosition can match
		// connectors on it too.
		Transform[] parts = new Transform[part_count+1];
		
		for ( int i = 0; i < part_count; i++ )
		{
			Transform new_part = CreatePart( part_filenames[i] );
			
			if ( new_part == null )
			{
				ClearAll();
				workshop_scr.EndProgressBar();
				yield break;
			}
			
			new_part.position = fixed_node.TransformPoint( local_positions[i] );
			new_part.eulerAngles = fixed_node.eulerAngles + local_eulers[i];
			
			new_part.parent = chassis_container;
			new_part.rigidbody.isKinematic = true;
			
			parts[i] = new_part;
		}
		
		
		parts[part_count] = fixed_node;
		
		yield return new WaitForEndOfFrame();
		
		progress = 0.6f;
		workshop_scr.SetProgress( progress );
		
		for ( int i = 0; i < part_count; i++ )
		{
			// Each path ends in '*', so Split leaves an empty last element that the loop skips.
			// "a/b*c/d*" gives three entries and two rotators; an empty string gives one entry and
			// none.
			string[] paths = rotator_paths[i].Split('*');
	
			for ( int o = 0; o < paths.Length-1; o++ )
			{
				string path = paths[o];
				
				Transform new_rotator = Instantiate( connector_rotator, Vector3.zero, Quaternion.identity ) as Transform;
				
				new_rotator.parent = parts[i].Find(path);
				new_rotator.localPosition = Vector3.zero;
				new_rotator.localEulerAngles = Vector3.zero;
				
				// The rotator is placed on the stored connector and the matching connector on
				// another part is looked up from its position. That connector's part then gets a
				// FixedJoint to this part's rigidbody.
				Transform connector_side = workshop_scr.GetConnectedSideFromPosition( new_rotator.position, new_rotator.parent, parts );
				
				FixedJoint new_fixedjoint = connector_side.parent.parent.gameObject.AddComponent<FixedJoint>();
				new_fixedjoint.connectedBody = parts[ i ].rigidbody;
			}
		}
		
		yield return new WaitForEndOfFrame();
		
		progress = 0.9f;
		workshop_scr.SetProgress( progress );
		
		yield return new WaitForEndOfFrame();
		
		workshop_scr.EndProgressBar();
	}
	
	
	
	public void ClearAllInPhysics()
	{
		// Removes the ghost and every loose part but keeps fixed_node and kinematic parts, and
		// drops the selection reference. The objects are destroyed only after the current update.
		if ( cur_ghost != null )
		{
			Destroy( cur_ghost.gameObject );
		}
		
		selected_connector = null;
		
		foreach ( Transform child in chassis_container )
		{
			
			if ( child != fixed_node && child.rigidbody.isKinematic == false )
				Destroy(child.gameObject);
		}
	}
	
	public void ClearAll()
	{
		// Removes everything but fixed_node, including fixed_node's own joints, so that it is not
		// left joined to destroyed parts.
		if ( cur_ghost != null )
		{
			Destroy( cur_ghost.gameObject );
		}
		
		selected_connector = null;
		
		Component[] comps = fixed_node.GetComponents<FixedJoint>();
		
		foreach (FixedJoint j in comps)
		{
			Destroy (j);
		}

		foreach ( Transform child in chassis_container )
		{
			if ( child != fixed_node )
				Destroy(child.gameObject);
		}
	}
	public void ClearAllAsk()
	{
		// Asks for confirmation and names ShureClearAll on this transform as the method to call
		// back.
		workshop_scr.AskIfShure("clear all");
		workshop_scr.SetShureTarget("ShureClearAll", transform );
	}
	public void ShureClearAll()
	{
		ClearAll();
		workshop_scr.OkShure();
	}
	
	public string GetNewFilename()
	{
		// Builds a name from the current local time: year, then month and day with no separator
		// between them, hour, minute, second and millisecond, plus a random number below one
		// billion. Fields are not zero-padded.
		DateTime currentdate = DateTime.Now;
		
		return 
			currentdate.Year.ToString() 
				+ "_" + currentdate.Month.ToString() 
				+ currentdate.Day.ToString() 
				+ "_" + currentdate.Hour.ToString() 
				+ "_" + currentdate.Minute.ToString() 
				+ "_" + currentdate.Second.ToString()  
				+ "_" + currentdate.Millisecond.ToString()
				+ "_" + UnityEngine.Random.Range( 0,1000000000 ).ToString();
	}
	
	/*
	//STATIC byte PARSING
	*/
	
	
	//writing
	private static void WriteStringArrayBytes( string[] arr, BinaryWriter buf )
	{	
		// Each string is written as a ushort byte count followed by its UTF-16 little-endian
		// bytes; "ab" becomes 4 and then 4 bytes.
		foreach ( string str in arr )
		{
			byte[] str_arr = System.Text.Encoding.Unicode.GetBytes( str );
			
			ushort lenght = (ushort)str_arr.Length;
			
			buf.Write( lenght );
			
			foreach ( byte b in str_arr )
			{
				buf.Write( b );
			}
		}
	}
	private static void WriteVector3ArrayBytes( Vector3[] arr,BinaryWriter buf )
	{
		// Packs each component, expected in -1..1, into one byte as v*127+128 clamped to 0..255.
		// So 0 gives 128, 1 gives 255, -1 gives 1, and 0.5 gives 191 after truncation.
		foreach( Vector3 v in arr )
		{
			byte by_x = (byte)Mathf.Clamp(v.x * 127f + 128f, 0f, 255f);
			byte by_y = (byte)Mathf.Clamp(v.y * 127f + 128f, 0f, 255f);
			byte by_z = (byte)Mathf.Clamp(v.z * 127f + 128f, 0f, 255f);
			
			buf.Write( by_x );
			buf.Write( by_y );
			buf.Write( by_z );
			
		}
	}
	private static void WriteVector3Array16bit( Vector3[] arr, BinaryWriter buf )
	{
		// Writes six floats (min and max per axis), then three ushorts per vector, each component
		// mapped linearly onto 0..65535. The bounds start as a 0.001 box around the first vector,
		// so every axis has a nonzero width and the division never hits zero. On x, values 0 and 2
		// give min -0.0005 and max 2, so 0 encodes as 16 and 2 as 65535; an empty array writes
		// nothing.
		if ( arr.Length == 0 )
			return;
		
		
		Bounds b = new Bounds( arr[0], new Vector3(0.001f,0.001f,0.001f) );
		
		foreach( Vector3 v in arr )
		{
			b.Encapsulate( v );
		}
		
		Vector3 min = b.min;
		Vector3 max = b.max;
		
		buf.Write( b.min.x );
		buf.Write( b.max.x );
		
		buf.Write( b.min.y );
		buf.Write( b.max.y );
		
		buf.Write( b.min.z );
		buf.Write( b.max.z );
		
		foreach( Vector3 v in arr )
		{	
			float x_16 = (float)(((v.x-min.x)/(max.x-min.x))*65535f);
			float y_16 = (float)(((v.y-min.y)/(max.y-min.y))*65535f);
			float z_16 = (float)(((v.z-min.z)/(max.z-min.z))*65535f);
		
			ushort u_x = (ushort)Mathf.Clamp(x_16,0,65535);
			ushort u_y = (ushort)Mathf.Clamp(y_16,0,65535);
			ushort u_z = (ushort)Mathf.Clamp(z_16,0,65535);
			
			buf.Write( u_x );
			buf.Write( u_y );
			buf.Write( u_z );
		}
	}
	private static void WriteVector2Array16bit( Vector2[] arr, BinaryWriter buf )
	{
		// Same scheme in 2D, with the bounds padded by 0.001 on both sides of the first vector and
		// no clamp before the cast.
		if ( arr.Length == 0 )
			return;
		
		
		Vector2 min =  arr[0]-new Vector2(0.001f,0.001f);
		Vector2 max =  arr[0]+new Vector2(0.001f,0.001f);

		foreach( Vector2 v in arr )
		{
			min.x = Mathf.Min(min.x, v.x);
			min.y = Mathf.Min(min.y, v.y);
			
			max.x = Mathf.Max(max.x, v.x);
			max.y = Mathf.Max(max.y, v.y);
		}
		
		buf.Write( min.x );
		buf.Write( max.x );
		
		buf.Write( min.y );
		buf.Write( max.y );
		
		foreach( Vector2 v in arr )
		{	
			float x_16 = (float)(((v.x-min.x)/(max.x-min.x))*65535f);
			float y_16 = (float)(((v.y-min.y)/(max.y-min.y))*65535f);
		
			ushort u_x = (ushort)(x_16);
			ushort u_y = (ushort)(y_16);
			
			buf.Write( u_x );
			buf.Write( u_y );
		}
	}
	
	
	
	
	//parsing
	private static void ReadStringArrayBytes( string[] arr, BinaryReader buf)
	{
		// Reads what WriteStringArrayBytes writes. The length of arr decides how many strings are
		// read, so the caller must know the count.
		int arr_length = arr.Length;
		
		for ( int o = 0; o < arr_length; o++)
		{
			int str_lenght = (int)buf.ReadUInt16();

			byte[] arr_bytes = new byte[ str_lenght ];
			
			for (int i_b = 0; i_b < arr_bytes.Length; i_b++)
			{
				arr_bytes[i_b] = buf.ReadByte();
			}
			
			arr[o] = System.Text.Encoding.Unicode.GetString(arr_bytes);
		}
	}
	private static void ReadVector3ArrayBytes( Vector3[] arr, BinaryReader buf )
	{
		// Inverse of WriteVector3ArrayBytes: (b-128)/127, so 128 gives 0 and 255 gives 1, with up
		// to one step of 1/127 lost.
		int arr_length = arr.Length;
		
		for ( int o = 0; o < arr_length; o++ )
		{
			byte by_x = buf.ReadByte();
			byte by_y = buf.ReadByte();
			byte by_z = buf.ReadByte();
			
			float float_by_x = ( (float)by_x - 128f ) / 127f;
			float float_by_y = ( (float)by_y - 128f ) / 127f;
			float float_by_z = ( (float)by_z - 128f ) / 127f;
			
			arr[o] = new Vector3( float_by_x, float_by_y, float_by_z );
		}
	}
	private static void ReadVector3Array16bit( Vector3[] arr, BinaryReader buf )
	{
		// Reads the bounds in the writer's order, min then max per axis, and rebuilds each
		// component as u/65535 of the range above min. Truncation on write means values come back
		// up to one step (range/65535) low. For a zero-length array nothing is read, matching the
		// writer.
		int arr_length = arr.Length;
		
		if ( arr_length == 0 )
			return;
		
		Vector3 min = new Vector3(buf.ReadSingle(),0,0);
		Vector3 max = new Vector3(buf.ReadSingle(),0,0);
		
		
		min.y = buf.ReadSingle();
		max.y = buf.ReadSingle();
		
		min.z = buf.ReadSingle();
		max.z = buf.ReadSingle();
		
		
		for ( int o = 0; o < arr_length; o++ )
		{
			ushort us_x_16 = buf.ReadUInt16();
			ushort us_y_16 = buf.ReadUInt16();
			ushort us_z_16 = buf.ReadUInt16();
			
			
			float x_16 = ( (float)us_x_16 / 65535f ) * ( max.x - min.x ) + min.x;
			float y_16 = ( (float)us_y_16 / 65535f ) * ( max.y - min.y ) + min.y;
			float z_16 = ( (float)us_z_16 / 65535f ) * ( max.z - min.z ) + min.z;
			
			arr[o] = new Vector3( x_16, y_16, z_16 );
		}
	}
	private static void ReadVector2Array16bit( Vector2[] arr, BinaryReader buf )
	{
		// 2D counterpart of ReadVector3Array16bit, reading four bound floats and then two ushorts
		// per vector.
		int arr_length = arr.Length;
		
		if ( arr_length == 0 )
			return;
		
		Vector2 min = new Vector2(buf.ReadSingle(),0);
		Vector2 max = new Vector2(buf.ReadSingle(),0);
		
		min.y = buf.ReadSingle();
		max.y = buf.ReadSingle();
		
		for ( int o = 0; o < arr_length; o++ )
		{
			ushort us_x_16 = buf.ReadUInt16();
			ushort us_y_16 = buf.ReadUInt16();
			
			
			float x_16 = ( (float)us_x_16 / 65535f ) * ( max.x - min.x ) + min.x;
			float y_16 = ( (float)us_y_16 / 65535f ) * ( max.y - min.y ) + min.y;
			
			arr[o] = new Vector2( x_16, y_16 );
		}
	}
	
	
	void SetActiveRecursively( GameObject obj, bool bl)
	{
		// Calls SetActive on the object and then on each descendant, depth first.
		obj.SetActive(bl);
		
		foreach (Transform trans in obj.transform )
			SetActiveRecursively(trans.gameObject, bl);
    }
}
