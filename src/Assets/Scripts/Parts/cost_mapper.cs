/*
 * Stores a part's lock state, three orb unlock amounts, three orb costs and an unlock factor.
 */
using UnityEngine;

public class cost_mapper : MonoBehaviour {

	public float unlock_factor = 1f;

	public bool locked = true;
	public int orb_a_unlock;
	public int orb_b_unlock;
	public int orb_c_unlock;

	public int orb_a_cost = 1;
	public int orb_b_cost;
	public int orb_c_cost;
}
