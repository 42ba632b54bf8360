/*
 * Runs the startup flow for signing in, activating, linking, registering and redeeming. It keeps a
 * local record in bodies.rar in the persistent data folder, and it talks to an activation server.
 * Start reads that record to pick which panel to open first. Update and the public button handlers
 * start one Check coroutine per flow, and a busy flag keeps a flow from running twice at once.
 * Each coroutine sends a random 16-digit challenge and treats only a reply equal to DoTheHero of
 * that challenge as success. On success some flows rewrite the record and then swap panels by
 * tween messages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Panels and icons are shown and hidden by sending "Play" to their tweens. With false a tween runs
/// toward its from value, which Update treats as the panel being open; with true it runs the other
/// way.
/// </summary>
public class login_controler : MonoBehaviour {

	/// <summary>
	/// Object that receives "ContineuGame" to leave this screen; CheckLogin also fills its
	/// persistant component with the online name and mode first.
	/// </summary>
	public Transform persistant_prefab;
	/// <summary>
	/// Panels, one per screen; they are moved only through SendMessage("Play", …), never toggled
	/// directly.
	/// </summary>
	public Transform login_panel;
	public Transform activation_panel;
	public Transform link_panel;
	public Transform unlinked_login_panel;
	public Transform register_panel;
	public Transform redeam_panel;
	public Transform registered_panel;
	public Transform activated_panel;
	public Transform redeamed_panel;
	public Transform linked_panel;
	/// <summary>
	/// Status and validation icons. The helper methods below show one and hide its siblings, so
	/// only one status per flow is visible at a time.
	/// </summary>
	public Transform loggingin_icon;
	public Transform wronglogin_icon;
	public Transform noconnection_icon;
	public Transform alreadyloggedin_icon;
	public Transform activating_icon;
	public Transform wrongactivation_icon;
	public Transform noactivationconnection_icon;
	public Transform alreadyactivated_icon;
	public Transform linking_icon;
	public Transform wronglinklogin_icon;
	public Transform nolinkconnection_icon;
	public Transform alreadylinked_icon;
	public Transform register_icon;
	public Transform nametaken_icon;
	public Transform mailtaken_icon;
	public Transform register_confirm_icon;
	public Transform noregisterconnection_icon;
	public Transform short_name_icon;
	public Transform short_pass_icon;
	public Transform link_short_name_icon;
	public Transform link_short_pass_icon;
	public Transform register_short_name_icon;
	public Transform register_short_pass_icon;
	public Transform register_short_confirm_icon;
	public Transform register_short_mail_icon;
	public Transform redeam_icon;
	public Transform redeam_no_connection_icon;
	public Transform redeam_wrongloginkey_icon;
	public Transform redeam_short_name_icon;
	public Transform redeam_short_pass_icon;
	public Transform fader_container;
	/// <summary>
	/// NGUI UIInput holders; the Check coroutines read their text, and Update moves their selected
	/// flag on Tab.
	/// </summary>
	public Transform name_input;
	public Transform pass_input;
	public Transform key1_input;
	public Transform key2_input;
	public Transform key3_input;
	public Transform key4_input;
	public Transform link_name_input;
	public Transform link_pass_input;
	public Transform register_name_input;
	public Transform register_pass_input;
	public Transform register_confirm_input;
	public Transform register_mail_input;
	public Transform redeam_key1_input;
	public Transform redeam_key2_input;
	public Transform redeam_key3_input;
	public Transform redeam_key4_input;
	public Transform redeam_name_input;
	public Transform redeam_pass_input;

	/// <summary>
	/// Busy flags, set true on entry to the matching Check coroutine and false as its last step, so
	/// they stay true across the network wait and the success delays.
	/// </summary>
	public bool logging_in = false;
	public bool activating = false;
	public bool linking = false;
	public bool registering = false;
	public bool redeaming = false;

	/// <summary>
	/// Folder prefix for bodies.rar; it is empty until Start fills it, so the record helpers are
	/// meant to run after Start.
	/// </summary>
	private string root_url = "";

	void Start () {
		root_url= Application.persistentDataPath+"/";
		// A missing record or one stored under another OS user counts as first time, so the
		// activation panel opens instead of login.
		if(FirstTime()==true){
			activation_panel.SendMessage("Play",false);
		}
		else if(IsLinked()){
			login_panel.SendMessage("Play",false);
			return;
		}
		else{
			unlinked_login_panel.SendMessage("Play",false);
			login_panel.SendMessage("Play",false);
		}
	}
	
	/// <summary>
	/// Returns false only when bodies.rar exists and its first string equals the current OS user
	/// name; otherwise it returns true.
	/// </summary>
	bool FirstTime(){
		if(System.IO.File.Exists(root_url + "bodies.rar")){
			byte[] bytes=System.IO.File.ReadAllBytes(root_url + "bodies.rar");
			byte[] invdata=new byte[bytes.Length];
			// The block reversal undoes itself, so the same call that scrambled the bytes on save
			// restores them here.
			ShuffleTowards(bytes,invdata);
			System.IO.BinaryReader bbuf=new System.IO.BinaryReader(new System.IO.MemoryStream(invdata));
			// The first ushort is the string count written at save time; it sizes the array that
			// ReadStringArrayBytes fills.
			string[] rdata=new string[bbuf.ReadUInt16()];
			ReadStringArrayBytes(rdata,bbuf);
			string uss=rdata[0];
			bbuf.Close();
			if(uss==SystemID()){
				return false;
			}
			else
			{
				return true;
			}
		}
		return true;
	}

	/// <summary>
	/// True only when the record holds at least three strings and the third contains "linked".
	/// Activation writes two strings and linking or redeeming writes three, so this tells the two
	/// states apart.
	/// </summary>
	bool IsLinked(){
		if(System.IO.File.Exists(root_url + "bodies.rar")){
			byte[] bytes=System.IO.File.ReadAllBytes(root_url + "bodies.rar");
			byte[] invdata=new byte[bytes.Length];
			ShuffleTowards(bytes,invdata);
			System.IO.BinaryReader bbuf=new System.IO.BinaryReader(new System.IO.MemoryStream(invdata));
			string[] rdata=new string[bbuf.ReadUInt16()];
			ReadStringArrayBytes(rdata,bbuf);
			bbuf.Close();
			if(rdata.Length>=3){
				if(rdata[2].Contains("linked")){
					return true;
				}
			}
		}
		return false;
	}

	// Update is called once per frame
	void Update () {
		// The login panel takes keys only when it sits at its from position and every other panel
		// is more than one unit from its own. This keeps Enter from submitting login while another
		// panel is open over it.
		if(Vector3.Distance(login_panel.localPosition,login_panel.GetComponent<TweenPosition>().from)<1.0f && Vector3.Distance(activation_panel.localPosition,activation_panel.GetComponent<TweenPosition>().from)>1.0f && Vector3.Distance(link_panel.localPosition,link_panel.GetComponent<TweenPosition>().from)>1.0f && Vector3.Distance(register_panel.localPosition,register_panel.GetComponent<TweenPosition>().from)>1.0f && Vector3.Distance(redeam_panel.localPosition,redeam_panel.GetComponent<TweenPosition>().from)>1.0f){
			if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
				if(logging_in==false){
					StartCoroutine(CheckLogin());
				}
			}
			// Tab here only moves name to password and does not wrap back.
			if(Input.GetKeyDown(KeyCode.Tab)){
				if(name_input.GetComponent<UIInput>().selected==true){
					pass_input.GetComponent<UIInput>().selected=true;
				}
			}
		}

		// Each later panel is tested on its own. The returns inside the Tab branches end Update
		// for that frame, so panels checked further down get no Tab handling on that frame.
		if(Vector3.Distance(link_panel.localPosition,link_panel.GetComponent<TweenPosition>().from)<1.0f){
			if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
				if(linking==false){
					StartCoroutine(CheckLink());
				}
			}
			// Tab cycles name to pass and back to name.
			if(Input.GetKeyDown(KeyCode.Tab)){
				if(link_name_input.GetComponent<UIInput>().selected==true){
					link_pass_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(link_pass_input.GetComponent<UIInput>().selected==true){
					link_name_input.GetComponent<UIInput>().selected=true;
					return;
				}
			}
		}
	
		// Tab cycles name, password, confirm, mail, then back to name.
		if(Vector3.Distance(register_panel.localPosition,register_panel.GetComponent<TweenPosition>().from)<1.0f){
			if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
				if(registering==false){
					StartCoroutine(CheckRegister());
				}
			}
			if(Input.GetKeyDown(KeyCode.Tab)){
				if(register_name_input.GetComponent<UIInput>().selected==true){
					register_pass_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(register_pass_input.GetComponent<UIInput>().selected==true){
					register_confirm_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(register_confirm_input.GetComponent<UIInput>().selected==true){
					register_mail_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(register_mail_input.GetComponent<UIInput>().selected==true){
					register_name_input.GetComponent<UIInput>().selected=true;
					return;
				}
			}
		}
		
		// In the key panels the current field is deselected before the next is selected, cycling
		// key1 to key4 and back to key1.
		if(Vector3.Distance(activation_panel.localPosition,activation_panel.GetComponent<TweenPosition>().from)<1.0f){
			if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
				if(activating==false){
					StartCoroutine(CheckActivation());
				}
			}
			if(Input.GetKeyDown(KeyCode.Tab)){
				if(key1_input.GetComponent<UIInput>().selected==true){
					key1_input.GetComponent<UIInput>().selected=false;
					key2_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(key2_input.GetComponent<UIInput>().selected==true){
					key2_input.GetComponent<UIInput>().selected=false;
					key3_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(key3_input.GetComponent<UIInput>().selected==true){
					key3_input.GetComponent<UIInput>().selected=false;
					key4_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(key4_input.GetComponent<UIInput>().selected==true){
					key4_input.GetComponent<UIInput>().selected=false;
					key1_input.GetComponent<UIInput>().selected=true;
					return;
				}
			}
		}
		// Redeem Tab order runs through the four key parts, then name, then password, then back to
		// key1.
		if(Vector3.Distance(redeam_panel.localPosition,redeam_panel.GetComponent<TweenPosition>().from)<1.0f){
			if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
				if(redeaming==false){
					StartCoroutine(CheckRedeam());
				}
			}
			if(Input.GetKeyDown(KeyCode.Tab)){
				if(redeam_key1_input.GetComponent<UIInput>().selected==true){
					redeam_key1_input.GetComponent<UIInput>().selected=false;
					redeam_key2_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(redeam_key2_input.GetComponent<UIInput>().selected==true){
					redeam_key2_input.GetComponent<UIInput>().selected=false;
					redeam_key3_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(redeam_key3_input.GetComponent<UIInput>().selected==true){
					redeam_key3_input.GetComponent<UIInput>().selected=false;
					redeam_key4_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(redeam_key4_input.GetComponent<UIInput>().selected==true){
					redeam_key4_input.GetComponent<UIInput>().selected=false;
					redeam_name_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(redeam_name_input.GetComponent<UIInput>().selected==true){
					redeam_name_input.GetComponent<UIInput>().selected=false;
					redeam_pass_input.GetComponent<UIInput>().selected=true;
					return;
				}
				if(redeam_pass_input.GetComponent<UIInput>().selected==true){
					redeam_pass_input.GetComponent<UIInput>().selected=false;
					redeam_key1_input.GetComponent<UIInput>().selected=true;
					return;
				}
			}
		}
	}
	
	// enable internet controll panel

	public void LinkAccount(){
		// Opens the link panel without closing login, so the link panel appears over it.
		link_panel.SendMessage("Play",false);
	}

	/// <summary>
	/// Coroutine, so it must be run with StartCoroutine. It continues offline only if the record
	/// exists and belongs to the current OS user; otherwise it just logs.
	/// </summary>
	public IEnumerator PlayOffline(){
		if(System.IO.File.Exists(root_url + "bodies.rar")){
			byte[] bytes=System.IO.File.ReadAllBytes(root_url + "bodies.rar");
			byte[] invdata=new byte[bytes.Length];
			ShuffleTowards(bytes,invdata);
			System.IO.BinaryReader bbuf=new System.IO.BinaryReader(new System.IO.MemoryStream(invdata));
			string[] rdata=new string[bbuf.ReadUInt16()];
			ReadStringArrayBytes(rdata,bbuf);
			string uss=rdata[0];
			bbuf.Close();
			if(uss==SystemID()){
				// Every child of fader_container fades, and the two-second wait lets the fade
				// finish before the scene hands off.
				foreach(Transform child in fader_container){
					child.SendMessage("Play",false);
				}
				yield return new WaitForSeconds(2.0f);
				persistant_prefab.SendMessage("ContineuGame");
			}
			else
			{
				Debug.Log("homebrew is not activated for this user");
			}
		}
		else{
			Debug.Log("homebrew is not activated for this user");
		}
	}

	/// <summary>
	/// The five entry points below drop the click if the same flow is already running.
	/// </summary>
	public void Redeam(){
		if(redeaming==false){
			StartCoroutine(CheckRedeam());
		}
	}

	public void Register(){
		if(registering==false){
			StartCoroutine(CheckRegister());
		}
	}

	public void Link(){
		if(linking==false){
			StartCoroutine(CheckLink());
		}
	}

	public void Activate(){
		if(activating==false){
			StartCoroutine(CheckActivation());
		}
	}

	public void Login(){
		if(logging_in==false){
			StartCoroutine(CheckLogin());
		}
	}

	// exit game

	public void Exit(){
		// Plays the login panel out and then quits at once.
		login_panel.SendMessage("Play",true);
		Application.Quit();
	}

	public void YesShureExitGame(){
		Application.Quit();
	}

	/// <summary>
	/// These pairs swap two panels by playing one out (true) and the other in (false).
	/// </summary>
	public void RedeamKey(){
		activation_panel.SendMessage("Play",true);
		redeam_panel.SendMessage("Play",false);
	}

	public void BackRedeamKey(){
		activation_panel.SendMessage("Play",false);
		redeam_panel.SendMessage("Play",true);
	}

	public void ToRegister(){
		link_panel.SendMessage("Play",true);
		register_panel.SendMessage("Play",false);
	}

	public void AlreadyHaveAccount(){
		register_panel.SendMessage("Play",true);
		link_panel.SendMessage("Play",false);
	}

	public void CloseLink(){
		link_panel.SendMessage("Play",true);
	}
	public void CloseRegister(){
		register_panel.SendMessage("Play",true);
	}

	// controll GUI

	void Redeaming(){
		// The status helpers below show one icon and hide the rest of its group.
		redeam_icon.SendMessage("Play",false);
		redeam_wrongloginkey_icon.SendMessage("Play",true);
		redeam_no_connection_icon.SendMessage("Play",true);
	}
	
	void RedeamWrongLoginOrKey(){
		redeam_icon.SendMessage("Play",true);
		redeam_wrongloginkey_icon.SendMessage("Play",false);
		redeam_no_connection_icon.SendMessage("Play",true);
	}
	
	void RedeamNoConnection(){
		redeam_icon.SendMessage("Play",true);
		redeam_wrongloginkey_icon.SendMessage("Play",true);
		redeam_no_connection_icon.SendMessage("Play",false);
	}

	void Registering(){
		register_icon.SendMessage("Play",false);
		nametaken_icon.SendMessage("Play",true);
		mailtaken_icon.SendMessage("Play",true);
		noregisterconnection_icon.SendMessage("Play",true);
	}

	void NameTaken(){
		register_icon.SendMessage("Play",true);
		nametaken_icon.SendMessage("Play",false);
		mailtaken_icon.SendMessage("Play",true);
		noregisterconnection_icon.SendMessage("Play",true);
	}

	void MailTaken(){
		register_icon.SendMessage("Play",true);
		nametaken_icon.SendMessage("Play",true);
		mailtaken_icon.SendMessage("Play",false);
		noregisterconnection_icon.SendMessage("Play",true);
	}

	void RegisterNoConnection(){
		register_icon.SendMessage("Play",true);
		nametaken_icon.SendMessage("Play",true);
		mailtaken_icon.SendMessage("Play",true);
		noregisterconnection_icon.SendMessage("Play",false);
	}

	void LoggingIn(){
		loggingin_icon.SendMessage("Play",false);
		wronglogin_icon.SendMessage("Play",true);
		noconnection_icon.SendMessage("Play",true);
		alreadyloggedin_icon.SendMessage("Play",true);
	}

	void LoginNoConnection(){
		loggingin_icon.SendMessage("Play",true);
		alreadyloggedin_icon.SendMessage("Play",true);
		noconnection_icon.SendMessage("Play",false);
	}

	void LoginFailed(){
		loggingin_icon.SendMessage("Play",true);
		alreadyloggedin_icon.SendMessage("Play",true);
		wronglogin_icon.SendMessage("Play",false);
	}

	void AlreadyLoggedin(){
		loggingin_icon.SendMessage("Play",true);
		noconnection_icon.SendMessage("Play",true);
		alreadyloggedin_icon.SendMessage("Play",false);
	}

	void Linking(){
		linking_icon.SendMessage("Play",false);
		wronglinklogin_icon.SendMessage("Play",true);
		nolinkconnection_icon.SendMessage("Play",true);
		alreadylinked_icon.SendMessage("Play",true);
	}
	
	void LinkNoConnection(){
		linking_icon.SendMessage("Play",true);
		wronglinklogin_icon.SendMessage("Play",true);
		nolinkconnection_icon.SendMessage("Play",false);
		alreadylinked_icon.SendMessage("Play",true);
	}
	
	void AlreadyLinked(){
		linking_icon.SendMessage("Play",true);
		wronglinklogin_icon.SendMessage("Play",true);
		nolinkconnection_icon.SendMessage("Play",true);
		alreadylinked_icon.SendMessage("Play",false);
	}

	void WrongLinkLogin(){
		linking_icon.SendMessage("Play",true);
		wronglinklogin_icon.SendMessage("Play",false);
		nolinkconnection_icon.SendMessage("Play",true);
		alreadylinked_icon.SendMessage("Play",true);
	}

	void Activating(){
		activating_icon.SendMessage("Play",false);
		wrongactivation_icon.SendMessage("Play",true);
		noactivationconnection_icon.SendMessage("Play",true);
		alreadyactivated_icon.SendMessage("Play",true);
	}
	
	void AlreadyActivated(){
		activating_icon.SendMessage("Play",true);
		wrongactivation_icon.SendMessage("Play",true);
		noactivationconnection_icon.SendMessage("Play",true);
		alreadyactivated_icon.SendMessage("Play",false);
	}
	
	void WrongActivation(){
		activating_icon.SendMessage("Play",true);
		wrongactivation_icon.SendMessage("Play",false);
		noactivationconnection_icon.SendMessage("Play",true);
		alreadyactivated_icon.SendMessage("Play",true);
	}
	
	void ActivationNoConnection(){
		activating_icon.SendMessage("Play",true);
		wrongactivation_icon.SendMessage("Play",true);
		noactivationconnection_icon.SendMessage("Play",false);
		alreadyactivated_icon.SendMessage("Play",true);
	}

	/// <summary>
	/// These only show a validation icon; ResetShort hides them all again at the start of the next
	/// check.
	/// </summary>
	void ShortName(){
		short_name_icon.SendMessage("Play",false);
	}

	void ShortPass(){
		short_pass_icon.SendMessage("Play",false);
	}

	void LinkShortName(){
		link_short_name_icon.SendMessage("Play",false);
	}

	void LinkShortPass(){
		link_short_pass_icon.SendMessage("Play",false);
	}

	void RegisterShortName(){
		register_short_name_icon.SendMessage("Play",false);
	}
	
	void RegisterShortPass(){
		register_short_pass_icon.SendMessage("Play",false);
	}
	
	void RegisterShortConfirm(){
		register_short_confirm_icon.SendMessage("Play",false);
	}
	
	void RegisterShortMail(){
		register_short_mail_icon.SendMessage("Play",false);
	}
	
	void RedeamShortName(){
		redeam_short_name_icon.SendMessage("Play",false);
	}
	
	void RedeamShortPass(){
		redeam_short_pass_icon.SendMessage("Play",false);
	}

	/// <summary>
	/// Also hides register_confirm_icon, so a password mismatch from an earlier try is cleared too.
	/// </summary>
	void ResetShort(){
		short_name_icon.SendMessage("Play",true);
		short_pass_icon.SendMessage("Play",true);
		link_short_name_icon.SendMessage("Play",true);
		link_short_pass_icon.SendMessage("Play",true);
		register_short_name_icon.SendMessage("Play",true);
		register_short_pass_icon.SendMessage("Play",true);
		register_short_confirm_icon.SendMessage("Play",true);
		register_short_mail_icon.SendMessage("Play",true);
		register_confirm_icon.SendMessage("Play",true);
		redeam_short_name_icon.SendMessage("Play",true);
		redeam_short_pass_icon.SendMessage("Play",true);
	}

	void ConfirmError(){
		register_confirm_icon.SendMessage("Play",false);
	}

	/// <summary>
	/// Links the activated install to an online account. The name and password must each be at
	/// least 5 characters, and the record must exist and belong to the current OS user. The server
	/// then must return the expected challenge answer before the record is rewritten with "linked".
	/// </summary>
	IEnumerator CheckLink(){
		linking=true;
		ResetShort();
		bool error=false;
		string nam=link_name_input.GetComponent<UIInput>().text;
		// Only the first failing check shows an icon: once error is set, later length checks are
		// skipped. For example, a 3-character name with a 2-character password shows only the
		// short-name icon.
		if(error==false){
			if(nam.Length<5){
				LinkShortName();
				error=true;
			}
		}
		string pass=link_pass_input.GetComponent<UIInput>().text;
		if(error==false){
			if(pass.Length<5){
				LinkShortPass();
				error=true;
			}
		}
		string g16=Generate16();
		string cur_uss=SystemID();
		// Without bodies.rar the flow only logs, so linking requires a prior activation.
		if(error==false && System.IO.File.Exists(root_url + "bodies.rar")){
			Linking ();
			byte[] bytes=System.IO.File.ReadAllBytes(root_url + "bodies.rar");
			byte[] invdata=new byte[bytes.Length];
			ShuffleTowards(bytes,invdata);
			System.IO.BinaryReader bbuf=new System.IO.BinaryReader(new System.IO.MemoryStream(invdata));
			string[] rdata=new string[bbuf.ReadUInt16()];
			ReadStringArrayBytes(rdata,bbuf);
			string uss=rdata[0];
			string fullkey=rdata[1];
			bbuf.Close();
			if(uss==cur_uss){
				// link=1 marks this as a link request. Name and password are URL-escaped, while
				// the stored key, the challenge and the OS user name are appended as they are.
				WWW download = new WWW("http://www.activation-server.example/serial.php?user="+WWW.EscapeURL(nam)+"&pass="+WWW.EscapeURL(pass)+"&serial="+fullkey+"&u="+g16+"&link=1&email=&h="+cur_uss);
				yield return download;
				// The expected reply is derived from the same challenge string that was sent, so
				// each request has its own answer.
				string hero = DoTheHero(g16);
				if (download.error != null) {
					Debug.Log("Error downloading: " + download.error);
					LinkNoConnection();
				} else {
					Debug.Log(download.text);
					// Only an exact match is success. A reply containing "APPLE" means the account
					// is already linked; any other text is a wrong login.
					if(download.text==hero){
						string[] data=new string[3];
						data[0]=uss;
						data[1]=fullkey;
						data[2]="linked";
						// The record is written as a ushort count followed by the length-prefixed
						// strings and then block-reversed, the same format that FirstTime and
						// IsLinked read back.
						System.IO.MemoryStream stream=new System.IO.MemoryStream();
						System.IO.BinaryWriter buf=new System.IO.BinaryWriter(stream);
						buf.Write((ushort)data.Length);
						WriteStringArrayBytes(data,buf);
						buf.Close();
						byte[] writedata=new byte[stream.ToArray().Length];
						ShuffleTowards(stream.ToArray(),writedata);
						// FileMode.Create truncates any existing file, so the old record is
						// replaced, not appended to.
						System.IO.FileStream fs_save = new System.IO.FileStream(root_url + "bodies.rar", System.IO.FileMode.Create); 
						fs_save.Write(writedata,0,writedata.Length);
						fs_save.Close();
						audio.Play();
						linked_panel.SendMessage("Play",false);
						// The confirmation stays up for three seconds. The link and unlinked
						// panels are then closed and login is opened.
						yield return new WaitForSeconds(3.0f);
						linked_panel.SendMessage("Play",true);
						link_panel.SendMessage("Play",true);
						unlinked_login_panel.SendMessage("Play",true);
						login_panel.SendMessage("Play",false);
					}
					else if(download.text.Contains("APPLE")){
						AlreadyLinked();
					}
					else{
						WrongLinkLogin();
					}
				}
			}
			else{
				Debug.Log("cheeter");
			}
		}
		else{
			Debug.Log("not jet activate the hell");
		}
		linking=false;
	}

	/// <summary>
	/// Activates with a four-part key and needs no name or password. Unlike the other flows it does
	/// no length checks and does not call ResetShort.
	/// </summary>
	IEnumerator CheckActivation(){
		activating=true;
		Activating();
		string key1=key1_input.GetComponent<UIInput>().text;
		string key2=key2_input.GetComponent<UIInput>().text;
		string key3=key3_input.GetComponent<UIInput>().text;
		string key4=key4_input.GetComponent<UIInput>().text;
		// Parts are joined with hyphens, so "AB", "CD", "EF", "GH" become "AB-CD-EF-GH". That
		// joined string is both sent and stored.
		string fullkey=key1+"-"+key2+"-"+key3+"-"+key4;
		string g16=Generate16();
		string uss=SystemID();
		// link=0 with empty user, pass and email marks a plain activation.
		WWW download = new WWW("http://www.activation-server.example/serial.php?user=&pass=&serial="+fullkey+"&u="+g16+"&link=0&email=&h="+uss);
		yield return download;
		string hero = DoTheHero(g16);
		if (download.error != null) {
			Debug.Log("Error downloading: " + download.error);
			ActivationNoConnection();
		}
		else{
			if(download.text==hero){
				// Only two strings are saved, so IsLinked stays false after activation until a
				// link or redeem rewrites the record.
				string[] data=new string[2];
				data[0]=uss;
				data[1]=fullkey;
				System.IO.MemoryStream stream=new System.IO.MemoryStream();
				System.IO.BinaryWriter buf=new System.IO.BinaryWriter(stream);
				buf.Write((ushort)data.Length);
				WriteStringArrayBytes(data,buf);
				buf.Close();
				byte[] writedata=new byte[stream.ToArray().Length];
				ShuffleTowards(stream.ToArray(),writedata);
				System.IO.FileStream fs_save = new System.IO.FileStream(root_url + "bodies.rar", System.IO.FileMode.Create); 
				fs_save.Write(writedata,0,writedata.Length);
				fs_save.Close();
				audio.Play();
				activated_panel.SendMessage("Play",false);
				yield return new WaitForSeconds(3.0f);
				activated_panel.SendMessage("Play",true);
				activation_panel.SendMessage("Play",true);
				// Opens both the unlinked notice and the login panel, matching what Start shows
				// for an unlinked record.
				unlinked_login_panel.SendMessage("Play",false);
				login_panel.SendMessage("Play",false);
			}
			else{
				if(download.text.Contains("APPLE")){
					AlreadyActivated();
				}
				else{
					WrongActivation();
				}
			}
		}
		activating=false;
	}

	/// <summary>
	/// Redeems a key and binds it to an account in one step. It does not need an existing record
	/// and writes a fresh linked record for the current OS user.
	/// </summary>
	IEnumerator CheckRedeam(){
		redeaming=true;
		string key1=redeam_key1_input.GetComponent<UIInput>().text;
		string key2=redeam_key2_input.GetComponent<UIInput>().text;
		string key3=redeam_key3_input.GetComponent<UIInput>().text;
		string key4=redeam_key4_input.GetComponent<UIInput>().text;
		// The key parts are joined before validation. Only the name and password lengths are
		// checked; the key itself is not.
		string fullkey=key1+"-"+key2+"-"+key3+"-"+key4;
		ResetShort();
		bool error=false;
		string nam=redeam_name_input.GetComponent<UIInput>().text;
		if(error==false){
			if(nam.Length<5){
				RedeamShortName();
				error=true;
			}
		}
		string pass=redeam_pass_input.GetComponent<UIInput>().text;
		if(error==false){
			if(pass.Length<5){
				RedeamShortPass();
				error=true;
			}
		}
		// The busy icon appears only after validation passes, so a short field never shows the
		// spinner.
		if(error==false)
		{
			Redeaming();
			string g16=Generate16();
			string cur_uss=SystemID();
			// link=4 marks a redeem request.
			WWW download = new WWW("http://www.activation-server.example/serial.php?user="+WWW.EscapeURL(nam)+"&pass="+WWW.EscapeURL(pass)+"&serial="+fullkey+"&u="+g16+"&link=4&email=&h="+cur_uss);
			yield return download;
			string hero = DoTheHero(g16);
			if (download.error != null) {
				Debug.Log("Error downloading: " + download.error);
				RedeamNoConnection();
			} else {
				if(download.text==hero){
					// Any previous record is replaced by the current user, the redeemed key and
					// "linked".
					string[] data=new string[3];
					data[0]=cur_uss;
					data[1]=fullkey;
					data[2]="linked";
					System.IO.MemoryStream stream=new System.IO.MemoryStream();
					System.IO.BinaryWriter buf=new System.IO.BinaryWriter(stream);
					buf.Write((ushort)data.Length);
					WriteStringArrayBytes(data,buf);
					buf.Close();
					byte[] writedata=new byte[stream.ToArray().Length];
					ShuffleTowards(stream.ToArray(),writedata);
					System.IO.FileStream fs_save = new System.IO.FileStream(root_url + "bodies.rar", System.IO.FileMode.Create); 
					fs_save.Write(writedata,0,writedata.Length);
					fs_save.Close();
					audio.Play();
					redeamed_panel.SendMessage("Play",false);
					yield return new WaitForSeconds(3.0f);
					redeamed_panel.SendMessage("Play",true);
					redeam_panel.SendMessage("Play",true);
					// Goes straight to login; the unlinked notice is not opened because the record
					// is now linked.
					login_panel.SendMessage("Play",false);
				}
				else{
					RedeamWrongLoginOrKey();
				}
			}
		}
		redeaming=false;
	}

	/// <summary>
	/// Online login. It needs both fields at least 5 characters and an existing record whose stored
	/// key is sent along. It does not compare the stored user name with the current one.
	/// </summary>
	IEnumerator CheckLogin(){
		logging_in=true;
		ResetShort();
		bool error=false;
		string nam=name_input.GetComponent<UIInput>().text;
		if(error==false){
			if(nam.Length<5){
				ShortName();
				error=true;
			}
		}
		string pass=pass_input.GetComponent<UIInput>().text;
		if(error==false){
			if(pass.Length<5){
				ShortPass();
				error=true;
			}
		}
		// The unbraced second if means both conditions must hold. Otherwise the coroutine falls
		// through to clearing the busy flag, with no icon beyond any validation one.
		if(error==false)
		if(System.IO.File.Exists(root_url + "bodies.rar"))
		{
			LoggingIn();
			byte[] bytes=System.IO.File.ReadAllBytes(root_url + "bodies.rar");
			byte[] invdata=new byte[bytes.Length];
			ShuffleTowards(bytes,invdata);
			System.IO.BinaryReader bbuf=new System.IO.BinaryReader(new System.IO.MemoryStream(invdata));
			string[] rdata=new string[bbuf.ReadUInt16()];
			ReadStringArrayBytes(rdata,bbuf);
			// Index 1 holds the key in both the two-string and three-string record forms.
			string fullkey=rdata[1];
			bbuf.Close();
			string g16=Generate16();
			string cur_uss=SystemID();
			// link=3 marks a login request.
			WWW download = new WWW("http://www.activation-server.example/serial.php?user="+WWW.EscapeURL(nam)+"&pass="+WWW.EscapeURL(pass)+"&serial="+fullkey+"&u="+g16+"&link=3&email=&h="+cur_uss);
			yield return download;
			string hero = DoTheHero(g16);
			if (download.error != null) {
				Debug.Log("Error downloading: " + download.error);
				LoginNoConnection();
			} else {
				if(download.text==hero){
					// Online mode and name are set on the persistant component before the fade, so
					// they are in place when ContineuGame is sent.
					persistant_prefab.GetComponent<persistant>().play_online="playonline";
					persistant_prefab.GetComponent<persistant>().online_name=nam;
					foreach(Transform child in fader_container){
						child.SendMessage("Play",false);
					}
					yield return new WaitForSeconds(2.0f);
					persistant_prefab.SendMessage("ContineuGame");
				}
				else{
					if(download.text.Contains("APPLE")){
						AlreadyLoggedin();
					}
					else{
						LoginFailed();
					}
				}
			}
		}
		logging_in=false;
	}

	/// <summary>
	/// Registers an account tied to the stored key. On success it returns to the link panel so the
	/// user can link with the new account. It does not change the local record.
	/// </summary>
	IEnumerator CheckRegister(){
		registering=true;
		ResetShort();
		bool error=false;
		string nam=register_name_input.GetComponent<UIInput>().text;
		if(error==false){
			if(nam.Length<5){
				RegisterShortName();
				error=true;
			}
		}
		string pass=register_pass_input.GetComponent<UIInput>().text;
		if(error==false){
			if(pass.Length<5){
				RegisterShortPass();
				error=true;
			}
		}
		string confirm_pass=register_confirm_input.GetComponent<UIInput>().text;
		if(error==false){
			if(confirm_pass.Length<5){
				RegisterShortConfirm();
				error=true;
			}
		}
		// The match check runs only after the confirm length check passes. Mail length is checked
		// last.
		if(error==false){
			if(pass!=confirm_pass){
				ConfirmError();
				error=true;
			}
		}
		string mail=register_mail_input.GetComponent<UIInput>().text;
		if(error==false){
			if(mail.Length<5){
				RegisterShortMail ();
				error=true;
			}
		}
		// As in login, registration needs both valid input and an existing record.
		if(error==false)
		if(System.IO.File.Exists(root_url + "bodies.rar"))
		{
			Registering();
			byte[] bytes=System.IO.File.ReadAllBytes(root_url + "bodies.rar");
			byte[] invdata=new byte[bytes.Length];
			ShuffleTowards(bytes,invdata);
			System.IO.BinaryReader bbuf=new System.IO.BinaryReader(new System.IO.MemoryStream(invdata));
			string[] rdata=new string[bbuf.ReadUInt16()];
			ReadStringArrayBytes(rdata,bbuf);
			string fullkey=rdata[1];
			bbuf.Close();
			string g16=Generate16();
			string cur_uss=SystemID();
			// link=2 marks registration, and this is the only request that fills email.
			WWW download = new WWW("http://www.activation-server.example/serial.php?user="+WWW.EscapeURL(nam)+"&pass="+WWW.EscapeURL(pass)+"&serial="+fullkey+"&u="+g16+"&link=2&email="+WWW.EscapeURL(mail)+"&h="+cur_uss);
			yield return download;
			string hero = DoTheHero(g16);
			if (download.error != null) {
				Debug.Log("Error downloading: " + download.error);
				RegisterNoConnection();
			} else {
				// Any non-matching reply is either "BANAAN", meaning the name is taken, or treated
				// as the mail being taken.
				if(download.text==hero){
					audio.Play ();
					registered_panel.SendMessage("Play",false);
					yield return new WaitForSeconds(3.0f);
					registered_panel.SendMessage("Play",true);
					register_panel.SendMessage("Play",true);
					link_panel.SendMessage("Play",false);
				}
				else
				{
					if(download.text.Contains("BANAAN")){
						NameTaken();
					}
					else{
						MailTaken();
					}
				}
			}
		}
		registering=false;
	}

	/// <summary>
	/// Builds the challenge as 16 decimal digits, each chosen by scaling Random.value by ten and
	/// flooring it to an index into the digit string.
	/// </summary>
	string Generate16(){
		string capLet="0123456789";
		string ro16="";
		for (int i = 0; i < 16; i++) {
			ro16=ro16+capLet[(int)(Mathf.Floor(Random.value*capLet.Length))];
		}
		return ro16;
	}

	/// <summary>
	/// The OS account name is what ties a saved record to the person using this machine.
	/// </summary>
	string SystemID(){
		return System.Environment.UserName;
	}

	/// <summary>
	/// Computes the answer the server must return for a challenge. It needs at least 16 digit
	/// characters, because int.Parse throws on anything else.
	/// </summary>
	string DoTheHero(string s){
		int[,] intArray = new int[4, 4];
		int row = 0;int colum=0;int counter=0;
		for (row = 0; row < 4; row++) {
			for (colum = 0; colum < 4; colum++) {
				// Digits fill a 4x4 grid row by row. For "1234567890123456" the rows are 1234,
				// 5678, 9012 and 3456.
				intArray [row, colum] = int.Parse(s[counter].ToString());
				counter++;
			}
		}
		string s_end="";
		// Sums are appended without padding, so each piece is one or two digits (0 to 36) and the
		// total length varies. For the example, the main diagonal is 1+6+1+6 = 14 and the
		// anti-diagonal is 3+0+7+4 = 14.
		s_end=s_end+(intArray [0,0] + intArray [1,1] + intArray [2,2] + intArray [3,3]).ToString();
		s_end=s_end+(intArray [3,0] + intArray [2,1] + intArray [1,2] + intArray [0,3]).ToString();
		// Row sums are appended next. The example gives 10, 26, 12 and 18.
		for (row = 0; row < 4; row++) {
			counter=0;
			for (colum = 0; colum < 4; colum++) {
				counter=counter+intArray[row,colum];
			}
			s_end=s_end+(counter.ToString());
		}
		// Column sums come after the rows. The example gives 18, 12, 16 and 20.
		for (row = 0; row < 4; row++) {
			counter=0;
			for (colum = 0; colum < 4; colum++) {
				counter=counter+intArray[colum,row];
			}
			s_end=s_end+(counter.ToString());
		}
		// Last come the four 2x2 quadrant sums. The example gives 14, 22, 16 and 14, so the whole
		// answer is "1414102612181812162014221614".
		s_end=s_end+(intArray [0,0] + intArray [1,1] + intArray [0,1] + intArray [1,0]).ToString();//top left
		s_end=s_end+(intArray [0,2] + intArray [0,3] + intArray [1,2] + intArray [1,3]).ToString();//top right
		s_end=s_end+(intArray [2,0] + intArray [2,1] + intArray [3,0] + intArray [3,1]).ToString();//bottom left
		s_end=s_end+(intArray [2,2] + intArray [3,2] + intArray [2,3] + intArray [3,3]).ToString();//bottom right
		return s_end;
	}

	/// <summary>
	/// Reverses the input in consecutive blocks of nine bytes, with a shorter final block reversed
	/// too, and writes the result into nbb. nbb must be the same length. Block edges depend only on
	/// the length, so applying it twice gives back the input. For 11 bytes, 0 to 8 are reversed,
	/// then 9 and 10 swap.
	/// </summary>
	private static void ShuffleTowards(byte[] bb, byte[] nbb){
		int i=0;
		while(i<bb.Length){
			int start=i;
			// The bound Min(8, remaining-1) shrinks the last block to fit, so start+ii never
			// passes the end.
			for(int ii=Mathf.Min(8,bb.Length-1-i); ii>=0; ii--){
				nbb[i]=bb[start+ii];
				i++;
			}
		}
	}
		
	/// <summary>
	/// Writes each string as a ushort byte count followed by its UTF-16 big-endian bytes. "linked"
	/// becomes 12 then 12 bytes. The string count is written by the caller beforehand.
	/// </summary>
	private static void WriteStringArrayBytes(string[] arr,System.IO.BinaryWriter buf){
		foreach (string s in arr) {
			// Two bytes per UTF-16 code unit, so the prefix is twice the character count for
			// ordinary text.
			byte[] B_UTF=System.Text.Encoding.BigEndianUnicode.GetBytes(s);
			ushort Length_UTF=(ushort)B_UTF.Length;
			buf.Write(Length_UTF);
			foreach (byte b in B_UTF) {
				buf.Write(b);
			}
		}
	}
	/// <summary>
	/// Mirror of WriteStringArrayBytes; the caller sizes arr from the count header. A short or
	/// damaged file makes BinaryReader throw EndOfStreamException, which none of the callers catch.
	/// </summary>
	private static void ReadStringArrayBytes(string[] arr,System.IO.BinaryReader buf){
		int len=arr.Length;
		for (int i = 0; i < len; i++) {
			// Each string's byte count comes first and decides how many bytes go into that string
			// before the next prefix.
			int Length_UTF=buf.ReadUInt16();
			byte[] B_UTF=new byte[Length_UTF];
			for (int c = 0; c < B_UTF.Length; c++) {
				B_UTF[c]=buf.ReadByte();
			}
			arr[i]=System.Text.Encoding.BigEndianUnicode.GetString(B_UTF);
		}
	}
}
