/*
 * Keeps a list of rebindable input definitions (eInputButton), stores it in a binary file named
 * inputManager.txt under Application.persistentDataPath, and answers pressed and axis queries
 * either by list index or by instance. Awake splits the key_strings asset into candidate key names
 * and then loads the file, or builds and saves the defaults when the file is absent. Rebinding is
 * a two-step handshake: a ChangeButtonInput overload arms the shared binding state, and Update
 * polls each frame until an input has been held past a short delay, then writes it into the chosen
 * field, saves, notifies an optional target and disarms. Every method that changes a button,
 * except the private SetNewInput, ends with SaveButtons, so the file follows the list. The
 * index-based API depends on list order, which comes from LoadDefaultButtons or from the order
 * stored in the file.
 */
using System;
using UnityEngine;
using System.IO;

public class eInput : MonoBehaviour {	
	
	/// <summary>
	/// Text of '/'-separated Unity key names. Awake reads its text directly, so it must be assigned
	/// in the Inspector. Update passes every entry to Input.GetKey while binding, which throws for
	/// a name Unity does not recognise.
	/// </summary>
	public TextAsset key_strings;
	
	/// <summary>
	/// True while a rebind is waiting for input. A ChangeButtonInput overload sets it. Update
	/// clears it once an input is assigned, and SetInputToNone also clears it.
	/// </summary>
	public bool binding;	
	/// <summary>
	/// The button being rebound. It is only meaningful while binding is true.
	/// </summary>
	public eInputButton change_button;
	/// <summary>
	/// Picks the field that SetNewInput writes. The exact values "keyboard_axis" and
	/// "joystick_axis" also switch Update from key polling to axis polling.
	/// </summary>
	public string change_input_name = string.Empty;
	/// <summary>
	/// Optional listener for the end of a rebind. Only the four-argument ChangeButtonInput
	/// overloads set it, and it receives SendMessage(change_input_funcname).
	/// </summary>
	private Transform change_input_target;
	private string change_input_funcname;
	private string new_input = string.Empty;
	/// <summary>
	/// Time.time when the current candidate input was first seen, or when the rebind was armed. The
	/// candidate is accepted once more than 0.2 s has passed since then.
	/// </summary>
	private float change_time;
	/// <summary>
	/// Set while a candidate is continuously detected and cleared on the first frame with none.
	/// They are only updated while binding is true, so they can still be true when the next rebind
	/// is armed.
	/// </summary>
	private bool holding_axis;
	private bool holding_key;
	
	// list of buttons
	public System.Collections.Generic.List<eInputButton> buttons = new System.Collections.Generic.List<eInputButton>();
	
	/// <summary>
	/// Parsed once in Awake from key_strings. Its order decides which key wins in GetKeyString when
	/// several are held.
	/// </summary>
	private string[] key_strings_list;
	
	/// <summary>
	/// persistentDataPath plus a trailing slash. It is the prefix of the save file path, so it must
	/// be set before LoadButtons runs.
	/// </summary>
	private string root_url;
	
	// indices of the buttons in LoadDefaultButtons that the player scripts read
	public int MOUSE_X = 1;
	/// <summary>
	/// With the default order these select LookHorizontal (1), Move (3), Strafe (4), Run (8) and
	/// Jump (9). They are plain public ints, so the Inspector can override them, and they only
	/// match while the list keeps that order.
	/// </summary>
	public int MOVE_FORWARD = 3;
	public int MOVE_RIGHT = 4;
	public int RUN = 8;
	public int JUMP = 9;
	/// <summary>
	/// The values are list indices in the default order: 1 is LookHorizontal, 2 is LookVertical and
	/// 5 is Zoom.
	/// </summary>
	public enum CAM_LOOK_ALL_IS { MOUSEX = 1, MOUSEY = 2, MOUSEW = 5 }
	
	void Awake() {
		// This must come before LoadButtons, which builds the file path from root_url.
		root_url = Application.persistentDataPath + "/";
		key_strings_list = key_strings.text.Split('/');
		LoadButtons();
	}
	
