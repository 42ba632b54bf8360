/*
 * Rebuilds a physics vehicle from a binary file in the app's persistent data folder, one second
 * after start and again whenever Backspace is released. LoadVehicleFinal clears the previous
 * build, then reads bodies, workshop components and four kinds of joints, in one fixed order, from
 * a single BinaryReader. Each static Read* helper fills an array sized by the caller from that
 * shared reader, so counts read earlier decide how many bytes later sections consume. Bodies are
 * clones of empty_chassis placed relative to fixed_node, and components and joints refer to them
 * by their index in load order. Once everything is built, components receive the body list by
 * message, apply themselves after the frame ends, and the camera is attached to the seat.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class temp_vehicle_spawner : MonoBehaviour {

	public Transform cam;
	/// <summary>
	/// Reference frame for every stored offset, and the one child of the spawner that ClearAll
	/// keeps.
	/// </summary>
	public Transform fixed_node;
	/// <summary>
	/// Template cloned once per body; the loader sets its MeshFilter, MeshCollider and Rigidbody,
	/// so the template needs all three.
	/// </summary>
	public Transform empty_chassis;
	/// <summary>
	/// Template cloned once per workshop component, then parented to the body it belongs to.
	/// </summary>
	public Transform empty_gameObject;

	/// <summary>
	/// Folder path ending in a slash; LoadVehicleFinal appends the file name and ".txt".
	/// </summary>
	string asset_vehicle_url;
	/// <summary>
	/// Transform of the object tagged persistant, whose persistant component names the vehicle; it
	/// is set before Start's first yield, so it is ready before any Update.
	/// </summary>
	Transform pers;

	/// <summary>
	/// Runs as a coroutine: the setup before the first yield finishes before the first Update, and
	/// the initial load starts only after the wait.
	/// </summary>
	IEnumerator Start() {

		// Gravity and time scale are global settings, so they affect every physics object in the
		// scene, not just the vehicle.
		Physics.gravity = Vector3.up * -20f;
		// WaitForSeconds uses scaled time, so at a scale of 1.5 the one-second wait below passes
		// in about 0.67 real seconds.
		Time.timeScale = 1.5f;

		//Find Persistant Asset
		pers = GameObject.FindGameObjectWithTag ("persistant").transform;

		//URL of where the files are
		asset_vehicle_url = Application.persistentDataPath + "/" + pers.GetComponent<persistant>().current_vehiclename + "/Vehicles/";

		//Delay
		yield return new WaitForSeconds(1);

		//Load 
		StartCoroutine( LoadVehicleFinal( pers.GetComponent<persistant>().current_vehiclename ) );
	}

	void Update () {
		// The file is read from disk again on each reload, so any changes saved to it since the
		// last load are picked up.
		if( Input.GetKeyUp(KeyCode.Backspace) ){
			StartCoroutine( LoadVehicleFinal( pers.GetComponent<persistant>().current_vehiclename ) );
		}
	}

	/// <summary>
	/// Builds the vehicle from &lt;filename&gt;.txt in this order: body meshes, offsets, masses,
	/// centers of mass and colliders; workshop components; then hinge, spring, character and
	/// configurable joints. Each section starts with a UInt16 count, and nothing in the stream
	/// marks where a section begins, so every value must be read in exactly this order.
	/// </summary>
	IEnumerator LoadVehicleFinal(string filename){
		
		//Clear Old Vehcle
		ClearAll();
		
		// Destroy in ClearAll is deferred, so waiting for the end of the frame lets the old bodies
		// go before new ones are created under the same parent.
		yield return new WaitForEndOfFrame();

		//Open Vehicle File
		byte[] vehicle_data = File.ReadAllBytes(asset_vehicle_url+filename+".txt");
		// BinaryReader reads little-endian values. If the file is missing, File.ReadAllBytes
		// throws and the coroutine stops before anything is built.
		BinaryReader buf = new BinaryReader(new MemoryStream(vehicle_data));
		
		//Load Mesh Bodies
		int bodie_count = buf.ReadUInt16();
		// bodie_count sets the length of every per-body array below, and so how many values each
		// Read* helper consumes.
		Mesh[] bodie_meshes = new Mesh[bodie_count];
		for(int i = 0; i < bodie_count; i++){
			// Each mesh is stored as a UInt32 byte length followed by that many bytes. The bytes
			// are consumed whether or not ReadMesh accepts them, so the stream stays aligned even
			// when a mesh comes back null.
			int bodie_bytes = (int)buf.ReadUInt32();
			bodie_meshes[i] = ReadMesh( buf.ReadBytes(bodie_bytes) );
		}
		// Offsets are quantized positions in fixed_node's local space; they are turned into world
		// positions when the bodies are placed.
		Vector3[] bodie_offsets = new Vector3[bodie_count];
		ReadVector3Array16bit(bodie_offsets, buf);
		float[] bodie_masses = new float[bodie_count];
		// Masses are plain 32-bit floats, one per body, with no extents header.
		ReadFloatArray16bit(bodie_masses, buf);
		Vector3[] bodie_center_of_mass = new Vector3[bodie_count];
		// Centers of mass use the same quantized layout as the offsets; reading them moves the
		// stream on to the collider section.
		ReadVector3Array16bit(bodie_center_of_mass, buf);
		int bodie_collider_count = buf.ReadUInt16();
		for(int i = 0; i < bodie_collider_count; i++){
			// One UInt16 per collider is read here without being stored, before the collider
			// position and size lists.
			buf.ReadUInt16();
		}
		Vector3[] bodie_collider_localpos = new Vector3[bodie_collider_count];
		ReadVector3Array16bit(bodie_collider_localpos, buf);
		Vector3[] bodie_collider_size = new Vector3[bodie_collider_count];
		ReadVector3Array16bit(bodie_collider_size, buf);
		
		//Create Bodies
		List<Transform> bodie_list = new List<Transform>();
		for(int i = 0; i < bodie_count; i++){
			// Each body is a clone parented to the spawner, so ClearAll can later find and destroy
			// it.
			Transform new_body = Instantiate(empty_chassis, Vector3.zero, Quaternion.identity) as Transform;
			new_body.parent = this.transform;
			new_body.localEulerAngles = Vector3.zero;
			// TransformPoint turns the stored offset into a world position. For example, with
			// fixed_node at (0,2,0), unrotated and unscaled, an offset of (1,0,0) places the body
			// at (1,2,0).
			new_body.position = fixed_node.TransformPoint(bodie_offsets[i]);
			new_body.GetComponent<MeshFilter>().mesh = bodie_meshes[i];
			// The same mesh instance serves both rendering and collision.
			new_body.GetComponent<MeshCollider>().sharedMesh = bodie_meshes[i];
			new_body.rigidbody.isKinematic = false;
			new_body.rigidbody.mass = bodie_masses[i];
			// NameToLayer returns -1 if no layer named phy_part is defined in the project
			// settings.
			new_body.gameObject.layer = LayerMask.NameToLayer("phy_part");
			// Appending the index gives each clone a distinct name; a template named Chassis
			// yields Chassis(Clone)0, Chassis(Clone)1 and so on. The index also matches the body's
			// place in bodie_list, which components and joints refer to.
			new_body.gameObject.name += i;
			bodie_list.Add(new_body);
		}
		
		//Load Workshop Stuff
		List<Transform> all_comps = new List<Transform>();
		// A single pass reads one block of component records.
		for(int loadout = 0; loadout < 1; loadout++){
			
			//Read Combine Data
			int no_combine_obj_count = buf.ReadUInt16();
			// Each component record names its body by index into bodie_list, in the order the
			// bodies were created.
			int[] workshop_component_bodie_index = new int[no_combine_obj_count];
			for(int i = 0; i < no_combine_obj_count; i++){
				workshop_component_bodie_index[i] = buf.ReadUInt16();
			}
			Vector3[] workshop_component_offsets	= new Vector3[no_combine_obj_count];
			Vector3[] workshop_component_eulers	= new Vector3[no_combine_obj_count];
			// Offsets and euler angles are two separate quantized arrays, each with its own
			// extents header.
			ReadVector3Array16bit(workshop_component_offsets, buf);
			ReadVector3Array16bit(workshop_component_eulers, buf);
			
			//Setup Combine Objects Only Coresponding to Current Loadout, as these objects have the workshop_component script attached to it
			if(loadout == 0){
			
				//Create
				Transform[] new_no_combine_objects = new Transform[no_combine_obj_count];
				for(int i = 0; i < no_combine_obj_count; i++){
				
					//Create Object
					Transform no_combine_obj = Instantiate(empty_gameObject, Vector3.zero, Quaternion.identity) as Transform;
					new_no_combine_objects[i] = no_combine_obj;
					// An index past the last body makes the List indexer throw
					// ArgumentOutOfRangeException.
					no_combine_obj.parent = bodie_list[ workshop_component_bodie_index[i] ];
					// The euler angles are local to the parent body, while the position is set in
					// world space through fixed_node, so the two stored values use different
					// reference frames.
					no_combine_obj.localEulerAngles = workshop_component_eulers[i];
					no_combine_obj.position = fixed_node.TransformPoint(workshop_component_offsets[i]);
					
					//Add Component
					workshop_component new_components = no_combine_obj.gameObject.AddComponent<workshop_component>();
					
					//Copy Data from Array
					int workshop_component_byte_count = buf.ReadInt32();
					// Each component's data is a signed Int32 length followed by that many bytes,
					// which workshop_component parses.
					new_components.ReadComponentFromBytes( buf.ReadBytes(workshop_component_byte_count) );
					
					//Load from file and Setup Cubic Saver
					new_components.LoadFromFilename();
					// Collected so the body list and the apply message can be sent to every
					// component after all joints exist.
					all_comps.Add(no_combine_obj);
				}
				
			//Skip Other Loadouts
			}else{
				for(int i = 0; i < no_combine_obj_count; i++){
					int workshop_component_byte_count = buf.ReadInt32();
					buf.ReadBytes(workshop_component_byte_count);
				}
			}
		}
		
		//Load Hinge Joints
		int hinge_joint_count = buf.ReadUInt16();
		Vector3[] hinge_anchors = new Vector3[hinge_joint_count];
		Vector3[] hinge_axiss = new Vector3[hinge_joint_count];
		int[] hinge_from_index = new int[hinge_joint_count];
		int[] hinge_to_index = new int[hinge_joint_count];
		bool[] hinge_usesprings = new bool[hinge_joint_count];
		JointSpring[] hinge_springs = new JointSpring[hinge_joint_count];
		bool[] hinge_usemotors = new bool[hinge_joint_count];
		JointMotor[] hinge_motors = new JointMotor[hinge_joint_count];
		bool[] hinge_uselimits = new bool[hinge_joint_count];
		JointLimits[] hinge_limits = new JointLimits[hinge_joint_count];
		// Every joint section shares one layout: the count, then for each joint a from index, a to
		// index and an unused UInt16, then each property as its own array across all joints.
		for(int i = 0; i < hinge_joint_count; i++){
			hinge_from_index[i] = buf.ReadUInt16();
			hinge_to_index[i] = buf.ReadUInt16();
			buf.ReadUInt16();
		}
		ReadVector3Array16bit(hinge_anchors, buf);
		ReadVector3Array16bit(hinge_axiss, buf);
		// Each flag is a UInt16, where 0 means false and any other value means true.
		ReadBoolArrayBytes(hinge_usesprings, buf);
		ReadJointSpringArrayBytes(hinge_springs, buf);
		ReadBoolArrayBytes(hinge_usemotors, buf);
		ReadJointMotorArrayBytes(hinge_motors, buf);
		ReadBoolArrayBytes(hinge_uselimits, buf);
		ReadJointLimitsArrayBytes(hinge_limits, buf);
		for(int i = 0; i < hinge_joint_count; i++){
			// The joint is added to the from body and connected to the to body's Rigidbody; either
			// index outside bodie_list throws.
			HingeJoint hinge_joint = bodie_list[ hinge_from_index[i] ].gameObject.AddComponent<HingeJoint>();
			hinge_joint.anchor = hinge_anchors[i];
			hinge_joint.axis = hinge_axiss[i];
			hinge_joint.connectedBody = bodie_list[ hinge_to_index[i] ].rigidbody;
			hinge_joint.useSpring = hinge_usesprings[i];
			hinge_joint.spring = hinge_springs[i];
			hinge_joint.useMotor = hinge_usemotors[i];
			hinge_joint.motor = hinge_motors[i];
			hinge_joint.useLimits = hinge_uselimits[i];
			hinge_joint.limits = hinge_limits[i];
		}

		//Load Spring Joints
		int spring_joint_count = buf.ReadUInt16();
		Vector3[] spring_anchors = new Vector3[spring_joint_count];
		int[] spring_from_index = new int[spring_joint_count];
		int[] spring_to_index = new int[spring_joint_count];
		float[] spring_springs = new float[spring_joint_count];
		float[] spring_dampers = new float[spring_joint_count];
		float[] spring_mindist = new float[spring_joint_count];
		float[] spring_maxdist = new float[spring_joint_count];
		for(int i = 0; i < spring_joint_count; i++){
			spring_from_index[i] = buf.ReadUInt16();
			spring_to_index[i] = buf.ReadUInt16();
			buf.ReadUInt16();
		}
		// Only the anchors are quantized; spring, damper and the two distances are plain floats.
		ReadVector3Array16bit(spring_anchors, buf);
		ReadFloatArray16bit(spring_springs, buf);
		ReadFloatArray16bit(spring_dampers, buf);
		ReadFloatArray16bit(spring_mindist, buf);
		ReadFloatArray16bit(spring_maxdist, buf);
		for(int i = 0; i < spring_joint_count; i++){
			SpringJoint spring_joint = bodie_list[ spring_from_index[i] ].gameObject.AddComponent<SpringJoint>();
			spring_joint.anchor = spring_anchors[i];
			spring_joint.connectedBody = bodie_list[ spring_to_index[i] ].rigidbody;
			spring_joint.spring = spring_springs[i];
			spring_joint.damper = spring_dampers[i];
			spring_joint.minDistance = spring_mindist[i];
			spring_joint.maxDistance = spring_maxdist[i];
		}

		//Load Character Joints
		int char_joint_count = buf.ReadUInt16();
		Vector3[] char_anchors = new Vector3[char_joint_count];
		Vector3[] char_axiss = new Vector3[char_joint_count];
		int[] char_from_index = new int[char_joint_count];
		int[] char_to_index = new int[char_joint_count];
		SoftJointLimit[] char_lowtwistlimit = new SoftJointLimit[char_joint_count];
		SoftJointLimit[] char_hightwistlimit = new SoftJointLimit[char_joint_count];
		SoftJointLimit[] char_swing1limit = new SoftJointLimit[char_joint_count];
		SoftJointLimit[] char_swing2limit = new SoftJointLimit[char_joint_count];
		for(int i = 0; i < char_joint_count; i++){
			char_from_index[i] = buf.ReadUInt16();
			char_to_index[i] = buf.ReadUInt16();
			buf.ReadUInt16();
		}
		ReadVector3Array16bit(char_anchors, buf);
		ReadVector3Array16bit(char_axiss, buf);
		// The four soft limits come as four whole arrays in low twist, high twist, swing1, swing2
		// order, not interleaved per joint.
		ReadSoftJointLimitsArrayBytes(char_lowtwistlimit, buf);
		ReadSoftJointLimitsArrayBytes(char_hightwistlimit, buf);
		ReadSoftJointLimitsArrayBytes(char_swing1limit, buf);
		ReadSoftJointLimitsArrayBytes(char_swing2limit, buf);
		for(int i = 0; i < char_joint_count; i++){
			CharacterJoint char_joint = bodie_list[ char_from_index[i] ].gameObject.AddComponent<CharacterJoint>();
			char_joint.anchor = char_anchors[i];
			char_joint.axis = char_axiss[i];
			char_joint.connectedBody = bodie_list[ char_to_index[i] ].rigidbody;
			char_joint.lowTwistLimit = char_lowtwistlimit[i];
			char_joint.highTwistLimit = char_hightwistlimit[i];
			char_joint.swing1Limit = char_swing1limit[i];
			char_joint.swing2Limit = char_swing2limit[i];
		}
		
		//Load Configurable Joints
		int config_joint_count = buf.ReadUInt16();
		Vector3[] config_anchors = new Vector3[config_joint_count];
		Vector3[] config_axiss = new Vector3[config_joint_count];
		Vector3[] config_secaxiss = new Vector3[config_joint_count];
		int[] config_from_index = new int[config_joint_count];
		int[] config_to_index = new int[config_joint_count];
		ConfigurableJointMotion[] config_xmotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_ymotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_zmotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_angxmotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_angymotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_angzmotions = new ConfigurableJointMotion[config_joint_count];
		SoftJointLimit[] config_linearlimit = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_lowangularxlimits = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_highangularxlimits = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_angularylimits = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_angularzlimits = new SoftJointLimit[config_joint_count];
		Vector3[] config_targetpositions = new Vector3[config_joint_count];
		Vector3[] config_targetvelocitys = new Vector3[config_joint_count];
		JointDrive[] config_xdrives = new JointDrive[config_joint_count];
		JointDrive[] config_ydrives = new JointDrive[config_joint_count];
		JointDrive[] config_zdrives = new JointDrive[config_joint_count];
		Quaternion[] config_targetrotations = new Quaternion[config_joint_count];
		Vector3[] config_targetangvelocities = new Vector3[config_joint_count];
		RotationDriveMode[] config_rotationdrivemodes = new RotationDriveMode[config_joint_count];
		JointDrive[] config_angularxdrives = new JointDrive[config_joint_count];
		JointDrive[] config_angularyzdrives = new JointDrive[config_joint_count];
		JointDrive[] config_slerpdrives = new JointDrive[config_joint_count];
		JointProjectionMode[] config_projectionmodes = new JointProjectionMode[config_joint_count];
		for(int i = 0; i < config_joint_count; i++){
			config_from_index[i] = buf.ReadUInt16();
			config_to_index[i] = buf.ReadUInt16();
			buf.ReadUInt16();
		}
		ReadVector3Array16bit(config_anchors, buf);
		ReadVector3Array16bit(config_axiss, buf);
		ReadVector3Array16bit(config_secaxiss, buf);
		// Enum-valued properties are stored as length-prefixed UTF-16 names and matched by string.
		ReadJointMotionArrayBytes(config_xmotions, buf);
		ReadJointMotionArrayBytes(config_ymotions, buf);
		ReadJointMotionArrayBytes(config_zmotions, buf);
		ReadJointMotionArrayBytes(config_angxmotions, buf);
		ReadJointMotionArrayBytes(config_angymotions, buf);
		ReadJointMotionArrayBytes(config_angzmotions, buf);
		ReadSoftJointLimitsArrayBytes(config_linearlimit, buf);
		ReadSoftJointLimitsArrayBytes(config_lowangularxlimits, buf);
		ReadSoftJointLimitsArrayBytes(config_highangularxlimits, buf);
		ReadSoftJointLimitsArrayBytes(config_angularylimits, buf);
		ReadSoftJointLimitsArrayBytes(config_angularzlimits, buf);
		ReadVector3Array16bit(config_targetpositions, buf);
		ReadVector3Array16bit(config_targetvelocitys, buf);
		ReadJointDriveArrayBytes(config_xdrives, buf);
		ReadJointDriveArrayBytes(config_ydrives, buf);
		ReadJointDriveArrayBytes(config_zdrives, buf);
		// Target rotations are raw floats, not quantized, so they carry no extents header.
		ReadQuaternionArray16bit(config_targetrotations, buf);
		ReadVector3Array16bit(config_targetangvelocities, buf);
		ReadRotationDriveModeArrayBytes(config_rotationdrivemodes, buf);
		ReadJointDriveArrayBytes(config_angularxdrives, buf);
		ReadJointDriveArrayBytes(config_angularyzdrives, buf);
		ReadJointDriveArrayBytes(config_slerpdrives, buf);
		ReadProjectionModeArrayBytes(config_projectionmodes, buf);
		for(int i = 0; i < config_joint_count; i++){
			ConfigurableJoint config_joint = bodie_list[ config_from_index[i] ].gameObject.AddComponent<ConfigurableJoint>();
			config_joint.anchor = config_anchors[i];
			config_joint.axis = config_axiss[i];
			config_joint.secondaryAxis = config_secaxiss[i];
			config_joint.connectedBody = bodie_list[ config_to_index[i] ].rigidbody;
			config_joint.xMotion = config_xmotions[i];
			config_joint.yMotion = config_ymotions[i];
			config_joint.zMotion = config_zmotions[i];
			config_joint.angularXMotion = config_angxmotions[i];
			config_joint.angularYMotion = config_angymotions[i];
			config_joint.angularZMotion = config_angzmotions[i];
			config_joint.linearLimit = config_linearlimit[i];
			config_joint.lowAngularXLimit = config_lowangularxlimits[i];
			config_joint.highAngularXLimit = config_highangularxlimits[i];
			config_joint.angularYLimit = config_angularylimits[i];
			config_joint.angularZLimit = config_angularzlimits[i];
			config_joint.targetPosition = config_targetpositions[i];
			config_joint.targetVelocity = config_targetvelocitys[i];
			config_joint.xDrive = config_xdrives[i];
			config_joint.yDrive = config_ydrives[i];
			config_joint.zDrive = config_zdrives[i];
			config_joint.targetRotation = config_targetrotations[i];
			config_joint.targetAngularVelocity = config_targetangvelocities[i];
			config_joint.rotationDriveMode = config_rotationdrivemodes[i];
			config_joint.angularXDrive = config_angularxdrives[i];
			config_joint.angularYZDrive = config_angularyzdrives[i];
			config_joint.slerpDrive = config_slerpdrives[i];
			config_joint.projectionMode = config_projectionmodes[i];
		}
		
		//Close Reader
		buf.Close();

		//Apply Bodie Refs to Each Component
		foreach(Transform com in all_comps){
			// SendMessage calls SetBodies at once on the scripts of that object, and logs an error
			// if nothing receives it. ConvertAll builds a new array of Bodie wrappers, in
			// bodie_list order, for each component.
			com.SendMessage("SetBodies", bodie_list.ConvertAll(b => new Bodie{ bodie = b }).ToArray());
		}
		
		//Tell Components to Apply Stuff
		yield return new WaitForEndOfFrame();
		// ApplyComponent is sent only after the frame ends; by then every component has already
		// received its bodies.
		foreach(Transform com in all_comps){
			com.SendMessage("ApplyComponent");
		}
		
		//Setup Cam
		cam.rigidbody.isKinematic = true;
		// An object tagged seat_cam must exist at this point, or FindGameObjectWithTag returns
		// null and reading its transform throws.
		cam.parent = GameObject.FindGameObjectWithTag("seat_cam").transform;
		// Zeroing the local position and angles puts the camera exactly on the seat_cam transform.
		cam.localPosition = Vector3.zero;
		cam.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// Detaches camera objects first so they are not destroyed with the vehicle's hierarchy, then
	/// destroys every child of the spawner except fixed_node.
	/// </summary>
	void ClearAll(){
	
		//Clear ref to Vehicle (Parent) from Cam
		if(GameObject.FindGameObjectWithTag("seat_cam") != null && GameObject.FindGameObjectWithTag("seat_cam").transform.Find("cam_holder") != null){
			// A cam_holder child of seat_cam is unparented so that it survives when the vehicle is
			// destroyed.
			GameObject.FindGameObjectWithTag("seat_cam").transform.Find("cam_holder").parent = null;
		}
		cam.parent = null;
	
		//Delete Current Vehicle
		foreach(Transform ob in this.transform){
			if(ob != fixed_node){
				// Destroy is deferred until after the current update, so destroying children while
				// iterating over this.transform does not change the loop.
				Destroy(ob.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Parses one mesh blob: a 6-byte header of vertex count, triangle count and format (each a
	/// UInt16), then quantized vertices, optional normals and UVs, then three UInt16 indices per
	/// triangle. When the blob is null, shorter than 5 bytes, or has an out-of-range header, it
	/// prints a message and returns null.
	/// </summary>
	public Mesh ReadMesh(byte[] bytes){

		//Check File Isnt Invalid
		if(bytes == null || bytes.Length < 5){
			print("Invalid mesh file!");
			return null; 
		}
		BinaryReader buf = new BinaryReader(new MemoryStream(bytes));
		
		//Get Header
		int vert_count = (int)buf.ReadUInt16();
		int triangle_count = (int)buf.ReadUInt16();
		// The format acts as a level: 1 means positions only, 2 or more adds byte normals, and 3
		// or more also adds UVs. Values up to 0xF pass the check.
		int vertex_format = (int)buf.ReadUInt16();
		
		//Check Header
		if(vert_count < 0 || vert_count > 64000){
			// Counts above 64000 are rejected before any array is allocated.
			print("Invalid vertex count in the mesh data!");
			return null;
		}
		if(triangle_count < 0 || triangle_count > 64000){
			print("Invalid triangle count in the mesh data!");
			return null;
		}
		if(vertex_format < 1 || vertex_format > 0xF){
			print("Invalid vertex format in the mesh data!");
			return null;
		}
		
		//Create New Mesh
		Mesh m = new Mesh();
		
		//Verticies
		Vector3[] verts = new Vector3[vert_count];
		// With zero vertices, ReadVector3Array16bit reads nothing, not even its extents header.
		ReadVector3Array16bit(verts, buf);
		m.vertices = verts;
		
		//Normals
		if(vertex_format > 1){
			Vector3[] norms = new Vector3[vert_count];
			// Normals use one byte per axis; 255 maps to 1.0, 128 to 0 and 0 to about -1.008.
			ReadVector3ArrayBytes(norms, buf);
			m.normals = norms;
		}
		
		//UVs
		if(vertex_format > 2){
			Vector2[] uv = new Vector2[vert_count];
			// UVs get their own four-float extents header before the per-vertex values.
			ReadVector2Array16bit(uv, buf);
			m.uv = uv;
		}
		
		//Triangles
		int[] tris = new int[triangle_count * 3];
		for(int i = 0; i < triangle_count; i++){
			// Indices are UInt16, so a triangle can reference vertices 0 to 65535, which covers
			// any vertex count that passed the header check.
			tris[i*3]   = (int)buf.ReadUInt16();
			tris[i*3+1] = (int)buf.ReadUInt16();
			tris[i*3+2] = (int)buf.ReadUInt16();
		}
		// Triangles are assigned after the vertices, since Unity checks each index against the
		// current vertex array.
		m.triangles = tris;
		
		//Return Mesh
		buf.Close();
		return m;
	}
	
	/// <summary>
	/// Each entry is a UInt16 byte length followed by that many bytes of UTF-16 little-endian text
	/// naming the value; "Locked" is 6 characters, so it is stored as 12 bytes. A name not listed
	/// leaves the element at the enum's zero value.
	/// </summary>
	static void ReadJointMotionArrayBytes(ConfigurableJointMotion[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			int bytes = (int)buf.ReadUInt16();
			byte[] str_bytes = new byte[bytes];
			for(int i = 0; i < bytes; i++){
				str_bytes[i] = buf.ReadByte();
			}
			string str = System.Text.Encoding.Unicode.GetString(str_bytes);
			switch(str){
				case "Free": 
					arr[index] = ConfigurableJointMotion.Free;
					break;
				case "Limited":
					arr[index] = ConfigurableJointMotion.Limited;
					break;
				case "Locked": 
					arr[index] = ConfigurableJointMotion.Locked;
					break;
			}
		}
	}
	
	/// <summary>
	/// Uses the same name encoding as ReadJointMotionArrayBytes; an unlisted name leaves
	/// JointProjectionMode's zero value.
	/// </summary>
	static void ReadProjectionModeArrayBytes(JointProjectionMode[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			int bytes = (int)buf.ReadUInt16();
			byte[] str_bytes = new byte[bytes];
			for(int i = 0; i < bytes; i++){
				str_bytes[i] = buf.ReadByte();
			}
			string str = System.Text.Encoding.Unicode.GetString(str_bytes);
			switch(str){
				case "None": 
					arr[index] = JointProjectionMode.None;
					break;
				case "PositionAndRotation":
					arr[index] = JointProjectionMode.PositionAndRotation;
					break;
				case "PositionOnly": 
					arr[index] = JointProjectionMode.PositionOnly;
					break;
			}
		}
	}
	
	/// <summary>
	/// Uses the same name encoding; only Slerp and XYAndZ are recognized, and any other name leaves
	/// the zero value.
	/// </summary>
	static void ReadRotationDriveModeArrayBytes(RotationDriveMode[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			int bytes = (int)buf.ReadUInt16();
			byte[] str_bytes = new byte[bytes];
			for(int i = 0; i < bytes; i++){
				str_bytes[i] = buf.ReadByte();
			}
			string str = System.Text.Encoding.Unicode.GetString(str_bytes);
			switch(str){
				case "Slerp": 
					arr[index] = RotationDriveMode.Slerp;
					break;
				case "XYAndZ":
					arr[index] = RotationDriveMode.XYAndZ;
					break;
			}
		}
	}
	
	/// <summary>
	/// Each entry is a mode name in the same encoding, followed by three floats: position spring,
	/// position damper and maximum force. The floats are read whatever the name, so an unknown mode
	/// keeps the stream aligned and leaves mode at its zero value.
	/// </summary>
	static void ReadJointDriveArrayBytes(JointDrive[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			int bytes = (int)buf.ReadUInt16();
			byte[] str_bytes = new byte[bytes];
			for(int i = 0; i < bytes; i++){
				str_bytes[i] = buf.ReadByte();
			}
			string str = System.Text.Encoding.Unicode.GetString(str_bytes);
			switch(str){
				case "None": 
					arr[index].mode = JointDriveMode.None;
					break;
				case "Position":
					arr[index].mode = JointDriveMode.Position;
					break;
				case "PositionAndVelocity": 
					arr[index].mode = JointDriveMode.PositionAndVelocity;
					break;
				case "Velocity": 
					arr[index].mode = JointDriveMode.Velocity;
					break;
			}
			arr[index].positionSpring = buf.ReadSingle();
			arr[index].positionDamper = buf.ReadSingle();
			arr[index].maximumForce = buf.ReadSingle();
		}
	}
	
	/// <summary>
	/// Three floats per entry (spring, damper, target position), 12 bytes each.
	/// </summary>
	static void ReadJointSpringArrayBytes(JointSpring[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			arr[index].spring = buf.ReadSingle();
			arr[index].damper = buf.ReadSingle();
			arr[index].targetPosition = buf.ReadSingle();
		}
	}
	
	/// <summary>
	/// Two floats, then a UInt16 flag: 10 bytes per entry. freeSpin is false only when the flag is
	/// 0.
	/// </summary>
	static void ReadJointMotorArrayBytes(JointMotor[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			arr[index].targetVelocity = buf.ReadSingle();
			arr[index].force = buf.ReadSingle();
			int val = (int)buf.ReadUInt16();
			arr[index].freeSpin = true;
			if(val == 0){ arr[index].freeSpin = false; }
		}
	}
	
	/// <summary>
	/// Four floats per entry, in min, minBounce, max, maxBounce order, 16 bytes each.
	/// </summary>
	static void ReadJointLimitsArrayBytes(JointLimits[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			arr[index].min = buf.ReadSingle();
			arr[index].minBounce = buf.ReadSingle();
			arr[index].max = buf.ReadSingle();
			arr[index].maxBounce = buf.ReadSingle();
		}
	}
	
	/// <summary>
	/// Four floats per entry, in limit, bounciness, spring, damper order, 16 bytes each; used for
	/// both character and configurable joint limits.
	/// </summary>
	static void ReadSoftJointLimitsArrayBytes(SoftJointLimit[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			arr[index].limit = buf.ReadSingle();
			arr[index].bounciness = buf.ReadSingle();
			arr[index].spring = buf.ReadSingle();
			arr[index].damper = buf.ReadSingle();
		}
	}

	/// <summary>
	/// Two bytes per flag; 0 gives false, and any other value, such as 1 or 0xFFFF, gives true.
	/// </summary>
	static void ReadBoolArrayBytes(bool[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			arr[index] = true;
			int val = (int)buf.ReadUInt16();
			if(val == 0){ arr[index] = false; }
		}
	}
	
	/// <summary>
	/// Fills arr with length-prefixed UTF-16 strings, using the same layout as the enum name
	/// readers.
	/// </summary>
	static void ReadStringArrayBytes(string[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int index = 0; index < count; index++){
			int bytes = (int)buf.ReadUInt16();
			byte[] b = new byte[bytes];
			for(int i = 0; i < b.Length; i++){
				b[i] = buf.ReadByte();
			}
			arr[index] = System.Text.Encoding.Unicode.GetString(b);
		}
	}
	
	/// <summary>
	/// Three bytes per vector, each mapped by (b - 128) / 127, so 128 gives 0 and 255 gives 1.
	/// </summary>
	static void ReadVector3ArrayBytes(Vector3[] arr, BinaryReader buf){
		int count = arr.Length;
		for(int i = 0; i < count; i++){
			byte bx = buf.ReadByte();
			byte by = buf.ReadByte();
			byte bz = buf.ReadByte();
			float x = ((float)bx - 128f) / 127f;
			float y = ((float)by - 128f) / 127f;
			float z = ((float)bz - 128f) / 127f;
			arr[i] = new Vector3(x, y, z);
		}
	}
	
	/// <summary>
	/// Reads quantized vectors: six float extents interleaved by axis (min x, max x, min y, max y,
	/// min z, max z), then three UInt16 values per element mapped linearly into [min, max]. An
	/// empty array reads nothing, so the writer must leave out the header when the count is zero.
	/// </summary>
	static void ReadVector3Array16bit(Vector3[] arr, BinaryReader buf){

		//Get Array Lenth etc
		int count = arr.Length;
		if(count == 0){ return; }
		
		//Read Extents
		Vector3 mins;
		mins.x = buf.ReadSingle();
		Vector3 maxs;
		maxs.x = buf.ReadSingle();
		mins.y = buf.ReadSingle();
		maxs.y = buf.ReadSingle();
		mins.z = buf.ReadSingle();
		maxs.z = buf.ReadSingle();
		
		//Read Boundd Values
		for(int i = 0; i < count; i++){
			ushort vx = buf.ReadUInt16();
			ushort vy = buf.ReadUInt16();
			ushort vz = buf.ReadUInt16();
			// 0 maps to min and 65535 to max. For example, with min.x -2 and max.x 2, vx 16384
			// gives 16384/65535*4-2, about -1.0. The step is (max-min)/65535, so precision drops
			// as the extents widen.
			float x = (((float)vx)/65535f)*(maxs.x - mins.x) + mins.x;
			float y = (((float)vy)/65535f)*(maxs.y - mins.y) + mins.y;
			float z = (((float)vz)/65535f)*(maxs.z - mins.z) + mins.z;
			arr[i] = new Vector3(x, y, z);
		}
	}
	
	/// <summary>
	/// Same scheme as ReadVector3Array16bit, with a four-float extents header (min x, max x, min y,
	/// max y) and two UInt16 values per element.
	/// </summary>
	static void ReadVector2Array16bit(Vector2[] arr, BinaryReader buf){
		
		//Get Array Lenth etc
		int count = arr.Length;
		if(count == 0){ return; }
		
		//Read Extents
		Vector2 mins;
		mins.x = buf.ReadSingle();
		Vector2 maxs;
		maxs.x = buf.ReadSingle();
		mins.y = buf.ReadSingle();
		maxs.y = buf.ReadSingle();
		
		//Read Boundd Values
		for(int i = 0; i < count; i++){
			ushort vx = buf.ReadUInt16();
			ushort vy = buf.ReadUInt16();
			float x = (((float)vx)/65535f)*(maxs.x - mins.x) + mins.x;
			float y = (((float)vy)/65535f)*(maxs.y - mins.y) + mins.y;
			arr[i] = new Vector2(x, y);
		}
	}
	
	/// <summary>
	/// Each quaternion is four raw 32-bit floats in x, y, z, w order, 16 bytes per element, with no
	/// extents header.
	/// </summary>
	static void ReadQuaternionArray16bit(Quaternion[] arr, BinaryReader buf){
	
		//Get Array Lenth etc
		int count = arr.Length;
		if(count == 0){ return; }
		
		//Read Array
		for(int i = 0; i < count; i++){
			float x = buf.ReadSingle();
			float y = buf.ReadSingle();
			float z = buf.ReadSingle();
			float w = buf.ReadSingle();
			arr[i] = new Quaternion(x, y, z, w);
		}
	}
	
	/// <summary>
	/// Reads one raw 32-bit float per element, 4 bytes each; an empty array reads nothing.
	/// </summary>
	static void ReadFloatArray16bit(float[] arr, BinaryReader buf){

		//Get Array Lenth etc
		int count = arr.Length;
		if(count == 0){ return; }
		
		//Read Array
		for(int i = 0; i < count; i++){
			arr[i] = buf.ReadSingle();
		}
	}
}
