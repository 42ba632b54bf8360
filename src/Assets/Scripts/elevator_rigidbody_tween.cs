/*
 * Moves the object between two local positions: ToA and ToB set a goal of 0 or 1, and Update moves
 * a parameter toward it, covering the full span in duration seconds.
 */
using UnityEngine;

public class elevator_rigidbody_tween : MonoBehaviour {

	public Vector3 pos_a;
	public Vector3 pos_b;

	public float duration = 10;

	private float to_tt = 0;
	private float tt = 0;

	void Start () {
		if(!rigidbody.isKinematic){
			rigidbody.isKinematic = true;
		}
	}

	public void ToA(){
		to_tt = 0;
	}

	public void ToB(){
		to_tt = 1;
	}

	void Update () {
		tt = Mathf.MoveTowards(tt, to_tt, Time.deltaTime/duration);

		transform.localPosition = Vector3.Lerp(pos_a, pos_b, tt);
	}
}
