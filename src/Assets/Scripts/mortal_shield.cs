/*
 * Spawns an effect at each kinetic hit and tints the shield by the remaining share of its start
 * resistance.
 */
using UnityEngine;

public class mortal_shield : MonoBehaviour {

	public Transform impact_effect;

	public Color[] shield_colors; 

	public float start_resistance;

	private mortal mort;

	private Color transparant = new Color(0,0,0,0);

	// Use this for initialization
	void Start () {
		mort = GetComponent<mortal>();
	}

	void OnKineticDamage(Vector3 hit_point) {
		if(impact_effect) {
			Instantiate(impact_effect, hit_point, Quaternion.identity);
		}
		renderer.material.SetColor("_Color", GetColorFromResistance(mort.kinetic_resistance));
	}

	/// <summary>
	/// With 4 colors the interval is 0.25, so a fraction of 0.3 picks index 1; fractions of 0.75 or
	/// more, or below zero, return white.
	/// </summary>
	Color GetColorFromResistance(float r) {
		float fr = r/start_resistance;
		float color_dist_interval = 1/(float)shield_colors.Length;
		for(int i = 0; i < shield_colors.Length-1; i++) {
			if(fr >= i*color_dist_interval && fr < (i+1)*color_dist_interval) {
				return shield_colors[i];
			}
		}
		return Color.white;
	}
	
}
