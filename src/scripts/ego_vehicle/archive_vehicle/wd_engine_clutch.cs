/*
 * Each frame, shows the hb_engine cur_ambri value scaled by 100 and floored, so 0.456 displays as
 * 45; it is not clamped at zero.
 */
using UnityEngine;

public class wd_engine_clutch : MonoBehaviour
{
    public UILabel label;
    hb_engine engine;

    public void SetWidgetTarget(Transform targ)
    {
        engine = targ.GetComponentInChildren<hb_engine>();
    }

    public void Update()
    {
        if (engine != null)
        {
            float amb = engine.cur_ambri * 100;
            label.text = Mathf.Floor(amb).ToString();
        }
    }
}
