/*
 * Simulates the lift of a hot-air balloon. Each frame Update turns burner input into a lift value
 * that rises while burning, drops through venting and a slow passive leak, and is clamped between
 * min_lift_force and max_lift_force. FixedUpdate then pushes the rigidbody two levels up the
 * hierarchy upward at the collider's center with that value. A coroutine rechecks the fuel tanks
 * once a second, and burning depends on the result. Local buttons only count after
 * SetInputControler names a seat and ActivateInput is called with that same seat, and the burning
 * flag is streamed to other peers through the network view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_hotair_balloon : MonoBehaviour
{
    public ParticleSystem burner_effect;
    public float min_lift_force = 1000.0f;
    public float max_lift_force = 5500.0f;
    public float inlet_speed = 30.0f;
    public float outlet_speed = 50.0f;
    public float loss_outlet_speed = 5.0f;
    /// <summary>
    /// Subtracted from cur_lift_force on each kinetic hit before clamping, so once lift sits at
    /// min_lift_force further hits change nothing.
    /// </summary>
    public int hole_lift_force = 50;

    /// <summary>
    /// Heights that trigger a random clip from balloon_altitude_sounds when the balloon sinks
    /// through them; a crossing needs at least one clip in that array.
    /// </summary>
    public float[] altitudes;

    public AudioSource oneshot_audio;
    public AudioSource loop_audio;
    public AudioClip balloon_burner_loop;
    public AudioClip[] balloon_altitude_sounds;
    public AudioClip balloon_hit_sound;
    public AudioClip balloon_out_of_fuel_sound;


    public Transform lose_air_effect;

    public List<hb_fuel_tank> fueltanks;

    private bool burning_input;
    /// <summary>
    /// Filled from the network stream on receiving peers; Update copies it into burning_input
    /// first, so a remote burner shows here even when this peer sees no fuel.
    /// </summary>
    private bool remote_burning_input;
    private bool is_burning;
    private float pre_altitude;
    /// <summary>
    /// Starts false and is only set by UpdateCheckFuel after its first one-second wait, so the
    /// burner cannot be lit locally during the first second.
    /// </summary>
    private bool have_fuel;

    [HideInInspector]
    public float cur_lift_force;

    private Rigidbody body; 

    private Transform input_controler;
    private bool use_input;
    
    private eInput input; 
    private static Dictionary<string, int> input_list = new Dictionary<string, int>();
    /// <summary>
    /// Button indices from eInput; they stay -1 until SetInputFor assigns them.
    /// </summary>
    private int burn_gas = -1;
    private int lose_gas = -1;

    // Use this for initialization
    void Start()
    {
        gameObject.AddComponent<finder_hb>();
        input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
        // The balloon object must sit two levels below the object that carries the rigidbody.
        body = this.transform.parent.parent.rigidbody;
        body.angularDrag = 1.0f;
        this.cur_lift_force = 0.0f;

        if (loop_audio)
        {
            loop_audio.clip = balloon_burner_loop;
            loop_audio.loop = true;
        }
        burner_effect.enableEmission = false;

        // The coroutine restarts itself every second for as long as the component runs.
        StartCoroutine(this.UpdateCheckFuel());
    }

    public void SetInputControler(Transform ic)
    {
        input_controler = ic;
    }

    public void ActivateInput(Transform seat)
    {
        if (input_controler == seat)
        {
            use_input = true;
        }
    }

    public void DeactivateInput(Transform seat)
    {
        if (input_controler == seat)
        {
            use_input = false;
        }
    }

    /// <summary>
    /// Maps a named button onto one of two roles; any other role string is ignored.
    /// </summary>
    public void SetInputFor(string inp, string input_for)
    {
        switch (input_for)
        {
            case "burn_gas":
                burn_gas = input.FindButtonIndex(inp);
                break;
            case "lose_gas":
                lose_gas = input.FindButtonIndex(inp);
                break;
        }
    }

    public void ClearFuelTanks()
    {
        this.fueltanks.Clear();
    }

    public void AddFuelTank(hb_fuel_tank ft)
    {
        if (!this.fueltanks.Contains(ft))
        {
            this.fueltanks.Add(ft);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The remote flag is the baseline and local input can only turn burning on, never off.
        this.burning_input = this.remote_burning_input;

        if ((this.input_controler != null) && (this.use_input) && (this.input.GetButton(burn_gas)) && (have_fuel == true))
        {
            this.burning_input = true;
        }


        if(this.burning_input == true)
        {
            // With inlet_speed 30 and loss_outlet_speed 5, net gain while burning is 25 per
            // second, so climbing from 1000 to 5500 takes 4500 / 25 = 180 seconds.
            this.cur_lift_force += this.inlet_speed * Time.deltaTime;
        
            // is_burning makes the emission and loop audio switch only on transitions, not every
            // frame; loop_audio is used here without a null check.
            if (!this.is_burning)
            {
                this.burner_effect.enableEmission = true;
                loop_audio.Play();
                is_burning = true;
            }
        }
        else
        {
            if (this.is_burning)
            {
                this.burner_effect.enableEmission = false;
                loop_audio.Stop();
                is_burning = false;
            }
        }

        // Venting only works while lift is above the minimum.
        if ((this.input_controler != null) && (this.use_input) && (this.input.GetButton(lose_gas)) && (this.cur_lift_force > this.min_lift_force))
        {
            this.cur_lift_force -= this.outlet_speed * Time.deltaTime;
        }

        if(this.cur_lift_force > this.min_lift_force)
            this.cur_lift_force -= this.loss_outlet_speed * Time.deltaTime;

        // Because cur_lift_force starts at 0, the first Update raises it straight to
        // min_lift_force.
        this.cur_lift_force = Mathf.Clamp(this.cur_lift_force, this.min_lift_force, this.max_lift_force);
    }

    void FixedUpdate()
    {
        float ufc = 1000.0f;

        // Force per step is cur_lift_force * 1000 * deltaTime; at min 1000 and a 0.02 s step that
        // is 1000 * 1000 * 0.02 = 20000 upward.
        body.AddForceAtPosition(Vector3.up * this.cur_lift_force * ufc * Time.deltaTime, this.collider.bounds.center);

        if (oneshot_audio)
        {

            Vector3 balloon_pos = this.transform.position;
            float balloon_height = balloon_pos.y;

            for (int i = 0; i < altitudes.Length; i += 1)
            {
                // Fires only on a downward crossing: the previous height was above the mark and
                // the current one is at or below it.
                if (pre_altitude > altitudes[i] && balloon_height <= altitudes[i])
                {
                    oneshot_audio.PlayOneShot(balloon_altitude_sounds[(int)(Mathf.Floor(Random.value * balloon_altitude_sounds.Length))]);
                }
            }

            // pre_altitude is only refreshed while oneshot_audio is assigned.
            pre_altitude = balloon_height;
        }

    }

    IEnumerator UpdateCheckFuel()
    {
        // Each run waits one second, does one check, then starts a fresh copy of itself.
        yield return new WaitForSeconds(1);

        if (have_fuel)
        {
            // The out-of-fuel sound plays only on the change from fuel to no fuel, not every
            // second.
            if (!CheckFuel())
            {
                have_fuel = false;
                if (oneshot_audio && balloon_out_of_fuel_sound)
                {
                    oneshot_audio.PlayOneShot(balloon_out_of_fuel_sound);
                }
            }
        }
        else
        {
            if (CheckFuel())
            {
                have_fuel = true;
            }
        }

        StartCoroutine(this.UpdateCheckFuel());
    }

    /// <summary>
    /// True as soon as any non-null tank has fuel above zero; null entries are logged and skipped,
    /// and an empty list gives false.
    /// </summary>
    bool CheckFuel()
    {
        if (fueltanks.Count == 0)
        {
            return false; // we could destroy this but just keep it here so there is a place when we add more fueltanks
        }

        foreach (hb_fuel_tank ft in fueltanks)
        {
            if (ft != null)
            {
                if (ft.cur_fuel > 0)
                {
                    return true;
                }
            }
            else
            {
                Debug.Log("hb_fuel_tank could not be found when checking for fuel ... with :" + ft);
            }

        }

        return false;
    }

    public void OnKineticDie(Vector3 hit_point)
    {
        this.cur_lift_force -= hole_lift_force;
        this.cur_lift_force = Mathf.Clamp(this.cur_lift_force, this.min_lift_force, this.max_lift_force);
        if (oneshot_audio && balloon_hit_sound)
        {
            oneshot_audio.PlayOneShot(balloon_hit_sound);
        }

        if (lose_air_effect)
        {
            Instantiate(lose_air_effect, hit_point, Quaternion.identity);
        }

    }

    public void OnVaporizeDie() // fallback for basic damage types with no special affect defined
    {

    }

    /// <summary>
    /// The writer sends burning_input, which already includes any remote flag, and the reader
    /// stores the received value in remote_burning_input; both sides must serialize the same single
    /// bool.
    /// </summary>
    void OnSerializeNetworkView(BitStream stream)
    {
        bool ins = false;
        if (stream.isWriting)
        {
            ins = burning_input;
            stream.Serialize(ref ins);
        }
        else
        {
            stream.Serialize(ref ins);
            remote_burning_input = ins;
        }
    }

}
