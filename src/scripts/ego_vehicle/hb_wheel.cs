/*
 * Drives one WheelCollider each frame from the ground under it and from driver input. Update first
 * casts sixteen rays around the pivot to tilt the wheel toward the nearest surface. It then
 * applies steering and reads the ground hit, taking grip and resistance from a terrain splat map
 * or from a GripMap named by the hit layer. Brake, handbrake and breakage are applied on top, and
 * the result is smoothed into friction stiffness and brake torque before driving the rolling and
 * slip audio and the tire effects. Local input is read only after SetInputControler names a seat
 * and ActivateInput is called with that same seat; otherwise the steering and brake states come
 * from network sync or keep their last value.
 */
using UnityEngine;

public class hb_wheel : MonoBehaviour
{
    public LayerMask wheel_hit_layer;
    public float sound_rpm_volume_factor = 0.01f;
    public float sound_rpm_pitch_factor = 0.05f;
    public float sound_grip_volume_factor = 1;
    public float sound_grip_pitch_factor = 1;

    public Transform tire;
    public WheelCollider wheel;
    public Transform wheel_pivot;
    public Transform arrow;
    public bool can_steer;
    public float steer_angle = 10;
    public float offset_angle;
    public bool can_brake = true;
    public float brake_torque = 50;
    public bool can_handbrake = true;
    public float handbrake_torque = 100;
    public float handbrake_grip = 0.03f;
    /// <summary>
    /// Multiplies the 180 degree turn added to the pivot yaw: 1 adds 180, 0 adds nothing and -1
    /// subtracts 180.
    /// </summary>
    public int invert = 1;
    /// <summary>
    /// Reset to inair on every frame without ground contact; comparing it with pre_ground_type
    /// makes the tire effects start or stop only when the ground changes.
    /// </summary>
    public string ground_type = "inair";
    private string pre_ground_type = "inair";
    public AudioSource oneshot_audio;
    public AudioSource loop_audio;
    public AudioSource slip_loop_audio;
    public AudioClip wheel_roll_sound;
    public AudioClip wheel_slip_dirt_sound;
    public AudioClip wheel_slip_rubber_sound;
    private bool is_broke = false;
    
    private float grip;
    /// <summary>
    /// Recomputed every Update, starting from 55 before the ground, brake, handbrake and breakage
    /// adjust it.
    /// </summary>
    public float resistance = 55;
    /// <summary>
    /// Lagged copies of grip and resistance that actually reach the collider; they start at zero,
    /// so stiffness and brake torque ramp up over the first frames.
    /// </summary>
    private float smooth_grip;
    private float smooth_resistance;
    /// <summary>
    /// These curves are value types, so Update edits these copies and assigns them back to the
    /// collider each frame.
    /// </summary>
    private WheelFrictionCurve forward_friction, side_friction;
    private bool wheel_grounded;

    private GripMap mesh_gripmap;
    /// <summary>
    /// Column index into the grip and resistance arrays of both kinds of grip map; taken from the
    /// tire's wheel_tire, or 0 when there is no tire.
    /// </summary>
    private int tire_type_index = 0;

    private float cur_steer_input;
    /// <summary>
    /// Indices from eInput.FindButtonIndex, set through SetInputFor; each starts at -1 until
    /// assigned.
    /// </summary>
    private int steer_input = -1;
    private bool braking;
    private int brake_input = -1;
    private bool handbraking;
    private int handbrake_input = -1;

    Transform input_controler;
    bool use_input;
    eInput input;

    void Start()
    {
        gameObject.AddComponent<finder_hb>();
        // Relies on an object tagged persistant that carries an eInput.
        input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();

        wheel.enabled = true;
        // Copies the collider's own curves so Update changes only their stiffness and keeps every
        // other curve setting.
        forward_friction = wheel.forwardFriction;
        side_friction = wheel.sidewaysFriction;
        forward_friction.stiffness = 1.0f;
        side_friction.stiffness = 1.0f;

        mesh_gripmap = new GripMap();
        // Update calls InitializeMap again whenever the hit object's layer name differs from this
        // map's ground_type.
        mesh_gripmap.InitializeMap(string.Empty);

        if(tire != null)
            tire_type_index = tire.GetComponent<wheel_tire>().tire_type_index;

        if (loop_audio){
            loop_audio.clip = wheel_roll_sound;
            loop_audio.loop = true;
            loop_audio.volume = 0;
            // The loops start silent; Update raises volume and pitch from the wheel rpm and the
            // slip.
            loop_audio.pitch = 0;
            loop_audio.Play();
        }

        if (slip_loop_audio){
           slip_loop_audio.clip = wheel_slip_dirt_sound;
            slip_loop_audio.loop = true;
            slip_loop_audio.volume = 0;
            slip_loop_audio.Play();
        }

        // The helper arrow is removed whenever an object tagged Player exists at start.
        if(arrow != null && GameObject.FindGameObjectWithTag("Player")){
            Destroy(arrow.gameObject);
        }
    }
    
