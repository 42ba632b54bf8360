/*
 * Drives a camera that follows a target in one of several view modes chosen by a string, and swaps
 * scene fog and skybox when the camera goes below a water surface. SwitchToView stores the mode
 * and runs its one-time setup, and Update then sends each frame to the routine for the same
 * string. HandleWaterEffect runs every frame after that, whatever the mode. Start must run first,
 * because it stores the render settings that SetAboveWater puts back and finds the input component
 * on the object tagged "persistant".
 */
using UnityEngine;

public class player_cam_controler : MonoBehaviour
{ 
	public Transform target;
	public Rigidbody target_rigidbody;
	public CharacterController player_character_controler;
	private Vector3 target_velocity = new Vector3();
	private Vector3 previouce_position = new Vector3();
	
	/// <summary>
	/// Must match one of the case strings exactly. Any other value leaves the camera unmoved each
	/// frame, while water checks still run.
	/// </summary>
	public string view_type = "tps-player";
	public float look_sensitivity = 5.0f;
	public float zoom_sensitivity = 5.0f;
	public float min_player_zoom = 2.5f;
	public float max_player_zoom = 5.0f;
	public bool may_look = true;
	public float min_vehicle_zoom = 5.0f;
	public float max_vehicle_zoom = 20.0f;
	
	/// <summary>
	/// rotation_x holds horizontal look and rotation_y vertical look. Both build up across frames
	/// and are kept through mode switches.
	/// </summary>
	private float rotation_x = 0.0f;
	private float rotation_y = 0.0f;
	public Transform scinematic_target;

	public Transform water_wall;
	public Color underwater_fog_color;
	public FogMode underwater_fogmode;
	public float underwater_fog_density;
	public float underwater_fog_start_distance;
	public float underwater_fog_end_distance;
	public Material underwater_skybox;
	private FogMode default_fogmode;
	private bool default_fog;
	private Color default_fog_color;
	private float default_fog_density;
	private Material default_skybox;
	/// <summary>
	/// Mask for layer 4 only, so the upward raycast sees just that layer.
	/// </summary>
	private int water_layer = 1<<4;
	public bool is_underwater = false;
	/// <summary>
	/// The first child of the hit water and its local position, stored so SetAboveWater can move
	/// the child back after SetUnderWater lifts it.
	/// </summary>
	private Vector3 pre_water_pos;
	private Transform pre_water;
	
	private float settings_looksensitivity = 1.0f;
	
	/// <summary>
	/// Starts at 0. The third-person Init routines clamp it into vehicle range before it is used.
	/// </summary>
	private float zoom_distance = 0.0f;
	
	private eInput input;
	
	void Start()
	{
		GameObject pers_obj = GameObject.FindGameObjectWithTag("persistant");
		input = pers_obj.GetComponent<eInput>();
		// Maps the stored setting linearly, and 0.05 is the lowest result. For example, a stored
		// 0.5 gives 0.05 + 0.9 = 0.95, and a stored 0 still gives 0.05.
		settings_looksensitivity = 0.05f+pers_obj.GetComponent<persistant>().settings_looksensitivity*1.8f;
		
		SwitchToView(view_type);
		
		// Captured once here, and restored when the camera surfaces.
		default_fogmode = RenderSettings.fogMode;
		default_fog = RenderSettings.fog;
		default_fog_color = RenderSettings.fogColor;
		default_fog_density = RenderSettings.fogDensity;
		default_skybox = RenderSettings.skybox;
		
		water_wall.renderer.enabled = false;
	}

	/// <summary>
	/// Same formula as Start. Call it after the persistent setting changes so the new value takes
	/// effect.
	/// </summary>
	public void UpdateSettings()
	{
		GameObject pers_obj = GameObject.FindGameObjectWithTag("persistant");
		settings_looksensitivity = 0.05f+pers_obj.GetComponent<persistant>().settings_looksensitivity*1.8f;
	}
	
	public void SetMayLook (bool bb)
	{
		may_look = bb;
	}

	void Update()
	{
		switch(view_type)
		{
		case "fps-player":
			UpdateFPSplayer();
			break;
		case "fps-vehicle":
			UpdateFPSvehicle();
			break;
		case "tps-vehicle-action":
			// The third-person routines are called here from Update once per rendered frame, and
			// their zoom step does not use Time.deltaTime.
			FixedUpdateTPSvehicleAction();
			break;
		case "tps-vehicle-loose":
			FixedUpdateTPSvehicleLoose();
			break;
		case "tps-vehicle-fixed":
			FixedUpdateTPSvehicleFixed();
			break;
		case "scinematic":
			UpdateScinematic();
			break;
		}
		
		HandleWaterEffect();
	}
	
