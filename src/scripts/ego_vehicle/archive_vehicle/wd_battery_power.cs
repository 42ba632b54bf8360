/*
 * Each frame, writes the target's hb_battery cur_power to the label, floored and clamped at zero;
 * nothing updates until SetWidgetTarget finds one.
 */
using UnityEngine;

public class wd_battery_power : MonoBehaviour
{
    public UILabel label;
    hb_battery battery;

    public void SetWidgetTarget(Transform targ)
    {
        battery = targ.GetComponentInChildren<hb_battery>();
    }

    public void Update()
    {
        if (battery != null)
        {
            label.text = Mathf.Floor(Mathf.Max(0, battery.cur_power)).ToString();
        }
    }
}
