/*
 * Tracks an object's kinetic health. Collisions and direct calls turn impact energy into hit
 * sounds and resistance loss; when resistance runs out, the object blackens its renderers and
 * announces its death, either locally or through the player's network object. Start and
 * OnLevelWasLoaded read world bounds and that network object from the scene, and with no player
 * the object becomes immortal. Update heals and vaporizes the object once it leaves the bounds.
 * Every DoKineticDamage overload funnels into DoKineticDamageExt.
 */
using UnityEngine;
using System.Collections.Generic;

public class mortal : MonoBehaviour {

	public bool calc_mass = false;
	public float mass = 10.0f;
	public bool calc_kinetic_resistance = false;
	public float kinetic_resistance = 100;
	public bool inmortal = false;
	public bool collision_damage = false;

	/// <summary>
	/// Resistance captured at Start after any calculation; it is the healing cap and the base of
	/// the damage factor.
	/// </summary>
	private float kinetic_start_resistance;

	public string material_type = "metal";

	private bool vaporized = false;

	private Bounds world_bounds;

	public bool use_hit_sounds = true;
	public AudioClip[] kinetic_hit_sound;
	public AudioClip[] kinetic_hit_sound_hard;

	public string hit_sounds_resources_path = "HitSounds";
	public string hit_sounds_rootname = "hit";
	public int hit_sounds_length = 1;

	/// <summary>
	/// Root-to-self path of names joined by "/", used to name this object in network death
	/// messages.
	/// </summary>
	private string transform_path;
	private Transform network_tasja;

	public int max_contact_points = 1;

	public bool die_online = true;

	public bool heal;
	public float kinetic_healing;

	// Use this for initialization
	void Start () {
		if(calc_mass){
			mass = CalcMass();
		}else{
			// A mass of zero falls back to the rigidbody's mass when one exists.
			if(mass == 0 && rigidbody){
				mass = rigidbody.mass;
			}
		}

		if(calc_kinetic_resistance){
			kinetic_resistance = CalcKineticResistance(mass);
		}

		// Must follow the mass and resistance calculations so the cap holds the final values.
		kinetic_start_resistance = kinetic_resistance;

		if(GameObject.FindGameObjectWithTag("Player") != null){
			world_bounds = Camera.main.transform.GetComponent<game_controler>().world_bounds;

			network_tasja = GameObject.FindGameObjectWithTag("Player").GetComponent<player_controler>().network_tasja;

			if(die_online){
				transform_path = GetTransformPath();
			}
		}else{
			// Without a player no world bounds are read, and immortality skips both the bounds
			// check and damage.
			inmortal = true;
		}

		//load sounds
		kinetic_hit_sound = new AudioClip[hit_sounds_length];
		kinetic_hit_sound_hard = new AudioClip[hit_sounds_length];

		// Clip names are 1-based: with rootname "hit" and length 2 it loads hit_soft1, hit_soft2,
		// hit_hard1 and hit_hard2; clips not found stay null.
		for(int i = 1; i < hit_sounds_length+1; i++){
			kinetic_hit_sound[i-1] = Resources.Load(hit_sounds_resources_path+"/"+hit_sounds_rootname+"_soft"+i, typeof(AudioClip)) as AudioClip;
			kinetic_hit_sound_hard[i-1] = Resources.Load(hit_sounds_resources_path+"/"+hit_sounds_rootname+"_hard"+i, typeof(AudioClip)) as AudioClip;
		}
	}

	void OnLevelWasLoaded(){
		if(GameObject.FindGameObjectWithTag("Player") != null){

			world_bounds = Camera.main.transform.GetComponent<game_controler>().world_bounds;

			network_tasja = GameObject.FindGameObjectWithTag("Player").GetComponent<player_controler>().network_tasja;

			if(die_online){
				transform_path = GetTransformPath();
			}
		}else{
			inmortal = true;
		}
	}

	void Update () {
		if(heal && kinetic_resistance < kinetic_start_resistance){
			// Heals by half of kinetic_healing per frame, not per second, clamped to the starting
			// resistance.
			kinetic_resistance += kinetic_healing * 0.5f;
			kinetic_resistance = Mathf.Clamp(kinetic_resistance, 0, kinetic_start_resistance);
		}

		// The vaporized flag stops this from firing every frame; HealKinetic clears it.
		if(!inmortal && !vaporized && !world_bounds.Contains(transform.position)){
			SendVaporizeDie();
		}
	}

	void OnCollisionEnter(Collision col){

		if(col.contacts.Length == 0)return;

		if(GetComponent<Rigidbody>() == null)return;

		for(int i = 0; i < Mathf.Min(max_contact_points, col.contacts.Length); i++){
			// Closing speed along the contact normal times mass, floored at 0: a normal speed of 4
			// with mass 10 gives 40.
			float kinetic_energy = Mathf.Max(0, Vector3.Dot(col.contacts[i].normal, col.relativeVelocity)*mass);

			DoKineticDamageExt(kinetic_energy, col.contacts[i].point, true, true);
		}
	}

	//kinetic life counting
	public float DoKineticDamage(float kinetic_energy){
		return DoKineticDamageExt(kinetic_energy, transform.position, false, true);
	}

	public float DoKineticDamage(float kinetic_energy, Vector3 damage_point){
		return DoKineticDamageExt(kinetic_energy, damage_point, false, true);
	}

	public float DoKineticDamage(float kinetic_energy, Vector3 damage_point, bool my_damage){
		return DoKineticDamageExt(kinetic_energy, damage_point, false, my_damage);
	}

