/*
 * Empty marker component that both canon scripts attach to themselves in Start.
 */
using UnityEngine;

public class finder_hb : MonoBehaviour {
}
