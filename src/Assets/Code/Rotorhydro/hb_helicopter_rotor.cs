/*
 * Simulates a helicopter main rotor. When the assigned seat is active, it reads throttle, roll and
 * pitch from the shared eInput and eases the current rpm toward a target rpm. FixedUpdate turns
 * that rpm into lift, anti-torque and stabilizing torque on the rigidbody two levels up the
 * hierarchy. Starting the engine is a coroutine that plays sounds, waits startup_time and then
 * runs the engine only if a tank holds fuel; a self-restarting one-second coroutine stops it when
 * fuel runs out and refreshes the fuel power multiplier. The rpm fraction also drives blade spin,
 * blur visibility, water and dust effects, loop audio and each tail rotor's cur_fac, while the
 * owning peer mirrors state changes by RPC and streams roll and pitch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class hb_helicopter_rotor : MonoBehaviour
{
    //Objects

    public Transform blade;
    public Transform blur_blade;
    public Transform pivot;
    public ParticleSystem heli_dust_effect;
    public ParticleSystem water_effect;
    private int water_layer = 16;
    public LayerMask heli_dust_effect_layer;
    public bool start_as_running;
    public float startup_time = 2;

    //Sound
    public AudioSource oneshot_audio;
    public AudioSource loop_audio;
    public AudioClip engine_startup_sound;
    public AudioClip engine_nofuel_sound;
    public AudioClip engine_loop_sound;
    public AudioClip engine_end_sound;
    public AudioClip engine_outoffuel_sound;

    //Operak
    public float tail_drift_fix_angle;
    public float offset_roll_angle;
    public float offset_pitch_angle;
    /// <summary>
    /// Rebuilt from zero in every Update from the trim offsets plus the current roll and pitch, so
    /// angles never pile up across frames.
    /// </summary>
    private Vector3 pivot_euler_rotation = Vector3.zero;

    //Params
    public ParticleSystem[] engine_exhausts;
    public float throttle_effect = 100;
    public float idle_rpm = 200;
    public float max_rpm = 500;
    public float rpm_accel = 100;
    /// <summary>
    /// Target rpm that cur_rpm eases toward. It is set by throttle input, by BeginEngine (idle), by
    /// StopEngine (0) and by the SetRPMTo RPC.
    /// </summary>
    private float rpm_to;
    public float cur_rpm;
    public float max_force = 1500;
    public float max_speed = 800;
    public float max_anti_torque = 200;
    public float max_stabelizing_force = 120;
    private bool is_broke;
    private bool is_running;
    private bool is_starting;
    private Rigidbody body;
    private float cur_force;
    private float cur_anti_torque;
    private float cur_stabelizing_force;
    private float speed_fac;
    public float fuel_consumption_rate = .1f;
    /// <summary>
    /// Set in Start to 90 degrees about X and applied to both the water and dust particle systems
    /// whenever they are repositioned.
    /// </summary>
    Quaternion effects_rotation;

    //Operation keys
    public int invert = 1;
    public float max_audio_pitch = 5;
    public float max_audio_volume = 5;
    public float max_roll_angle = 5;
    public float max_pitch_angle = 5;
    public List<hb_fuel_tank> fueltanks;
    public List<hb_helicopter_back_rotor> tail_rotors;

    //input
    Transform input_controler;
    bool use_input;
    eInput input;
    /// <summary>
    /// Every index stays -1 until SetInputFor resolves a button name for it.
    /// </summary>
    private int activation_input = -1;
    private int rotor_roll = -1;
    private int rotor_pitch = -1;
    private int throttle_axis_input = -1;
    private int increase_throttle = -1;
    private int decrease_throttle = -1;

    //input interpolation
    float roll_angle;
    float pitch_angle;
    /// <summary>
    /// Scales every force in FixedUpdate. It starts at 1 and is refreshed from the tanks only while
    /// the engine runs.
    /// </summary>
    float avg_fuel_power = 1;

    void Start()
    {
        gameObject.AddComponent<finder_hb>();
        effects_rotation = Quaternion.Euler(90, 0, 0);
        input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
        // The rotor must sit two levels below the object carrying the Rigidbody, or body stays
        // null and FixedUpdate applies nothing.
        body = transform.parent.parent.rigidbody;
        body.angularDrag = 1;
        // StartCoroutine runs BeginEngine up to its first yield at once, and is_running only
        // becomes true after the startup wait. The is_running = false below therefore does not
        // cancel a startup.
        if (start_as_running)
            StartCoroutine(BeginEngine());
        // Runs for the object's whole lifetime, because each pass starts the next one.
        StartCoroutine(UpdateCheckFuel());
        is_running = false;
        foreach (ParticleSystem exhaust in engine_exhausts)
            exhaust.enableEmission = false;
    }

    public void OnNetworkViewAdded()
    {
        // Makes OnSerializeNetworkView the streamed data source, so roll and pitch reach other
        // peers.
        networkView.observed = this;
    }
    #region input
    public void SetInputControler(Transform ic)
    {
        input_controler = ic;
    }
    public void ActivateInput(Transform seat)
    {
        // Only the seat registered through SetInputControler can enable or disable input; calls
        // from any other seat are ignored.
        if (input_controler == seat)
            use_input = true;
    }
    public void DeactivateInput(Transform seat)
    {
        if (input_controler == seat)
            use_input = false;
    }
    public void SetInputFor(string inp, string input_for)
    {
        // Unknown slot names fall through and leave every index unchanged.
        switch (input_for)
        {
            case "activation_input":
                activation_input = input.FindButtonIndex(inp);
                break;
            case "rotor_roll":
                rotor_roll = input.FindButtonIndex(inp);
                break;
            case "rotor_pitch":
                rotor_pitch = input.FindButtonIndex(inp);
                break;
            case "throttle_axis_input":
                throttle_axis_input = input.FindButtonIndex(inp);
                break;
            case "increase_throttle":
                increase_throttle = input.FindButtonIndex(inp);
                break;
            case "decrease_throttle":
                decrease_throttle = input.FindButtonIndex(inp);
                break;
        }
    }
    public void ClearFuelTanks()
    {
        fueltanks.Clear();
    }
    public void AddFuelTank(hb_fuel_tank ft)
    {
        // Duplicate tanks are ignored, so a tank is never counted twice when fuel is split in
        // UseFuel.
        if (!fueltanks.Contains(ft))
            fueltanks.Add(ft);
    }
    public void ClearTailRotors()
    {
        tail_rotors.Clear();
    }
    public void AddTailRotor(hb_helicopter_back_rotor hbr)
    {
        if (!tail_rotors.Contains(hbr))
            tail_rotors.Add(hbr);
    }
    #endregion
    void Update()
    {
        if (is_running)
        {
            if ((input_controler != null) && use_input)
            {
                if (throttle_axis_input != -1)
                {
                    
                    // The axis is scaled to max_rpm and then clamped into [idle_rpm, max_rpm], so
                    // a running engine never targets less than idle. Example: axis 0.2 with
                    // max_rpm 500 gives 100, which is raised to 200 when idle_rpm is 200.
                    rpm_to = Mathf.Max(0, input.GetAxis(throttle_axis_input) * max_rpm);
                    rpm_to = Mathf.Clamp(rpm_to,idle_rpm, max_rpm);

                    // Only the owning peer broadcasts the new target; receivers just store it
                    // through SetRPMTo.
                    if (Network.isClient || Network.isServer)
                    {
                        if (networkView && networkView.isMine)
                        {
                            networkView.RPC("SetRPMTo", RPCMode.Others, rpm_to);
                        }
                    }

                }
                else
                {
                    if (input.GetButton(increase_throttle))
                    {
                        // A held button moves the target by throttle_effect per second. Example:
                        // with 100 at 50 fps, that is 2 rpm per frame, clamped to the idle and max
                        // range.
                        rpm_to += throttle_effect * Time.deltaTime;
                        rpm_to = Mathf.Clamp(rpm_to, idle_rpm, max_rpm);

                        if (Network.isClient || Network.isServer)
                        {
                            if (networkView && networkView.isMine)
                            {
                                networkView.RPC("SetRPMTo", RPCMode.Others, rpm_to);
                            }
                        }
                    }
                    if (input.GetButton(decrease_throttle))
                    {
                        rpm_to -= throttle_effect * Time.deltaTime;
                        rpm_to = Mathf.Clamp(rpm_to, idle_rpm, max_rpm);
                        
                        if (Network.isClient || Network.isServer)
                        {
                            if (networkView && networkView.isMine)
                            {
                                networkView.RPC("SetRPMTo", RPCMode.Others, rpm_to);
                            }
                        }
                    }
                }
            }

            // While running, the activation button acts as the off switch. Other peers play the
            // end sound themselves inside StopEngineTurnOff.
            if ((input_controler != null) && use_input && input.GetButtonDown(activation_input))
            {
                if (oneshot_audio && engine_end_sound)
                    oneshot_audio.PlayOneShot(engine_end_sound);
                StopEngine();

                //networking call here
                if (Network.isClient || Network.isServer)
                {
                    if (networkView && networkView.isMine)
                    {
                        networkView.RPC("StopEngineTurnOff", RPCMode.Others);
                    }
                }
            }
        }
        else if (!is_broke)
        {
            if ((input_controler != null) && use_input)
            {
                // is_starting blocks a second BeginEngine during the startup wait.
                if (!is_starting && input.GetButtonDown(activation_input))
                {
                    StartCoroutine(BeginEngine());
                    //networking call here
                    if (Network.isClient || Network.isServer)
                    {
                        if (networkView && networkView.isMine)
                        {
                            networkView.RPC("BeginEngine", RPCMode.Others);
                        }                               
                    }
                }
            }
        }
        pivot_euler_rotation = Vector3.zero;
        // Tail drift is subtracted from roll, then the trim offsets and input angles are added.
        // Example: drift 2, roll offset 1, roll axis 0.5 with max_roll_angle 5 gives z = -2 + 1 +
        // 2.5 = 1.5.
        pivot_euler_rotation.z -= tail_drift_fix_angle;
        pivot_euler_rotation.z += offset_roll_angle;
        pivot_euler_rotation.x += offset_pitch_angle;
        // When this peer has no active seat, roll_angle and pitch_angle keep their last values,
        // which on remote peers come from OnSerializeNetworkView.
        if ((input_controler != null)&& use_input)
        {
            roll_angle = input.GetAxis(rotor_roll) * max_roll_angle;
            pitch_angle = -input.GetAxis(rotor_pitch) * max_pitch_angle;
        }
        pivot_euler_rotation.z += roll_angle;
        pivot_euler_rotation.x += pitch_angle;
        pivot.localEulerAngles = pivot_euler_rotation;
        
        if (rpm_to < cur_rpm)
            cur_rpm -= Mathf.Min(cur_rpm - rpm_to, rpm_accel * Time.deltaTime) * 1.5f;
        if (rpm_to > cur_rpm)
            cur_rpm += Mathf.Min(rpm_to - cur_rpm, rpm_accel * Time.deltaTime);
        cur_rpm = Mathf.Clamp(cur_rpm, 0, max_rpm);
        if (is_running)
            UseFuel(fuel_consumption_rate * ((cur_rpm / max_rpm)) * Time.deltaTime);
        // Local upward velocity, times the constant, is compared with max_speed. Example: scaled
        // speed 400 with max_speed 800 gives speed_fac 0.5, while descending makes speed_fac
        // exceed 1.
        float linear_speed = body.transform.InverseTransformDirection(body.velocity).y * 3.36f;
        speed_fac = 1 - (linear_speed / max_speed);
        // The rpm fraction in [0,1] drives forces, tail rotors, visuals and audio alike.
        float fac = cur_rpm / max_rpm;
        cur_force = fac * max_force;
        cur_anti_torque = fac * max_anti_torque *invert;
        cur_stabelizing_force = fac * max_stabelizing_force;
        foreach (hb_helicopter_back_rotor hbr in tail_rotors)
            hbr.cur_fac = fac;
        // The blur blade is only visible above 30% of max rpm; the renderer flag is written only
        // when it changes.
        if (fac > .3f)
        {
            if (!blur_blade.renderer.enabled)
                blur_blade.renderer.enabled = true;
        }
        else
        {
            if (blur_blade.renderer.enabled)
                blur_blade.renderer.enabled = false;
        }
        if (blade.renderer.enabled)
            blade.Rotate(new Vector3(0, -cur_rpm * 360f * Time.deltaTime / 60f * invert, 0), Space.Self);
        if (blur_blade.renderer.enabled)
            blur_blade.Rotate(new Vector3(0, -cur_rpm * 360f * Time.deltaTime / 60f * invert, 0), Space.Self);

        // Above 20% rpm, water takes priority over dust. Emission falls linearly to zero at 30
        // units. Example: fac 0.5 at 12 units gives 0.5·(18/30)·80 = 24.
        if (fac > .2f)
        {
            Vector3 water_hel_point = NearWater();
            if (water_hel_point != Vector3.zero)
            {
                water_effect.transform.position = water_hel_point;
                water_effect.transform.rotation = effects_rotation;
                water_effect.emissionRate = (int)(fac * ((30f - Vector3.Distance(water_hel_point, blade.position)) / 30f) * 80f);
                // Volume moves at most .01 per frame toward its target, which avoids sudden jumps.
                water_effect.transform.audio.volume = Mathf.MoveTowards(water_effect.transform.audio.volume, fac * ((30f - Vector3.Distance(water_hel_point, blade.position)) / 30f) * .3f, .01f);
                heli_dust_effect.emissionRate = 0;
            }
            else
            {
                water_effect.emissionRate = 0;
                water_effect.transform.audio.volume = Mathf.MoveTowards(water_effect.transform.audio.volume, 0, .01f);
                Vector3 dust_hel_point = NearGround();
                if (dust_hel_point != Vector3.zero)
                {
                    heli_dust_effect.transform.position = dust_hel_point;
                    heli_dust_effect.transform.rotation = effects_rotation;
                    heli_dust_effect.emissionRate = (int)(fac * ((30f - Vector3.Distance(dust_hel_point, blade.position)) / 30f) * 80f);
                }
                else
                    heli_dust_effect.emissionRate = 0;
            }
        }
        else
        {
            water_effect.emissionRate = 0;
            water_effect.transform.audio.volume = Mathf.MoveTowards(water_effect.transform.audio.volume, 0, .01f);
            heli_dust_effect.emissionRate = 0;
        }

        // Loop audio pitch and volume are both proportional to the rpm fraction.
        loop_audio.pitch = fac * max_audio_pitch;
        loop_audio.volume = fac * max_audio_volume;
    }

    void FixedUpdate()
    {
        if (body != null)
        {
            // Lift acts at the rotor's position along pivot.up. Tilting the pivot by roll and
            // pitch therefore tips the thrust direction. In FixedUpdate, Time.deltaTime returns
            // the fixed step.
            body.AddForceAtPosition(pivot.up * avg_fuel_power * cur_force * speed_fac * Time.deltaTime * 10000, transform.position);
            body.AddTorque(pivot.up * avg_fuel_power * cur_anti_torque * speed_fac * Time.deltaTime * 10000);

            // x_fac and y_fac are the tilt components of the rotor's up vector. The torques about
            // world forward and right scale with that tilt and the rpm fraction.
            float x_fac = transform.up.x;
            float y_fac = -transform.up.z;
            body.AddTorque(Vector3.forward * avg_fuel_power * x_fac * cur_stabelizing_force * Time.deltaTime * 10000);
            body.AddTorque(Vector3.right * avg_fuel_power * y_fac * cur_stabelizing_force * Time.deltaTime * 10000);
        }
    }

    Vector3 NearWater()
    {
        RaycastHit hit;
        // Casts upward from 30 units below the blade to find a water surface. A ground hit on the
        // way down from the blade, within the distance to the water minus 1 (minimum 0.1), means
        // ground lies above the water, so zero is returned. Needs a collider on this object.
        if (Physics.Raycast(blade.position - Vector3.up * 30f, Vector3.up, out hit, 30, water_layer))
        {
            if (Physics.Raycast(blade.position, -Vector3.up, Mathf.Max(0.1f, Vector3.Distance(hit.point, collider.bounds.center) - 1), heli_dust_effect_layer))
                return Vector3.zero;

            return hit.point;
        }
        return Vector3.zero;
    }

    Vector3 NearGround()
    {
        RaycastHit hit;
        // Casts 30 units along the blade's down direction. Vector3.zero is returned as the
        // "nothing hit" result.
        if (Physics.Raycast(new Ray(blade.position, blade.up * -1), out hit, 30, heli_dust_effect_layer))
        {
            return hit.point;
        }
        return Vector3.zero;
    }

    [RPC]
    IEnumerator BeginEngine()
    {
        if (oneshot_audio && engine_startup_sound)
            oneshot_audio.PlayOneShot(engine_startup_sound);
        loop_audio.clip = engine_loop_sound;
        loop_audio.loop = true;
        loop_audio.volume = 1;
        loop_audio.pitch = 1;
        loop_audio.Play();
        is_starting = true;
        rpm_to = idle_rpm;
        yield return new WaitForSeconds(startup_time);
		
        if (cur_rpm > rpm_to)
            rpm_to = cur_rpm;
        // Fuel is only checked after the wait. With no fuel the engine stops and other peers get
        // StopEngineNoFuel.
        if(CheckFuel()){
            is_running = true;
            foreach (ParticleSystem exhaust in engine_exhausts)
                exhaust.enableEmission = true;
        }
        else{
            StopEngine();
            if(oneshot_audio && engine_nofuel_sound)
                oneshot_audio.PlayOneShot(engine_nofuel_sound);
            if (Network.isClient || Network.isServer)
            {
                if (networkView && networkView.isMine)
                {
                    networkView.RPC("StopEngineNoFuel", RPCMode.Others);
                }
            }
            
        }
        is_starting = false;
    }

    [RPC]
    void StopEngineNoFuel()
    {
        if (oneshot_audio && engine_nofuel_sound)
            oneshot_audio.PlayOneShot(engine_nofuel_sound);
        StopEngine();
    }

    [RPC]
    void StopEngineOutOfFuel()
    {
        if (oneshot_audio && engine_outoffuel_sound)
            oneshot_audio.PlayOneShot(engine_outoffuel_sound);
        StopEngine();
    }

    [RPC]
    void StopEngineTurnOff()
    {
        if (oneshot_audio && engine_end_sound)
            oneshot_audio.PlayOneShot(engine_end_sound);
        StopEngine();
    }

    void StopEngine()
    {
        rpm_to = 0;
        is_running = false;
        foreach (ParticleSystem exhaust in engine_exhausts)
            exhaust.enableEmission = false;

    }


    [RPC]
    void SetRPMTo(float rpmt)
    {
        rpm_to = rpmt;
    }




    /// <summary>
    /// Starts a fresh copy of itself after each one-second pass instead of looping. Fuel power is
    /// refreshed only while running.
    /// </summary>
    IEnumerator UpdateCheckFuel(){
        yield return new WaitForSeconds(1);
        if(is_running){
            if(!CheckFuel()){
                if(oneshot_audio && engine_outoffuel_sound)
                    oneshot_audio.PlayOneShot(engine_outoffuel_sound);
                StopEngine();

                if (Network.isClient || Network.isServer)
                {
                    if (networkView && networkView.isMine)
                    {
                        networkView.RPC("StopEngineOutOfFuel", RPCMode.Others);
                    }
                }
                
            }
            avg_fuel_power = GetAvgFeulPower();
        }
        StartCoroutine(UpdateCheckFuel());
    }

    /// <summary>
    /// Returns true as soon as any non-null tank holds fuel. An empty list gives false, and null
    /// entries are logged and skipped.
    /// </summary>
    bool CheckFuel(){
        if(fueltanks.Count == 0)
            return false;
        foreach (hb_fuel_tank ft in fueltanks) {
            if(ft != null){
                if(ft.cur_fuel > 0){
                    return true;
                }
            }else{
                Debug.Log("hb_fuel_tank could not be found when checking for fuel ... with :" + ft);
            }
        }
        return false;
    }

    void UseFuel(float amount){
        // Splits the amount evenly across tanks that still hold fuel. Example: 0.06 over 3 fueled
        // tanks takes 0.02 from each. With none fueled, the second loop changes nothing.
        int avail_fuel_count = 0;
        foreach (hb_fuel_tank ft in fueltanks) {
            if(ft != null && ft.cur_fuel > 0){
                avail_fuel_count += 1;
            }
        }
        foreach (hb_fuel_tank ft in fueltanks) {
            if(ft != null && ft.cur_fuel > 0){
                ft.cur_fuel -= (amount/avail_fuel_count);
            }
        }
    }

    /// <summary>
    /// Averages fuel_power_factor over tanks that hold fuel. Example: factors 1.0 and 0.8 give 0.9.
    /// An empty list returns 1, but tanks that are all empty return 0.
    /// </summary>
    float GetAvgFeulPower(){
        if(fueltanks.Count == 0)
            return 1;
        int valid_fuel_count = 0;
        float ret_val = 0;
        foreach (hb_fuel_tank ft in fueltanks) {
            if(ft != null && ft.cur_fuel > 0){
                ret_val += ft.fuel_power_factor;
                valid_fuel_count += 1;
            }
        }
        if(valid_fuel_count > 0)
            ret_val /= valid_fuel_count;
        return ret_val;
    }

    public void OnKineticDie(Vector3 hit_point){
        // is_broke stops Update from ever starting the engine again.
        is_broke = true;
        StopEngine();

    }

    public void OnVaporizeDie(){
        is_broke = true;
        StopEngine();
    }

    void OnSerializeNetworkView(BitStream stream)
    {
        float rl = 0;
        float pt = 0;

        // The writer and reader serialize roll and then pitch in the same order, so the two sides
        // line up.
        if (stream.isWriting)
        {
            rl = roll_angle;
            pt = pitch_angle;

            stream.Serialize(ref rl);
            stream.Serialize(ref pt);
        }
        else
        {
            stream.Serialize(ref rl);
            stream.Serialize(ref pt);
            roll_angle = rl;
            pitch_angle = pt;
        }
    }
}
