/*
 * Applies a force that opposes the wing's motion to the nearest Rigidbody on the wing itself or on
 * one of its three nearest ancestors. Each FixedUpdate measures how far the collider centre moved
 * since the last step and builds a force against that motion on each local axis, weighted by
 * wing_surface_area. The force is applied at the collider centre and is ten times stronger when
 * water lies overhead. The same force drives the trail alpha, the wind sound and, near water, a
 * spray effect placed on the water surface. The damage callbacks cut the force to 30 percent.
 */
using UnityEngine;

public class hb_wing : MonoBehaviour
{
    public float trail_force = 50000;
    public float trail_force_max = 500000;
    /// <summary>
    /// Per-axis weights in local space; an axis with zero weight gets no force along it.
    /// </summary>
    public Vector3 wing_surface_area;
    public TrailRenderer trail;
    public ParticleSystem water_effect;
    /// <summary>
    /// This is the displacement of the collider centre over the last physics step, not a per-second
    /// velocity.
    /// </summary>
    public Vector3 wing_speed = Vector3.zero;
    public AudioClip wing_windcreak_sound;
    public float force_fac = 1;

    private Rigidbody target_body;
    private float damage_force_fac = 1;
    private Vector3 pre_pos = Vector3.zero;
    private Vector3 water_point;
    private Quaternion effects_rotation;
    /// <summary>
    /// Used as a raw bit mask, so 16 selects layer 4, and ~water_layer selects every other layer.
    /// </summary>
    private int water_layer = 16;

    void Start()
    {
        pre_pos = transform.position;
        effects_rotation = Quaternion.Euler(90, 0, 0);
        if (trail == null)
        {
                trail = transform.GetComponentInChildren<TrailRenderer>();               
        }
        if (water_effect == null)
        {
            if (transform.Find("water_effect") && transform.Find("water_effect").GetComponent<ParticleSystem>())
                water_effect = transform.Find("water_effect").GetComponent<ParticleSystem>();
        }
        if (audio && wing_windcreak_sound)
        {
            audio.clip = wing_windcreak_sound;
            audio.loop = true;
            audio.volume = 0;
            audio.Play();
        }
        // Resolved once at start; it is not searched for again if the hierarchy changes.
        target_body = GetBody();
    }

    Rigidbody GetBody()
    {
        // Checks the wing itself, then its parent, grandparent and great-grandparent, and returns
        // the first Rigidbody found.
        if (transform.rigidbody != null) return transform.rigidbody;
        if (transform.parent != null && transform.parent.rigidbody != null) return transform.parent.rigidbody;
        if (transform.parent.parent != null && transform.parent.parent.rigidbody != null) return transform.parent.parent.rigidbody;
        if (transform.parent.parent.parent != null && transform.parent.parent.parent.rigidbody != null) return transform.parent.parent.parent.rigidbody;
        Debug.Log("wing could not find rigidbody to act force upon");
        return null;
    }