    public void OnNetworkViewAdded()
    {
        // Makes this component the observed target of its networkView, so OnSerializeNetworkView
        // syncs the steering and brake state.
        this.networkView.observed = this;
    }

    public void SetInputControler(Transform ic)
    {
        input_controler = ic;
    }

    public void ActivateInput(Transform seat)
    {
        // Input is enabled only when the activating seat is the controller set earlier; any other
        // seat is ignored.
        if (input_controler == seat) use_input = true;
    }

    public void DeactivateInput(Transform seat)
    {
        // Also clears both brake flags, so the wheel does not stay braked after its seat is
        // released.
        if (input_controler == seat) { use_input = false; braking = false; handbraking = false; }
    }

    public void SetInputFor(string inp, string input_for)
    {
        // Slot names other than the three listed are ignored; for example, SetInputFor(x,
        // "brake_input") changes only brake_input.
        switch (input_for)
        {
            case "steer_input": steer_input = input.FindButtonIndex(inp); break;
            case "brake_input": brake_input = input.FindButtonIndex(inp); break;
            case "handbrake_input": handbrake_input = input.FindButtonIndex(inp); break;
        }
    }

    void Update()
    {
        wheel.motorTorque = 0;

        ///adjust wheel rotation to normal on ground
        float nearest_distance = 999999;
        float found_wheel_angle = 0;
        // Sweeps sixteen rays in 22.5 degree steps about the pivot's local X axis, from 22.5 to
        // 360 degrees, the last pointing straight down. It keeps the angle of the closest hit
        // within radius + 3; with no hit the angle stays 0.
        for (int c = 0; c < 16; c ++)
        {
            RaycastHit rh;

            //find and rotate from left to right to check wheel logic
            float wheel_logic_angle = (c+1) * 22.5f;
            Matrix4x4 rotMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(wheel_logic_angle, 0, 0), Vector3.one);
            Vector3 from = rotMatrix.MultiplyVector(Vector3.up * -1);
            Ray ray = new Ray(wheel_pivot.position, wheel_pivot.TransformDirection(from));

            if (Physics.Raycast(ray, out rh, wheel.radius + 3, wheel_hit_layer) && rh.distance < nearest_distance)
            {
                nearest_distance = rh.distance;
                found_wheel_angle = wheel_logic_angle;
                Debug.DrawRay(ray.origin, ray.direction * rh.distance, Color.yellow);
            }
        }

        // Tilts this object about its local X axis to the angle found; for example, a nearest hit
        // on the 45 degree ray gives (45, 0, 0).
        transform.localEulerAngles = new Vector3(found_wheel_angle, 0, 0);
        Vector3 wheel_angle_to_rotate = wheel_pivot.localEulerAngles;

        // Steering is read only under active local control with can_steer; otherwise the last
        // value is kept, which may come from network sync.
        if (input_controler != null && use_input && can_steer) cur_steer_input = input.GetAxis(steer_input);
        // Yaw is input times steer_angle, plus 180 times invert, plus offset_angle; for example,
        // input 0.5, steer_angle 10, invert 1 and offset 0 give 185 degrees.
        wheel_angle_to_rotate.y = cur_steer_input * steer_angle + (180 * invert) + offset_angle;
        wheel_pivot.localEulerAngles = wheel_angle_to_rotate;
        
        // Defaults for an airborne wheel are grip 1, resistance 55 and ground type inair; they are
        // replaced below when the collider reports contact.
        wheel_grounded = false;
        grip = 1;
        resistance = 55;
        ground_type = "inair";

