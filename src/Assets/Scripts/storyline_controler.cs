/*
 * Spawns storyline prefabs for the current mission and loaded level from a text asset. Records are
 * split by '/' and fields by '*': type, mission name, level name, then prefab names loaded from
 * Resources/StorylinePrefabs. Each setup first destroys the prefabs spawned earlier.
 */
using UnityEngine;

using System.Collections.Generic;

public class storyline_controler : MonoBehaviour {

	public TextAsset storyline_data;

	public string mission;

	private persistant pers;

	private List<GameObject> mission_prefabs = new List<GameObject>();

	void Start(){
		pers = GameObject.FindGameObjectWithTag( "persistant" ).GetComponent<persistant>();
		mission = pers.current_mission;
		SetupMission(mission);
	}

	public void NextMission(string mm){
		// Marks the outgoing mission complete before switching, so on_done records for it match in
		// the next setup.
		pers.CompleteMission(mission);
		pers.current_mission = mm;
		mission = mm;
		SetupMission(mm);
	}

	void SetupMission(string mm){

		// Entries already destroyed elsewhere compare equal to null and are skipped.
		foreach(GameObject o in mission_prefabs){
			if(o != null){
				Destroy(o);
			}
		}

		string[] lines = storyline_data.text.Split('/');
		foreach(string l in lines){

			string[] block = l.Split('*');

			switch (block[0]){
				case "on_mission":
					// check mission and level
					if(block[1] == mm && block[2] == Application.loadedLevelName){
						for(int i = 3; i < block.Length; i++){
							Debug.Log("stroy spawn : "+block[i]);
							GameObject g = (Instantiate(Resources.Load("StorylinePrefabs/"+block[i]), Vector3.zero, Quaternion.identity) as GameObject);
							g.transform.parent = transform;
							mission_prefabs.Add(g);

						}
					}

					break;

				case "on_done":
					// check if the mission is complete
					bool check = false;
					// on_done records spawn whenever their mission is in the completed list,
					// whatever the current mission is.
					foreach(string done in pers.completed_missions){
						if(done == block[1]){
							check = true;
						}
					}

					if(check && block[2] == Application.loadedLevelName){
						for(int i = 3; i < block.Length; i++){
							GameObject g = (Instantiate(Resources.Load("StorylinePrefabs/"+block[i]), Vector3.zero, Quaternion.identity) as GameObject);
							g.transform.parent = transform;
							mission_prefabs.Add(g);
						}
					}

					break;
			}

		}

	}

}
