using UnityEngine;
using System;
using EasyRoads3D;
using System.IO;	// saves and loading
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;	// Lists

/// <summary>
/// Grid editor for pipe parts. A single click places a part. A double click on a part enters pipe
/// mode to extend it. The hover point snaps to 0.1 steps.
/// </summary>
public class part_creator_controler : MonoBehaviour {

	public LayerMask part_layer;

	public Transform part_bake_indicator;

	public Transform grid;
	public Transform grid_border;
	public Transform hover;
	public Transform part_container;
	public Transform part;
	public Transform menu_camera;
	public Transform buildable_indicator;
	public Transform allisbuildable_indicator;

	public AudioClip rotate_sound;
	public AudioClip place_sound;
	public AudioClip pipemode_sound;
	public AudioClip cubemode_sound;
	public AudioClip error_sound;

	string asset_url;

	private Vector3 grid_scale;
	private bool pipe_mode = false;
	private Transform current_pipe_part;

	private int double_click = 0;
	private float double_click_time;

	private workshop_controler workshop_scr;

	private Transform pers;
	private eInput input;

	private Transform allisbuidable_transform;

	private bool changed_someting = false;

	void Start(){
		pers = GameObject.FindGameObjectWithTag("persistant").transform;
		input = pers.GetComponent<eInput>();

		grid_scale = grid.localScale;

		asset_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Parts/";

		workshop_scr = Camera.main.transform.GetComponent<workshop_controler>();

		RefreshBuildIndicators();
	}

	void Update() {

		// Any existing part resends the bake indicator's Play(false) every frame, even if nothing
		// changed.
		if (part_container.childCount > 0) {
			changed_someting = true;
		}

		HandleSaveIndicators();

		// The save indicator is handled before this check, so it updates even when the mouse is
		// outside the game area.
		if (!workshop_scr.MouseIngame()){
			return;
		}

		UpdateHoverPosition();

		Transform hover_part = workshop_scr.GetHoverPart(hover);

		// A click expires one second after the last one. Two clicks on a part within that window
		// count as a double click.
		if (double_click>0 && Time.time > double_click_time){
			double_click = 0;
		}
		if (Input.GetMouseButtonDown(0) && hover_part != null){
			double_click++;
			double_click_time = Time.time + 1f;
		}

		if (!pipe_mode) {

			if (input.GetButtonUp(14)){		// place part
				if (hover_part == null){	// if not hovering over a pipe or empty space
					if (part_container.childCount == 0){ // if first part, less strict
						current_pipe_part = CreatePart();
					}else if (InConnection()){
						current_pipe_part = CreatePart();
					}else{
						workshop_scr.PlayLocalSound(error_sound);
					}
				}else{									// if hovering over a pipe
					if (hover_part.gameObject.name == "node(Clone)"){
						current_pipe_part = CreatePart();
					}
					current_pipe_part = hover_part.parent;
				}
			}

			if (input.GetButtonUp(16)){		// rotate piece
				// A part counts as untouched when it has fewer than two children. Only such a part
				// can be rotated.
				if (hover_part != null && hover_part.parent.childCount < 2){	// must already exists and have only one node
					hover_part.parent.Rotate(new Vector3(0, 90, 0), Space.World);
					workshop_scr.PlayLocalSound(rotate_sound);
				}else{
					workshop_scr.PlayLocalSound(error_sound);
				}
			}
			// This runs in the same frame as the placement above, so the click that completes a
			// double click is also handled as a placement.
			if (input.GetButtonUp(14) && double_click > 1){		// Double click puts it into pipe mode of pipe clicked on
				EnterPipeMode();
				current_pipe_part = hover_part.parent;
				double_click = 0;
			}

		}
		// The click that entered pipe mode also reaches here. hover_part is set and double_click
		// is 0, so nothing happens.
		if (pipe_mode && input.GetButtonUp(14) && current_pipe_part != null){		// add point to current pipe
			if(hover_part == null){
				current_pipe_part.SendMessage("AddNode",hover.localPosition);	// No raycast? yay
				RefreshBuildIndicators();
				workshop_scr.PlayLocalSound(place_sound);
			}else{
				// A double click on the current pipe closes it, and a double click on another pipe
				// joins the two.
				if (double_click > 1){
					if (current_pipe_part == hover_part.parent){
						current_pipe_part.SendMessage("EndPipe");
						RefreshBuildIndicators();
					}else{
						current_pipe_part.SendMessage("ConnectWith",hover_part);
						RefreshBuildIndicators();
					}
					ExitPipeMode();
					double_click = 0;
				}
			}
		}
	}

	void HandleSaveIndicators(){
		if (changed_someting){
			part_bake_indicator.SendMessage("Play", false);
			changed_someting = false;
		}
	}