	/// <summary>
	/// Returns energy minus resistance. For example, 150 against resistance 100 returns 50, and
	/// when my_damage is set, resistance drops by 105 to 0 and death is sent. A negative result
	/// means the hit was absorbed.
	/// </summary>
	public float DoKineticDamageExt(float kinetic_energy, Vector3 damage_point, bool via_collision, bool my_damage){
		if(kinetic_resistance <= 0)return kinetic_energy;

		// Sound plays only while the source is idle, so rapid hits do not stack.
		if(use_hit_sounds && audio && !audio.isPlaying){
			int hard = GetKineticDamageHard(kinetic_energy);

			if(hard == 1){
				if(kinetic_hit_sound.Length > 0){
					audio.volume = GetKineticVolume(kinetic_energy);
					AudioClip cl = kinetic_hit_sound[(int)Mathf.Floor(Random.value*kinetic_hit_sound.Length)];
					if(cl){
						audio.PlayOneShot(cl);
					}else{
						Debug.Log("Mortal did not find soft hit sound");						
					}
				}
			}else if(hard == 2){
				if(kinetic_hit_sound_hard.Length > 0){
					audio.volume = GetKineticVolume(kinetic_energy);
					AudioClip cl = kinetic_hit_sound_hard[(int)Mathf.Floor(Random.value*kinetic_hit_sound.Length)];
					if(cl){
						audio.PlayOneShot(cl);
					}else{
						Debug.Log("Mortal did not find hard hit sound");						
					}
				}
			}
		}

		// Collision hits still make sounds but deal no damage unless collision_damage is set.
		if(via_collision && !collision_damage)
			return 0;
		
		if(inmortal)return 0;

		SendKineticDamage(damage_point);

		// Taken from the incoming energy before the subtraction below changes it.
		float resistance_damage = kinetic_energy * 0.7f;

		kinetic_energy -= kinetic_resistance;

		// With my_damage false, energy is still reduced and OnKineticDamage still sent, but
		// resistance is untouched.
		if(my_damage){
			kinetic_resistance -= resistance_damage;
			kinetic_resistance = Mathf.Max(kinetic_resistance, 0);

			if(kinetic_resistance <= 0.1f){
				SendKineticDie(damage_point);
			}
		}

		return kinetic_energy;
	}



	//connection stuff

	private void SendKineticDie(Vector3 hit_point){

		// Reading material gives each renderer its own material instance before tinting.
		foreach(Renderer rend in transform.GetComponentsInChildren<Renderer>()){
			rend.material.color = Color.black;
		}

		// When networked with die_online, death goes through the network object using the path;
		// otherwise OnKineticDie goes to this object's components.
		if(Network.isClient || Network.isServer){
			if(die_online){
				if(network_tasja){
					network_tasja.GetComponent<other_player_controler>().SendKineticDie(hit_point, transform_path);
				}
			}else{
				SendMessage("OnKineticDie", hit_point, SendMessageOptions.DontRequireReceiver);
			}
		}else{
			SendMessage("OnKineticDie", hit_point, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void SendKineticDamage(Vector3 hit_point){
		SendMessage("OnKineticDamage", hit_point, SendMessageOptions.DontRequireReceiver);
	}

	private void SendVaporizeDie(){
		SendMessage("OnVaporizeDie", SendMessageOptions.DontRequireReceiver);

		vaporized = true;
	}

	public void HealKinetic(){
		kinetic_resistance = kinetic_start_resistance;
		vaporized = false;
	}

	/// <summary>
	/// Collects names from this object up to the root, then joins them in reverse: child "B" under
	/// root "A" yields "A/B".
	/// </summary>
	private string GetTransformPath(){
		List<string> tt = new List<string>();

		tt.Add(gameObject.name);

		for(Transform tta = transform.parent; tta != null; tta = tta.parent){
			tt.Add(tta.gameObject.name);
		}

		string path = string.Empty;

		for(int i = tt.Count-1; i >= 0; i--){
			if(i == 0){
				path += tt[i];
			}else{
				path += tt[i]+"/";
			}
		}

		tt.Clear();

		return path;
	}

	public float GetKineticVolume(float kinetic_energy){
		return kinetic_energy/mass;
	}

	public float GetKineticDamageFactor(){
		return 1-kinetic_resistance/kinetic_start_resistance;
	}

	/// <summary>
	/// Grades by energy per mass: below 3 silent, below 7.2 soft, else hard; 50 on mass 10 gives 5,
	/// soft.
	/// </summary>
	public int GetKineticDamageHard(float kinetic_energy){
		if(kinetic_energy/mass < 3)return 0;

		if(kinetic_energy/mass < 6 * 1.2f)return 1;

		return 2;
	}

	public float CalcKineticResistance(float mas){
		return mas*GetMaterialResistanceFactor();
	}

	public float CalcMass(){
		// Each bounds axis is scaled by ten: a 1 m metal cube gives 1000 × 7.5 = 7500.
		return collider.bounds.size.x * 10 * collider.bounds.size.y * 10 * collider.bounds.size.z * 10 * GetMaterialRoo();
	}

	private float GetMaterialResistanceFactor(){
		switch (material_type){
		case "metal":
			return 1.0f;
		case "flesh":
			return 0.5f;
		case "wood":
			return 0.3f;
		case "plestic":
			return 0.1f;
		}

		// Unknown material names get 0.5, the same as flesh.
		return 0.5f;
	}

	private float GetMaterialRoo(){
		switch (material_type){
		case "metal":
			return 7.5f; //steel
		case "flesh":
			return 2.0f; //aproximation
		case "wood":
			return 0.7f; //drywood
		case "plestic":
			return 0.935f; //PVC
		}
		
		return 0.5f;
	}

}
