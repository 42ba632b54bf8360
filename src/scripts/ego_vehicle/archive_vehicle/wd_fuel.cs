/*
 * Each frame, shows the hb_fuel_tank's fuel, floored and clamped at zero. When activation_input is
 * not -1 the amount is labelled as nitro, reading Nitro Off at zero; with -1 only the number
 * shows.
 */
using UnityEngine;

public class wd_fuel : MonoBehaviour
{
    public UILabel label;
    hb_fuel_tank fueltank;

    public void SetWidgetTarget(Transform targ)
    {
        fueltank = targ.GetComponentInChildren<hb_fuel_tank>();
    }

    public void Update()
    {
        if (fueltank != null)
        {
            // A remaining 0.9 floors to 0, so it already reads Nitro Off.
            if (fueltank.activation_input != -1 && Mathf.Floor(Mathf.Max(0, fueltank.cur_fuel)) == 0)
            {
                label.text = "Nitro Off";
            }
            else if (fueltank.activation_input != -1)
            {
                label.text = "Nitro :" + Mathf.Floor(Mathf.Max(0, fueltank.cur_fuel)).ToString();
            }
            else
            {
                label.text = Mathf.Floor(Mathf.Max(0, fueltank.cur_fuel)).ToString();
            }
        }
    }
}
