/*
 * Turns per-frame input into movement for the character motor and plays movement sounds. Each
 * Update yaws the player pivot from the mouse axis, builds a pivot-relative move vector (doubled
 * while running) and passes it, with the jump flag, to the motor; when control is off it passes
 * zero and no jump. Distance moved since the last sample builds up while grounded or on water, and
 * passing the walk, run or swim threshold plays a step sound. PlayFootstep picks its clip set from
 * the terrain's strongest splat layer or from the hit object's layer name.
 */
using UnityEngine;

public class player_input_controler : MonoBehaviour {
	
	public rigidbody_character_motor motor;
	public player_controler controler;
	
	public Transform player_pivot;
	
	public AudioClip[] jump_sounds;
	
	public AudioClip[] road_footstep_sounds;
	public AudioClip[] dirt_footstep_sounds;
	public AudioClip[] sand_footstep_sounds;
	public AudioClip[] snow_footstep_sounds;
	public AudioClip[] ice_footstep_sounds;
	public AudioClip[] rock_footstep_sounds;
	public AudioClip[] metal_footstep_sounds;
	public AudioClip[] wood_footstep_sounds;
	public AudioClip[] grass_footstep_sounds;
	public AudioClip[] swim_sounds;

    public float look_sensitivity = 5f;
	
	/// <summary>
	/// Start and UpdateSettings replace this with 0.05 + 1.8 × the stored setting, so a stored 0.5
	/// gives 0.95.
	/// </summary>
	public float settings_looksensitivity = 1f;
	
	/// <summary>
	/// World units to cover between step sounds; running uses the larger gap so steps stay spaced
	/// at double speed.
	/// </summary>
	public float walk_distance = 0.5f;
	public float run_distance = 1.2f;
	public float swim_distance = 2f;
	
	/// <summary>
	/// Index of the last clip played, shared by every footstep set and the swim set, so the next
	/// draw avoids it.
	/// </summary>
	public int pre_rnd_sound_index = 0;
	
	/// <summary>
	/// Distance covered since the last step sound; reset to zero whenever one plays.
	/// </summary>
	private float travel_dist = 0f;
	
	/// <summary>
	/// Updated only while grounded or on water, so the first sample after plain airtime adds the
	/// whole distance travelled in the air.
	/// </summary>
	private Vector3 previouce_step_point;
	
	public bool canControl = true;
	
	private Vector3 directionVector;

	/// <summary>
	/// Accumulated yaw in degrees, kept within -360..360 by ClampAngle.
	/// </summary>
	private float rotation_x = 0f;
	
	/// <summary>
	/// While true, mouse yaw is skipped; it is set through SetUseingVerrekijker.
	/// </summary>
	private bool useing_verrekijker = false;
	
	private eInput input;
	
	
	/// <summary>
	/// The object tagged "persistant" must exist with both components, since Update reads input
	/// every frame.
	/// </summary>
	private void Start() {
		
		input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		
		persistant pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
		settings_looksensitivity = 0.05f + (pers.settings_looksensitivity * 1.8f);
	}
	
	/// <summary>
	/// Uses the same formula as Start; call it after the stored sensitivity changes.
	/// </summary>
	public void UpdateSettings() {
		
		persistant pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
		settings_looksensitivity = 0.05f + (pers.settings_looksensitivity * 1.8f);
	}
	
	private void Update() {
		
		directionVector = Vector3.zero;
			
		if(canControl) {
	
			if(!useing_verrekijker) {
				
				// Scaling by deltaTime × 100 keeps the turn rate independent of frame rate; at
				// axis 1, sensitivity 5, multiplier 0.95 and 60 fps this is about 7.9 degrees per
				// frame.
				rotation_x += input.GetAxis(input.MOUSE_X)*look_sensitivity*settings_looksensitivity*Time.deltaTime*100f;
				rotation_x = ClampAngle(rotation_x, -360, 360);
	
				var xQuaternion = Quaternion.AngleAxis (rotation_x, Vector3.up);
	
				// Only yaw goes on the pivot; the move vector below is made relative to this
				// pivot.
				player_pivot.localRotation = Quaternion.identity * xQuaternion;
			}
			
			
	

			directionVector = new Vector3(input.GetAxis(input.MOVE_RIGHT), 0, input.GetAxis(input.MOVE_FORWARD));
			
			if (directionVector != Vector3.zero) {
				// Caps the length at 1 so diagonals are not faster: (1,0,1) of length 1.414
				// becomes about (0.707,0,0.707), while partial input under length 1 is kept.
				directionVector = directionVector.normalized * (Mathf.Min(1, directionVector.magnitude));
			}
			
			// Converts the local input into world space using the pivot's yaw.
			directionVector = player_pivot.TransformDirection(directionVector);
				
			if(input.GetButton(input.RUN)) {
				// Running doubles the length passed to the motor, so it can reach 2.
				directionVector *= 2;
			}
			
			// The held state drives the motor; the press edge below only plays a sound, and only
			// if grounded at that moment.
			motor.inputJump = input.GetButton(input.JUMP);
			
			if(input.GetButtonDown(input.JUMP)) {
				if(motor.grounded) {
					audio.volume = 1f;
					audio.PlayOneShot(jump_sounds[(int)Mathf.Floor(Random.value * jump_sounds.Length)]);
				}
			}
			
			if(motor.grounded) {

				// Adds the distance from the last sampled point, then moves the sample point to
				// here.
				travel_dist += Vector3.Distance(transform.position, previouce_step_point);
				previouce_step_point = transform.position;

				
				if(input.GetButton(input.RUN)) {
					// For example, with run_distance 1.2 a step sounds roughly every 1.2 units
					// while running.
					if(travel_dist > run_distance) {
						travel_dist = 0;
						PlayFootstep();
					}	
				}
				else {
					if(travel_dist > walk_distance) {
						travel_dist = 0;
						PlayFootstep();
					}	
				}

				
			}
			else {
				

				
				// Airborne over water counts as swimming; other airtime adds no distance.
				if(motor.is_onwater) {
					
					travel_dist += Vector3.Distance(transform.position, previouce_step_point);
					
					previouce_step_point = transform.position;
					if(travel_dist > swim_distance) {
						travel_dist = 0;
						PlaySwimstep();	
					}
				}
				
			}
			
		}
		else {
			directionVector = Vector3.zero;
			
			// Clears jump as well, so a held jump is not left set on the motor while control is
			// off.
			motor.inputJump = false;
		}
		
		// Written every frame, including zero when idle or disabled.
		motor.inputMoveDirection = directionVector;
	}
	
