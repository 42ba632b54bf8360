/*
 * Shows lines from a '*'-separated text asset in the menu camera's subtitle panel, one per
 * NextLine call, when the persistent subtitle setting is on. Setting a line sends the panel
 * Play(false); Play(true) is sent after 15 seconds without a new line, and again on destroy.
 */
using UnityEngine;

public class scinematic_subtitles : MonoBehaviour {

	public TextAsset dialoge;

	private string[] lines;
	private int cur_line;
	private float last_text_time;
	private bool use_subs = true;

	private Transform menu_camera;

	public void NextLine(){

		if(!use_subs) return;

		if(cur_line < lines.Length){
			SetText(lines[cur_line]);
		}
		// Advances even past the end, so extra calls show nothing.
		cur_line++;
	}

	void Start(){
		lines = dialoge.text.Split('*');
		menu_camera = GameObject.FindGameObjectWithTag( "Player" ).GetComponent<player_controler>().menu_camera;

		persistant pers = GameObject.FindGameObjectWithTag( "persistant" ).GetComponent<persistant>();
		use_subs = pers.settings_subtitles;
	}

	void SetText(string txt){

		menu_camera.Find( "BottomGUI/SubtitlePanel" ).SendMessage( "Play",  false );

		menu_camera.Find( "BottomGUI/SubtitlePanel/Label" ).GetComponent<UILabel>().text = txt;
		last_text_time = Time.time;
	}

	void Update(){
		// Sends the message on every frame once the 15 seconds have passed, not just once.
		if(Time.time > last_text_time + 15.0f){
			menu_camera.Find( "BottomGUI/SubtitlePanel" ).SendMessage( "Play",  true );
		}
	}

	void OnDestroy(){
		menu_camera.Find( "BottomGUI/SubtitlePanel" ).SendMessage( "Play",  true );
	}

}
