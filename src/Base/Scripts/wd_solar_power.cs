/*
 * Each frame shows the array's recharge_rate times 100, floored and clamped at zero, so 0.457
 * shows as 45.
 */
using UnityEngine;

public class wd_solar_power : MonoBehaviour {

	public UILabel label;
	private hb_solarpower_array array;
	
	public void SetWidgetTarget (Transform targ) {
		array = targ.GetComponentInChildren<hb_solarpower_array>();
	}

	public void Update () {
		if (array != null) {
			label.text = Mathf.Floor(Mathf.Max(0, array.recharge_rate*100)).ToString();
		}
	}

}
