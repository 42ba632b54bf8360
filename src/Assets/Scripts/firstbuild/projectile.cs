/*
 * Simulates a bullet by stepping it manually each frame: drag lowers its speed (ten times as much
 * under water), gravity is added and the transform moves by the velocity. From the second frame
 * on, the segment from the previous to the current position is raycast against the hit layers and
 * the water layer, and each hit goes to DoHit. DoHit pushes rigidbodies and spawns an effect for
 * the material. It then makes the bullet glance off at grazing angles, destroys it, or sends it
 * through a row of mortal objects that use up its energy.
 */
using UnityEngine;

public class projectile : MonoBehaviour {
	
	public float mass = 1f;
	public float start_speed = 1000f;
	public float drag = 100f;
	public LayerMask hit_layer;
	public bool my_bullet;
	
	public bool use_hit_effect = true;
	public string hit_effect_resources_path = "HitEffects";

	/// <summary>
	/// Starts as forward × start_speed in Start, plus anything added through Push.
	/// </summary>
	private Vector3 velocity = Vector3.zero;
	
	private Vector3 gravity;
	
	/// <summary>
	/// Frames to skip before hits are checked and the renderer shown; with 1, only the spawn frame
	/// is skipped.
	/// </summary>
	private int min_steps = 1;
	
	private LayerMask water_later = (1 << 4);
	/// <summary>
	/// Bitmask for layer 4, used directly as the mask for water raycasts.
	/// </summary>
	private int water_layer = (1 << 4);
	
	private Vector3 pre_position;
	
	private int steps;
	
	
	private void Start() {
		
		gravity = Physics.gravity;
		
		pre_position = transform.position;
		
		velocity += transform.forward*start_speed;
		
		// Hidden until the first checked frame so it does not show at the spawn point.
		renderer.enabled = false;
	
	}
	
	public void Push(Vector3 velo) {
		velocity += velo;
	}
	
	private void Update() {
		


		float speed = velocity.magnitude;
		
		if(UnderWater()) {
			// Drag takes off a fixed amount per second: with drag 100 at 60 fps, about 1.67 per
			// frame in air and 16.7 under water.
			speed -= drag * 10 * Time.deltaTime;
		}
		else {
			speed -= drag * Time.deltaTime;
		}
			
		
		velocity = velocity.normalized * speed;
		
		
		
		//add gravity
		velocity += gravity*Time.deltaTime;
		
		transform.Translate(velocity*Time.deltaTime, Space.World);
		
		if(steps >= min_steps) {
				
				if(steps == min_steps) {
					renderer.enabled = true;
				}
			
			// Casts along the path covered this frame, so fast movement cannot skip thin
			// colliders.
			Ray ray = new Ray(pre_position, transform.position - pre_position);

			RaycastHit hit;
			if(Physics.Raycast(ray, out hit, Vector3.Distance(pre_position, transform.position), hit_layer))
			{
				DoHit(hit);
			}
			
			
			Ray ray2 = new Ray(pre_position, transform.position - pre_position);
			// A second cast against water only, so one frame can call DoHit twice: once for a
			// solid and once for water.
			if(Physics.Raycast(ray2, out hit, Vector3.Distance(pre_position, transform.position), water_layer))
			{
				DoHit(hit);
			}
			
		}
		
		
		// Faces the direction of travel; DoHit's angle test and pass-through ray use this forward.
		transform.rotation = Quaternion.LookRotation(transform.position - pre_position);
		
		steps ++;
		
		// Stored after moving so the next frame's segment starts here.
		pre_position = transform.position;
	}
	
