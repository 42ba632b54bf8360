using UnityEngine;
using System.Collections;

public class springjoint_find_parent : MonoBehaviour {
	
	IEnumerator Start () {
		// Waits four frames so the connected body and its empty_gameObject(Clone) child exist.
		yield return new WaitForEndOfFrame();//skip a few frames to insure everything is created
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		Transform cur_parent = transform.parent;
		Transform the_parent = transform.parent.GetComponent<Joint>().connectedBody.transform.Find("empty_gameObject(Clone)");
		transform.parent = the_parent;//reparent to node
		transform.localPosition = GetComponent<joint_mapper>().default_pos;//and fix joints position and rotation
		transform.localEulerAngles = GetComponent<joint_mapper>().default_eulers;
		Transform node = transform.Find("Joint.2");
		// Joint.2 goes back to the old parent's origin while this object moves to the node.
		node.parent = cur_parent;//and fix the node's parent
		node.localPosition = Vector3.zero;
	}
}
