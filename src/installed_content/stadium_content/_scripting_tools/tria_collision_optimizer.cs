/*
 * Flings the object with a random force and spin at start. When it touches one of the listed
 * ground layers, it becomes kinematic and sinks.
 */
using UnityEngine;

public class tria_collision_optimizer : MonoBehaviour {
	private bool optimized; 
	void Start () {
		// insideUnitSphere has a length of at most 1, so the torque is at most 25000000 and the
		// force at most 50000000.
		rigidbody.AddRelativeTorque(Random.insideUnitSphere * 25000000);
		rigidbody.AddForce(Random.insideUnitSphere * 50000000);
	}
	
	void OnCollisionEnter(Collision col){ 
		// Contact with objects on its own layer is ignored.
		if (col.collider.gameObject.layer == gameObject.layer) {
			return;
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("Default")) {
			Optimize();
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("sand")) {
			Optimize();
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("dirt")) {
			Optimize();
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("snow")) {
			Optimize();
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("ice")) {
			Optimize();
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("road")) {
			Optimize();
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("metal")) {
			Optimize();
		}
		
		if (col.collider.gameObject.layer == LayerMask.NameToLayer("wood")) {
			Optimize();
		}

	}
	
	void Update () {
		if (optimized) {
			// Once kinematic, it moves 10 units per second along its own negative up axis and
			// never stops.
			transform.Translate(Vector3.up * -10 * Time.deltaTime);
		}
	}
	
	private void Optimize() {
		rigidbody.isKinematic = true;
		optimized = true;
	}
}
