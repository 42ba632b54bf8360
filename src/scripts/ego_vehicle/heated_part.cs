/*
 * Registers this transform as a heat target with the target_controler on the persistant object at
 * start, and removes it when the object is destroyed.
 */
using UnityEngine;

public class heated_part : MonoBehaviour
{
    private target_controler tc;
    void Start()
    {
        tc = GameObject.FindGameObjectWithTag("persistant").GetComponent<target_controler>();       
        tc.AssignHeatTarget(transform);
    }

    void OnDestroy()
    {
        tc.DisassignHeatTarget(transform);
    }
}
