using UnityEngine;
using System.Collections;

[RequireComponent (typeof(Rigidbody))]
[RequireComponent (typeof(CapsuleCollider))]
public class rigidbody_character_motor : MonoBehaviour
{

	public bool grounded = false;
	public bool inputJump = false;

	public float speed = 10.0f;
	public float gravity = 10.0f;
	public float maxVelocityChange = 10.0f;
	public float jumpHeight = 2.0f;

	public Vector3 inputMoveDirection = Vector3.zero;
	public Vector3 groundVelocity = Vector3.zero;

	public Transform[] buoyancy_pivots;
	public float buoyancy = 100;

	public Transform splash_effect;

	public AudioClip[] splash_sounds;

	/// <summary>
	/// Passed straight to Physics.Raycast as the layer mask, so it is read as a bit set, not as a
	/// layer index.
	/// </summary>
	private int water_layer = 16;

	private float water_drag = 0.0f;

	public bool is_onwater = false;

	private Vector3 pre_ground_position = Vector3.zero;

	private Collider pre_other_collider;

	/// <summary>
	/// Built-in gravity is off because FixedUpdate adds its own. Rotation stays frozen except while
	/// floating.
	/// </summary>
	void Awake (){
		rigidbody.freezeRotation = true;
		rigidbody.useGravity = false;
	}
	
	IEnumerator Start (){

		// Waits for the end of the first frame before reading the project gravity.
		yield return new WaitForEndOfFrame();

		// Replaces the inspector value with the project gravity magnitude, e.g. a y of -9.81 gives
		// 9.81.
		gravity = -Physics.gravity.y;

	}

	void FixedUpdate ()	{

		bool in_water = false;

		// Handle water buoyancy and drag *************************************************************************************
		int j = 0;

		// iterate through the pivot points
		foreach(var t in buoyancy_pivots){

			// The offset is added every step, so each pivot drifts up and down in a sine. Pivots
			// are out of phase by 15 radians each (25*0.6).
			t.localPosition += Vector3.up*Mathf.Sin(Time.time+j*25*0.6f)*0.0015f;

			// find the height, drag and normal of the water on this pivot point
			AddBuoyancyForce(t, 0.5f, buoyancy_pivots.Length);

			// Water is only checked while airborne, and the first submerged pivot is enough.
			if(grounded == false && in_water == false && GetWater(t)){
				in_water = true;
			}

			j++;
		}
		// check if its in the water

		if(in_water){

			// Ramps at 0.6 per second, so the 0.3 threshold below is crossed about 0.5 s after
			// entering water.
			water_drag = Mathf.MoveTowards(water_drag, 0.6f, 0.6f * Time.deltaTime);
			
			if(is_onwater == false && water_drag > 0.3f){
				// check if this is a player, and check player is out of the airplane
				if(transform.GetComponent<player_controler>()){
					// is the player
					if(transform.GetComponent<player_controler>().in_seat == false){
						// splash when hit water
						AddSplash();
						// start sailing
						rigidbody.constraints = RigidbodyConstraints.FreezeRotationY;
						is_onwater = true;
					}
				} else {
					AddSplash();
					rigidbody.constraints = RigidbodyConstraints.FreezeRotationY;
					is_onwater = true;
				}
			}

		} else {
			// apply normal drag

			water_drag = Mathf.MoveTowards(water_drag, 0.0f, 0.6f * Time.deltaTime);

			// && binds tighter than ||, so any grounded step resets the constraints, whatever
			// is_onwater is.
			if(is_onwater == true && water_drag < 0.3f || grounded == true){
				// reset constraints
				if(transform.GetComponent<player_controler>()){
					// is the player
					if(transform.GetComponent<player_controler>().in_seat == false){
						// Clears pitch and roll before refreezing, so the body stands upright
						// again.
						Vector3 ang = transform.eulerAngles;
						ang.x = 0.0f;
						ang.z = 0.0f;
						transform.eulerAngles = ang;
						rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
						water_drag = 0.0f;
						is_onwater = false;
					}
				} else {
					Vector3 ang = transform.eulerAngles;
					ang.x = 0.0f;
					ang.z = 0.0f;
					transform.eulerAngles = ang;
					rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
					water_drag = 0.0f;
					is_onwater = false;
				}
			}

		}

		// In water the linear drag reaches 1.2. Angular drag never drops below 0.01.
		rigidbody.drag = water_drag * 2.0f;
		rigidbody.angularDrag = Mathf.Max(0.01f, water_drag);

		// walking on the ground *********************************************************************************************
		if (grounded || in_water){
			// Calculate how fast we should be moving
			Vector3 targetVelocity = (groundVelocity + inputMoveDirection*speed);

			Vector3 velocity = rigidbody.velocity;

			Vector3 velocityChange = targetVelocity - velocity;

			if(in_water){
				// The correction is boosted before the clamp, so the clamp still limits it.
				velocityChange *= 1.8f;
			}

			velocityChange.x = Mathf.Clamp(velocityChange.x, -maxVelocityChange, maxVelocityChange);
			velocityChange.z = Mathf.Clamp(velocityChange.z, -maxVelocityChange, maxVelocityChange);

			// Vertical speed is left to gravity and the jump.
			velocityChange.y = 0.0f;		// dont force up and down
			rigidbody.AddForce(velocityChange, ForceMode.VelocityChange);

			// Jump
			if (grounded && inputJump) {
				// Overwrites only the vertical speed. With jumpHeight 2 and gravity 9.81 this is
				// about 6.26.
				rigidbody.velocity = new Vector3(velocity.x, CalculateJumpVerticalSpeed(), velocity.z);
			}

		}

		// We apply gravity manually for more tuning control
		rigidbody.AddForce (new Vector3 (0, -gravity * rigidbody.mass, 0));
		
		// Cleared every step. OnCollisionStay sets it again while any contact lasts, walls
		// included.
		grounded = false;

	}

