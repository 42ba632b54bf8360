using UnityEngine;

public class shortcut_button_message : MonoBehaviour {

	public KeyCode keycode;
	public Transform target;
	public string func_name;
	
	// Use this for initialization
	void Start () {
		if(target == null)
			target = transform;
	}
	
	// Update is called once per frame
	void Update () {
	
		if(Input.GetKeyDown(keycode))
			Send();
	}

	void Send()
	{
		// Calls func_name, with no argument, on every component of target.
		target.SendMessage(func_name);
	}
}
