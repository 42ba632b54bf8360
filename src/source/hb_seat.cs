/*
 * A part the player can enter that, while it is in control, routes input to the parts assigned to
 * it. ControleSeatWorkshop and its toggle broadcast ActivateInput or DeactivateInput with this
 * transform to every body, and a spawned indicator child marks the active state. Holding F1 while
 * active fills a panel with widgets listing the input bindings found in workshop_component values;
 * releasing F1 removes them. For networking, it finds the parts whose "input_controler-seat_cam"
 * value equals this seat's ID and sends their hierarchy paths, with fresh view IDs, through an
 * other_player_controler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_seat : MonoBehaviour {
  /// <summary>
  /// Found by the "Player" tag in Start and after each level load; it stays null when no player
  /// exists, which disables MakeSeatable and the F1 panel.
  /// </summary>
  Transform player;

  public bool lookaround=false;

	public string camera_mode="loose";
	public float zoom=60;

	public AudioClip enter_seat_sound;
	public AudioClip missile_locked_sound;
	public bool can_enter_seat=false;

	public Transform controle_indicator;
	
	/// <summary>
	/// The indicator spawned while this seat controls the workshop; the toggle uses its presence as
	/// the on/off state.
	/// </summary>
	private Transform cur_controle_indicator;

	//workshop stuff.
	public Transform controle_widget;
	/// <summary>
	/// Widgets created for the current F1 press; they are destroyed when F1 is released or input is
	/// deactivated.
	/// </summary>
	List<Transform> current_controle_widgets=new List<Transform>();

	//input controles
	private Transform input_controler;
	private bool use_input=false;

  	private eInput input;

// Use this for initialization
	void Start () {
		if(GameObject.FindGameObjectWithTag("Player")!=null){
  			player=GameObject.FindGameObjectWithTag("Player").transform;
		}
  		// The seat is its own input controller, so it responds to ActivateInput broadcasts that
  		// carry its own transform.
  		SetInputControler(transform);
  		input=GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		// MissileLocked plays this clip through the seat's AudioSource.
		audio.clip=missile_locked_sound;
	}
	
	public void MakeSeatable () {
		if(player){
			// Registers an "Enter Seat" action with the player's controller, passing this
			// transform and the enter sound.
			player.GetComponent<player_controler>().AddActionButton ("Enter Seat", transform, enter_seat_sound);
			can_enter_seat=true;
			Debug.Log("MadeSeatable");
		}
	}
	
	void OnLevelWasLoaded () {
		if(GameObject.FindGameObjectWithTag("Player")!=null){
			player=GameObject.FindGameObjectWithTag("Player").transform;
			player.GetComponent<player_controler>().AddActionButton ("Enter Seat", transform, enter_seat_sound);
		}
	}
	
	void OnDestroy () {
		// Walks the children from the last index down, because unparenting a child removes it from
		// the list. Children tagged other_player are detached so they are not destroyed along with
		// the seat.
		for(int i=transform.childCount-1;i>=0;i--){
			Transform t=transform.GetChild(i);
			if(t.gameObject.tag=="other_player"){
				t.parent=null;
			}
		}
	}
	
	public void SetInputControler(Transform ic){
		input_controler=ic;
	}
	public void ActivateInput(Transform seat){
		if(input_controler==seat){
			use_input=true;
		}
	}
	public void DeactivateInput(Transform seat){
		if(input_controler==seat){
			use_input=false;
			DestroyControleWidgets();
		}
	}

	/// <summary>
	/// For every part this seat controls, and then for every body, allocates a new network view ID
	/// and sends it to the given player's other_player_controler. Parts are keyed by hierarchy path
	/// and bodies by object name.
	/// </summary>
	public void InitializeOwnership (Transform network_player) {
		List<finder_hb> fhbs=GetHBcodeControledByThisSeat();
		other_player_controler opc=network_player.GetComponent<other_player_controler>();
		
		foreach(finder_hb fhb in fhbs){
			string pth=GetPathFromHBcode(fhb);
			NetworkViewID id=Network.AllocateViewID();
			opc.SendPartOwnership(pth, id);
		}
		
		foreach(Bodie b in transform.parent.GetComponent<workshop_component>().bodies){
			string bodie_name=b.bodie.gameObject.name;
			 NetworkViewID id=Network.AllocateViewID();
			 opc.SendBodieOwnership(bodie_name, id);
		}
	}
	/// <summary>
	/// Sends a release for each part path, with the parts found the same way as in
	/// InitializeOwnership.
	/// </summary>
	public void ReleaseOwnership (Transform network_player) {
		List<finder_hb> fhbs=GetHBcodeControledByThisSeat();
		other_player_controler opc=network_player.GetComponent<other_player_controler>();
		
		foreach(finder_hb fhb in fhbs){
			string pth=GetPathFromHBcode(fhb);
			opc.SendPartReleaseOwnership(pth);
		}
	}

	/// <summary>
	/// Climbs from the part to the scene root, inserting each name at the front, then joins the
	/// names with '/' and trims the last slash, for example "Ship/Hull/Engine".
	/// </summary>
	string GetPathFromHBcode (finder_hb fhb) {
		List<string> path=new List<string>();
		Transform cur_transform=fhb.transform;
		while(cur_transform!=null){
			path.Insert(0,cur_transform.gameObject.name);
			cur_transform=cur_transform.parent;
		}
		
		string pth=string.Empty;
		foreach(string s in path){
			pth+=s+"/";
		}
		return pth.TrimEnd('/');
		
	}

	/// <summary>
	/// Reads this seat's "ID" value from its parent's workshop_component and scans every
	/// workshop_component under each body. Where "input_controler-seat_cam" matches that ID, every
	/// finder_hb beneath the component is collected.
	/// </summary>
	List<finder_hb> GetHBcodeControledByThisSeat () {
		List<finder_hb> rtn=new List<finder_hb>();
		workshop_component wc=transform.parent.GetComponent<workshop_component>();
		string my_ID=wc.GetValue("ID");
		foreach(Bodie b in wc.bodies){
			foreach(workshop_component cwc in b.bodie.GetComponentsInChildren<workshop_component>()){
				if(cwc.GetValue("input_controler-seat_cam")==my_ID){//this part is controled by this seat_cam ID
					foreach(finder_hb fhb in cwc.transform.GetComponentsInChildren<finder_hb>()){
						rtn.Add(fhb);
					}
				}
			}
		}
		
		return rtn;
	}

// Update is called once per frame
	void Update () {
		// F1 acts only while this seat has active input and a player exists.
		if(input_controler!=null && use_input && player!=null){
			if(Input.GetKeyDown(KeyCode.F1)){
				StartCoroutine(CreateControleWidgets());
				player.GetComponent<player_controler>().menu_camera.Find("LeftTopGUI/ControlePanel").SendMessage("Play",false);
			}
			if(Input.GetKeyUp(KeyCode.F1)){
				DestroyControleWidgets();
			}
		}
	}

	IEnumerator CreateControleWidgets () {
		List<string> controles_list=GetControles();
		Transform controle_panel=player.GetComponent<player_controler>().menu_camera.Find("LeftTopGUI/ControlePanel");
		
		// Old widgets are destroyed first, and Destroy takes effect at the end of the frame.
		// Waiting for that keeps the removed widgets out of the grid's Reposition.
		DestroyControleWidgets();
		yield return new WaitForEndOfFrame();
		foreach(string con in controles_list){
			Transform new_ww= Instantiate(controle_widget, Vector3.zero, Quaternion.identity) as Transform;
			// Each widget is parented under the panel's "grid" child and reset to zero position
			// and unit scale; the grid lays them out after the loop.
			new_ww.parent=controle_panel.Find("grid");
			new_ww.Find("Label").GetComponent<UILabel>().text=con;
			new_ww.localPosition=Vector3.zero;
			new_ww.localScale=Vector3.one;
			
			current_controle_widgets.Add(new_ww);
		}
		controles_list.Clear();
		controle_panel.Find("grid").GetComponent<UIGrid>().Reposition();
	}
	void DestroyControleWidgets () {
		foreach (Transform t in current_controle_widgets){
			Destroy(t.gameObject);
		}
		current_controle_widgets.Clear();
	}

	/// <summary>
	/// Builds one label per binding. A value whose first word is "input" or "inputaxal" gives its
	/// second word, then ": ", then the button info for the entry in vals at the same index.
	/// Identical labels are added once, and bindings whose vals entry contains "None" or "none" are
	/// skipped.
	/// </summary>
	List<string> GetControles () {
		List<string> rtn=new List<string>();
		workshop_component wc=transform.parent.GetComponent<workshop_component>();
		foreach(Bodie b in wc.bodies){
			foreach(workshop_component cwc in b.bodie.GetComponentsInChildren<workshop_component>()){//get all the the workshop_components that are in the input group
				for(int i=0;i<cwc.values.Length;i++){
					if(cwc.values[i].Split(' ')[0]=="input" || cwc.values[i].Split(' ')[0]=="inputaxal"){
						string this_input=cwc.values[i].Split(' ')[1]+": "+input.GetButtonInfo(input.FindButtonIndex(cwc.vals[i]));
						bool already_added=false;
						foreach(string ss in rtn){
							if(ss==this_input){
								already_added=true;
							}
						}
						if(!already_added && !cwc.vals[i].Contains("None") && !cwc.vals[i].Contains("none")){
							rtn.Add(this_input);
						}
					}
				}
			}
		}
		
		return rtn;
	}
	public void ExecuteAction () {
		player.SendMessage("EnterSeat",transform);
	}
	
	//makes the seat controle the workshop
	public void ControleSeatWorkshop (bool bl) {
		// On true, every body gets ActivateInput with this transform, and any old indicator is
		// replaced by a new one parented to the seat. On false, the bodies get DeactivateInput and
		// the indicator is removed.
		if(bl){
			Bodie[] bodies=transform.parent.GetComponent<workshop_component>().bodies;
			foreach(Bodie b in bodies){
				b.bodie.BroadcastMessage("ActivateInput",transform);
			}
			if(cur_controle_indicator){
				Destroy(cur_controle_indicator.gameObject);
			}
			cur_controle_indicator=Instantiate(controle_indicator, transform.position, Quaternion.identity) as Transform;
			cur_controle_indicator.parent=transform;
		}else{
			Bodie[] bodies=transform.parent.GetComponent<workshop_component>().bodies;
			foreach(Bodie b in bodies){
				b.bodie.BroadcastMessage("DeactivateInput",transform);
			}
			if(cur_controle_indicator){
				Destroy(cur_controle_indicator.gameObject);
			}
		}
	}
	
	//makes the seat controle the workshop
	public void ControleSeatWorkshopToggle () {
		// Works like ControleSeatWorkshop, with the indicator's presence choosing the direction:
		// if there is no indicator, control is turned on.
		if(!cur_controle_indicator){
			Bodie[] bodies=transform.parent.GetComponent<workshop_component>().bodies;
			foreach(Bodie b in bodies){
				b.bodie.BroadcastMessage("ActivateInput",transform);
			}
			if(cur_controle_indicator){
				Destroy(cur_controle_indicator.gameObject);
			}
			cur_controle_indicator=Instantiate(controle_indicator, transform.position, Quaternion.identity) as Transform;
			cur_controle_indicator.parent=transform;
		}else{
			Bodie[] bodies=transform.parent.GetComponent<workshop_component>().bodies;
			foreach(Bodie b in bodies){
				b.bodie.BroadcastMessage("DeactivateInput",transform);
			}
			if(cur_controle_indicator){
				Destroy(cur_controle_indicator.gameObject);
			}
		}
	}

	public void MissileLocked () {
		// The isPlaying check keeps repeated lock calls from restarting the clip before it
		// finishes.
		if(audio && missile_locked_sound && !audio.isPlaying){
			audio.Play();
		}
	}

}