        Transform ground_hit_obj = null;
        float slip_val = 0;
        Vector3 wheel_orientation = Vector3.zero;
        Vector3 wheel_hit_point = Vector3.zero;
        WheelHit hit;
        if (wheel.GetGroundHit(out hit))
        {
            wheel_grounded = true;
            // Slip used for sound and effects is the sum of the absolute forward and sideways slip
            // times 0.05; for example, 0.4 and 0.6 give 0.05.
            slip_val = (Mathf.Abs(hit.forwardSlip) + Mathf.Abs(hit.sidewaysSlip)) * 0.05f;
            wheel_hit_point = hit.point;
            wheel_orientation = hit.forwardDir * -1;
            ground_hit_obj = hit.collider.transform;
        }

        if (wheel_grounded)
        {
            // On terrain with a terrain_ground_definer, the code samples the 1x1 splat weights
            // under the hit point.
            if (ground_hit_obj.GetComponent<terrain_ground_definer>())
            {
                Terrain terrain = ground_hit_obj.GetComponent<Terrain>();
                TerrainData terrain_data = terrain.terrainData;
                Vector3 terrainPos = terrain.transform.position;
                // The world hit point is mapped to alphamap pixels; for example, 50 m into a 100 m
                // terrain with a 512-wide alphamap gives 256.
                float mX = ((hit.point.x - terrainPos.x) / terrain_data.size.x) * terrain_data.alphamapWidth;
                float mZ = ((hit.point.z - terrainPos.z) / terrain_data.size.z) * terrain_data.alphamapHeight;

                float[, ,] m_SplatmapData = terrain_data.GetAlphamaps((int)mX, (int)mZ, 1, 1);

                // Grip and resistance become the largest value over all layers of table value
                // times layer weight, not a weighted sum; for example, weights 0.7 and 0.3 with
                // grips 1 and 2 give max(0.7, 0.6) = 0.7.
                grip = 0;
                resistance = 0;

                float cur_max_index = 0;
                terrain_ground_definer tgd = ground_hit_obj.GetComponent<terrain_ground_definer>();
                for (int c = 0; c < terrain_data.alphamapLayers; c ++)
                {
                    //find max
                    if (tgd && c < tgd.grip_maps.Length)
                    {
                        float max_test_grip = tgd.grip_maps[c].grip[tire_type_index] * m_SplatmapData[0, 0, c];
                        float max_test_res = tgd.grip_maps[c].resistance[tire_type_index] * m_SplatmapData[0, 0, c];
                        if (max_test_grip > grip) grip = max_test_grip;
                        if (max_test_res > resistance) resistance = max_test_res;

                        // The ground type comes from the layer with the largest weight; a tie
                        // keeps the earlier layer because the comparison is strict.
                        if (m_SplatmapData[0, 0, c] > cur_max_index)
                        {
                            ground_type = tgd.grip_maps[c].ground_type;
                            cur_max_index = m_SplatmapData[0, 0, c];
                        }
                    }
                    else{
                        // Layers beyond the definer's grip_maps add nothing and only write a log
                        // message.
                        Debug.Log("splatmap hase no gripmap");
                    }
                }
            }
            else
            {
                // Non-terrain ground is looked up by its layer name, and the GripMap is rebuilt
                // only when that name changes, not on every frame.
                string ground_name = LayerMask.LayerToName(ground_hit_obj.gameObject.layer);
                if (mesh_gripmap.ground_type != ground_name){
                    mesh_gripmap.InitializeMap(ground_name);
                }
                grip = mesh_gripmap.grip[tire_type_index];
                resistance = mesh_gripmap.resistance[tire_type_index];
                ground_type = ground_name;
            }
        }

        // The brake and handbrake flags change only under active local control; without it they
        // keep their last or network-synced value.
        if (input_controler != null && use_input && can_brake && input.GetButton(brake_input))
        {
            braking = true;
        }
        else if (input_controler != null && use_input)
        {
            braking = false;
        }
        wheel.brakeTorque = 0;
        // Braking replaces resistance with brake_torque * 50 only when brake_torque exceeds the
        // current resistance; for example, 50 against the airborne default of 55 leaves 55, while
        // 60 gives 3000.
        if (braking == true && brake_torque > resistance) resistance = brake_torque * 50;

        if (input_controler != null && use_input && can_handbrake && input.GetButton(handbrake_input))
        {
            handbraking = true;
        }
        else if (input_controler != null && use_input)
        {
            handbraking = false;
        }
        if (handbraking)
        {
            // The handbrake raises resistance to at least handbrake_torque and caps grip at
            // handbrake_grip.
            if (handbrake_torque > resistance) resistance = handbrake_torque;
            if (grip > handbrake_grip) grip = handbrake_grip;
        }
            
