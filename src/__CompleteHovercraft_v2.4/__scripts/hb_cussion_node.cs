/*
 * Lifts the rigidbody two levels up the hierarchy at this node. Each physics step with
 * power_factor above 0.2, a downward ray from pivot of length 0.4 + 0.2 * power_factor applies an
 * impulse along the ground normal. The impulse grows as the ground gets closer, and the dust
 * effect follows the hit point until the ray misses.
 */
using UnityEngine;

public class hb_cussion_node : MonoBehaviour {
	
	public float max_power = 100;
	public LayerMask hit_layer;
	public Transform pivot;
	public Transform hover_dust_effect;
	public Transform direction_arrow;
	Rigidbody body;
	
	public float power_factor = 0f;
	private bool inverted = false;
	private bool hover_dust_effect_running = false;
	
	void Start()
	{
		body = transform.parent.parent.rigidbody;
		
		// The arrow is hidden whenever any object tagged Player exists.
		if(GameObject.FindGameObjectWithTag("Player"))
		direction_arrow.renderer.enabled = false;
		
	}
	
	void FixedUpdate()
	{
		if(power_factor > 0)
		{
			RaycastHit hit;
			float height = 0.4f + power_factor * 0.2f;
			
			Vector3 dir = Vector3.up * -1f;
			
			if(power_factor > 0.2f && Physics.Raycast(pivot.position,dir,out hit,height,hit_layer))
			{
				// E.g. power_factor 1 gives height 0.6; a hit at 0.3 gives power 0.5 and an
				// impulse of 0.5 * max_power.
				float power = Mathf.Clamp01(1f - (hit.distance / height));
				body.AddForceAtPosition(hit.normal * power_factor * power * max_power,transform.position,ForceMode.Impulse);
				
				hover_dust_effect.position = hit.point;
				hover_dust_effect.rotation = Quaternion.LookRotation(hit.normal);
				
				if(!hover_dust_effect_running)
				{
					hover_dust_effect.SendMessage("Play",true);
					hover_dust_effect_running = true;
				}
				
			}
			else if(hover_dust_effect_running)
			{
				hover_dust_effect.SendMessage("PlayNotime",false);
				hover_dust_effect_running = false;
			}
			
		}
		else if(hover_dust_effect_running)
		{	
			hover_dust_effect.SendMessage("PlayNotime",false);
			hover_dust_effect_running = false;
		}
	}
	
	public void SetDirection(bool invert)
	{
		inverted = invert;
		
		if(invert)
		{
			pivot.localEulerAngles = new Vector3(0,90,0);
		}
		else
		{
			pivot.localEulerAngles = new Vector3(0,-90,0);
		}
	}
}
