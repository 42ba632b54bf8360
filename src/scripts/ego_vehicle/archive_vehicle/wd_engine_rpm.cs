/*
 * Each frame, shows the hb_engine cur_rpm found through SetWidgetTarget, floored and clamped at
 * zero; the label is left untouched until a target exists.
 */
using UnityEngine;

public class wd_engine_rpm : MonoBehaviour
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
            label.text = Mathf.Floor(Mathf.Max(0, engine.cur_rpm)).ToString();
        }
    }
}
