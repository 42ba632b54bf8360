/*
 * Drives one wheel's ground particle emitters. Callers set the ground type with PlayEffect, the
 * strength with SetEffectIntensity and the emitter pose with TransformEffect, and Update turns
 * these into emission rates every frame. StopEffect zeroes all rates and clears the ground type,
 * so nothing is emitted until PlayEffect is called again. The emitter objects are destroyed
 * together with this component.
 */
using UnityEngine;

public class wheel_tire: MonoBehaviour {

	/// <summary>
	/// Ground type key matched in Update; an empty or unmatched value leaves every rate at zero.
	/// </summary>
	public string current_effect = string.Empty;
	public int tire_type_index = 0;
	public ParticleSystem bap_particle;
	public ParticleSystem smoke_particle;
	public ParticleSystem snow_particle;
	public ParticleSystem snow_fine_particle;
	public ParticleSystem sand_particle;
	public ParticleSystem sand_fine_particle;
	public ParticleSystem dirt_particle;
	int bap_emittion;
	int smoke_emittion;
	int snow_emittion;
	int snow_fine_emittion;
	int sand_emittion;
	int sand_fine_emittion;
	int dirt_emittion;
	/// <summary>
	/// Multiplied into each rate and then truncated to int, so 0.7 gives sand 0 and sand_fine 1.
	/// </summary>
	public float effect_intensity;

	/// <summary>
	/// Begins silent, with no ground type selected.
	/// </summary>
	public void Start(){
		StopEffect();
	}

	public void OnDestroy(){
		if( bap_particle != null ){
			Destroy( bap_particle.gameObject );
		}
		if( smoke_particle != null ){
			Destroy( smoke_particle.gameObject );
		}
		if( snow_particle != null ){
			Destroy( snow_particle.gameObject );
		}
		if( snow_fine_particle != null ){
			Destroy( snow_fine_particle.gameObject );
		}
		if( sand_particle != null ){
			Destroy( sand_particle.gameObject );
		}
		if( sand_fine_particle != null ){
			Destroy( sand_fine_particle.gameObject );
		}
		if( dirt_particle != null ){
			Destroy( dirt_particle.gameObject );
		}
	}

	public void Update(){	
		// Rates are reset every frame so only the emitters for the current ground type run.
		bap_emittion = 0;
		smoke_emittion = 0;
		snow_emittion = 0;
		snow_fine_emittion = 0;
		sand_emittion = 0;
		sand_fine_emittion = 0;
		dirt_emittion = 0;

		//Universal Tire Effects
		switch(current_effect){			
			case "sand":{
				sand_emittion = (int)(1*effect_intensity);
				sand_fine_emittion = (int)(2*effect_intensity);
				break;
			}
			case "dirt":{
				dirt_emittion = (int)(1*effect_intensity);
				bap_emittion = (int)(2*effect_intensity);
				break;
			}
			case "snow":{
				snow_emittion = (int)(1*effect_intensity);
				snow_fine_emittion = (int)(2*effect_intensity);
				break;
			}
			// "road" and "Default" share the smoke rate; with the 0.5 factor, an intensity of 3
			// gives 1 particle per second.
			case "road":
			case "Default":{
				smoke_emittion = (int)(0.5f*effect_intensity);
				break;
			}
			case "ice":{
				snow_fine_emittion = (int)(1*effect_intensity);
				break;
			}

		}

		// bap_particle alone decides whether all seven emitters are written, so the seven must be
		// assigned together.
		if( bap_particle ){
			bap_particle.emissionRate = bap_emittion;
			smoke_particle.emissionRate = smoke_emittion;
			snow_particle.emissionRate = snow_emittion;
			snow_fine_particle.emissionRate = snow_fine_emittion;
			sand_particle.emissionRate = sand_emittion;
			sand_fine_particle.emissionRate = sand_fine_emittion;
			dirt_particle.emissionRate = dirt_emittion;
		}
	}

	/// <summary>
	/// Only stores the type; emission rates change on the next Update.
	/// </summary>
	public void PlayEffect( string ground_type ){
		current_effect = ground_type;
	}

	/// <summary>
	/// Zeroes the rates at once rather than waiting for Update, which would also give zero once the
	/// type is empty.
	/// </summary>
	public void StopEffect(){
		if( bap_particle ){
			bap_particle.emissionRate = 0;
			smoke_particle.emissionRate = 0;
			snow_particle.emissionRate = 0;
			snow_fine_particle.emissionRate = 0;
			sand_particle.emissionRate = 0;
			sand_fine_particle.emissionRate = 0;
			dirt_particle.emissionRate = 0;
		}
		current_effect = string.Empty;
	}

	//Transform the particle system to the contact
	public void TransformEffect( Ray pos_dir ){
		if( bap_particle ){
			bap_particle.transform.position = pos_dir.origin;
			bap_particle.transform.rotation = Quaternion.LookRotation(pos_dir.direction);
			
			smoke_particle.transform.position = pos_dir.origin;
			smoke_particle.transform.rotation = Quaternion.LookRotation(pos_dir.direction);

			snow_particle.transform.position = pos_dir.origin;
			snow_particle.transform.rotation = Quaternion.LookRotation(pos_dir.direction);

			snow_fine_particle.transform.position = pos_dir.origin;
			snow_fine_particle.transform.rotation = Quaternion.LookRotation(pos_dir.direction);

			sand_particle.transform.position = pos_dir.origin;
			sand_particle.transform.rotation = Quaternion.LookRotation(pos_dir.direction);

			sand_fine_particle.transform.position = pos_dir.origin;
			sand_fine_particle.transform.rotation = Quaternion.LookRotation(pos_dir.direction);

			dirt_particle.transform.position = pos_dir.origin;
			dirt_particle.transform.rotation = Quaternion.LookRotation(pos_dir.direction);			
		}
	}

	public void SetEffectIntensity( float i ){
		effect_intensity = i;
	}
	
}
