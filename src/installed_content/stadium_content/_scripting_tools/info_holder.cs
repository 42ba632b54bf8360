/*
 * Only holds a reference to a TextAsset in its public info field.
 */
using UnityEngine;

public class info_holder : MonoBehaviour {
	public TextAsset info;
}
