/*
 * Each Update compares the Light's enabled state with pre_enabled, spawning a beam and a flare
 * from prefabs as children when it turns on and destroying them when it turns off. pre_range and
 * pre_intensity cache the last applied values, so the effects are recomputed only when those
 * change. pre_enabled starts false, so a light already on gets its effects in the first Update.
 */
using UnityEngine;

public class spotlight_ray_and_flare : MonoBehaviour {

	public Transform lightray_prefab;
	public Transform flare_prefab;

	public float flare_from_scale = 1;
	public float flare_to_scale = 3;

	/* private section */
	private Light my_light;
	private LineRenderer lightray;
	private Transform flare;
	private bool pre_enabled;
	private float pre_intensity;
	private float pre_range;

	void Start () {
		my_light = GetComponent<Light>();
		pre_enabled = false;
		pre_intensity = my_light.intensity;
		pre_range = my_light.range;
	}
	
	void Update () {
		
		//Spawning and destroying effect-objects according to switch status
		if(my_light.enabled != pre_enabled)
		{
			if(my_light.enabled)
			{
				//light ray
				if(lightray_prefab)
				{
					var ray_obj = Instantiate(lightray_prefab) as Transform;
					ray_obj.parent = transform;
					ray_obj.localPosition = Vector3.zero;
					ray_obj.localEulerAngles = Vector3.zero;
					lightray = ray_obj.GetComponent<LineRenderer>();
					lightray.SetPosition(0, Vector3.zero);
					// The beam runs from the light's origin along its local forward axis for the
					// light's range, with a width of a fifth of the range at both ends; range 10
					// gives width 2.
					lightray.SetPosition(1, new Vector3(0, 0, my_light.range));
					lightray.SetWidth(my_light.range*.2f, my_light.range*.2f);
					lightray.SetColors(my_light.color, my_light.color);
				}
				//flare
				if(flare_prefab)
				{
					flare = Instantiate(flare_prefab) as Transform;
					flare.parent = transform;
					flare.localPosition = Vector3.zero;
					// Scale grows linearly with intensity: with defaults 1 and 3, intensity 0.5
					// gives 1+0.5*2=2, and intensity 2 gives 5.
					flare.localScale = Vector3.one*(flare_from_scale+my_light.intensity*(flare_to_scale-flare_from_scale));
					Color add_col = my_light.color;
					add_col.a = 0;
					// Fades from the light colour at zero alpha to full colour as intensity nears
					// 1; Color.Lerp clamps, so higher intensity stays at full colour.
					flare.renderer.material.color = Color.Lerp(add_col, my_light.color, my_light.intensity);
				}
			}
			else
			{
				//destroy effects
				if(lightray)
				{
					Destroy(lightray.gameObject);
				}
				if(flare)
				{
					Destroy(flare.gameObject);
				}
			}
			pre_enabled = my_light.enabled;
		}
		
		//continuous setting of values
		if(lightray && pre_range != my_light.range)
		{
			lightray.SetPosition(0, Vector3.zero);
			lightray.SetPosition(1, new Vector3(0, 0, my_light.range));
			lightray.SetWidth(my_light.range*.2f, my_light.range*.2f);
			
			pre_range = my_light.range;
		}
		if(pre_intensity != my_light.intensity)
		{
			if(flare)
			{
				flare.localScale = Vector3.one*(flare_from_scale+my_light.intensity*(flare_to_scale-flare_from_scale));
				Color add_col = my_light.color;
				add_col.a = 0;
				flare.renderer.material.color = Color.Lerp(add_col, my_light.color, my_light.intensity);
			}
			
			if(lightray)
			{
				lightray.SetColors(my_light.color, my_light.color);
			}
			
			pre_intensity = my_light.intensity;
		}
	}
}
