using UnityEngine;

/// <summary>
/// Holds a rigidbody at a point 2 units in front of the main camera and sends ownership messages
/// over the network when grabbing or releasing.
/// </summary>
public class player_physics_grab : MonoBehaviour {
	
	private Transform grabbed_object;

	private Vector3 to_position;

	void Update ()
	{
		if (grabbed_object) {
			to_position = Camera.main.transform.position+Camera.main.transform.forward*2;
			// Velocity is 15 times the offset, so an object 1 unit away moves at 15 units/s and
			// slows as it closes in.
			grabbed_object.rigidbody.velocity = (to_position-grabbed_object.rigidbody.position)*15;
			// Spin is cleared every frame so the held object stays steady.
			grabbed_object.rigidbody.angularVelocity = Vector3.zero;
			
			if(Network.isClient || Network.isServer)
			{
				// If this player's view belongs to another peer, the reference is cleared so only
				// the owner steers the object.
				if(networkView && networkView.isMine == false)
				{
					grabbed_object = null;
				}
			}
		}
	}
	
	public void GrabObject() {
		if (grabbed_object == null) {
			
			RaycastHit hit = new RaycastHit();
			// Only non-kinematic bodies lighter than 50 within 3 units can be picked up.
			if(Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, 3)) {
			if (hit.rigidbody && !hit.rigidbody.isKinematic && hit.rigidbody.mass<50) {
				grabbed_object = hit.rigidbody.transform;
				
				if(Network.isClient || Network.isServer)
				{
					var id = Network.AllocateViewID();
					var path = GetTransformPath(grabbed_object);
					this.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendRigidbodyOwnership(path, id);
				}
			}}
		}
		else{
			// The reference is kept so the path can still be sent after the field is cleared.
			Transform released_object = grabbed_object;
			grabbed_object = null;
			if(Network.isClient || Network.isServer)
			{
				var path = GetTransformPath(released_object);
				this.GetComponent<player_controler>().network_tasja.GetComponent<other_player_controler>().SendRigidbodyLoseOwnership(path);
			}
		}
	}
	
	/// <summary>
	/// Joins names from root to object with "/", e.g. "Root/Arm/Box". Siblings with equal names
	/// give the same path.
	/// </summary>
	private string GetTransformPath(Transform trans)
	{
		//// Obtain all parents
		// Create a list to store all the parents of transform
		System.Collections.Generic.List<string> m_TransformParents = new System.Collections.Generic.List<string>();
		// Store the transform's name in the first entry
		m_TransformParents.Add(trans.gameObject.name);
	
		// Store all parents in List
		Transform tempParent = trans.parent;
		while (tempParent != null){
			m_TransformParents.Add(tempParent.gameObject.name); // Add parent's name to List
			tempParent = tempParent.parent;	// Cycle through to the next parent transform
		}
	
		//// Join list items to path string
		string relativePath = string.Empty;
		// Walk the list back to front, starting at the root and ending with the transform itself
		for (int i = m_TransformParents.Count-1; i >=0; i--) 
		{
			if (i == 0) // Just assign with an append of the "name" the last time the for loop is run
			{
				relativePath += m_TransformParents[i]; // Assign path or "name"
				
			}else{
				relativePath += m_TransformParents[i] + "/"; // Build path until it reaches final transform to be assigned
			}
		}
		m_TransformParents.Clear();
		return relativePath;
	}
	
	public void Drop() {
		// Clears without sending the lose-ownership message.
		grabbed_object = null;
	}
}
