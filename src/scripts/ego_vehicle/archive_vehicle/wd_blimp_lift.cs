/*
 * Each frame, shows the cur_lift_force of the hb_blimp on or under the SetWidgetTarget transform,
 * floored and clamped at zero.
 */
using UnityEngine;

public class wd_blimp_lift : MonoBehaviour
{
    public UILabel label;
    hb_blimp blimp;

    public void SetWidgetTarget(Transform targ)
    {
        blimp = targ.GetComponentInChildren<hb_blimp>();
    }

    public void Update()
    {
        if (blimp != null)
        {
            label.text = Mathf.Floor(Mathf.Max(0, blimp.cur_lift_force)).ToString();
        }
    }
}