	void UpdateHoverPosition(){		// Get the mouse position to hover
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		Plane plane = new Plane(transform.up, transform.position);
		float dist = 0;
		Vector3 hover_pos = Vector3.zero;
		// If the ray misses the plane, hover_pos starts from the world origin.
		if (plane.Raycast(ray, out dist)) {
			hover_pos = ray.origin + (ray.direction * dist);
		}
		hover_pos += Vector3.up * 0.05f;
		hover_pos = transform.InverseTransformPoint(hover_pos);
		// Snaps to 0.1 steps: 0.234 becomes 0.2, and 0.26 becomes 0.3.
		hover_pos.x = Mathf.Round(hover_pos.x * 10) / 10;
		hover_pos.z = Mathf.Round(hover_pos.z * 10) / 10;

		// The limit is scale*5 floored to a 0.1 step. A scale of 1.23 gives ±6.1.
		hover_pos.x = Mathf.Clamp(hover_pos.x, -Mathf.Floor(grid_scale.x*5*10) / 10, Mathf.Floor(grid_scale.x*5*10) / 10);
		hover_pos.z = Mathf.Clamp(hover_pos.z, -Mathf.Floor(grid_scale.z*5*10) / 10, Mathf.Floor(grid_scale.z*5*10) / 10);

		hover.localPosition = hover_pos;
	}

	void EnterPipeMode(){
		pipe_mode = true;
		hover.renderer.material.SetColor("_TintColor", new Color(0.7f,0.6f,0.2f,0.2f));	// put pipe mode colors
		current_pipe_part.renderer.material.SetColor("_Color", Color.white);
		grid_border.renderer.material.SetColor("_Color", new Color(.64f,.4f,0.0f,1.0f));
		workshop_scr.PlayLocalSound(pipemode_sound);
	}

	void ExitPipeMode(){
		pipe_mode = false;
		hover.renderer.material.SetColor("_TintColor", new Color(0.2f,0.6f,0.7f,0.2f));
		if (current_pipe_part != null) current_pipe_part.renderer.material.SetColor("_Color", Color.gray);
		grid_border.renderer.material.SetColor("_Color", new Color(0.0f,.42f,.64f,1.0f));
		workshop_scr.PlayLocalSound(cubemode_sound);
	}

	void RefreshBuildIndicators(){

		// Destroy takes effect at the end of the frame, so the old indicators still exist during
		// the rest of this call.
		foreach (Transform child in grid){
			Destroy(child.gameObject);
		}

		// With no parts, the whole grid shows as buildable.
		if (part_container.childCount == 0){
			allisbuidable_transform = Instantiate(allisbuildable_indicator, grid.position, grid.rotation) as Transform;
			allisbuidable_transform.parent = transform;
		}else{
			if (allisbuidable_transform != null){
				Destroy(allisbuidable_transform.gameObject);
			}
		}

		List<Vector3> pos = new List<Vector3>();

		foreach(Transform pipe in part_container){	// 1st: Add nodes
			foreach(Transform node in pipe){
				Vector3 n_pos = node.position;
				// Candidate spots sit 0.1 off each node along the pipe's own axes, plus the node
				// itself.
				Vector3 n1 = n_pos + (pipe.right * -0.1f);
				Vector3 n2 = n_pos + (pipe.forward * -0.1f);
				Vector3 n3 = n_pos + (pipe.right * 0.1f);
				Vector3 n4 = n_pos + (pipe.forward * 0.1f);
				pos.Add(n_pos);
				pos.Add(n1);
				pos.Add(n2);
				pos.Add(n3);
				pos.Add(n4);
			}
		}

		for (int i=0; i<pos.Count; i++){		// 2nd: Remove double nodes & single nodes
			for (int j=0; j<pos.Count; j++){
				// Points within 0.02 count as the same spot, well under the 0.1 grid step. The j--
				// keeps the scan in place after a removal.
				if (Vector3.Distance(pos[j],pos[i]) < 0.02f && j!=i){
					pos.RemoveAt(j);
					j--;
				}
			}
		}

		foreach (Vector3 spot in pos){
			CreateIndicator(spot);
		}
	}

	void CreateIndicator(Vector3 location){
		Transform inst_part = Instantiate(buildable_indicator, location, part_container.rotation) as Transform;
		inst_part.parent = grid;

		// Markers sit at a fixed height of 0.02 in grid space, whatever the node's height.
		inst_part.localPosition = new Vector3(inst_part.localPosition.x,0.02f,inst_part.localPosition.z);
	}

	Transform CreatePart(){
		
		// Every new part starts with a single node at the hover point.
		Transform inst_part = Instantiate(part, hover.position, hover.rotation) as Transform;
		inst_part.parent = part_container;

		inst_part.SendMessage("AddNode",hover.localPosition);

		RefreshBuildIndicators();
		workshop_scr.PlayLocalSound(place_sound);

		return inst_part;
	}

