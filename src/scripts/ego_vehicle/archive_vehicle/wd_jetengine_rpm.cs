/*
 * Each frame, shows the hb_jetengine cur_rpm found through SetWidgetTarget, floored and clamped at
 * zero.
 */
using UnityEngine;

public class wd_jetengine_rpm : MonoBehaviour
{
    public UILabel label;
    hb_jetengine engine;

    public void SetWidgetTarget(Transform targ)
    {
        engine = targ.GetComponentInChildren<hb_jetengine>();
    }

    public void Update()
    {
        if (engine != null)
        {
            label.text = Mathf.Floor(Mathf.Max(0, engine.cur_rpm)).ToString();
        }
    }
}