	/// <summary>
	/// Drives the rebind handshake. While binding is true it polls either the joystick axes or the
	/// key list each frame. It commits the first candidate that stays detected for more than 0.2 s,
	/// then saves, notifies the listener and disarms.
	/// </summary>
	void Update() {
		if (binding) {
			bool is_axis = false;
			// Only these two exact field names poll analog axes. The left and right key fields of
			// an axis are bound by polling keys.
			if (change_input_name == "keyboard_axis" || change_input_name == "joystick_axis") is_axis = true;
			if (is_axis) {
				new_input = GetAxisString();
				if (new_input != string.Empty) { // if so, new input assigned
					// Example: a candidate first appears at Time.time 10.0, so change_time becomes
					// 10.0, and it is committed on the first frame after 10.2 while something is
					// still detected. Releasing everything earlier clears holding_axis, and the
					// next press restarts the timer.
					if (!holding_axis) { holding_axis = true; change_time = Time.time; } // set delay
					// The candidate is recomputed every frame without restarting the timer, so the
					// value committed is whatever is detected on the accepting frame. When
					// holding_axis is still true from an earlier rebind, the delay runs from the
					// change_time set by ChangeButtonInput.
					if (holding_axis && Time.time > change_time + 0.2f) {  // to prevent last mouse click like input bind to gui button input change
						SetNewInput(change_button, change_input_name, new_input);
						SaveButtons(); // save buttons to files
						// set bool to false again
						if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
						binding = false;
					}
				} else { holding_axis = false; }
			} else {
				// The whole key list is scanned. The first held entry in list order is the
				// candidate, even if other keys are held too.
				new_input = GetKeyString(0, key_strings_list.Length);
				if (new_input != string.Empty) { // if so, new input assigned
					// This mirrors the axis branch: the 0.2 s delay runs from the first frame a
					// key is seen, or from arming if holding_key is still true.
					if (!holding_key) { holding_key = true; change_time = Time.time; } // set delay
					if (holding_key && Time.time > change_time + 0.2f) { // to prevent last mouse click like input bind to gui button input change
						SetNewInput(change_button, change_input_name, new_input); 		
						SaveButtons(); // save buttons to files
						// set bool to false again
						if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
						binding = false;
					}
				} else { holding_key = false; }
			}
		}
	}
	
	/// <summary>
	/// Names must be unique, and a name that FindButton already finds returns false without saving.
	/// The new button is appended, so the indices of existing buttons do not change. All of its
	/// fields other than name keep the eInputButton defaults.
	/// </summary>
	public bool AddButton(string button_name) { // add brand new input definition,  return false if failed, true if succeeded
		if (FindButton(button_name) != null) return false;		
		eInputButton button = new eInputButton();
		button.name = button_name;
		buttons.Add(button);		
		SaveButtons();		
		return true;
	}
	
	// refresh all buttons with default, then overwrite the file
	public void ResetButtons() {
		buttons.Clear();
		LoadDefaultButtons();
		SaveButtons();
	}
	
	// axis_type_name: keyboard_axis_via_keys, joystick_axis_via_keys
	public void SetInputAxisType(int index, string axis_type_name, bool via_keys) {
		eInputButton button = FindButton(index);
		if (button == null) return;
		if (axis_type_name == "keyboard_axis_via_keys") {
			button.keyboard_axis_via_keys = via_keys;
		} else if (axis_type_name == "joystick_axis_via_keys") {
			button.joystick_axis_via_keys = via_keys;
		}
		SaveButtons();
	}
	
	// invert: keyboard_axis_invert, joystick_axis_invert
	public void SetInvertAxis(int index, string axis_name, bool inverted) {
		eInputButton button = FindButton(index);
		if (button == null) return;
		if (axis_name == "keyboard_axis_invert") {
			button.keyboard_axis_invert = inverted;
		} else if (axis_name == "joystick_axis_invert") {
			button.joystick_axis_invert = inverted;
		}
		SaveButtons();
	}
	
	// input_name : keyboard_key, joystick_key, keyboard_axis_left_key, keyboard_axis_right_key, keyboard_axis, joystick_axis_left_key, joystick_axis_right_key, joystick_axis
	public void SetInputToNone(int index, string input_name) { // set input to none
		eInputButton button = FindButton(index);
		if (button == null) return;
		// An unrecognised input_name leaves the button unchanged but still saves and disarms.
		string input_string = "none";
		if (input_name == "keyboard_key") {
			button.keyboard_key = input_string;
		} else if (input_name == "joystick_key") {
			button.joystick_key = input_string;
		} else if (input_name == "keyboard_axis_left_key") {
			button.keyboard_axis_left_key = input_string;
		} else if (input_name == "keyboard_axis_right_key") {
			button.keyboard_axis_right_key = input_string;
		} else if (input_name == "keyboard_axis") {
			button.keyboard_axis = input_string;
		} else if (input_name == "joystick_axis_left_key") {
			button.joystick_axis_left_key = input_string;
		} else if (input_name == "joystick_axis_right_key") {
			button.joystick_axis_right_key = input_string;
		} else if (input_name == "joystick_axis") {
			button.joystick_axis = input_string;
		}
		SaveButtons();		
		// set bool to false again
		if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
		binding = false;
	}
	
	// input_name: keyboard_key, joystick_key, keyboard_axis_left_key, keyboard_axis_right_key, keyboard_axis, joystick_axis_left_key, joystick_axis_right_key, joystick_axis
	public void ChangeButtonInput(int index, string input_name) { 
		// Any earlier listener is told first, so a rebind that is replaced still reports its end.
		// If the index is invalid, the method returns after this notification without arming.
		if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
		eInputButton button = FindButton(index);
		if (button == null) return;
		binding = true;
		change_input_name = input_name;
		change_button = button;
		change_input_target = null;
		change_input_funcname = string.Empty;
		// Resetting change_time here makes the 0.2 s delay count from arming when a hold flag is
		// left over from the last rebind.
		change_time = Time.time;
		new_input=string.Empty;
	}
	