	void OnCollisionStay (Collision col)
	{
		grounded = true;
		groundVelocity = Vector3.zero;
	}

	float CalculateJumpVerticalSpeed () {
		// From the jump height and gravity we deduce the upwards speed 
		return Mathf.Sqrt(2 * jumpHeight * gravity);
	}

	/// <summary>
	/// The ray starts radius below the pivot and looks up. The weight is 1 once the surface is at
	/// or above the pivot and 0 when it is at the ray start. With radius 0.5 and distance 0.25 the
	/// weight is 0.5. The total force is split across all pivots.
	/// </summary>
	private void AddBuoyancyForce(Transform pivot, float radius, int pivot_count){
		
		RaycastHit hit;
		if(Physics.Raycast(pivot.position+Vector3.up*-radius, Vector3.up, out hit, 400.0f, water_layer)){

			float dist_to_height = 0.0f;

			// is there a ripple project attached the coplane of the watersurface
			rippleSharp ripple_controller = hit.transform.GetComponent<rippleSharp>();
			if(ripple_controller){
				dist_to_height = ripple_controller.GetHeightOffset(pivot.position);
			}

			float weight = 1 - Mathf.Max(0, radius - (hit.distance+dist_to_height)) / radius;

			float force = buoyancy*weight / pivot_count;

			rigidbody.AddForceAtPosition(Vector3.up * force, pivot.position);

		}
		
	}

	private void AddSplash(){

			// Takes 20% off the current velocity on impact.
			rigidbody.AddForce(-rigidbody.velocity*0.2f, ForceMode.VelocityChange);

			if(splash_effect){
				Instantiate(splash_effect, transform.position, transform.rotation);
			}
			if(audio && splash_sounds.Length > 0){
				audio.PlayOneShot(splash_sounds[(int)Mathf.Floor(Random.value*splash_sounds.Length)]);
			}

	}

	/// <summary>
	/// Tests the object's own position, not the pivot, against the surface plus any ripple offset.
	/// </summary>
	private Transform GetWater(Transform pivot){
		
		RaycastHit hit;

		if(Physics.Raycast(pivot.position, Vector3.up, out hit, 400.0f, water_layer)){

			float dist_to_height = 0.0f;

			// is there a ripple project attached the coplane of the watersurface
			rippleSharp ripple_controller = hit.transform.GetComponent<rippleSharp>();
			if(ripple_controller){
				dist_to_height = ripple_controller.GetHeightOffset(pivot.position);
			}

			if(transform.position.y < hit.point.y+dist_to_height){
				return hit.transform;
			} else {
				return null;
			}

		} else {
			return null;
		}

	}

	void OnDrawGizmosSelected(){

		Gizmos.color = Color.cyan;
		if(buoyancy_pivots.Length > 0){
			foreach(var t in buoyancy_pivots){
				if(t) Gizmos.DrawSphere(t.position, 0.5f);
			}
		}

	}

}
