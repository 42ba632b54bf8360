/*
 * Pushes the nearest rigidbody on this object or up to three ancestors upward at this node, scaled
 * by how deeply the node's sphere sits under a water surface found by an upward raycast. A damping
 * force against the point's velocity is added, scaled the same way.
 */
using UnityEngine;

public class buoyancy_node : MonoBehaviour {

	Rigidbody body;
	public float radius = 1;
	public float buoyancy = 100;
	int water_layer = 16;
		
	// Use this for initialization
	void Start () 
	{
		body = GetBody();
	}
	
	Rigidbody GetBody()
	{
		if(transform.rigidbody != null) return transform.rigidbody;
		if(transform.parent != null && transform.parent.rigidbody != null) return transform.parent.rigidbody;
		if(transform.parent != null && transform.parent.parent != null && transform.parent.parent.rigidbody != null) return transform.parent.parent.rigidbody;
		if(transform.parent != null && transform.parent.parent != null && transform.parent.parent.parent != null && transform.parent.parent.parent.rigidbody != null) return transform.parent.parent.parent.rigidbody;
		
		Debug.Log("buoyancy could not find rigidbody to act force upon");
		return null;
	}
	
	void FixedUpdate () 
	{
		AddBuoyancyForce();
		
	}
	
	void AddBuoyancyForce()
	{
		// check water height
		RaycastHit hit;
		if(Physics.Raycast(transform.position + (Vector3.up*-radius),Vector3.up,out hit,400,water_layer))
		{
			// add upword force proportional to how high/deep the node is inside the water, 0 - 100%
			float waveoffset = 0;
			rippleSharp spawner = hit.transform.GetComponent<rippleSharp>();
			if(spawner)
			{
				waveoffset = spawner.GetHeightOffset(body.position);
			}
			// Hit distance runs from the sphere's bottom up to the surface. With radius 1 and
			// distance 0.25, p = 1 - 0.75 = 0.25; p reaches 1 once the distance is at least the
			// radius.
			float p =  1 - Mathf.Max(0,radius - (hit.distance+waveoffset)) / radius;
			
			float force = buoyancy*p;
			
			
			body.AddForceAtPosition(Vector3.up*force,transform.position);
			
			//cancel velocity
			Vector3 vel = body.GetPointVelocity(transform.position);
			// Damping grows with mass and immersion.
			body.AddForceAtPosition(-vel*.025f*body.mass*p,transform.position);
		}
	}
	
	void AddDragForce()
	{
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere(transform.position,radius);
		
	}
	
	
}