	/// <summary>
	/// Like the two-argument form, but target receives SendMessage(func_name) when this rebind
	/// commits, is cancelled by SetInputToNone, or is replaced by another ChangeButtonInput call.
	/// </summary>
	public void ChangeButtonInput(int index, string input_name, Transform target, string func_name) {
		if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
		eInputButton button = FindButton(index);
		if (button == null) return;
		binding = true;
		change_input_name = input_name;
		change_button = button;
		change_input_target = target;
		change_input_funcname = func_name;
		change_time = Time.time;
		new_input=string.Empty;
	}
	
	// return string: button_name [keyboard_key or keyboard_axis_left_key,keyboard_axis_right_key or keyboard_axis] [joystick_key or joystick_axis_left_key,joystick_axis_right_key or joystick_axis]
	public string GetButtonName(int index) {
		eInputButton button = FindButton(index);
		if (button == null) return string.Empty;
		string ks = string.Empty;
		string js = string.Empty;
		if (button.is_axis) {
			if (button.keyboard_axis_via_keys) {
				ks = "[" + button.keyboard_axis_left_key + "," + button.keyboard_axis_right_key + "]";
			} else {
				ks = "[" + button.keyboard_axis + "]";
			}
			if (button.joystick_axis_via_keys) {
				js = "[" + button.joystick_axis_left_key + "," + button.joystick_axis_right_key + "]";
			} else {
				js = "[" + button.joystick_axis + "]";
			}
		} else {
			ks = "[" + button.keyboard_key + "]";
			js = "[" + button.joystick_key + "]";
		}
		return button.name + " " + ks + " " + js;
	}
	
	// return true if button is pressed
	public bool GetButton(int index) {
		eInputButton button = FindButton(index);
		if (button == null) return false;
		if (button.is_axis) { return false; } // Is defined as axis button, can't call this function	
		if (button.keyboard_key != "none" && Input.GetKey(button.keyboard_key)) {
			return true;
		}		
		if (button.joystick_key != "none" && Input.GetKey(button.joystick_key)) {
			return true;
		}		
		return false;
	}
	
	//--> OBSOLETE. Pressed event should be handlered using state events defined on eInputButton
	public bool GetButtonDown(int index) {
		eInputButton button = FindButton(index);
		if (button == null) return false;
		if (button.is_axis) return false; // Is defined as axis button, can't call this function	
		if (button.keyboard_key != "none" && Input.GetKeyDown(button.keyboard_key)) {
			return true;
		}		
		if (button.joystick_key != "none" && Input.GetKeyDown(button.joystick_key)) {
			return true;
		}		
		return false;
	}
	
	//--> OBSOLETE. Release event should be handlered using state events defined on eInputButton
	public bool GetButtonUp(int index) {	
		eInputButton button = FindButton(index);
		if (button == null) return false;
		if (button.is_axis) return false; // Is defined as axis button, can't call this function
		if (button.keyboard_key != "none" && Input.GetKeyUp(button.keyboard_key)) {
			return true;
		}		
		if (button.joystick_key != "none" && Input.GetKeyUp(button.joystick_key)) {
			return true;
		}		
		return false;
	}
	
	/// <summary>
	/// The keyboard source is applied first and then the joystick source, each either as a key pair
	/// or as an analog axis, and the button's axis_value after both is returned. A held left key
	/// calls DownAxis and a held right key calls UpAxis, and holding both calls both in that order.
	/// </summary>
	public float GetAxis(int index) {
		eInputButton button = FindButton(index);
		if (button == null) return 0;
		if (!button.is_axis) return 0; // Is not defined as axis button, can't call this function
		// Only held keys from a via-keys pair clear this flag. An analog-only binding leaves it
		// true, so ReleaseAxis still runs after the Set call on every frame.
		bool released = true; // still released
		if (button.keyboard_axis_via_keys) { // we use keyboard buttons to set axis
			if (button.keyboard_axis_left_key != "none" && Input.GetKey(button.keyboard_axis_left_key)) { 
				button.DownAxis();
				released = false;
			}
			if (button.keyboard_axis_right_key != "none" && Input.GetKey(button.keyboard_axis_right_key)) {  
				button.UpAxis();
				released = false;
			}
		} else if (button.keyboard_axis != "none") {
			// Mouse axes report a per-frame delta, so dividing by deltaTime*100 turns it into a
			// rate. Example: a delta of 0.5 at 60 fps (dt about 0.0167) gives 0.5/1.67 = 0.3, and
			// a delta of 1.0 at 30 fps gives 1.0/3.33 = 0.3 again.
			if (button.keyboard_axis == "Mouse X" || button.keyboard_axis == "Mouse Y") { 
				button.SetAxisKeyboard(Input.GetAxis(button.keyboard_axis) / (Time.deltaTime * 100));
			} else {
				button.SetAxisKeyboard(Input.GetAxis(button.keyboard_axis));
			}
		}
		if (button.joystick_axis_via_keys) { // we use joystick buttons to set axis
			if (button.joystick_axis_left_key != "none" && Input.GetKey(button.joystick_axis_left_key)) { 
				button.DownAxis();
				released = false;
			}
			if (button.joystick_axis_right_key != "none" && Input.GetKey(button.joystick_axis_right_key)) {  
				button.UpAxis();
				released = false;
			}
		} else if (button.joystick_axis != "none") {
			// This is the same mouse scaling as the keyboard branch, for a mouse axis bound into
			// the joystick slot.
			if (button.joystick_axis == "Mouse X" || button.joystick_axis == "Mouse Y") { 
				button.SetAxisJoystick(Input.GetAxis(button.joystick_axis) / (Time.deltaTime * 100));
			} else {
				button.SetAxisJoystick(Input.GetAxis(button.joystick_axis));
			}
		}
		if (released) button.ReleaseAxis();
		return button.axis_value;
	}
	