	bool InConnection(){
		Vector3 p1 = hover.position + grid.forward * 0.1f; // plus bc grid mirrowed
		Vector3 p2 = hover.position - grid.forward * 0.1f;
		Vector3 p3 = hover.position + grid.right * 0.1f;
		Vector3 p4 = hover.position - grid.right * 0.1f;
		
		// The rays start 3 above and cast 6 down, so they hit parts within 3 above or below the
		// hover height.
		if (Physics.Raycast(p1 + Vector3.up*3, Vector3.up * -1, 6f, part_layer)) {	// This is a really crappy way but it works
			return true;
		}
		if (Physics.Raycast(p2 + Vector3.up*3, Vector3.up * -1, 6f, part_layer)) {
			return true;
		}
		if (Physics.Raycast(p3 + Vector3.up*3, Vector3.up * -1, 6f, part_layer)) {
			return true;
		}
		if (Physics.Raycast(p4 + Vector3.up*3, Vector3.up * -1, 6f, part_layer)) {
			return true;
		}
		return false;
	}

	public void BuildPart(){
		// Nothing is baked while a pipe is still open.
		if (pipe_mode)
		{
			workshop_scr.ShowError("Must finish part before baking it");
			return;
		}

		// An empty container opens no save panel.
		if (part_container.childCount > 0){
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play",false);
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetPath", pers.GetComponent<persistant>().current_vehiclename + "/Parts");
			menu_camera.Find("CenterAnchor/SavePanel").SendMessage("SetReturn", transform);
		}
	}

	public IEnumerator DeletePart(){	// no undo, might change
		if (current_pipe_part != null)
		{
			Destroy(current_pipe_part.gameObject);
			ExitPipeMode();

			yield return new WaitForEndOfFrame();
			RefreshBuildIndicators();	// Removing full pipe is fucked up, therefore wait until destroyed is complete
		}
	}

	public IEnumerator ClearAll(){	// Im sorry, i also made a clear all option
		part_bake_indicator.SendMessage("Play",true);	// saved, whatever, beta is beta
		foreach (Transform child in part_container){
			Destroy(child.gameObject);
		}
		ExitPipeMode();
		yield return new WaitForEndOfFrame();
		RefreshBuildIndicators();		// Removing full pipe is fucked up, therefore wait until destroyed is complete
	}

	public void SaveIt(string filename){
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Play",true);
		menu_camera.Find("CenterAnchor/SavePanel").SendMessage("Cleanup");

		// Rejects names with a slash, which would point into a subfolder, and names shorter than
		// two characters.
		if (filename.Contains("/") || filename.Length < 2){
			Debug.Log("invalid filename when saving part");
			return;
		}
		StartCoroutine( SavePartFinal(filename) );
	}

	private IEnumerator SavePartFinal(string filename){

		// The pipes are captured here and passed to Flatten and GetPartNodePositions after the
		// filters are stripped.
		Transform[] flatten_parts = new Transform[part_container.childCount];		// Transforms children into array... so i have list or array
		int i = 0;
		foreach(Transform pp in part_container){
			flatten_parts[i] = pp;
			i++;
		}

		foreach(Transform pp in part_container){			// for every pipe
			foreach(Transform node in pp){					// for every child of pipe
				// Children named end_part keep their mesh filters. Every other child loses all of
				// them.
				if (node.gameObject.name != "end_part(Clone)"){	// if its a node
					foreach(MeshFilter filter in node.GetComponentsInChildren<MeshFilter>()){
						Destroy(filter);	// destroy any mesh filters
					}
				}
			}
		}

		yield return new WaitForEndOfFrame();		// make sure mesh filters are destroyed

		Mesh flattened_mesh = workshop_scr.Flatten(flatten_parts);	// combines all meshes of part into 1
		Vector3[] node_positions = workshop_scr.GetPartNodePositions(flatten_parts);	// gets all node positions
		byte[] mesh_bytes = workshop_scr.WriteMesh(flattened_mesh);		// convert to bytes for writing to txt
		byte[] node_bytes = workshop_scr.WriteNodes(node_positions);	// convert to bytes for writing to txt
		// One base name gives two files, name.txt and name_nodepositions.txt. FileMode.Create
		// overwrites existing files.
		FileStream fs_mesh = new FileStream(asset_url + filename + ".txt", FileMode.Create);	// write to disk
		fs_mesh.Write(mesh_bytes, 0, mesh_bytes.Length);
		fs_mesh.Close();
		FileStream fs_node = new FileStream(asset_url + filename + "_nodepositions.txt", FileMode.Create);	// write to disk
		fs_node.Write(node_bytes, 0, node_bytes.Length);
		fs_node.Close();

		StartCoroutine( ClearAll() );		// end with clear all so there's a new empty pipe ready for new parts
		part_bake_indicator.SendMessage("Play",true);
	}
}
