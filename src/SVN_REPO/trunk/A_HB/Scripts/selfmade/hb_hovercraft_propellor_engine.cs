/*
 * Drives a propeller engine on a vehicle. Update reads throttle from an axis or from
 * increase/decrease buttons into a target rpm, eases the current rpm toward it, burns fuel in
 * proportion to rpm, and derives a push force and a counter torque from the rpm fraction.
 * FixedUpdate applies both to the grandparent rigidbody, scaled by the average fuel power of the
 * tanks and fading to zero as forward speed reaches max_speed. Starting runs as a coroutine that
 * marks the engine running only if fuel is found after startup_time, and a once-a-second coroutine
 * stops it when fuel runs out. The owning peer mirrors target rpm, start and stop to other peers
 * through RPCs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class hb_hovercraft_propellor_engine : MonoBehaviour {

    public Transform blade;
    public Transform blur_blade;
    public float startup_time = 2;
    public float throttle_effect = 500;
    /// <summary>
    /// Starts BeginEngine from Start, which is still subject to the fuel check after startup_time.
    /// </summary>
    public bool start_as_running = false;
    public float idle_rpm = 500;
    public float max_rpm = 5000;
    public float rpm_accel = 300;
    public float max_force = 500;
    public float max_speed = 800;
    public Transform[] flaps;
    public float max_anti_torque = 100;
    public float fuel_consumption_rate = 0.1f;
    /// <summary>
    /// Sign multiplier for the blade spin direction and the anti-torque direction.
    /// </summary>
    public int invert = 1;
    public float max_audio_pitch = 5;
    public float max_audio_volume = 5;

    public AudioSource oneshot_audio;
    public AudioSource loop_audio;
    public AudioClip engine_startup_sound;
    public AudioClip engine_nofuel_sound;
    public AudioClip engine_loop_sound;
    public AudioClip engine_end_sound;
    public AudioClip engine_outoffuel_sound;
    public ParticleSystem[] engine_exhausts;

    /// <summary>
    /// Set by either damage handler and never cleared here; it blocks the start button in Update.
    /// </summary>
    private bool is_broke;

    /// <summary>
    /// Target rpm; Update moves cur_rpm toward it by a limited step each frame.
    /// </summary>
    private float rpm_to;
    [HideInInspector]
    public float cur_rpm;
    private bool is_running;
    private bool is_starting;
    private Rigidbody body;
    private float cur_force;
    private float cur_anti_torque;
    private float speed_fac;

    /// <summary>
    /// Starts at 1.0 and is refreshed once a second from the tanks that still hold fuel.
    /// </summary>
    private float avg_fuel_power = 1.0f;

    public List<hb_fuel_tank> fueltanks;

    private Transform input_controler;
    private bool use_input;

    private eInput input;
    private static Dictionary<string, int> input_list = new Dictionary<string, int>();
    private int activation_input = -1;
    /// <summary>
    /// While this stays -1, Update uses the increase/decrease buttons instead of an axis.
    /// </summary>
    private int throttle_axis_input = -1;
    private int increase_throttle = -1;
    private int decrease_throttle = -1;

    // Use this for initialization
    void Start()
    {
        gameObject.AddComponent<finder_hb>();
        input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
        body = this.transform.parent.parent.rigidbody;

        if (start_as_running)
        {
            StartCoroutine(this.BeginEngine());
        }

        StartCoroutine(this.UpdateCheckFuel());

        // StartCoroutine runs BeginEngine only up to its wait, so clearing is_running here does
        // not undo a start; BeginEngine sets it after startup_time.
        this.is_running = false;
        foreach (ParticleSystem es in engine_exhausts)
        {
            es.enableEmission = false;
        }
    }

    /// <summary>
    /// Maps a named button onto one of four roles; any other role string is ignored.
    /// </summary>
    public void SetInputFor(string inp, string input_for)
    {
        switch (input_for)
        {
            case "activation_input":
                activation_input = input.FindButtonIndex(inp);
                break;
            case "increase_throttle":
                increase_throttle = input.FindButtonIndex(inp);
                break;
            case "decrease_throttle":
                decrease_throttle = input.FindButtonIndex(inp);
                break;
            case "throttle_axis_input":
                throttle_axis_input = input.FindButtonIndex(inp);
                break;
        }
        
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

        if (this.is_running)
        {
            if(this.throttle_axis_input != -1)
            {
                if ((this.input_controler != null) && (this.use_input))
                {
                    // With idle 500 and max 5000, an axis value of 0.5 gives 500 + 0.5 * 4500 =
                    // 2750 rpm; negative values clamp to idle.
                    this.rpm_to = this.idle_rpm + this.input.GetAxis(this.throttle_axis_input) * (this.max_rpm - this.idle_rpm);

                    this.rpm_to = Mathf.Clamp(this.rpm_to, this.idle_rpm, this.max_rpm);

                    if (Network.isClient || Network.isServer)
                    {
                        // Only the peer that owns the network view broadcasts, so peers that
                        // receive SetRPMTo do not send it back.
                        if (networkView && networkView.isMine)
                        {
                            networkView.RPC("SetRPMTo", RPCMode.Others, rpm_to);
                        }
                    }
                }

            }
            else
            {
                if ((this.input_controler != null) && (this.use_input) && (this.input.GetButton(this.increase_throttle)))
                {
                    // With throttle_effect 500, going from idle 500 to max 5000 takes 4500 / 500 =
                    // 9 seconds of holding the button.
                    this.rpm_to += this.throttle_effect * Time.deltaTime;

                    this.rpm_to = Mathf.Clamp(this.rpm_to, this.idle_rpm, this.max_rpm);

                    if (Network.isClient || Network.isServer)
                    {
                        if (networkView && networkView.isMine)
                        {
                            networkView.RPC("SetRPMTo", RPCMode.Others, rpm_to);
                        }
                    }
                }

                if ((this.input_controler != null) && (this.use_input) && (this.input.GetButton(this.decrease_throttle)))
                {
                    this.rpm_to -= this.throttle_effect * Time.deltaTime;
                    this.rpm_to = Mathf.Clamp(this.rpm_to, this.idle_rpm, this.max_rpm);

                    if (Network.isClient || Network.isServer)
                    {
                        if (networkView && networkView.isMine)
                        {
                            networkView.RPC("SetRPMTo", RPCMode.Others, rpm_to);
                        }
                    }
                }
            }

            // GetButtonDown means one press turns the engine off; the same button starts it again
            // in the branch below.
            if ((this.input_controler != null) && (this.use_input) && (this.input.GetButtonDown(this.activation_input)))
            {
                this.StopEngine();

                if (oneshot_audio && engine_end_sound)
                {
                    oneshot_audio.PlayOneShot(engine_end_sound);
                }

                if (Network.isClient || Network.isServer)
                {
                    if (networkView && networkView.isMine)
                    {
                        networkView.RPC("StopEngineTurnOff", RPCMode.Others);
                    }
                }
            }
        }
        else
        {

            // A start needs an undamaged engine and no start already in progress, so repeated
            // presses during startup_time do nothing.
            if((!is_broke) && (this.input_controler != null) && (this.use_input) && (!this.is_starting) && (this.input.GetButtonDown(this.activation_input)))
            {
                StartCoroutine(this.BeginEngine());

                if (Network.isClient || Network.isServer)
                {
                    if (networkView && networkView.isMine)
                    {
                        networkView.RPC("BeginEngine", RPCMode.Others);
                    }
                }
            }

        }

        if (this.rpm_to < this.cur_rpm)
        {
            // Slowing is 1.5 times the accel step: with rpm_accel 300 and deltaTime 0.02 the rise
            // is 6 per frame and the fall 9 per frame.
            this.cur_rpm -= Mathf.Min(this.cur_rpm - this.rpm_to, this.rpm_accel * Time.deltaTime) * 1.5f;
        }

        if (this.rpm_to > this.cur_rpm)
        {
            this.cur_rpm += Mathf.Min(this.rpm_to - this.cur_rpm, this.rpm_accel * Time.deltaTime);
        }

        this.cur_rpm = Mathf.Clamp(this.cur_rpm, 0, this.max_rpm);

        // Fuel use per second is fuel_consumption_rate times the rpm fraction; at rate 0.1 and
        // half rpm that is 0.05 per second, split across the tanks.
        this.UseFuel(this.fuel_consumption_rate * (this.cur_rpm / this.max_rpm) * Time.deltaTime);

        // Forward speed along the body's local z axis; speed_fac is 1 at rest, 0 at max_speed,
        // negative beyond it and above 1 when moving backwards.
        float speed = this.body.transform.InverseTransformDirection(this.body.velocity).z * 3.36f;
        this.speed_fac = 1.0f - (speed / this.max_speed);

        float fuel_factor = (this.cur_rpm / this.max_rpm);
        // Force and anti-torque both scale linearly with the rpm fraction, so at idle 500 of max
        // 5000 they are a tenth of their maximum.
        this.cur_force = (fuel_factor) * this.max_force;

        this.cur_anti_torque = (fuel_factor) * this.max_anti_torque * (this.invert);

        // With max_rpm 5000 the blurred blade appears above 1000 rpm.
        if (this.cur_rpm > this.max_rpm * 0.2f)
        {
            if (!this.blur_blade.renderer.enabled)
            {
                this.blur_blade.renderer.enabled = true;
            }
        }
        else
        {
            this.blur_blade.renderer.enabled = false;
        }

        if (this.blade.renderer.enabled)
        {
            // rpm * 360 / 60 is degrees per second; at 600 rpm the blade turns 3600 degrees per
            // second, times deltaTime for this frame.
            this.blade.Rotate(new Vector3(0.0f, 0.0f, -this.cur_rpm * 360.0f * Time.deltaTime * (1.0f / 60.0f) * this.invert), Space.Self);
        }
        if (this.blur_blade.renderer.enabled)
        {
            this.blur_blade.Rotate(new Vector3(0.0f, 0.0f, -this.cur_rpm * 360.0f * Time.deltaTime * (1.0f / 60.0f) * this.invert), Space.Self);
        }


        // Pitch and volume follow the rpm fraction, so at half rpm with max_audio_pitch 5 the
        // pitch is 2.5 and at zero rpm the loop is silent.
        loop_audio.pitch = (this.cur_rpm / this.max_rpm) * this.max_audio_pitch;
        loop_audio.volume = (this.cur_rpm / this.max_rpm) * this.max_audio_volume;

    }
    void FixedUpdate()
    {
        if (this.body != null)
        {
            Transform f = this.transform;
            // The push direction comes from the first flap if one is set, otherwise from the
            // engine itself, but the force is always applied at the engine's position.
            if (flaps.Length > 0 && flaps[0] != null)
            {
                f = flaps[0];
            }

            // The minus sign pushes along the negative forward axis, and Max(0, speed_fac) stops
            // any push at or above max_speed.
            this.body.AddForceAtPosition(f.forward * this.avg_fuel_power * this.cur_force * Mathf.Max(0.0f, this.speed_fac) * Time.deltaTime * 10000.0f * -1.0f, this.transform.position);
            this.body.AddTorque(this.transform.forward * this.avg_fuel_power * this.cur_anti_torque * Mathf.Max(0.0f, this.speed_fac) * Time.deltaTime * 10000.0f);
            
        }
    }

    /// <summary>
    /// Starts the loop clip silent at pitch 1, since Update raises volume and pitch as cur_rpm
    /// climbs; the target is idle during the wait.
    /// </summary>
    [RPC]
    IEnumerator BeginEngine()
    {
        if (oneshot_audio && engine_startup_sound)
        {
            oneshot_audio.PlayOneShot(engine_startup_sound);
        }

        loop_audio.clip = engine_loop_sound;
        loop_audio.loop = true;
        loop_audio.volume = 0.0f;
        loop_audio.pitch = 1.0f;
        loop_audio.Play();

        this.is_starting = true;
        this.rpm_to = this.idle_rpm;
        yield return new WaitForSeconds(startup_time);
        // If the engine was still spinning faster than idle, the target is raised to the current
        // rpm so it does not drop back.
        if (this.cur_rpm > this.rpm_to) { this.rpm_to = this.cur_rpm; }


        // Without fuel the start fails, the no-fuel sound plays and the owner tells other peers to
        // stop as well.
        if (this.CheckFuel())
        {
            this.is_running = true;
            foreach (ParticleSystem es in engine_exhausts)
            {
                es.enableEmission = true;
            }
        }
        else
        {
            this.StopEngine();
            if (oneshot_audio && engine_nofuel_sound)
            {
                oneshot_audio.PlayOneShot(engine_nofuel_sound);
            }
            if (Network.isClient || Network.isServer)
            {
                if (networkView && networkView.isMine)
                {
                    networkView.RPC("StopEngineNoFuel", RPCMode.Others);
                }
            }
        }

        // Cleared on both paths, so the start button works again after a failed start.
        this.is_starting = false;
    }

    [RPC]
    void StopEngineNoFuel()
    {
        if (oneshot_audio && engine_nofuel_sound)
        {
            oneshot_audio.PlayOneShot(engine_nofuel_sound);
        }
        this.StopEngine();
    }

    [RPC]
    void StopEngineOutOfFuel()
    {
        if (oneshot_audio && engine_outoffuel_sound)
        {
            oneshot_audio.PlayOneShot(engine_outoffuel_sound);
        }

        this.StopEngine();
    }

    [RPC]
    void StopEngineTurnOff()
    {
        if (oneshot_audio && engine_end_sound)
        {
            oneshot_audio.PlayOneShot(engine_end_sound);
        }

        this.StopEngine();
    }

    /// <summary>
    /// Setting the target to 0 lets Update spin the rpm down gradually; the loop audio keeps
    /// playing while its volume follows cur_rpm down to zero.
    /// </summary>
    void StopEngine()
    {
        this.rpm_to = 0.0f;
        this.is_running = false;

        foreach (ParticleSystem es in engine_exhausts)
        {
            es.enableEmission = false;
        }
    }

    [RPC]
    void SetRPMTo(float rpmt)
    {
        this.rpm_to = rpmt;
    }

    IEnumerator UpdateCheckFuel()
    {
        yield return new WaitForSeconds(1);

        if (this.is_running)
        {
            // Locally the engine stops without a sound; the StopEngineOutOfFuel RPC plays the
            // out-of-fuel sound on other peers.
            if (!CheckFuel())
            {
                this.StopEngine();
                if (Network.isClient || Network.isServer)
                {
                    if (networkView && networkView.isMine)
                    {
                        networkView.RPC("StopEngineOutOfFuel", RPCMode.Others);
                    }
                }
            }
        }

        this.avg_fuel_power = GetAvgFeulPower();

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

    /// <summary>
    /// Splits the amount evenly across tanks that still hold fuel: 0.3 over three tanks takes 0.1
    /// from each. With no such tank the second loop divides nothing.
    /// </summary>
    void UseFuel(float amount)
    {
        int active = 0;
        foreach (hb_fuel_tank ft in fueltanks)
        {
            if (ft != null && ft.cur_fuel > 0)
            {
                active += 1;
            }
        }
        foreach (hb_fuel_tank ft in fueltanks)
        {
            if (ft != null && ft.cur_fuel > 0)
            {
                ft.cur_fuel -= (amount / active);
            }
        }
    }
    /// <summary>
    /// Average fuel_power_factor of tanks that hold fuel, so factors 1.0 and 1.5 give 1.25. An
    /// empty list gives 1, but a list whose tanks are all empty gives 0, which removes all push in
    /// FixedUpdate.
    /// </summary>
    float GetAvgFeulPower()
    {
        if (fueltanks.Count == 0)
        {
            return 1.0f; // we could destroy this but just keep it here so there is a place when we add more fueltanks
        }
        int active = 0;
        float tot = 0;
        foreach (hb_fuel_tank ft in fueltanks)
        {
            if (ft != null && ft.cur_fuel > 0)
            {
                tot += ft.fuel_power_factor;
                active++;
            }
        }
        if (active > 0) { tot /= active; }

        return tot;
    }

    /// <summary>
    /// Damage stops the engine and sets is_broke, so the start button no longer works.
    /// </summary>
    public void OnKineticDie(Vector3 hit_point)
    {
        this.is_broke = true;
        this.StopEngine();
    }

    public void OnVaporizeDie() // fallback for basic damage types with no special affect defined
    {
        this.is_broke = true;
        this.StopEngine();
    }
}
