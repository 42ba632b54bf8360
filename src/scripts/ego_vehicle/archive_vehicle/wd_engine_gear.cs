/*
 * Each frame, shows the hb_engine cur_gear found through SetWidgetTarget as R for -1, N for 0, and
 * as the plain number otherwise, including any other negative value such as -2.
 */
using UnityEngine;

public class wd_engine_gear : MonoBehaviour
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
            if (engine.cur_gear == -1)
            {
                label.text = "R";
            }else if(engine.cur_gear == 0)
            {
                label.text = "N";
            }
            else
            {
                label.text = engine.cur_gear.ToString();
            }
        }
    }
}
