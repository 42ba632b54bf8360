/*
 * Builds one GripMap per ground type name at Start and returns them by index. GripMap sets two
 * grip and two resistance values from the name, keeping the defaults for unknown names.
 */
using UnityEngine;

public class terrain_ground_definer : MonoBehaviour {

	public string[] ground_types;

	public GripMap[] grip_maps;

	void Start(){

		grip_maps = new GripMap[ground_types.Length];

		for(int i = 0; i < ground_types.Length; i++){

			grip_maps[i] = new GripMap();
			grip_maps[i].InitializeMap(ground_types[i]);

		}

	}

	public GripMap GetGrip(int index){

		// The index must be below ground_types.Length, and the maps exist only after Start.
		return grip_maps[index];

	}

}

public class GripMap {

	public string ground_type = "";

	public float[] grip;
	public float[] resistance;

	public void InitializeMap(string ground){

		ground_type = ground;

		grip = new float[2];

		// Every entry is scaled by p or r, so the defaults become grip 2.0 and 1.4 and resistance
		// 400 and 2000.
		float p = 2.0f;
		float r = 20.0f;

		// default
		grip[0] = 1.0f*p;
		grip[1] = 0.7f*p;

		resistance = new float[2];
		resistance[0] = 20.0f*r;
		resistance[1] = 100.0f*r;

		switch(ground){

		case "sand":

			grip[0] = 0.5f*p;
			grip[1] = 0.8f*p;

			resistance[0] = 60.0f*r;
			resistance[1] = 150.0f*r;

			break;

		case "dirt":

			grip[0] = 0.6f*p;
			grip[1] = 0.9f*p;
		
			resistance[0] = 40.0f*r;
			resistance[1] = 100.0f*r;
		
			break;

		case "snow":
		
			grip[0] = 0.4f*p;
			grip[1] = 0.9f*p;
		
			resistance[0] = 60.0f*r;
			resistance[1] = 150.0f*r;
		
			break;

		// road repeats the default values.
		case "road":

			grip[0] = 1.0f*p;
			grip[1] = 0.7f*p;

			resistance[0] = 20.0f*r;
			resistance[1] = 100.0f*r;
		
			break;

		case "ice":

			grip[0] = 0.05f*p;
			grip[1] = 0.05f*p;
		
			resistance[0] = 10.0f*r;
			resistance[1] = 10.0f*r;
		
			break;
		}



	}


}
