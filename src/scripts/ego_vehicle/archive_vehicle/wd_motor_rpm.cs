/*
 * Each frame, shows the hb_motor cur_rpm found through SetWidgetTarget, floored and clamped at
 * zero.
 */
using UnityEngine;

public class wd_motor_rpm : MonoBehaviour
{
    public UILabel label;
    hb_motor motor;

    public void SetWidgetTarget(Transform targ)
    {
        motor = targ.GetComponentInChildren<hb_motor>();
    }

    public void Update()
    {
        if (motor != null)
        {
            label.text = Mathf.Floor(Mathf.Max(0, motor.cur_rpm)).ToString();
        }
    }
}
