/*
 * Each frame, shows the hb_motor cur_gear found through SetWidgetTarget as R for -1, N for 0, and
 * as the plain number otherwise, including any other negative value such as -2.
 */
using UnityEngine;

public class wd_motor_gear : MonoBehaviour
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
            if (motor.cur_gear == -1)
            {
                label.text = "R";
            }
            else if (motor.cur_gear == 0)
            {
                label.text = "N";
            }
            else
            {
                label.text = motor.cur_gear.ToString();
            }
        }
    }
}