	///////// Handle buttons instance
	
	// axis_type_name : keyboard_axis_via_keys, joystick_axis_via_keys
	public void SetInputAxisType(eInputButton button, string axis_type_name, bool via_keys) {
		if (button == null) return;
		if (axis_type_name == "keyboard_axis_via_keys") {
			button.keyboard_axis_via_keys = via_keys;
		} else if (axis_type_name == "joystick_axis_via_keys") {
			button.joystick_axis_via_keys = via_keys;
		}
		SaveButtons();
	}
	
	// invert : keyboard_axis_invert, joystick_axis_invert
	public void SetInvertAxis(eInputButton button, string axis_name, bool inverted) {
		if (button == null) return;
		if (axis_name == "keyboard_axis_invert") {
			button.keyboard_axis_invert = inverted;
		} else if (axis_name == "joystick_axis_invert") {
			button.joystick_axis_invert = inverted;
		}
		SaveButtons();
	}
	
	// input_name : keyboard_key, joystick_key, keyboard_axis_left_key, keyboard_axis_right_key, keyboard_axis, joystick_axis_left_key, joystick_axis_right_key, joystick_axis
	public void SetInputToNone(eInputButton button, string input_name) { // set input to none
		if (button == null) return;
		string input_string = "none";
		if (input_name == "keyboard_key") {
			button.keyboard_key = input_string;
		} else if (input_name == "joystick_key") {
			button.joystick_key = input_string;
		} else if (input_name == "keyboard_axis_left_key") {
			button.keyboard_axis_left_key = input_string;
		} else if (input_name == "keyboard_axis_right_key") {
			button.keyboard_axis_right_key = input_string;
		} else if (input_name == "keyboard_axis") {
			button.keyboard_axis = input_string;
		} else if (input_name == "joystick_axis_left_key") {
			button.joystick_axis_left_key = input_string;
		} else if (input_name == "joystick_axis_right_key") {
			button.joystick_axis_right_key = input_string;
		} else if (input_name == "joystick_axis") {
			button.joystick_axis = input_string;
		}
		SaveButtons();
		// set bool to false again
		if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
		binding = false;
	}
	
	// input_name : keyboard_key, joystick_key, keyboard_axis_left_key, keyboard_axis_right_key, keyboard_axis, joystick_axis_left_key, joystick_axis_right_key, joystick_axis
	public void ChangeButtonInput(eInputButton button, string input_name) { 
		if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
		if (button == null) return;
		binding = true;
		change_input_name = input_name;
		change_button = button;
		change_input_target = null;
		change_input_funcname = string.Empty;
		change_time = Time.time;
		new_input=string.Empty;
	}
	
	// input_name: keyboard_key, joystick_key, keyboard_axis_left_key, keyboard_axis_right_key, keyboard_axis, joystick_axis_left_key, joystick_axis_right_key, joystick_axis
	public void ChangeButtonInput(eInputButton button, string input_name, Transform target, string func_name) { 
		if (change_input_target != null) change_input_target.SendMessage(change_input_funcname);
		if (button == null) return;
		binding = true;
		change_input_name = input_name;
		change_button = button;
		change_input_target = target;
		change_input_funcname = func_name;
		change_time = Time.time;
		new_input=string.Empty;
	}
	
	// return string: button_name [keyboard_key or keyboard_axis_left_key,keyboard_axis_right_key or keyboard_axis] [joystick_key or joystick_axis_left_key,joystick_axis_right_key or joystick_axis]
	public string GetButtonName(eInputButton button) {
		if (button == null) return string.Empty;
		string ks = string.Empty;
		string js = string.Empty;
		if (button.is_axis) {
			if (button.keyboard_axis_via_keys) {
				ks = "[" + button.keyboard_axis_left_key + "," + button.keyboard_axis_right_key + "]";
			} else {
				ks = "[" + button.keyboard_axis + "]";
			}
			if (button.joystick_axis_via_keys) {
				js = "[" + button.joystick_axis_left_key + "," + button.joystick_axis_right_key + "]";
			} else {
				js = "[" + button.joystick_axis + "]";
			}
		} else {
			ks = "[" + button.keyboard_key + "]";
			js = "[" + button.joystick_key + "]";
		}
		return button.name + " " + ks + " " + js;
	}
	