	private void DoHit(RaycastHit hit) {
		
		
		
		
		if(hit.rigidbody) {
			// The impulse is velocity × mass, applied at the contact point.
			hit.rigidbody.AddForceAtPosition(velocity*mass, hit.point, ForceMode.Impulse);
		}
		
		string hit_type = GetHitType(hit);
		bool continues = CheckMortal(hit);
		
		
		if(use_hit_effect) {
			// Types match in lower-case and capitalized forms; unmatched types spawn nothing, and
			// the water effect faces against the normal.
			switch(hit_type) {
				case "water": case "Water":
					HitEffect(hit_effect_resources_path+"/hit_water", hit.point, -hit.normal);
					break;
				case "metal": case "Metal":
					HitEffect(hit_effect_resources_path+"/hit_metal", hit.point, hit.normal);
					break;
				case "ice": case "Ice":
					HitEffect(hit_effect_resources_path+"/hit_ice", hit.point, hit.normal);
					break;
				case "snow": case "Snow":
					HitEffect(hit_effect_resources_path+"/hit_snow", hit.point, hit.normal);
					break;
				case "dirt": case "Dirt": case "grass": case "Grass":
					HitEffect(hit_effect_resources_path+"/hit_dirt", hit.point, hit.normal);
					break;
				case "sand": case "Sand":
					HitEffect(hit_effect_resources_path+"/hit_sand", hit.point, hit.normal);
					break;
				case "road": case "Road": case "rock": case "Rock":
					HitEffect(hit_effect_resources_path+"/hit_rock", hit.point, hit.normal);
					break;
				case "wood": case "Wood":
					HitEffect(hit_effect_resources_path+"/hit_wood", hit.point, hit.normal);
					break;
				case "concrete": case "Concrete": case "default": case "Default":
					HitEffect(hit_effect_resources_path+"/hit_concrete", hit.point, hit.normal);
					break;
				case "flesh": case "Flesh":
					HitEffect(hit_effect_resources_path+"/hit_flesh", hit.point, hit.normal);
					break;
				case "plestic": case "Plestic":
					HitEffect(hit_effect_resources_path+"/hit_plestic", hit.point, hit.normal);
					break;
			}
		}
		
		
		
		// A head-on shot gives an angle near 0; above 75 degrees counts as a graze, which reflects
		// the bullet at a fifth of its speed.
		if(Vector3.Angle(-transform.forward, hit.normal) > 75f ) {
			Vector3 new_forward = Vector3.Reflect (transform.forward, hit.normal);
			
			transform.rotation = Quaternion.LookRotation(new_forward);
			
			float tmp_speed = velocity.magnitude;
			tmp_speed *= 0.2f;
			velocity = new_forward.normalized * tmp_speed;
			
		}
		else {
			if(!continues) {
				// Surfaces without a mortal component stop the bullet.
				Destroy(gameObject);
			}
			else if(steps >= min_steps) {
				
				
				// Mass × speed is the budget that each mortal in turn reduces.
				float kenetic_energy = mass * velocity.magnitude;
				
				Ray ray = new Ray(hit.point, transform.forward);
	
				RaycastHit[] hits = Physics.RaycastAll(ray, 100f, hit_layer);
				// RaycastAll returns hits in no set order, so sorting by distance makes mortals
				// take damage front to back, up to 100 units ahead.
				System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
				
				System.Collections.Generic.List<mortal> mort_list = new System.Collections.Generic.List<mortal>();
				System.Collections.Generic.List<Vector3> hit_points = new System.Collections.Generic.List<Vector3>();
				foreach(RaycastHit rh in hits)
				{
					mortal mort = rh.collider.GetComponent<mortal>();
					if(mort != null) {
						mort_list.Add(mort);
						hit_points.Add(rh.point);
					}
				}
				for(int i = 0; i < mort_list.Count; i++) {
					// Each mortal returns the energy left; below 0.1 the bullet is destroyed and
					// the rest are untouched.
					kenetic_energy = mort_list[i].DoKineticDamage(kenetic_energy, hit_points[i], my_bullet);
					
					
					if(kenetic_energy < 0.1f) {
						Destroy(gameObject);
						break;	
					}
				}
				
				if(my_bullet) {
					if(mort_list.Count > 0) {
						// Only bullets flagged my_bullet notify the main camera, and only if at
						// least one mortal was hit.
						Camera.main.SendMessage("Hit");
					}	
				}

				
				float speed = velocity.magnitude;
				
				// Turns the energy left back into speed along the same heading: mass 1 with 300
				// left continues at 300.
				speed = kenetic_energy / mass;

				velocity = velocity.normalized * speed;
				
			}
			
		}
	}
	
	/// <summary>
	/// The type comes from a mortal's material first, then from the strongest terrain splat layer
	/// via grip_maps, and otherwise from the collider's layer name.
	/// </summary>
	private string GetHitType(RaycastHit hit) {
		
		string directory = "Default";
		
		if(hit.collider.transform.GetComponent<mortal>()) {
			directory = hit.collider.transform.GetComponent<mortal>().material_type;
		}
		else if(hit.collider.transform.GetComponent<terrain_ground_definer>()) {
						
			Terrain t = hit.collider.transform.GetComponent<Terrain>();
            TerrainData tData = t.terrainData;
            Vector3 tPos = t.transform.position;
            Vector3 hitpoint = hit.point;
			
            int mapX = (int)(((hitpoint.x - tPos.x) / tData.size.x) * tData.alphamapWidth);
            int mapZ = (int)(((hitpoint.z - tPos.z) / tData.size.z) * tData.alphamapHeight);

            float[,,] map = tData.GetAlphamaps(mapX, mapZ, 1, 1);

            float ground_percent = 0.0f;
			
			terrain_ground_definer tgd = hit.collider.transform.GetComponent<terrain_ground_definer>();
			
            for (int n = 0; n < tData.alphamapLayers; n++) {
                if (map[0, 0, n] > ground_percent) {
                    directory = tgd.grip_maps[n].ground_type;
                    ground_percent = map[0, 0, n];
                }
            }
			
			
		}
		else {
			directory = LayerMask.LayerToName(hit.collider.gameObject.layer);
		}
		
		
		return directory;
		
	}
	
	/// <summary>
	/// Loads the prefab from Resources on each hit; a missing one is logged rather than thrown.
	/// </summary>
	private void HitEffect(string path, Vector3 point, Vector3 normal) {
		

		GameObject effect = Resources.Load(path, typeof(GameObject)) as GameObject;
		if(effect) {
			GameObject.Instantiate(effect, point, Quaternion.LookRotation(normal));
		}
		else {
			Debug.Log("Projectile couldn't find hit effect: "+path);
		}
		
	}
	
	private bool CheckMortal(RaycastHit hit) {
	
		if(hit.transform.GetComponent<mortal>()) {
			return true;	
		}
		
		return false;
	
	}
	
	/// <summary>
	/// Counts as submerged when a water-layer collider lies within 400 units straight above.
	/// </summary>
	private bool UnderWater() {
		
					
		if(Physics.Raycast(transform.position, Vector3.up, 400f, water_layer))
		{
			return true;
		}
		
		return false;
		
	}
	
}
