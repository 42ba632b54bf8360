/*
 * Holds four line materials and sets a given one on the child named line.
 */
using UnityEngine;

public class link_dot_controler : MonoBehaviour {
	
	public Material input_controler_mat;
	public Material fuel_mat;
	public Material power_mat;
	public Material pressure_mat;

	public void SetLineMaterial( Material mat ){
		transform.Find("line").renderer.material = mat;
	}
}