        if(is_broke)
        {
            // A broken wheel keeps a tenth of its grip and gets ten times the resistance.
            grip *= 0.1f;
            resistance *= 10;
        }

        // Exponential smoothing toward the targets at rates of 3 and 5 per second; at 60 fps, grip
        // closes 5 percent of the gap each frame.
        smooth_grip = Mathf.Lerp(smooth_grip, grip, 3  * Time.deltaTime);
        smooth_resistance = Mathf.Lerp(smooth_resistance, resistance, 5  * Time.deltaTime);

        // Values are scaled by 12 / solverIterationCount, so fewer solver iterations give stronger
        // values: 6 iterations doubles them. Sideways stiffness is 35 percent of forward
        // stiffness.
        wheel.brakeTorque = smooth_resistance * (12f / Physics.solverIterationCount);
        forward_friction.stiffness = smooth_grip * (12f / Physics.solverIterationCount);
        side_friction.stiffness = smooth_grip * 0.35f * (12f / Physics.solverIterationCount);

        wheel.forwardFriction = forward_friction;
        wheel.sidewaysFriction = side_friction;

        ///audio
        if(loop_audio)
        {
            float audio_rpm = Mathf.Abs(wheel.rpm);
            if (handbraking == true) audio_rpm = 0; //mute if handbreake on
            // Rolling volume and pitch grow with absolute rpm, capped at 0.3 and 6; for example,
            // 500 rpm with the default factors gives volume 0.15 and pitch 0.75.
            loop_audio.volume = Mathf.Min(0.3f, Mathf.Abs(audio_rpm) * sound_rpm_volume_factor * 0.03f);
            loop_audio.pitch = Mathf.Min(6, Mathf.Abs(audio_rpm) * sound_rpm_pitch_factor * 0.03f);
        }
        
        
        if(slip_loop_audio)
        {
            if (wheel_grounded)
            {
                // Slip sound follows slip_val with no cap; when airborne, only the volume is
                // zeroed and the pitch is left as it was.
                slip_loop_audio.volume = slip_val * sound_grip_volume_factor;
                slip_loop_audio.pitch = slip_val * sound_grip_pitch_factor;
            }
            else
            {
                slip_loop_audio.volume = 0;
            }
        }

        if(tire != null)
        {
            wheel_tire tire_controler = tire.GetComponent<wheel_tire>();
            if(!handbraking)
                tire.Rotate(wheel.rpm / 60 * 360 * Time.deltaTime, 0, 0);

            // Effects switch only when the ground type changes: the matching effect starts when
            // grounded and stops when the new type is inair.
            if (ground_type != pre_ground_type)
            {
                pre_ground_type = ground_type;
                if (wheel_grounded)
                {
                    tire_controler.PlayEffect(ground_type);
                }
                else
                {
                    tire_controler.StopEffect();
                }
            }
            if (wheel_grounded){
                tire_controler.TransformEffect(new Ray(wheel_hit_point, wheel_orientation));
                // Effect intensity is slip_val * 50, capped at 100.
                tire_controler.SetEffectIntensity(Mathf.Min(100, slip_val * 50f));
            }
        }
    }

    public void OnKineticDie(Vector3 hit_point)
    {
        Debug.Log("WHEEL BROKE");
        // Both death callbacks mark the wheel as broken for good; Update then applies the reduced
        // grip and the higher resistance.
        is_broke = true;
    }

    public void OnVaporizeDie()
    {
        Debug.Log("WHEEL BROKE");
        is_broke = true;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position + transform.up * -wheel.radius, 0.1f);
    }

    void OnSerializeNetworkView(BitStream stream)
    {
        float a = 0;
        bool b = false;
        bool c = false;

        // Steer input, braking and handbraking are written and read in the same fixed order. On
        // reading, they go straight into the fields that Update uses while local input is
        // inactive.
        if (stream.isWriting)
        {
            a = cur_steer_input;
            b = braking;
            c = handbraking;
            stream.Serialize(ref a);
            stream.Serialize(ref b);
            stream.Serialize(ref c);
        }
        else
        {
            stream.Serialize(ref a);
            stream.Serialize(ref b);
            stream.Serialize(ref c);
            cur_steer_input = a;
            braking = b;
            handbraking = c;
        }
    }
}
