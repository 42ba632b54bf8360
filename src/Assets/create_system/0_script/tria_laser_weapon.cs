/*
 * Fires a timed beam at a target set through Shoot. On the first frame with a target, Update
 * spawns a laser child; on later frames it sweeps the beam between two random offsets around the
 * target, fades it with alpha_animation and deals per-frame damage along a raycast. When
 * shoot_time runs out or the target is lost, the laser and hit effect are destroyed and s_time is
 * reset.
 */
using UnityEngine;
using System.Collections.Generic;


public class tria_laser_weapon : MonoBehaviour {


	public LayerMask hit_layer;
	public Transform laser_prefab;
	public Transform hiteffect_prefab;
	public float damage_energy;
	public float shoot_time = 1f;
	public AnimationCurve alpha_animation;

	public Transform target;

	Transform laser;
	LineRenderer laserline;
	Transform hiteffect;

	Color transparant = new Color(0,0,0,0);

	float s_time;

	Vector3 start_offset;
	Vector3 end_offset;
	Quaternion start_rot;
	Quaternion end_rot;

	/// <summary>
	/// Chosen in Shoot; a missfire ends the sweep at 0.7 of the start offset instead of at a fresh
	/// random offset.
	/// </summary>
	bool missfire;

	void Update(){
		if (!target && laser) {
			Destroy(laser.gameObject);
			if(hiteffect){
				Destroy(hiteffect.gameObject);
			}
			s_time = 0f;
		}
		if (target) {
			if(laser == null){
				start_offset = GetStartOffset();

				if(missfire){
					end_offset = GetEndOffsetMissfire(start_offset);
				}else{
					end_offset = GetEndOffset();
				}


				start_rot = Quaternion.LookRotation(target.position + start_offset - transform.position);
				end_rot = Quaternion.LookRotation(target.position + end_offset - transform.position);

				laser = Instantiate(laser_prefab , transform.position, start_rot) as Transform;
				laserline = laser.GetComponent<LineRenderer>();
				laser.parent = transform;
			}else{
				// Runs from 1 down to 0, e.g. shoot_time 1 and s_time 0.25 give 0.75, so the beam
				// starts at end_rot and moves toward start_rot.
				float track = 1 - s_time/shoot_time;

				start_rot = Quaternion.LookRotation(target.position + start_offset - transform.position);
				end_rot = Quaternion.LookRotation(target.position + end_offset - transform.position);

				laser.rotation = Quaternion.Lerp(start_rot , end_rot , track);

				laser.renderer.material.SetColor( "_TintColor", Color.Lerp(transparant , Color.white , alpha_animation.Evaluate(track)));

				RaycastHit hit;			

				if(Physics.Raycast(transform.position , laser.forward , out hit , 5000f , hit_layer)){

					if(CheckMortal(hit)){
						// The first mortal hit takes damage_energy * deltaTime here, then the same
						// amount is also passed to the mortals found by the second ray below.
						hit.transform.GetComponent<mortal>().DoKineticDamage(damage_energy * Time.deltaTime , hit.point);
					float shared_damage = damage_energy * Time.deltaTime;
					Ray ray = new Ray(hit.point , laser.forward);

					RaycastHit[] hits = Physics.RaycastAll(ray , 100f , hit_layer);
					// Sorting nearest first makes the damage run from the front target to the ones
					// behind it.
					System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

					List<mortal> mortalslist = new List<mortal>();
					List<Vector3> point_list = new List<Vector3>();


					foreach(RaycastHit r in hits){
						mortal m = r.collider.GetComponent<mortal>();

						if(m != null){
							mortalslist.Add(m);
							point_list.Add(r.point);
						}
					}

					for(int i = 0 ; i < mortalslist.Count ; i++){
						// Each mortal returns what damage remains, which goes on to the next;
						// under 0.1 the chain stops.
						shared_damage = mortalslist[i].DoKineticDamage(shared_damage , point_list[i]);
						if(shared_damage < 0.1f){
							break;
						}
					}
				}
					


					if(hiteffect == null){
						hiteffect = Instantiate(hiteffect_prefab , hit.point , Quaternion.identity) as Transform;
					}else{
						hiteffect.position = hit.point;
					}

					// Sets the line end in the laser's local space, so the drawn beam ends at the
					// hit point.
					laserline.SetPosition(1 , new Vector3(0 , 0 , hit.distance));
				}

				s_time += Time.deltaTime;

				if(s_time > shoot_time){
					Destroy(laser.gameObject);

					if(hiteffect){
						Destroy(hiteffect.gameObject);
					}

					s_time = 0f;
					target = null;
				}
			}
		}
	}

	void OnDestroy(){
		if(laser){
			Destroy(laser.gameObject);
		}

		if(hiteffect){
			Destroy(hiteffect.gameObject);
		}
	}

	public void Shoot(Transform targ){
		target = targ;
		missfire = true;
		// About one shot in 60 aims without the missfire offset.
		if(RandomOneOn(60)){
			missfire = false;
		}
	}

	bool CheckMortal(RaycastHit hit){
		if(hit.transform.GetComponent<mortal>()){
			return true;
		}
		return false;
	}


	Vector3 GetStartOffset(){
		if(RandomOneOn(10)){
			return Random.insideUnitSphere * 5;
		}else{
			return Random.insideUnitSphere * 10;
		}
		
	}

	Vector3 GetEndOffset(){
		if(RandomOneOn(10)){
			if(target.rigidbody){
				// The target's velocity is added to the offset, moving the sweep's end point along
				// its motion.
				return target.rigidbody.velocity + Random.insideUnitSphere * 5;
			}else{
				return Random.insideUnitSphere * 5;
			}
			
		}else{
			if(target.rigidbody){
				return target.rigidbody.velocity + Random.insideUnitSphere * 10;
			}else{
				return Random.insideUnitSphere * 10;
			}
		}
	}

	Vector3 GetEndOffsetMissfire(Vector3 start_offset){
		return start_offset * 0.7f;
	}

	bool RandomOneOn(int cc){
		// True when Random.value * cc floors to 0, e.g. with cc 10, a value of 0.05 gives 0.5, so
		// about 1 time in cc.
		if(Mathf.Floor(Random.value * cc) == 0){
			return true;
		}else{
			return false;
		}
	}
}