	// return true if button is pressed
	public bool GetButton(eInputButton button) {
		if (button == null) return false;
		if (button.is_axis) { return false; } // Is defined as axis button, can't call this function	
		if (button.keyboard_key != "none" && Input.GetKey(button.keyboard_key)) {
			return true;
		}		
		if (button.joystick_key != "none" && Input.GetKey(button.joystick_key)) {
			return true;
		}		
		return false;
	}
	
	//--> OBSOLETE. Pressed event should be handlered using state events defined on eInputButton
	public bool GetButtonDown(eInputButton button) {
		if (button == null) return false;
		if (button.is_axis) return false; // Is defined as axis button, can't call this function	
		if (button.keyboard_key != "none" && Input.GetKeyDown(button.keyboard_key)) {
			return true;
		}		
		if (button.joystick_key != "none" && Input.GetKeyDown(button.joystick_key)) {
			return true;
		}		
		return false;
	}
	
	//--> OBSOLETE. Release event should be handlered using state events defined on eInputButton
	public bool GetButtonUp(eInputButton button) {	
		if (button == null) return false;
		if (button.is_axis) return false; // Is defined as axis button, can't call this function	
		if (button.keyboard_key != "none" && Input.GetKeyUp(button.keyboard_key)) {
			return true;
		}		
		if (button.joystick_key != "none" && Input.GetKeyUp(button.joystick_key)) {
			return true;
		}		
		return false;
	}
	
	/// <summary>
	/// This follows the same steps as GetAxis(int), including the mouse delta scaling and
	/// ReleaseAxis when no pair key is held.
	/// </summary>
	public float GetAxis(eInputButton button) {
		if (button == null) return 0;
		if (!button.is_axis) return 0; // Is not defined as axis button, can't call this function
		bool released = true; // still released
		if (button.keyboard_axis_via_keys) { // we use keyboard buttons to set axis
			if (button.keyboard_axis_left_key != "none" && Input.GetKey(button.keyboard_axis_left_key)) {
				button.DownAxis();
				released = false;
			}
			if (button.keyboard_axis_right_key != "none" && Input.GetKey(button.keyboard_axis_right_key)) {   
				button.UpAxis();
				released = false;
			}
		} else if (button.keyboard_axis != "none") {
			if (button.keyboard_axis == "Mouse X" || button.keyboard_axis == "Mouse Y") { 
				button.SetAxisKeyboard(Input.GetAxis(button.keyboard_axis) / (Time.deltaTime * 100));
			} else {
				button.SetAxisKeyboard(Input.GetAxis(button.keyboard_axis));
			}
		}
		if (button.joystick_axis_via_keys) { // we use joystick buttons to set axis
			if (button.joystick_axis_left_key != "none" && Input.GetKey(button.joystick_axis_left_key)) { 
				button.DownAxis();
				released = false;
			}
			if (button.joystick_axis_right_key != "none" && Input.GetKey(button.joystick_axis_right_key)) {    
				button.UpAxis();
				released = false;
			}
		} else if (button.joystick_axis != "none") {
			if (button.joystick_axis == "Mouse X" || button.joystick_axis == "Mouse Y") { 
				button.SetAxisJoystick(Input.GetAxis(button.joystick_axis) / (Time.deltaTime * 100));
			} else {
				button.SetAxisJoystick(Input.GetAxis(button.joystick_axis));
			}
		}
		if (released) button.ReleaseAxis();
		return button.axis_value;
	}
		
