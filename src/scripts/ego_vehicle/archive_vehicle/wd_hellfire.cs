/*
 * Copies which missiles of the hb_hellfire_missile_launsher are active onto four display
 * transforms, checking once per second. SetWidgetTarget finds the launcher and starts the
 * SlowUpdate coroutine, which restarts itself after each wait, so each call to SetWidgetTarget
 * starts its own polling chain.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class wd_hellfire : MonoBehaviour
{
    public Transform missileA;
    public Transform missileB;
    public Transform missileC;
    public Transform missileD;

    hb_hellfire_missile_launsher hellfire;

    public void SetWidgetTarget(Transform targ)
    {
        hellfire = targ.GetComponentInChildren<hb_hellfire_missile_launsher>();
        StartCoroutine(SlowUpdate());
    }

    IEnumerator SlowUpdate()
    {
        if (hellfire != null)
        {
            int cc = 0;
            // Missiles map in enumeration order: the first to missileA, the second to B, the third
            // to C, and every later one to missileD, so with six missiles D ends up showing the
            // sixth.
            foreach (Transform mis in hellfire.missiles)
            {
                if (cc == 0)
                {
                    SetActiveRecursively(missileA.gameObject, mis.gameObject.activeInHierarchy);
                }
                else if (cc == 1)
                {
                    SetActiveRecursively(missileB.gameObject, mis.gameObject.activeInHierarchy);
                }
                else if (cc == 2)
                {
                    SetActiveRecursively(missileC.gameObject, mis.gameObject.activeInHierarchy);
                }
                else
                {
                    SetActiveRecursively(missileD.gameObject, mis.gameObject.activeInHierarchy);
                }
                cc++;
            }
        }
        yield return new WaitForSeconds( 1);
        // The wait and restart run even when hellfire is null, so polling goes on and starts
        // mirroring once a launcher is set.
        StartCoroutine(SlowUpdate());
    }
    /// <summary>
    /// Sets the object and every descendant, depth-first, to the same state, so each child's own
    /// active flag matches the missile.
    /// </summary>
    private void SetActiveRecursively(GameObject obj, bool bl)
    {
        obj.SetActive(bl);
        foreach (Transform child in obj.transform)
        {
            SetActiveRecursively(child.gameObject, bl);
        }
    }
}