    void FixedUpdate()
    {
        wing_speed = collider.bounds.center - pre_pos;
        pre_pos = collider.bounds.center;

        // Only the direction of motion shapes the force; its size comes from delta, which is the
        // displacement length times deltaTime.
        Vector3 local_wing_speed_dir = transform.InverseTransformDirection(wing_speed).normalized;
        float delta = wing_speed.magnitude * Time.deltaTime;

        // Each local component opposes the motion and is scaled by the area on that axis, then by
        // delta, force_fac, the damage factor and 1200. For example, moving 0.2 along local +z
        // with z area 2 at dt 0.02 gives -2 * 0.004 * 1200 = -9.6 on z.
        Vector3 force_dir = new Vector3(-local_wing_speed_dir.x * wing_surface_area.x, -local_wing_speed_dir.y * wing_surface_area.y, -local_wing_speed_dir.z * wing_surface_area.z);
        force_dir = force_dir * delta * force_fac * damage_force_fac * 1200;
        // The trail is driven by the local-space force, before it is turned into world space.
        if (trail != null) HandleTrail(force_dir);

        if (UnderWater())
        {
            // Underwater the force is ten times stronger and the spray fades out.
            target_body.AddForceAtPosition(transform.TransformDirection(force_dir) * 10, collider.bounds.center);

            if (water_effect)
            {
                water_effect.emissionRate = 0;
                water_effect.transform.audio.volume = Mathf.MoveTowards(water_effect.transform.audio.volume, 0f, 0.03f);
            }
        }
        else
        {
            target_body.AddForceAtPosition(transform.TransformDirection(force_dir), collider.bounds.center);
            if (water_effect)
            {
                water_point = NearWater();
                if (water_point != Vector3.zero)
                {
                    // Spray rate falls off linearly over 30 units from the water point and rises
                    // with five times the force above trail_force, divided by trail_force_max and
                    // clamped to 0..1. For example, 10 units away at full strength gives (30 - 10)
                    // * 2 = 40.
                    water_effect.emissionRate = (int)((30 - Vector3.Distance(water_point, collider.bounds.center)) * 2 * Mathf.Clamp(Mathf.Max(0, (force_dir.magnitude * 5) - trail_force) / trail_force_max, 0, 1));
                    water_effect.transform.position = water_point;
                    water_effect.transform.rotation = effects_rotation;

                    // Volume uses the same 30 unit falloff at half scale and moves at most 0.03
                    // per step.
                    water_effect.transform.audio.volume = Mathf.MoveTowards(water_effect.transform.audio.volume, ((30 - Vector3.Distance(water_point, collider.bounds.center)) / 30) * Mathf.Clamp(Mathf.Max(0, (force_dir.magnitude * 5) - trail_force) / trail_force_max, 0, 1) * 0.5f, 0.03f);
                }
                else
                {
                    water_effect.emissionRate = 0;
                    water_effect.transform.audio.volume = Mathf.MoveTowards(water_effect.transform.audio.volume, 0f, 0.03f);
                }
            }
        }
    }

    bool UnderWater()
    {
        // The wing counts as underwater when anything in water_layer lies within 400 units
        // straight above the centre.
        if (Physics.Raycast(collider.bounds.center, Vector3.up, 400, water_layer)) return true;
        return false;
    }

    Vector3 NearWater()
    {
        RaycastHit rh;
        // Casts upward from 30 units below the centre to find a water surface inside that band.
        if (Physics.Raycast(collider.bounds.center - (Vector3.up * 30), Vector3.up, out rh, 30, water_layer))
        {
            //should not see ground if between point and ground

            if (Physics.Raycast(collider.bounds.center, -Vector3.up, Mathf.Max(0.1f, Vector3.Distance(rh.point, collider.bounds.center) - 1), ~water_layer))
                return Vector3.zero;

            // Reached only when a downward cast, stopping 1 unit short of the surface point (and
            // at least 0.1 long), hits nothing outside water_layer.
            return rh.point;
        }

        // Callers treat Vector3.zero as meaning no usable water.
        return Vector3.zero;
    }

    void HandleTrail(Vector3 local_force_dir)
    {
        // The trail shows once the force magnitude exceeds trail_force. Its alpha rises from 0 at
        // that threshold to 1 at trail_force + trail_force_max; with the defaults, a magnitude of
        // 300000 gives alpha 0.5.
        if (local_force_dir.magnitude > trail_force)
        {
            if (!trail.enabled) trail.enabled = true;
            trail.material.SetColor("_TintColor", Color.Lerp(new Color(0.5f, 0.5f, 0.5f, 0.0f), new Color(0.5f, 0.5f, 0.5f, 1.0f), Mathf.Max(0, local_force_dir.magnitude - trail_force) / trail_force_max));

            // Inside this branch, five times the magnitude always exceeds trail_force, so the
            // volume is above zero and capped at 0.3.
            if (audio) audio.volume = Mathf.Clamp(Mathf.Max(0, (local_force_dir.magnitude * 5) - trail_force) / trail_force_max, 0, 0.3f);
        }
        else
        {
            trail.enabled = false;
            if (audio) audio.volume = 0;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(collider.bounds.center, 0.1f);
    }

    public void OnKineticDie(Vector3 hit_point)
    {
        // Damage does not stack: both callbacks set the factor to 0.3 instead of multiplying it.
        damage_force_fac = 0.3f;
    }

    public void OnVaporizeDie()
    {
        damage_force_fac = 0.3f;
    }
}