	public void SwitchToView(string v_type)
	{
		view_type = v_type;

		switch(view_type)
		{
		case "fps-player":
			InitFPSplayer();
			break;
		case "fps-vehicle":
			InitFPSvehicle();
			break;
		case "tps-vehicle-action":
			InitTPSvehicleAction();
			break;
		case "tps-vehicle-loose":
			InitTPSvehicleLoose();
			break;
		case "tps-vehicle-fixed":
			InitTPSvehicleFixed();
			break;
		case "scinematic":
			InitScinematic();
			break;
		}
	}
	
	void UpdateFPSplayer()
	{
		if(may_look)
		{
			// Scaled by deltaTime*100. At 60 fps, an axis value of 1 with sensitivities 5 and 1
			// adds about 5 * 1 * 0.0167 * 100 ≈ 8.3 degrees.
			rotation_y+=input.GetAxis((int)eInput.CAM_LOOK_ALL_IS.MOUSEY) * look_sensitivity*settings_looksensitivity * Time.deltaTime*100;
			rotation_y = ClampAngle(rotation_y, -60, 60);

			Quaternion qYaw = Quaternion.AngleAxis(rotation_y, -Vector3.right);
			// Only local pitch is set here. Turning comes from the parent, since InitFPSplayer
			// made the camera a child of target.
			transform.localRotation = Quaternion.identity*qYaw;		
		}
	}
	

	void UpdateFPSvehicle()
	{
		if(may_look)
		{		
			rotation_y+=input.GetAxis((int)eInput.CAM_LOOK_ALL_IS.MOUSEY) * look_sensitivity*settings_looksensitivity * Time.deltaTime*100;
			rotation_y = ClampAngle(rotation_y, -30, 60);
			
			Quaternion qYaw = Quaternion.AngleAxis(rotation_y, -Vector3.right);
			
			rotation_x+=input.GetAxis((int)eInput.CAM_LOOK_ALL_IS.MOUSEX) * look_sensitivity*settings_looksensitivity * Time.deltaTime*100;
			// Limits horizontal look to ±170 degrees, so the view never turns fully behind inside
			// the vehicle.
			rotation_x = ClampAngle(rotation_x, -170, 170);	
			
			Quaternion qPitch = Quaternion.AngleAxis(rotation_x, Vector3.up);
			
			transform.localRotation = Quaternion.identity*qPitch*qYaw;	
			
			Vector3 h_pos = Vector3.zero;
			// Slides the camera sideways as it turns, by rotation_x/250 local units. At 170
			// degrees that is 0.68.
			h_pos.x = rotation_x/250;			
			transform.localPosition = h_pos;
		}
	}
	
	void UpdateScinematic()
	{
		transform.position = scinematic_target.position;
		transform.rotation = scinematic_target.rotation;
	}
	
	void FixedUpdateTPSvehicleAction()
	{
		zoom_distance+= input.GetAxis((int)eInput.CAM_LOOK_ALL_IS.MOUSEW) * zoom_sensitivity * 0.05f;		
	
		zoom_distance = Mathf.Clamp(zoom_distance, min_vehicle_zoom, max_vehicle_zoom);

		// Keeps the current direction from target to camera but resets the distance to
		// zoom_distance, so the camera trails from wherever it last was.
		Vector3 to_position = target.position + (transform.position-target.position).normalized*(zoom_distance);
		transform.position = to_position;
		
		Quaternion look_rot = Quaternion.Slerp(target.rotation, Quaternion.LookRotation(target.position-transform.position), Vector3.Angle(target.position-transform.position, target.forward)/100);
		transform.rotation = Quaternion.Slerp(transform.rotation, look_rot,0.5f);
	}
	
	void FixedUpdateTPSvehicleLoose()
	{
		zoom_distance+= input.GetAxis((int)eInput.CAM_LOOK_ALL_IS.MOUSEW) * zoom_sensitivity * 0.05f;		
	
		zoom_distance = Mathf.Clamp(zoom_distance, min_vehicle_zoom, max_vehicle_zoom);

		Vector3 to_position = target.position + (transform.position-target.position).normalized*(zoom_distance);
		transform.position = to_position;
		transform.rotation = Quaternion.LookRotation(target.position-transform.position);
	}
	
	void FixedUpdateTPSvehicleFixed()
	{
		zoom_distance+= input.GetAxis((int)eInput.CAM_LOOK_ALL_IS.MOUSEW) * zoom_sensitivity * 0.05f;		
	
		zoom_distance = Mathf.Clamp(zoom_distance, min_vehicle_zoom, max_vehicle_zoom);

		// Puts the camera behind and a little above the target. With zoom 10, the direction (0,
		// 0.2, -1) normalizes to about 9.81 back and 1.96 up.
		Vector3 to_position = target.position + (-1*target.forward+target.up*0.2f).normalized*(zoom_distance);
		transform.position = to_position;
		transform.rotation = target.rotation;
	}
	