	// load default buttons. Removes all buttons. Refreshes with default
	private void LoadDefaultButtons() {
		//==== UTILIZATION BUTTONS ================//
		SetButton("Back", "escape", "joystick button 7");
		// specify axis
		SetButtonExt("LookHorizontal", true, false, false, "none", "none", "none", "none", "none", "none", "Mouse X", "Axis4", false, false, 3f, 0.23f, 3f, true, false);
		SetButtonExt("LookVertical", true, false, false, "none", "none", "none", "none", "none", "none", "Mouse Y", "Axis5", true, false, 3f, 0.23f, 3f, true, false);
		// specify axis controlled using actual keyboard buttons (as keyboard_key below)
		SetButtonExt("Move", true, false, true, "none", "none", "s", "w", "none", "none", "none", "Axis2", true, false, 3f, 0.23f, 3f, false, false);
		SetButtonExt("Strafe", true, false, true, "none", "none", "a", "d", "none", "none", "none", "Axis1", false, false, 3f, 0.23f, 3f, false, false);
		// This overload sets the keyboard key pair and a joystick key pair of "none" with
		// joystick_axis_via_keys true. It leaves keyboard_axis_via_keys at the eInputButton
		// default.
		SetButton("Zoom", true, "page down", "page up", true, "none", "none");
		SetButton("Action", "e", "joystick button 1");

		// regular keyboard, joystick buttons default
		SetButton("Inventory", "i", "joystick button 3");
		SetButton("Run", "left shift", "joystick button 8");
		SetButton("Jump", "space", "joystick button 0");
		SetButton("SwitchCamera", "v", "joystick button 6");
		SetButton("SwitchWeaponLeft", "tab", "joystick button 4");
		SetButton("SwitchWeaponRight", "none", "joystick button 5");		
		SetButton("Fire", "mouse 0", "joystick button 2");
		// The lock flags are stored on the button and saved, but no method in this class checks
		// them before rebinding.
		SetButton("LeftClick", "mouse 0", "none", true, false); // not user editable
		SetButton("RightClick", "mouse 1", "none", true, false); // not user editable
		SetButton("MiddleClick", "mouse 2", "none", true, false); // not user editable
		SetButton("Shift", "left shift", "none", true, false); // not user editable
		SetButton("Control", "left ctrl", "none", true, false); // not user editable
		SetButton("Map", "m", "joystick button 6");
		SetButton("Activate1", "x", "joystick button 1");
		// This overload sets the keyboard key pair and an analog joystick axis, and leaves both
		// via-keys flags at the eInputButton defaults.
		SetButton("AxisHorizontal1", true, "a", "d", "Axis1");// axis
		SetButton("AxisVertical1", true, "s", "w", "Axis2"); // axis
		SetButton("AxisHorizontal2", true, "left", "right", "Axis4"); // axis
		SetButton("AxisVertical2", true, "down", "up", "Axis5"); // axis
		
		//==== SPECIAL PURPOSE BUTTONS ================//
		SetButton("GearUp", "r", "none"); // vehicle gear
		SetButton("GearDown", "f", "none"); // vehicle gear
		SetButton("Brake", "down", "joystick button 0"); // vehicle
		SetButton("HandBrake", "space", "joystick button 1"); // vehicle
		SetButton("ThrottleUp1", "p", "joystick button 5"); // aircraft
		SetButton("ThrottleDown1", "m", "joystick button 4"); // aircraft
		SetButton("Boost1", "left shift", "none"); // aircraft
		SetButton("Fire1", "right ctrl", "none"); // aircraft	
		SetButton("Action1", "none", "none");
		SetButton("ThrottleUp2", "none", "none");
		SetButton("ThrottleDown2", "none", "none");
		SetButton("ThrottleUp3", "none", "none");
		SetButton("ThrottleDown3", "none", "none");
		SetButton("Boost2", "none", "none");
		SetButton("Boost3", "none", "none");
		SetButton("Fire2", "none", "none");
		SetButton("Fire3", "none", "none");
		SetButton("Activate2", "none", "none");
		SetButton("Activate3", "none", "none");
		SetButton("Activate4", "none", "none");
		SetButton("Activate5", "none", "none");
		SetButton("Action2", "none", "none");
		SetButton("Action3", "none", "none");
		SetButton("Action4", "none", "none");
		SetButton("Action5", "none", "none");
		// i runs from 2 to 9, so this appends AxisHorizontal3 through AxisHorizontal10 and
		// AxisVertical3 through AxisVertical10, which is 16 unbound axis entries.
		for (int i = 2; i < 10; i++) {
			SetButton("AxisHorizontal" + (i + 1).ToString(), true, "none", "none", "none"); // axis
			SetButton("AxisVertical" + (i + 1).ToString(), true, "none", "none", "none"); // axis
		}
	}
	
	// load buttons from inputManager.txt file
	private void LoadButtons() {
		// If no input file, refresh with default buttons
		if (!File.Exists(root_url + "inputManager.txt")) {
			// Writing the defaults at once means later runs take the file path.
			LoadDefaultButtons();
			SaveButtons();
			return;
		}
		byte[] b = File.ReadAllBytes(root_url + "inputManager.txt"); // read from file
		BinaryReader reader = new BinaryReader(new MemoryStream(b));
		// If the file is shorter than the counts claim, ReadUInt16 and ReadInt32 throw
		// EndOfStreamException, while ReadBytes just returns fewer bytes than asked for.
		int NumButtons = reader.ReadUInt16();
		for (int i = 0; i < NumButtons; i++) {
			int ButtonSaveSize = reader.ReadInt32();
			eInputButton button = new eInputButton();
			button.ReadButtonFromBytes(reader.ReadBytes(ButtonSaveSize));
			buttons.Add(button);
		}
		reader.Close();
	}
	
	// save buttons to inputManager.txt file
	private void SaveButtons() {
		MemoryStream memStr = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(memStr);
		// The count is written as a UInt16 and the lengths as UInt32. LoadButtons reads the
		// lengths back as Int32, which gives the same value below 2^31. Example: the 66 defaults
		// give a header of bytes 0x42 0x00.
		writer.Write((ushort)buttons.Count);
		for (int i = 0; i < buttons.Count; i++) {
			byte[] memory = buttons[i].WriteButtonToBytes();
			writer.Write((uint)memory.Length);
			foreach (byte bit in memory) {
				writer.Write(bit);
			}
		}
		// Closing the writer also closes memStr, but MemoryStream.ToArray still returns the
		// buffered bytes afterwards.
		writer.Close();
		
		// Writes the byte array to a file
		FileStream file = new FileStream(root_url + "inputManager.txt", FileMode.Create);
		file.Write(memStr.ToArray(), 0, memStr.ToArray().Length);
		file.Close();
	}
	
