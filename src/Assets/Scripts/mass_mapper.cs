/*
 * Holds one editable mass value for its object, defaulting to 10.
 */
using UnityEngine;

public class mass_mapper : MonoBehaviour {

	public float my_mass = 10;

}
