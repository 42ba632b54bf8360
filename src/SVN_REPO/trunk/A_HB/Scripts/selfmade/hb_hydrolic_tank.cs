/*
 * Models a hydraulic tank whose pressure is recomputed each frame in proportion to its stored
 * power. It plays a warning sound as pressure nears the maximum and bursts once pressure goes
 * above it. Bursting or damage zeroes power and pressure and ends all further updates.
 */
using UnityEngine;

public class hb_hydrolic_tank : MonoBehaviour {

    public float cur_power;
    public float hydrolic_starting_power = 100.0f;
    public float hydrolic_starting_pressure = 3.0f;
    public float cur_pressure = 3.0f;
    public float max_pressure = 7.0f;

    public AudioClip tank_before_blow_sound;
    public AudioClip tank_overpressure_sound;

    private bool is_broke;
    private bool played_beforeblow;

	// Use this for initialization
    void Start()
    {
        this.cur_power = this.hydrolic_starting_power;
        this.cur_pressure = this.hydrolic_starting_pressure;
    }

	// Update is called once per frame
	void Update () 
    {
        if (!is_broke)
        {
            // Pressure scales with power: with starting power 100 and starting pressure 3, a power
            // of 200 gives a pressure of 6.
            this.cur_pressure = (this.cur_power / this.hydrolic_starting_power) * this.hydrolic_starting_pressure;

            // The warning plays above 80% of max (5.6 when max is 7) and is re-armed only after
            // pressure falls below 60% (4.2), so it does not repeat while pressure hovers near the
            // threshold.
            if (audio && tank_before_blow_sound && !played_beforeblow && cur_pressure > max_pressure * 0.8f)
            {
                audio.PlayOneShot(tank_before_blow_sound);
                played_beforeblow = true;               
            }
            if (cur_pressure < max_pressure * 0.6f)
            {
                played_beforeblow = false;
            }
            if (this.cur_pressure > this.max_pressure)
            {
                this.OverPressureTank();
            }
        }
	}

    /// <summary>
    /// is_broke is never reset here, so a burst tank stays at zero for good.
    /// </summary>
    private void OverPressureTank()
    {
        this.cur_power = 0.0f;
        this.cur_pressure = 0.0f;
        is_broke = true;

        if (audio && tank_overpressure_sound)
        {
            audio.PlayOneShot(tank_overpressure_sound);
        }
    }

    /// <summary>
    /// Damage zeroes the tank like a burst but plays no sound.
    /// </summary>
    public void OnKineticDie(Vector3 hit_point)
    {
        this.cur_power = 0.0f;
        this.cur_pressure = 0.0f;
        is_broke = true;
    }

    public void OnVaporizeDie() // fallback for basic damage types with no special affect defined
    {
        this.cur_power = 0.0f;
        this.cur_pressure = 0.0f;
        is_broke = true;
    }
}
