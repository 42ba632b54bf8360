/*
 * Joins this transform to a separate body with a spring. The transform points at the attached nob,
 * and an optional bone is moved onto it. Equal and opposite forces push both rigidbodies toward
 * spring_target_distance apart, with damping added in the physics step, and no force is applied
 * when both sides share the same grandparent.
 */
using UnityEngine;

public class hb_joint_spring : MonoBehaviour {
	
	public Transform stretch_bone;
	
	public float spring_force = 1000.0f;
	public float damp_force = 500.0f;
	public float spring_target_distance = 2.0f;
	
	private float pre_dist;
	
	private Transform nob;
	
	private Rigidbody my_body;
	private Rigidbody nob_body;
	
	void Start() {
		// GetBody checks this transform and up to three parent levels and takes the first
		// rigidbody found.
		my_body = GetBody();
	}
	
	public void ClearNob ( ) {
		nob = null;
		nob_body = null;
	}
	public void SetNob ( Transform n ) {
		nob = n;
		// The nob's rigidbody is taken from its grandparent.
		nob_body = nob.parent.parent.rigidbody;
	}
	
	Rigidbody GetBody (  ) {
		if (transform.rigidbody!=null) {
			return transform.rigidbody;
		}else{
			if (transform.parent!=null && transform.parent.rigidbody!=null) {
				return transform.parent.rigidbody;
			}else{
				if (transform.parent.parent!=null && transform.parent.parent.rigidbody!=null) {
					return transform.parent.parent.rigidbody;
				}else{
					if (transform.parent.parent.parent!= null && transform.parent.parent.parent.rigidbody!=null) {
						return transform.parent.parent.parent.rigidbody;
					}else{
						Debug.Log ("wing could not find rigidbody to act force upon");
						return null;
					}
				}
			}
		}
	}
	
	void Update () {
		
		if (nob) {
			
			transform.rotation = Quaternion.LookRotation( nob.position - transform.position );
			if (stretch_bone) {
				stretch_bone.position = nob.position;
			}
			
			if (nob.parent.parent != transform.parent.parent) {
				
				// Force along the line to the nob, positive when the two are closer than the
				// target: at distance 1.5 with target 2 and the default spring_force, it is 500,
				// pushing them apart.
				Vector3 force = (nob.position - transform.position).normalized * (spring_target_distance - Vector3.Distance(transform.position, nob.position))*spring_force;
				
				nob_body.AddForceAtPosition(force*Time.deltaTime,nob.position);
				my_body.AddForceAtPosition(-force*Time.deltaTime,nob.position);
				
			}
		}
		
	}
	
	void FixedUpdate () {
		if (nob && nob.parent.parent != transform.parent.parent) {
			
			float cur_dist = (spring_target_distance - Vector3.Distance(transform.position, nob.position));
			// Damping uses the change in compression since the last step; pre_dist starts at 0, so
			// the first step damps the whole initial offset.
			float dist_dif = cur_dist-pre_dist;
			pre_dist = cur_dist;
			Vector3 axis = (nob.position - transform.position).normalized;
			
			Vector3 force = axis * cur_dist * spring_force;
			Vector3 damp = axis * dist_dif * damp_force;
			
			Vector3 f = force + damp;
			
			// Spring and damping are applied here, scaled by 100, in addition to the spring force
			// from Update.
			nob_body.AddForceAtPosition(f*Time.deltaTime*100.0f,nob.position);
			my_body.AddForceAtPosition(-f*Time.deltaTime*100.0f,nob.position);
		}
	}
}