	// Return key string that is currently pressed
	private string GetKeyString(int from_index, int to_index) {
		for (int i = from_index; i < to_index; i++) {
			if (Input.GetKey(key_strings_list[i])) return key_strings_list[i];
		}
		return string.Empty;
	}
	
	// Return axis string that is currently pressed
	private string GetAxisString() {		
		// Checks the axes named Axis1 through Axis10, so those names must exist in Unity's input
		// settings, or Input.GetAxis throws. Only the name is returned, not the direction of the
		// movement.
		for (int i = 1; i < 11; i++) {
			// Using the absolute value accepts movement either way. Example: a stick resting at
			// 0.5 is ignored, while -0.7 returns that axis.
			if (Mathf.Abs(Input.GetAxis("Axis" + i.ToString())) > 0.6f) return "Axis" + i.ToString();
		}		
		return string.Empty;
	}
	
	// set input string to input button based on input name
	private void SetNewInput(eInputButton button, string input_name, string input_string) {
		if (input_name == "keyboard_key") {
			button.keyboard_key = input_string;
		} else if (input_name == "joystick_key") {
			button.joystick_key = input_string;
		} else if (input_name == "keyboard_axis_left_key") {
			button.keyboard_axis_left_key = input_string;
		} else if (input_name == "keyboard_axis_right_key") {
			button.keyboard_axis_right_key = input_string;
		} else if (input_name == "keyboard_axis") {
			button.keyboard_axis = input_string;
		} else if (input_name == "joystick_axis_left_key") {
			button.joystick_axis_left_key = input_string;
		} else if (input_name == "joystick_axis_right_key") {
			button.joystick_axis_right_key = input_string;
		} else if (input_name == "joystick_axis") {
			button.joystick_axis = input_string;
		}
	}
	
	///////// INTERNAL FUNCTIONS
	public int FindButtonIndex(string nam) { // find index of button
		int i = 0;
		foreach (eInputButton button in buttons) {
			if (button.name == nam) return i;
			i++;
		}
		return -1;
	}
	
	/// <summary>
	/// Builds a display line wrapped in bracketed hex colour tags closed by [-]. Example for Back:
	/// "[00ddff]Back: [-][ffdd00]escape   joystick button 7 [-]". An invalid index returns
	/// "corrupt".
	/// </summary>
	public string GetButtonInfo(int index) { // to generate list
		eInputButton button = FindButton(index);
		if (button == null) return "corrupt";
		string output = string.Empty;
		if (button.is_axis) {
			if (button.keyboard_axis_via_keys) {
				output += "[00ddff]" + button.name + ": [-][ffdd00]" + button.keyboard_axis_left_key + " " + button.keyboard_axis_right_key + "   [-]";
			} else {
				output += "[00ddff]" + button.name + ": [-][ffdd00]" + button.keyboard_axis + "   [-]";
			}
			if (button.joystick_axis_via_keys) {
				output += "[ffdd00]" + button.joystick_axis_left_key + " " + button.joystick_axis_right_key + " [-]";
			} else {
				output += "[ffdd00]" + button.joystick_axis + " [-]";
			}
		} else {
			output += "[00ddff]" + button.name + ": [-][ffdd00]" + button.keyboard_key + "   " + button.joystick_key + " [-]";
		}
		return output;		
	}
	
	// returns button instance found using index
	private eInputButton FindButton(int index) {
		if (index >= 0 && index < buttons.Count) return buttons[index];
		return null;
	}
	
	// returns button instance found using name
	private eInputButton FindButton(string nam) {
		foreach (eInputButton button in buttons) {
			if (button.name == nam) return button;
		}
		return null;
	}