	void InitFPSplayer()
	{
		// Kinematic so physics does not move the camera while it rides on its parent.
		rigidbody.isKinematic = true;
		transform.parent = target;
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;		
	}
	
	void InitFPSvehicle()
	{
		rigidbody.isKinematic = true;
		transform.parent = target;
		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;		
	}
	
	void InitTPSvehicleAction()
	{
		transform.parent = null;
		// Moves the detached camera by a vector of length one before physics takes over again.
		transform.Translate(transform.forward*-1);
		rigidbody.isKinematic=false;
		
		// Raises the lower bound on entry. With defaults that is 5 + 20*0.2 = 9, so a zoom of 0
		// jumps to 9, while the per-frame clamp later allows 5 to 20.
		zoom_distance = Mathf.Clamp(zoom_distance, min_vehicle_zoom+max_vehicle_zoom*0.2f, max_vehicle_zoom);
	}
	
	void InitTPSvehicleLoose()
	{
		transform.parent = null;
		transform.Translate(transform.forward*-1);
		rigidbody.isKinematic=false;
		
		zoom_distance = Mathf.Clamp(zoom_distance, min_vehicle_zoom+max_vehicle_zoom*0.2f, max_vehicle_zoom);		
	}
	
	void InitTPSvehicleFixed()
	{
		transform.parent = null;
		transform.Translate(transform.forward*-1);
		rigidbody.isKinematic=false;	
		
		zoom_distance = Mathf.Clamp(zoom_distance, min_vehicle_zoom+max_vehicle_zoom*0.2f, max_vehicle_zoom);		
	}
	
	void InitScinematic()
	{
		transform.parent = null;
		transform.Translate(transform.forward*-1);
		rigidbody.isKinematic=false;
		transform.position = scinematic_target.position;
		transform.rotation = scinematic_target.rotation;
	}
	
	/// <summary>
	/// Wraps once by 360 only beyond ±360 degrees, then clamps. For example, 400 becomes 40, which
	/// stays 40 in a range of -60 to 60.
	/// </summary>
	float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360)
		angle += 360;
		if (angle > 360)
		angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}
	
	void HandleWaterEffect()
	{
		RaycastHit hit;
		// Casts up to 400 units straight up. A hit means there is a water surface above the
		// camera.
		if(Physics.Raycast(transform.position, Vector3.up, out hit, 400 ,water_layer))
		{
			float h_off = 0.0f;
				
			rippleSharp temp_ripple = hit.transform.GetComponent<rippleSharp>();
			if((bool)temp_ripple)
			{
				// Adds the wave height at the camera's position, so the waterline follows the
				// ripples.
				h_off = temp_ripple.GetHeightOffset(transform.position);
			}
		
			if(transform.position.y < hit.point.y+h_off)
			{
				// The flag makes the change run only on crossing the surface, not on every frame
				// spent underwater.
				if(!is_underwater)
				{
					SetUnderWater(hit);
					is_underwater = true;
				}
			}
			else
			{
				if(is_underwater)
				{
					SetAboveWater();
					is_underwater = false;
				}
			}
			
			// Keeps the wall aligned with the world each frame while water is above.
			water_wall.rotation =Quaternion.identity;
		}
		else
		{
			// No water above means the camera has surfaced or is out of the ray's range, so it
			// returns to the above-water state.
			if(is_underwater)
			{
				SetAboveWater();
				is_underwater = false;
			}
		}
	}
	
	void SetUnderWater(RaycastHit hit)
	{
		if((bool)hit.transform.GetChild(0))
		{
			pre_water_pos = hit.transform.GetChild(0).localPosition;
			pre_water = hit.transform.GetChild(0);
			
			// Lifts that child 0.4 world units for as long as the camera stays submerged.
			pre_water.Translate(Vector3.up*0.4f, Space.World);

		}
		
		
		RenderSettings.fog = true;
		RenderSettings.fogMode = underwater_fogmode;
		RenderSettings.fogColor = underwater_fog_color;
		RenderSettings.fogDensity = underwater_fog_density;
		RenderSettings.fogStartDistance = underwater_fog_start_distance;
		RenderSettings.fogEndDistance = underwater_fog_end_distance;
		// With no underwater skybox set, the current skybox stays in place.
		if(underwater_skybox != null)
		{
			RenderSettings.skybox = underwater_skybox; 
		}
		
		water_wall.renderer.enabled = true;		
	}
	
	void SetAboveWater()
	{
		// Depends on pre_water having been stored by the SetUnderWater call before it.
		pre_water.localPosition = pre_water_pos;
		
		RenderSettings.fogMode = default_fogmode;
		RenderSettings.fog = default_fog;
		RenderSettings.fogColor = default_fog_color;
		RenderSettings.fogDensity = default_fog_density;
		RenderSettings.skybox = default_skybox; 
		
		water_wall.renderer.enabled = false;
	}
}
