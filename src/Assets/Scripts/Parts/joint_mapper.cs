/*
 * On start, moves this object up to its grandparent.
 */
using UnityEngine;

public class joint_mapper : MonoBehaviour {

	public Vector3 default_eulers;
	public Vector3 default_pos;

	//
	//  INIT
	//
	void Start () {
		transform.parent = transform.parent.parent;
	}
}
