/*
 * Holds three orb transforms, a distance and private state; it has no methods.
 */
using UnityEngine;

public class orb_creator : MonoBehaviour {

	public float orb_distance = 10;

	private Vector3 pre_pos;
	private float delta_s;

	public Transform orb_A;
	public Transform orb_B;
	public Transform orb_C;

}
