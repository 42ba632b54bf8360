/*
 * Lands a thrown beacon and later flies it home. The first collision makes the body kinematic,
 * sets it 0.12 units above the contact point facing along the contact normal, plays beacon_up and
 * sets deployed. Retreive plays beacon_down, waits its length, then gives Update a target.
 */
using UnityEngine;
using System.Collections;

public class beacon : MonoBehaviour {

	public AnimationCurve height_curve;

	public bool deployed;

	private Vector3 from_pos = Vector3.zero;
	private Transform retreive_target;
	private float t;
	public float pickup_time = 2f;

	void OnCollisionEnter(Collision col) {
		rigidbody.isKinematic = true;
		transform.position = col.contacts[0].point + Vector3.up * 0.12f;
		transform.rotation = Quaternion.LookRotation(col.contacts[0].normal);
		animation.Play("beacon_up");
		deployed = true;
	}

	void Update() {
		if (retreive_target) {
			t += Time.deltaTime;
			transform.Rotate(new Vector3(90, 90, 90)*Time.deltaTime, Space.Self);
			// t grows without limit and Lerp clamps it to 1, so the beacon arcs over the start
			// point raised by height_curve and sits on the target after one second. At t = 0.5 it
			// is halfway from the start toward a point halfway between the raised start and the
			// target.
			transform.position = Vector3.Lerp(from_pos, Vector3.Lerp(from_pos+(Vector3.up*height_curve.Evaluate(t)), retreive_target.position, t), t);
			if (Vector3.Distance(retreive_target.position, transform.position) < 0.2f) {
				retreive_target.SendMessage("Retreived");
			}
		}
	}

	public IEnumerator Retreive(Transform target) {
		animation.Play("beacon_down");
		yield return new WaitForSeconds(animation["beacon_down"].length);
		t = 0;
		from_pos = transform.position;
		retreive_target = target;
	}
}
