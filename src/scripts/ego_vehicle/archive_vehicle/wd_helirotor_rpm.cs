/*
 * Each frame, shows the cur_rpm of the hb_helicopter_rotor on or under the SetWidgetTarget
 * transform, floored and clamped at zero.
 */
using UnityEngine;

public class wd_helirotor_rpm : MonoBehaviour
{
    public UILabel label;
    hb_helicopter_rotor rotor;

    public void SetWidgetTarget(Transform targ)
    {
        rotor = targ.GetComponentInChildren<hb_helicopter_rotor>();
    }

    public void Update()
    {
        if (rotor != null)
        {
            label.text = Mathf.Floor(Mathf.Max(0, rotor.cur_rpm)).ToString();
        }
    }
}