	private void PlayFootstep() {
		
		// Stays "road" when the 1-unit downward ray hits nothing or hits an object on a layer
		// outside the listed names.
		string ground_type = "road";
		
		RaycastHit hit;
		if (Physics.Raycast(transform.position, -transform.up, out hit, 1f)) {
			Transform target = hit.transform;
			
			// Terrains with a ground definer are read from splat data; any other hit object uses
			// its layer name.
			if(target.GetComponent<terrain_ground_definer>()) {
			
				terrain_ground_definer tgd = target.GetComponent<terrain_ground_definer>();
				
				if(tgd != null) {
					Terrain t = target.GetComponent<Terrain>();
	                TerrainData tData = t.terrainData;
	                Vector3 tPos = t.transform.position;
	                // Maps the hit point into alphamap cells; a point 250 units into a 500-unit
	                // terrain with a 512-wide alphamap gives mapX 256.
	                int mapX = (int)(((hit.point.x - tPos.x) / tData.size.x) * tData.alphamapWidth);
	                int mapZ = (int)(((hit.point.z - tPos.z) / tData.size.z) * tData.alphamapHeight);
	
	                float[,,] map = tData.GetAlphamaps(mapX, mapZ, 1, 1);
	
	                float ground_percent = 0.0f;
					int ground_id = 0;
	                // Keeps the layer with the highest weight; ties keep the earlier layer and
	                // all-zero weights leave layer 0.
	                for (int n = 0; n < tData.alphamapLayers; n++) {
	                    if (map[0, 0, n] > ground_percent) {
							ground_id = n;
							ground_percent = map[0, 0, n];
	                    }
	                }
					
					// ground_types is indexed by splat layer, so it needs an entry for every
					// alphamap layer.
					ground_type = tgd.ground_types[ground_id];
				}
				
				
			} else {
				string layer = LayerMask.LayerToName(target.gameObject.layer);

				if(layer == "road" || layer == "dirt" || layer == "sand" || layer == "snow" || layer == "ice" || layer == "rock" || layer == "metal" || layer == "wood" || layer == "grass") {
					ground_type = layer;
				}
				
			}
		}
		
		
		
		audio.volume = 1f;
		
		// Each branch redraws while the index matches the previous one, stopping after 20 draws,
		// then plays that clip and stores its index.
		if(ground_type == "road") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * road_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(road_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "dirt") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * dirt_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(dirt_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "sand") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * sand_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(sand_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "snow") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * snow_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(snow_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "ice") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * ice_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(ice_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "rock") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * rock_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(rock_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "metal") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * metal_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(metal_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "wood") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * wood_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(wood_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		else if(ground_type == "grass") {
			int rndsoundindex = 0;
			int fails = 0;
			while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
				rndsoundindex = (int)Mathf.Floor(Random.value * grass_footstep_sounds.Length);
				fails++;
			}
			audio.PlayOneShot(grass_footstep_sounds[rndsoundindex]);
			pre_rnd_sound_index = rndsoundindex;
		}
		
	}
	
	/// <summary>
	/// Same repeat-avoiding draw as the footsteps, over the swim clips, using the shared previous
	/// index.
	/// </summary>
	private void PlaySwimstep() {
		int rndsoundindex = 0;
		int fails = 0;
		while(rndsoundindex == pre_rnd_sound_index && fails < 20) {
			rndsoundindex = (int)Mathf.Floor(Random.value * swim_sounds.Length);
			fails++;
		}
		audio.PlayOneShot(swim_sounds[rndsoundindex]);
		pre_rnd_sound_index = rndsoundindex;
	}
	
	public void SetUseingVerrekijker(bool bb) {
		useing_verrekijker = bb;
	}
	
	public void EnablePlayerInput() {
		canControl = true;
	}
	
	public void DisablePlayerInput() {
		canControl = false;
	}
	
	/// <summary>
	/// Private, so outside code reaches it only through SendMessage, unlike EnablePlayerInput.
	/// </summary>
	private void EnablePlayerInputOnly() {
		canControl = true;
	}
	
	public void DisablePlayerInputOnly() {
		canControl = false;	
	}

	
	/// <summary>
	/// Shifts by at most one turn before clamping: 365 becomes 5 and -370 becomes -10.
	/// </summary>
	private float ClampAngle(float angle, float min, float max) {
        if (angle < -360F) {
			angle += 360F;
		}
        if (angle > 360F) {
			angle -= 360F;
		}
        return Mathf.Clamp (angle, min, max);
    }

}
