/*
 * Holds a spacing amount and an active flag that SetActive overwrites.
 */
using UnityEngine;

public class spacer : MonoBehaviour {

	public int space = 10;
	public bool act = true;

	public void SetActive(bool bl)
	{
		act = bl;
	}
}