	//////// PRIVATE FUNCTIONS
	private void SetButton(string button_name) {
		eInputButton button = new eInputButton();
		button.name = button_name;
		buttons.Add(button);
	}	
	private void SetButton(string button_name, string keyboard_key, string joystick_key) {		
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.keyboard_key = keyboard_key;
		button.joystick_key = joystick_key;
		buttons.Add(button);
	}
	private void SetButton(string button_name, string keyboard_key, string joystick_key, bool keyboard_key_locked, bool joystick_key_locked) {
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.keyboard_key = keyboard_key;
		button.joystick_key = joystick_key;
		button.keyboard_key_locked = keyboard_key_locked;
		button.joystick_key_locked = joystick_key_locked;
		buttons.Add(button);
	}
	/// <summary>
	/// Sets the via-keys flag for the keyboard only, and the analog axis names for both sides.
	/// </summary>
	private void SetButton(string button_name, bool is_axis, bool keyboard_axis_via_keys, string keyboard_axis, string joystick_axis) {	
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.is_axis = is_axis;
		button.keyboard_axis_via_keys = keyboard_axis_via_keys;
		button.keyboard_axis = keyboard_axis;
		button.joystick_axis = joystick_axis;
		buttons.Add(button);
	}
	private void SetButton(string button_name, bool is_axis, bool keyboard_axis_via_keys, string keyboard_axis, string joystick_axis, bool keyboard_key_locked, bool joystick_key_locked) {	
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.is_axis = is_axis;
		button.keyboard_axis_via_keys = keyboard_axis_via_keys;
		button.keyboard_axis = keyboard_axis;
		button.joystick_axis = joystick_axis;
		button.keyboard_key_locked = keyboard_key_locked;
		button.joystick_key_locked = joystick_key_locked;
		buttons.Add(button);
	}
	private void SetButton(string button_name, bool is_axis, string keyboard_axis_left_key, string keyboard_axis_right_key, string joystick_axis) {		
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.is_axis = is_axis;
		button.keyboard_axis_left_key = keyboard_axis_left_key;
		button.keyboard_axis_right_key = keyboard_axis_right_key;
		button.joystick_axis = joystick_axis;
		buttons.Add(button);
	}
	private void SetButton(string button_name, bool is_axis, string keyboard_axis_left_key, string keyboard_axis_right_key, string joystick_axis, bool keyboard_key_locked, bool joystick_key_locked) {		
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.is_axis = is_axis;
		button.keyboard_axis_left_key = keyboard_axis_left_key;
		button.keyboard_axis_right_key = keyboard_axis_right_key;
		button.joystick_axis = joystick_axis;
		button.keyboard_key_locked = keyboard_key_locked;
		button.joystick_key_locked = joystick_key_locked;
		buttons.Add(button);
	}
	/// <summary>
	/// Sets the key pairs for both sides and the joystick via-keys flag. The keyboard via-keys flag
	/// keeps its default.
	/// </summary>
	private void SetButton(string button_name, bool is_axis, string keyboard_axis_left_key, string keyboard_axis_right_key, bool joystick_axis_via_keys, string joystick_axis_left_key, string joystick_axis_right_key) {		
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.is_axis = is_axis;
		button.joystick_axis_via_keys = joystick_axis_via_keys;
		button.keyboard_axis_left_key = keyboard_axis_left_key;
		button.keyboard_axis_right_key = keyboard_axis_right_key;
		button.joystick_axis_left_key = joystick_axis_left_key;
		button.joystick_axis_right_key = joystick_axis_right_key;
		button.joystick_axis_via_keys = joystick_axis_via_keys;			
		buttons.Add(button);
	}
	private void SetButton(string button_name, bool is_axis, string keyboard_axis_left_key, string keyboard_axis_right_key, bool joystick_axis_via_keys, string joystick_axis_left_key, string joystick_axis_right_key, bool keyboard_key_locked, bool joystick_key_locked) {		
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.is_axis = is_axis;
		button.joystick_axis_via_keys = joystick_axis_via_keys;
		button.keyboard_axis_left_key = keyboard_axis_left_key;
		button.keyboard_axis_right_key = keyboard_axis_right_key;
		button.joystick_axis_left_key = joystick_axis_left_key;
		button.joystick_axis_right_key = joystick_axis_right_key;
		button.joystick_axis_via_keys = joystick_axis_via_keys;			
		button.keyboard_key_locked = keyboard_key_locked;
		button.joystick_key_locked = joystick_key_locked;
		buttons.Add(button);
	}
	/// <summary>
	/// Sets every field explicitly, so the argument order must match exactly. Note that the
	/// joystick flags come before the keyboard ones for via-keys and for invert, which is the
	/// reverse of the key-name arguments.
	/// </summary>
	private void SetButtonExt(string button_name, bool is_axis, bool joystick_axis_via_keys, bool keyboard_axis_via_keys, string keyboard_key, string joystick_key, string keyboard_axis_left_key, string keyboard_axis_right_key, string joystick_axis_left_key, string joystick_axis_right_key, string keyboard_axis, string joystick_axis, bool joystick_axis_invert, bool keyboard_axis_invert, float axis_gravity, float axis_dead, float axis_sensitivity, bool keyboard_key_locked, bool joystick_key_locked) {
		eInputButton button = new eInputButton();
		button.name = button_name;
		button.is_axis = is_axis;
		button.keyboard_key = keyboard_key;
		button.joystick_key = joystick_key;
		button.keyboard_axis_via_keys = keyboard_axis_via_keys;
		button.joystick_axis_via_keys = joystick_axis_via_keys;
		button.keyboard_axis_left_key = keyboard_axis_left_key;
		button.keyboard_axis_right_key = keyboard_axis_right_key;
		button.joystick_axis_left_key = joystick_axis_left_key;
		button.joystick_axis_right_key = joystick_axis_right_key;
		button.joystick_axis_via_keys = joystick_axis_via_keys;			
		button.keyboard_key_locked = keyboard_key_locked;
		button.joystick_key_locked = joystick_key_locked;
		button.keyboard_axis = keyboard_axis;
		button.joystick_axis = joystick_axis;
		button.keyboard_axis_invert = keyboard_axis_invert;
		button.joystick_axis_invert = joystick_axis_invert;
		button.axis_gravity = axis_gravity;
		button.axis_dead = axis_dead;
		button.axis_sensitivity = axis_sensitivity;
		buttons.Add(button);
	}
}
