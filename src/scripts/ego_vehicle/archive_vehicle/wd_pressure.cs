/*
 * Each frame, shows the hb_hydrolic_tank cur_pressure cut to two decimals and clamped at zero; for
 * example, 1.2379 becomes floor(123.79)/100 = 1.23.
 */
using UnityEngine;

public class wd_pressure : MonoBehaviour
{
    public UILabel label;
    hb_hydrolic_tank hydrolictank ;

    public void SetWidgetTarget(Transform targ)
    {
        hydrolictank = targ.GetComponentInChildren<hb_hydrolic_tank>();
    }

    public void Update()
    {
        if (hydrolictank != null)
        {
            label.text = (Mathf.Floor(Mathf.Max(0, hydrolictank.cur_pressure * 100)) / 100 ).ToString();
        }
    }
}
