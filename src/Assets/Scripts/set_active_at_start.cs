using UnityEngine;

// marks a connector node child that the vehicle assembler activates when it builds the vehicle
public class set_active_at_start : MonoBehaviour {
}
