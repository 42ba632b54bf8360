/*
 * Each frame, shows cur_rpm of the hb_cussion_blower on or under the SetWidgetTarget transform as
 * a floored, non-negative whole number; for example, -3.7 shows as 0.
 */
using UnityEngine;

public class wd_cussionblower_rpm : MonoBehaviour
{
    public UILabel label;
    hb_cussion_blower cussionblower;

    public void SetWidgetTarget(Transform targ)
    {
        cussionblower = targ.GetComponentInChildren<hb_cussion_blower>();
    }

    public void Update()
    {
        if (cussionblower != null)
        {
            label.text = Mathf.Floor(Mathf.Max(0, cussionblower.cur_rpm)).ToString();
        }
    }
}
