/*
 * Builds a vehicle in the scene from a binary description. It creates rigid bodies with meshes,
 * box colliders, component objects and hinge, spring, character and configurable joints between
 * the bodies. SpawnVehicle reads the description from a file under the persistent data folder, and
 * SpawnVehicleFromBytes takes bytes the caller already holds; both start the LoadVehicleFinal
 * coroutine. That coroutine reads the stream section by section in a fixed order, using the static
 * Read helpers to unpack range-packed vectors, raw floats and enum names stored as text. Between
 * steps it yields and refreshes the spawning flag and the persistant object's last spawning time.
 * Bodies stay kinematic until every component and joint is applied; then physics is switched on
 * and the persistant object and the requesting cube are notified.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;

public class game_controler : MonoBehaviour
{
	public Transform main_light_source;
	/// <summary>
	/// Cloned at the requesting cube's position and rotation to serve as the reference frame for
	/// every body, collider and component offset, then destroyed once the vehicle is built.
	/// </summary>
	public Transform fixed_node_prefab;
	/// <summary>
	/// Template cloned once per body; the spawn code reads its MeshFilter, MeshRenderer and
	/// rigidbody, so the template must carry all three.
	/// </summary>
	public Transform empty_bodie;
	/// <summary>
	/// Template cloned both for each box collider holder and for each component holder.
	/// </summary>
	public Transform empty_wscomponent;
	/// <summary>
	/// Only drawn as a wire box in the editor by OnDrawGizmos in this class.
	/// </summary>
	public Bounds world_bounds;
	
	/// <summary>
	/// Set in Start to the persistent data path plus a slash. A vehicle named "car" is then looked
	/// up at &lt;persistent path&gt;/car/Vehicles/car.txt.
	/// </summary>
	private string root_url;
	
	void OnDrawGizmos()
	{
		Gizmos.DrawWireCube(world_bounds.center, world_bounds.size);
	}
	
	/// <summary>
	/// Set true when a spawn begins and again after every yield, and false only when the spawn
	/// coroutine reaches its end.
	/// </summary>
	bool spawning;
	bool sending;
	/// <summary>
	/// Looked up in Start and written to throughout the spawn coroutine, so Start must run before
	/// any spawn call.
	/// </summary>
	persistant pers;
	/// <summary>
	/// Spawned at random, about once for every two components, near the component's position during
	/// loading.
	/// </summary>
	public Transform creation_effect;
	
	void Start()
	{
		// Game time runs 1.2 times faster than real time, so the WaitForSeconds(0.1f) used per
		// component lasts about 0.083 real seconds.
		Time.timeScale = 1.2f;
		
		// Network updates are sent 25 times per second.
		Network.sendRate = 25;
		
		root_url = Application.persistentDataPath + "/";
		
		// An object tagged "persistant" that carries a persistant component must already be in the
		// scene when Start runs.
		pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
	}
	
	/// <summary>
	/// Checks the name and the file, and tells the cube "FailedSpawn" if either check fails.
	/// Otherwise it reads the whole file at once and hands the parsing to the coroutine, which
	/// spreads the work over several frames.
	/// </summary>
	public void SpawnVehicle(string vehiclename, Transform quantum_cube )
	{
		if(vehiclename == string.Empty)
		{
			Debug.Log("what wrong veh name");
			quantum_cube.SendMessage("FailedSpawn");
			return;
		}
		
		// Both the folder name and the file name come from vehiclename, as in the root_url
		// example.
		if(!File.Exists(root_url + vehiclename + "/Vehicles/" + vehiclename + ".txt"))
		{
			Debug.Log("what veh no found");
			quantum_cube.SendMessage("FailedSpawn");
			return;
		}
		
		byte[] vehicle_data = File.ReadAllBytes(root_url + vehiclename + "/Vehicles/" + vehiclename + ".txt");
		StartCoroutine( LoadVehicleFinal(vehiclename,vehicle_data,quantum_cube)  );
	}
	
	/// <summary>
	/// Uses the same path rule as SpawnVehicle but returns null instead of messaging a cube. The
	/// bytes it returns can later be passed to SpawnVehicleFromBytes.
	/// </summary>
	public byte[] GetVehicleData(string vehiclename)
	{
		if(vehiclename == string.Empty)
		{
			return null;
		}
		
		if(!File.Exists(root_url + vehiclename + "/Vehicles/" + vehiclename + ".txt"))
		{
			return null;
		}
		
		return File.ReadAllBytes(root_url + vehiclename + "/Vehicles/" + vehiclename + ".txt");
	}
	
	/// <summary>
	/// Returns silently on an empty name or empty data, without sending "FailedSpawn" to the cube.
	/// </summary>
	public void SpawnVehicleFromBytes(string vehiclename, Transform quantum_cube, byte[] vehicle_data )
	{
		if(vehiclename == string.Empty)
		{
			return;
		}
		
		if(vehicle_data.Length == 0)
		{
			return;
		}
		
		StartCoroutine( LoadVehicleFinal(vehiclename,vehicle_data,quantum_cube) );
	}
	
	/// <summary>
	/// The stream holds these sections in this order: bodies, colliders, component nodes and
	/// contents, hinge joints, spring joints, character joints and configurable joints. Counts and
	/// indices are uint16 values, and each index points into a list built by an earlier section, so
	/// the sections cannot be reordered.
	/// </summary>
	private IEnumerator LoadVehicleFinal(string vehiclename, byte[] vehicle_data, Transform quantum_cube)
	{
		//mark that we are spawning a veh so external gui doesnt erase some stuff during that.. fuck this shit
		spawning = true;
		pers.last_spawning_time = Time.time;
		
		// Every stored offset is passed through this node's TransformPoint, so the whole vehicle
		// appears at the cube's pose.
		Transform fixed_node = Instantiate(fixed_node_prefab,quantum_cube.position, quantum_cube.rotation) as Transform;
		
		///////////////////////////////////
		//Who made the request
		//Check if its the client
		//or the server sending to itself, its my vehicle too
		//or its a simple user, thus not mine

		bool my_vehicle = true;
		// Offline, neither flag is set, so my_vehicle stays true. Online, ownership comes from the
		// cube's network view.
		if( Network.isClient || Network.isServer )
		{
			if(quantum_cube)
			{
				my_vehicle = quantum_cube.networkView.isMine;
			}
		}
		
		// Any requester not tagged "quantum_cube" is treated as someone else's vehicle, even
		// offline.
		if(quantum_cube.gameObject.tag != "quantum_cube")
		{
			my_vehicle = false;
			Debug.Log("spawned via someting else then quantumcube");
		}
		
		// BinaryReader reads little-endian values, so the writer must use the same byte order.
		BinaryReader buf = new BinaryReader(new MemoryStream(vehicle_data));
		
		///////////////////////////////////
		//Bodies
		
		int bodie_count = buf.ReadUInt16();
	
		// Each mesh is prefixed by its uint32 byte length, and ReadMesh receives exactly that
		// slice. The outer reader therefore lands on the next field no matter how much of the
		// slice ReadMesh consumes.
		Mesh[] bodie_meshes = new Mesh[bodie_count];
		for(int i = 0; i < bodie_count; ++i)
		{
			int bodie_bytes = (int) buf.ReadUInt32();
			
			bodie_meshes[i] = ReadMesh(buf.ReadBytes(bodie_bytes));
		}
		
		// Offsets, masses and centers of mass are each stored as a full array after all meshes.
		// Every array must be read in turn, because reading is what moves the stream forward to
		// the next section.
		Vector3[] bodie_offsets = new Vector3[bodie_count];
		ReadVector3Array16bit(bodie_offsets, buf);
		
		float[] bodie_masses = new float[bodie_count];
		ReadFloatArray16bit(bodie_masses, buf);
		
		Vector3[] bodie_center_of_mass = new Vector3[bodie_count];
		ReadVector3Array16bit(bodie_center_of_mass, buf);
		
		///////////////////////////////////////
		//Colliders
		int bodie_collider_count = buf.ReadUInt16();
		
		// Each collider names the body it belongs to by its index in bodie_list.
		int[] bodie_collider_index = new int[bodie_collider_count];
		for(int i = 0; i < bodie_collider_count; ++i)
		{
			bodie_collider_index[i] = buf.ReadUInt16();
		}
		
		Vector3[] bodie_collider_localpos = new Vector3[bodie_collider_count];
		ReadVector3Array16bit(bodie_collider_localpos, buf);
		
		Vector3[] bodie_collider_size = new Vector3[bodie_collider_count];
		ReadVector3Array16bit(bodie_collider_size, buf);
		///////////////////////////////////////////
		//Spawn the bodies
		
		List<Bodie> bodie_list = new List<Bodie>();
		
		// Spawns one body per frame.
		for(int i = 0; i < bodie_count; ++i)
		{
			//spawn body
			Transform new_body = Instantiate(empty_bodie,Vector3.zero,Quaternion.identity) as Transform;
			
			// Rotation copies the fixed node. For example, an offset of (0,1,0) on an unrotated
			// node at (10,0,0) puts the body at (10,1,0).
			new_body.eulerAngles = fixed_node.eulerAngles;
			new_body.position = fixed_node.TransformPoint( bodie_offsets[i] );
			
			// A mesh with no vertices means the body is physics only, so its mesh filter and
			// renderer are removed.
			if(bodie_meshes[i].vertexCount == 0)
			{
				Destroy(new_body.GetComponent<MeshFilter>());
				Destroy(new_body.GetComponent<MeshRenderer>());
			}else
			{
				new_body.GetComponent<MeshFilter>().mesh = bodie_meshes[i];
			}
			
			// Kept kinematic so the body does not move while the joints are still being attached.
			new_body.rigidbody.isKinematic = true;
			new_body.rigidbody.mass = bodie_masses[i];
			
			// The first body of "car" is named "car_0".
			new_body.gameObject.name = vehiclename + "_" + i.ToString();
			
			Bodie new_bodie = new Bodie();
			new_bodie.bodie = new_body;
			new_bodie.bodie_offset = bodie_offsets[i];
			new_bodie.bodie_eulers = Vector3.zero;
			bodie_list.Add(new_bodie);
			
			// Flag and time are refreshed after each yield so the spawn stays marked as in
			// progress while it waits.
			yield return new WaitForEndOfFrame();
			spawning = true;
			pers.last_spawning_time = Time.time;
		}
		
		for(int i = 0; i < bodie_collider_count; ++i)
		{
			//spawn continar to put the collider on
			Transform bodie_collider = Instantiate(empty_wscomponent,Vector3.zero,Quaternion.identity) as Transform;
			// Every collider goes on the "vehicle_phy" layer.
			bodie_collider.gameObject.layer = LayerMask.NameToLayer("vehicle_phy");
			bodie_collider.gameObject.name = "col" + i.ToString();
			
			// Parenting comes before the position assignment, and position is a world value, so
			// the collider lands at the node-space offset whatever the body's pose. Zero local
			// angles align the box with its body.
			bodie_collider.parent = bodie_list[ bodie_collider_index[i] ].bodie;
			bodie_collider.position = fixed_node.TransformPoint( bodie_collider_localpos[i] );
			bodie_collider.localEulerAngles = Vector3.zero;
			
			BoxCollider new_col = bodie_collider.gameObject.AddComponent<BoxCollider>();
			new_col.size = bodie_collider_size[i];
		}
		
		///////////////////////////////////
		//Components
		
		List<Transform> all_comps = new List<Transform>();
		
		///////////////////////////////////
		//Component nodes
		int no_combine_obj_count = buf.ReadUInt16();

		// Each component node names the body it is attached to, by index into bodie_list.
		int[] workshop_component_bodie_index = new int[no_combine_obj_count];
		for(int i = 0; i < no_combine_obj_count; ++i)
		{
			workshop_component_bodie_index[i] = buf.ReadUInt16();
		}
		
		Vector3[] workshop_component_offsets = new Vector3[no_combine_obj_count];
		Vector3[] workshop_component_eulers = new Vector3[no_combine_obj_count];
		ReadVector3Array16bit(workshop_component_offsets,buf);
		ReadVector3Array16bit(workshop_component_eulers,buf);
		
		///////////////////////////////////
		//Component contents
		
		Transform[] new_no_combine_objects = new Transform[no_combine_obj_count];

		// Each component gets its holder, pose and content bytes. Its byte block is prefixed by a
		// signed int32 length, unlike the uint32 length used for meshes.
		for(int i = 0; i < no_combine_obj_count; ++i)
		{
			Transform no_combine_obj = Instantiate(empty_wscomponent,Vector3.zero,Quaternion.identity) as Transform;
			// Appends the index to the clone's existing name.
			no_combine_obj.gameObject.name += i.ToString();
			
			new_no_combine_objects[i] = no_combine_obj;
			
			no_combine_obj.parent = bodie_list[ workshop_component_bodie_index[i] ].bodie;
			// Local angles are relative to the parent body, while the position is a world point
			// taken from the fixed node.
			no_combine_obj.localEulerAngles = workshop_component_eulers[i];
			no_combine_obj.position = fixed_node.TransformPoint( workshop_component_offsets[i] );
			
			workshop_component new_components = no_combine_obj.gameObject.AddComponent<workshop_component>();
			
			int workshop_component_byte_count = buf.ReadInt32();
			new_components.ReadComponentFromBytes( buf.ReadBytes(workshop_component_byte_count) );
			
			// Random.value times 2, floored, is 0 or 1 for almost every draw, so the effect
			// appears about half the time, up to one unit away from the component.
			if( (int)Mathf.Floor(UnityEngine.Random.value*2f) == 1 )
			{
				Instantiate(creation_effect, no_combine_obj.position+UnityEngine.Random.insideUnitSphere, Quaternion.identity);
			}
			
			//YIELD VERY IMPORTANT
			//OR JOINT ERROR SOME OF THE TIME
			yield return new WaitForSeconds(0.1f);
			spawning = true;
			pers.last_spawning_time = Time.time;
			
			// Runs only after the 0.1 second wait.
			new_components.LoadFromFilename();
			
			//YIELD VERY IMPORTANT
			//OR JOINT ERROR SOME OF THE TIME
			yield return new WaitForEndOfFrame();
			
			//USES bodie.parent.isMine, OR network.isMine can result in false if client
			new_components.BroadcastMessage("MyVehicle",my_vehicle,SendMessageOptions.DontRequireReceiver);
			
			// all_comps keeps the file order, so the component indices in the joint sections
			// resolve against this list.
			all_comps.Add(no_combine_obj);
		}
		
		///////////////////////////////////
		//Hinge Joints
		
		int hinge_joint_count = buf.ReadUInt16();
		
		// Each joint has three uint16 values, read together per joint: the body holding the joint,
		// the connected body, and the owning component.
		Vector3[] hinge_anchors = new Vector3[hinge_joint_count];
		Vector3[] hinge_axiss = new Vector3[hinge_joint_count];
		
		int[] hinge_from_index = new int[hinge_joint_count];
		int[] hinge_to_index = new int[hinge_joint_count];
		int[] hinge_component_index = new int[hinge_joint_count];

		for(int i = 0; i < hinge_joint_count; ++i)
		{
			hinge_from_index[i] = buf.ReadUInt16();
			hinge_to_index[i] = buf.ReadUInt16();
			hinge_component_index[i] = buf.ReadUInt16();
		}
		
		// After the indices come anchors and axes as packed vectors. Then, for spring, motor and
		// limits in turn, comes a flag array followed by the matching settings array.
		ReadVector3Array16bit(hinge_anchors,buf);
		ReadVector3Array16bit(hinge_axiss,buf);
				
		bool[] hinge_usesprings = new bool[hinge_joint_count];
		JointSpring[] hinge_springs = new JointSpring[hinge_joint_count];
		
		ReadBoolArrayBytes(hinge_usesprings, buf);
		ReadJointSpringArrayBytes(hinge_springs, buf);
		
		bool[] hinge_usemotors = new bool[hinge_joint_count];
		JointMotor[] hinge_motors = new JointMotor[hinge_joint_count];
		
		ReadBoolArrayBytes(hinge_usemotors, buf);
		ReadJointMotorArrayBytes(hinge_motors, buf);
		
		bool[] hinge_uselimits = new bool[hinge_joint_count];
		JointLimits[] hinge_limits = new JointLimits[hinge_joint_count];
		
		ReadBoolArrayBytes(hinge_uselimits, buf);
		ReadJointLimitsArrayBytes(hinge_limits, buf);
		
		for(int i = 0; i < hinge_joint_count; ++i)
		{
			// The joint is added to the "from" body and connected to the rigidbody of the "to"
			// body.
			HingeJoint hinge_joint = bodie_list[hinge_from_index[i]].bodie.gameObject.AddComponent<HingeJoint>();
			
			hinge_joint.connectedBody = bodie_list[hinge_to_index[i]].bodie.rigidbody;
			hinge_joint.anchor = hinge_anchors[i];
			// Rounding removes packing error from the axis. For example, (0.998, 0.02, -0.01)
			// becomes (1, 0, 0).
			hinge_joint.axis = new Vector3(
					Mathf.Round(hinge_axiss[i].x),
					Mathf.Round(hinge_axiss[i].y),
					Mathf.Round(hinge_axiss[i].z)
			);
			
			hinge_joint.useSpring = hinge_usesprings[i];
			hinge_joint.spring = hinge_springs[i];
			
			hinge_joint.useMotor = hinge_usemotors[i];
			hinge_joint.motor = hinge_motors[i];
			
			hinge_joint.useLimits = hinge_uselimits[i];
			hinge_joint.limits = hinge_limits[i];
			
			// 65535 means the joint belongs to no component. Any other value hands the joint to
			// that component through JointEnlist.
			if(hinge_component_index[i] != ushort.MaxValue)
				all_comps[hinge_component_index[i]].SendMessage("JointEnlist",hinge_joint);
		}
		
		////////////////////////////////////
		//Spring joints
		
		int spring_joint_count = buf.ReadUInt16();
		
		// Uses the same three-index layout as the hinge joints, followed by the anchors.
		Vector3[] spring_anchors = new Vector3[spring_joint_count];
		
		int[] spring_from_index = new int[spring_joint_count];
		int[] spring_to_index = new int[spring_joint_count];
		int[] spring_component_index = new int[spring_joint_count];
		
		for(int i = 0; i < spring_joint_count; ++i)
		{
			spring_from_index[i] = buf.ReadUInt16();
			spring_to_index[i] = buf.ReadUInt16();
			spring_component_index[i] = buf.ReadUInt16();
		}
		
		ReadVector3Array16bit(spring_anchors,buf);
		
		// Four raw float arrays follow in order: spring, damper, minimum distance and maximum
		// distance.
		float[] spring_springs = new float[spring_joint_count];
		float[] spring_dampers = new float[spring_joint_count];
		float[] spring_mindist = new float[spring_joint_count];
		float[] spring_maxdist = new float[spring_joint_count];
		
		ReadFloatArray16bit(spring_springs,buf);
		ReadFloatArray16bit(spring_dampers,buf);
		ReadFloatArray16bit(spring_mindist,buf);
		ReadFloatArray16bit(spring_maxdist,buf);
		
		for(int i = 0; i < spring_joint_count; ++i)
		{
			SpringJoint spring_joint = bodie_list[spring_from_index[i]].bodie.gameObject.AddComponent<SpringJoint>();
			spring_joint.connectedBody = bodie_list[spring_to_index[i]].bodie.rigidbody;
			spring_joint.anchor = spring_anchors[i];
			
			spring_joint.spring = spring_springs[i];
			spring_joint.damper = spring_dampers[i];
			spring_joint.minDistance = spring_mindist[i];
			spring_joint.maxDistance =  spring_maxdist[i];
			
			if(spring_component_index[i] != ushort.MaxValue)
				all_comps[spring_component_index[i]].SendMessage("JointEnlist",spring_joint);
		}
		////////////////////////////////////
		//Character joints
		
		int char_joint_count = buf.ReadUInt16();
		
		// Uses the same three-index layout, then anchors and axes, then four soft limits per
		// joint: low twist, high twist, swing 1 and swing 2.
		Vector3[] char_anchors = new Vector3[char_joint_count];
		Vector3[] char_axiss = new Vector3[char_joint_count];
		
		int[] char_from_index = new int[char_joint_count];
		int[] char_to_index = new int[char_joint_count];
		int[] char_component_index = new int[char_joint_count];
		
		for(int i = 0; i < char_joint_count; ++i)
		{
			char_from_index[i] = buf.ReadUInt16();
			char_to_index[i] = buf.ReadUInt16();
			char_component_index[i] = buf.ReadUInt16();
		}
		
		ReadVector3Array16bit(char_anchors,buf);
		ReadVector3Array16bit(char_axiss,buf);
		
		SoftJointLimit[] char_lowtwistlimit = new SoftJointLimit[char_joint_count];
		SoftJointLimit[] char_hightwistlimit = new SoftJointLimit[char_joint_count];
		SoftJointLimit[] char_swing1limit = new SoftJointLimit[char_joint_count];
		SoftJointLimit[] char_swing2limit = new SoftJointLimit[char_joint_count];
		
		ReadSoftJointLimitsArrayBytes(char_lowtwistlimit, buf);
		ReadSoftJointLimitsArrayBytes(char_hightwistlimit, buf);
		ReadSoftJointLimitsArrayBytes(char_swing1limit, buf);
		ReadSoftJointLimitsArrayBytes(char_swing2limit, buf);
		
		for(int i = 0; i < char_joint_count; ++i)
		{
			CharacterJoint char_joint = bodie_list[char_from_index[i]].bodie.gameObject.AddComponent<CharacterJoint>();
			
			char_joint.connectedBody = bodie_list[char_to_index[i]].bodie.rigidbody;
			char_joint.anchor = char_anchors[i];
			char_joint.axis = char_axiss[i];
			
			char_joint.lowTwistLimit = char_lowtwistlimit[i];
			char_joint.highTwistLimit = char_hightwistlimit[i];
			char_joint.swing1Limit = char_swing1limit[i];
			char_joint.swing2Limit = char_swing2limit[i];
			
			if(char_component_index[i] != ushort.MaxValue)
				all_comps[char_component_index[i]].SendMessage("JointEnlist",char_joint);
		}
		
		
		///////////////////////////////////
		//Configurable joints
		
		int config_joint_count = buf.ReadUInt16();
		
		// Configurable joints carry the most data. After the indices come anchor, axis and
		// secondary axis. Then come six motion names (x, y, z and the three angular axes), five
		// soft limits, target position and velocity, x/y/z drives, target rotation, angular
		// velocity, rotation drive mode, three angular drives and the projection mode.
		Vector3[] config_anchors = new Vector3[config_joint_count];
		Vector3[] config_axiss = new Vector3[config_joint_count];
		Vector3[] config_secaxiss = new Vector3[config_joint_count];
		
		int[] config_from_index = new int[config_joint_count];
		int[] config_to_index = new int[config_joint_count];
		int[] config_component_index = new int[config_joint_count];
		
		ConfigurableJointMotion[] config_xmotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_ymotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_zmotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_angxmotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_angymotions = new ConfigurableJointMotion[config_joint_count];
		ConfigurableJointMotion[] config_angzmotions = new ConfigurableJointMotion[config_joint_count];
		
		// Only the indices are read per joint. Every other field is read as a whole array, one
		// after another.
		for(int i = 0; i < config_joint_count; ++i)
		{
			config_from_index[i] = buf.ReadUInt16();
			config_to_index[i] = buf.ReadUInt16();
			config_component_index[i] = buf.ReadUInt16();
		}
		
		ReadVector3Array16bit(config_anchors,buf);
		ReadVector3Array16bit(config_axiss,buf);
		ReadVector3Array16bit(config_secaxiss,buf);
		
		ReadJointMotionArrayBytes(config_xmotions, buf);
		ReadJointMotionArrayBytes(config_ymotions, buf);
		ReadJointMotionArrayBytes(config_zmotions, buf);
		ReadJointMotionArrayBytes(config_angxmotions, buf);
		ReadJointMotionArrayBytes(config_angymotions, buf);
		ReadJointMotionArrayBytes(config_angzmotions, buf);
		
		SoftJointLimit[] config_linearlimit = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_lowangularxlimits = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_highangularxlimits = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_angularylimits = new SoftJointLimit[config_joint_count];
		SoftJointLimit[] config_angularzlimits = new SoftJointLimit[config_joint_count];
		
		ReadSoftJointLimitsArrayBytes(config_linearlimit, buf);
		ReadSoftJointLimitsArrayBytes(config_lowangularxlimits, buf);
		ReadSoftJointLimitsArrayBytes(config_highangularxlimits, buf);
		ReadSoftJointLimitsArrayBytes(config_angularylimits, buf);
		ReadSoftJointLimitsArrayBytes(config_angularzlimits, buf);

		Vector3[] config_targetpositions = new Vector3[config_joint_count];
		Vector3[] config_targetvelocitys = new Vector3[config_joint_count];
		JointDrive[] config_xdrives = new JointDrive[config_joint_count];
		JointDrive[] config_ydrives = new JointDrive[config_joint_count];
		JointDrive[] config_zdrives = new JointDrive[config_joint_count];
		
		ReadVector3Array16bit(config_targetpositions, buf);
		ReadVector3Array16bit(config_targetvelocitys, buf);
		ReadJointDriveArrayBytes(config_xdrives, buf);
		ReadJointDriveArrayBytes(config_ydrives, buf);
		ReadJointDriveArrayBytes(config_zdrives, buf);
		
		Quaternion[] config_targetrotations = new Quaternion[config_joint_count];
		Vector3[] config_targetangvelocities = new Vector3[config_joint_count];
		RotationDriveMode[] config_rotationdrivemodes = new RotationDriveMode[config_joint_count];
		JointDrive[] config_angularxdrives = new JointDrive[config_joint_count];
		JointDrive[] config_angularyzdrives = new JointDrive[config_joint_count];
		JointDrive[] config_slerpdrives = new JointDrive[config_joint_count];
		
		ReadQuaternionArray16bit(config_targetrotations, buf);
		ReadVector3Array16bit(config_targetangvelocities, buf);
		ReadRotationDriveModeArrayBytes(config_rotationdrivemodes, buf);
		ReadJointDriveArrayBytes(config_angularxdrives, buf);
		ReadJointDriveArrayBytes(config_angularyzdrives, buf);
		ReadJointDriveArrayBytes(config_slerpdrives, buf);
		
		JointProjectionMode[] config_projectionmodes = new JointProjectionMode[config_joint_count];
		ReadProjectionModeArrayBytes(config_projectionmodes, buf);
		
		// Each array element at index i belongs to joint i, matching the order of the index
		// triples.
		for(int i = 0; i < config_joint_count; ++i)
		{
			ConfigurableJoint config_joint = bodie_list[config_from_index[i]].bodie.gameObject.AddComponent<ConfigurableJoint>();
			
			config_joint.connectedBody = bodie_list[config_to_index[i]].bodie.rigidbody;
			config_joint.anchor = config_anchors[i];
			config_joint.axis = config_axiss[i];
			config_joint.secondaryAxis = config_secaxiss[i];
			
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
			
			if(config_component_index[i] != ushort.MaxValue)
				all_comps[config_component_index[i]].SendMessage("JointEnlist",config_joint);
		}
		
		//no more reading
		buf.Close();
		
		///////////////////////////////////
		//Send all the bodie data
        foreach(Transform com in all_comps)
        {
        	// Runs only after every joint exists, so each component receives the full body array
        	// with its enlisted joints already in place.
        	com.SendMessage("SetBodies",bodie_list.ToArray());
        }
		
		// A frame passes between SetBodies and ApplyComponent.
		yield return new WaitForEndOfFrame();
		spawning = true;
		pers.last_spawning_time = Time.time;
		
		///////////////////////////////////
		//Apply components
		foreach(Transform com in all_comps)
        {
        	com.SendMessage("ApplyComponent");
        }
		
		///////////////////////////////////////
		//Wait for joints to take settings and apply
		yield return new WaitForEndOfFrame();
		// Three more frames pass before physics is switched on.
		spawning = true;
		pers.last_spawning_time = Time.time;
		
		yield return new WaitForEndOfFrame();
		spawning = true;
		pers.last_spawning_time = Time.time;
		
		yield return new WaitForEndOfFrame();
		spawning = true;
		pers.last_spawning_time = Time.time;
		
		/////////////////////////////////////////
		//Turn on physics
		foreach(Bodie bb in bodie_list)
		{
			// VelocityChange ignores mass, so every body gets a 1 unit per second upward kick as
			// it becomes dynamic.
			bb.bodie.rigidbody.isKinematic = false;
			bb.bodie.rigidbody.AddForce(Vector3.up,ForceMode.VelocityChange);
		}
		
		
		/////////////////////////////////////////
		//Send the mesh data to the quantum cube
		//which send it to the clients which spawns the network vehicle
		
		if(my_vehicle)
		{
			// The owner list and the list for other players are kept apart according to
			// my_vehicle.
			pers.SpawnedNewVehicle(bodie_list.ToArray() );
		}else
		{
			pers.SpawnedNewOtherVehicle(bodie_list.ToArray() );
		}
		
		////////////////////////////////////////////
		//Fix colliders and rendermeshes for unseable bodies
		if(!Network.isClient && !Network.isServer)
		{
			// Seats are made usable here only when playing offline.
			foreach(Bodie b in bodie_list)
			{
				foreach(hb_seat s in b.bodie.GetComponentsInChildren<hb_seat>())
				{
					s.MakeSeatable();
				}
			}
		}
		
		/////////////////////////////////////////
		//tell all the components that there gonna be start soon unless used
		//esp to start engines like balls
		foreach(Bodie bb in bodie_list)
		{
			// Every body must have a receiver for "FinishedSpawn", because this call does not pass
			// DontRequireReceiver.
			bb.bodie.SendMessage("FinishedSpawn");
		}
		
		/////////////////////////////////////////
		//Remove obj
		Destroy(fixed_node.gameObject);
		
		
		///////////////////////////////////
		//Mark that we have fined spawning
		spawning = false;
		pers.last_spawning_time = Time.time;
		
		//SEND BACK THE BODIES FOR THE MASTER SERVER TO SAVE
		//##############
		//IMPORTANT
		quantum_cube.SendMessage("FinishedSpawn",bodie_list.ToArray(),SendMessageOptions.DontRequireReceiver);
		//#################
	}
	
	/// <summary>
	/// The header holds three uint16 values: vertex count, triangle count and format. Positions
	/// follow as a packed Vector3 array. Format 2 or higher adds byte-packed normals, and format 3
	/// or higher adds packed UVs. Triangle indices come last as uint16 triplets.
	/// </summary>
	public Mesh ReadMesh(byte[] bytes)
	{
		// Anything shorter than 5 bytes cannot hold the header, so it returns null.
		if(bytes == null || bytes.Length < 5)
		{
			print("Invalid mesh file!");
			return null;
		}
		
		BinaryReader buf = new BinaryReader( new MemoryStream( bytes ) );
		
		//l. vertexcount
		//2. triangle count
		//3. format indicator
		
		int vertexcount = buf.ReadUInt16();
		int trianglecount = buf.ReadUInt16();
		int vertexformat = buf.ReadUInt16();
		
		// Counts up to 64000 vertices or triangles are accepted; ReadUInt16 itself can return up
		// to 65535.
		if (vertexcount < 0 || vertexcount > 64000)
		{
			print("Invalid vertex count in the mesh data!");
			return null;
		}
		
		if (trianglecount < 0 || trianglecount > 64000)
		{
			print("Invalid triangle count in the mesh data!");
			return null;
		}
		
		// Formats from 1 to 15 are accepted. Any format of 3 or more reads the same data as 3.
		if (vertexformat < 1 || vertexformat > 15)
		{
			print("Invalid vertex format in the mesh data!");
			return null;
		}
		
		Mesh msh = new Mesh();
		
		//Vertices
		Vector3[] verticles = new Vector3[vertexcount];
		ReadVector3Array16bit(verticles,buf);
		msh.vertices = verticles;
		
		if (vertexformat > 1)
		{
			//Normals
			Vector3[] normals = new Vector3[vertexcount];
			ReadVector3ArrayBytes(normals, buf);
			msh.normals = normals;
		}
		
		if (vertexformat > 2)
		{
			//texel
			Vector2[] texels = new Vector2[vertexcount];
			ReadVector2Array16bit(texels,buf);
			msh.uv = texels;
		}
		
		//triangles
		int[] tris = new int[trianglecount * 3];
		for (int i = 0; i < trianglecount; i++)
		{
			tris[i * 3] = buf.ReadUInt16();
			tris[i * 3 + 1] = buf.ReadUInt16();
			tris[i * 3 + 2] = buf.ReadUInt16();
		}
		msh.triangles = tris;
		buf.Close();
		
		// Normals are recomputed from the triangles, replacing any normals read from the stream.
		msh.RecalculateNormals();
		msh.RecalculateBounds();
		
		return msh;
	}
	
	/////////////////////////////////////////////////////
	//Read Misc
	private static void ReadJointMotionArrayBytes(ConfigurableJointMotion[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			int count = buf.ReadUInt16();
			byte[] bytes = new byte[count];
			for(int b = 0; b < count; ++b)
			{
				bytes[b] = buf.ReadByte();
			}
			
			string test = System.Text.Encoding.Unicode.GetString(bytes);
			
			switch(test)
			{
			case "Free":
				arr[i] = ConfigurableJointMotion.Free;
				break;
			case "Limited":
				arr[i] = ConfigurableJointMotion.Limited;
				break;
			case "Locked":
				arr[i] = ConfigurableJointMotion.Locked;
				break;
			}
		}
	}
	
	/// <summary>
	/// Uses the same text layout as the motion names, mapped to projection modes.
	/// </summary>
	private static void ReadProjectionModeArrayBytes(JointProjectionMode[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			int count = buf.ReadUInt16();
			byte[] bytes = new byte[count];
			for(int b = 0; b < count; ++b)
			{
				bytes[b] = buf.ReadByte();
			}
			string test = System.Text.Encoding.Unicode.GetString(bytes);
			
			switch(test)
			{
			case "None":
				arr[i] = JointProjectionMode.None;
				break;
			case "PositionAndRotation":
				arr[i] = JointProjectionMode.PositionAndRotation;
				break;
			case "PositionOnly":
				arr[i] = JointProjectionMode.PositionOnly;
				break;
			}
		}
	}
	
	/// <summary>
	/// Uses the same text layout, accepting only "Slerp" and "XYAndZ".
	/// </summary>
	private static void ReadRotationDriveModeArrayBytes(RotationDriveMode[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			int count = buf.ReadUInt16();
			byte[] bytes = new byte[count];
			for(int b = 0; b < count; ++b)
			{
				bytes[b] = buf.ReadByte();
			}
			
			string test = System.Text.Encoding.Unicode.GetString(bytes);
			
			switch(test)
			{
			case "Slerp":
				arr[i] = RotationDriveMode.Slerp;
				break;
			case "XYAndZ":
				arr[i] = RotationDriveMode.XYAndZ;
				break;
			}
		}
	}
	
	/// <summary>
	/// Each drive is a mode name in text, followed by three raw floats: position spring, position
	/// damper and maximum force.
	/// </summary>
	private static void ReadJointDriveArrayBytes(JointDrive[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			int count = buf.ReadUInt16();
			byte[] bytes = new byte[count];
			for(int b = 0; b < count; ++b)
			{
				bytes[b] = buf.ReadByte();
			}
			string test = System.Text.Encoding.Unicode.GetString(bytes);
			
			switch(test)
			{
			case "None":
				arr[i].mode = JointDriveMode.None;
				break;
			case "Position":
				arr[i].mode = JointDriveMode.Position;
				break;
			case "PositionAndVelocity":
				arr[i].mode = JointDriveMode.PositionAndVelocity;
				break;
			case "Velocity":
				arr[i].mode = JointDriveMode.Velocity;
				break;
			}

			arr[i].positionSpring = buf.ReadSingle();
			arr[i].positionDamper = buf.ReadSingle();
			arr[i].maximumForce = buf.ReadSingle();
		}
	}
	
	/// <summary>
	/// Three raw floats per element: spring, damper and target position.
	/// </summary>
	private static void ReadJointSpringArrayBytes(JointSpring[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			arr[i].spring = buf.ReadSingle();
			arr[i].damper = buf.ReadSingle();
			arr[i].targetPosition = buf.ReadSingle();
		}
	}
	
	/// <summary>
	/// Two raw floats, then a uint16 flag where 0 means no free spin and any other value means free
	/// spin.
	/// </summary>
	private static void ReadJointMotorArrayBytes(JointMotor[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			arr[i].targetVelocity = buf.ReadSingle();
			arr[i].force = buf.ReadSingle();
			
			int count = buf.ReadUInt16();
			arr[i].freeSpin = true;
			if(count == 0) arr[i].freeSpin = false;
		}
	}
	
	private static void ReadJointLimitsArrayBytes(JointLimits[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			arr[i].min = buf.ReadSingle();
			arr[i].minBounce = buf.ReadSingle();
			arr[i].max = buf.ReadSingle();
			arr[i].maxBounce = buf.ReadSingle();
		}
	}
	
	private static void ReadSoftJointLimitsArrayBytes(SoftJointLimit[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			arr[i].limit = buf.ReadSingle();
			arr[i].bounciness = buf.ReadSingle();
			arr[i].spring = buf.ReadSingle();
			arr[i].damper = buf.ReadSingle();
		}
	}
	
	/// <summary>
	/// Each flag is a uint16 value. 0 gives false, and 1 or any other value gives true.
	/// </summary>
	private static void ReadBoolArrayBytes(bool[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			arr[i] = true;
			int count = buf.ReadUInt16();
			if(count == 0) arr[i] = false;
		}
	}
	
	/// <summary>
	/// Each string is a uint16 byte count followed by that many bytes of UTF-16 little-endian text.
	/// </summary>
	private static void ReadStringArrayBytes(string[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			int count = buf.ReadUInt16();
			byte[] bytes = new byte[count];
			for(int j = 0; j < bytes.Length; ++ j)
			{
				bytes[j] = buf.ReadByte();
			}
			
			arr[i] = System.Text.Encoding.Unicode.GetString(bytes);
		}
	}
	
	//Read Vector3
	private static void ReadVector3ArrayBytes(Vector3[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		for(i = 0; i < l; ++i)
		{
			byte x = buf.ReadByte();
			byte y = buf.ReadByte();
			byte z = buf.ReadByte();
			
			float x2 = (x-128f)/127f;
			float y2 = (y-128f)/127f;
			float z2 = (z-128f)/127f;
			
			arr[i] = new Vector3(x2,y2,z2);
		}
	}
	
	/// <summary>
	/// The header stores min and max per axis as six floats (24 bytes), followed by three uint16
	/// values per vector. An empty array reads nothing, not even the header, so the writer must
	/// leave the header out when the count is zero.
	/// </summary>
	private static void ReadVector3Array16bit(Vector3[] arr, BinaryReader buf)
	{
		int i,l = arr.Length;
		if(l == 0) return;
		
		Vector3 min; Vector3 max;

		min.x = buf.ReadSingle();
		max.x = buf.ReadSingle();
		min.y = buf.ReadSingle();
		max.y = buf.ReadSingle();
		min.z = buf.ReadSingle();
		max.z = buf.ReadSingle();
		
		for(i = 0; i < l; ++i)
		{
			ushort x = buf.ReadUInt16();
			ushort y = buf.ReadUInt16();
			ushort z = buf.ReadUInt16();
			
			// A value q maps to q/65535 of the span above min. For example, with min -2 and max 2,
			// 65535 gives 2 and 0 gives -2.
			float x2 = ((float)x/65535f)*(max.x-min.x) + min.x;
			float y2 = ((float)y/65535f)*(max.y-min.y) + min.y;
			float z2 = ((float)z/65535f)*(max.z-min.z) + min.z;
			
			arr[i] = new Vector3(x2,y2,z2);
		}
	}
	
	//Read Vector2
		private static void ReadVector2Array16bit(Vector2[] arr, BinaryReader buf)
	{
		// Uses the same scheme as the Vector3 version with two axes: a 16-byte header, then 4
		// bytes per vector.
		int i,l = arr.Length;
		
		if(l == 0) return; //fuck empty array
		
		Vector2 min; Vector2 max;
		min.x = buf.ReadSingle();
		max.x = buf.ReadSingle();
		min.y = buf.ReadSingle();
		max.y = buf.ReadSingle();

		for(i = 0; i < l; ++i)
		{
			ushort x = buf.ReadUInt16();
			ushort y = buf.ReadUInt16();
			
			float x2 = ((float)x/65535f)*(max.x-min.x) + min.x;
			float y2 = ((float)y/65535f)*(max.y-min.y) + min.y;
			
			arr[i] = new Vector2(x2,y2);
		}
	}
	
	//Read Quaternions
	private static void ReadQuaternionArray16bit(Quaternion[] arr, BinaryReader buf)
	{
		// Four raw floats (x, y, z, w) per rotation, with no range header, so each takes 16 bytes.
		int i,l = arr.Length;
		if(l == 0) return; //fuck empty array
		
		for(i = 0; i < l; ++i)
		{
			float x = buf.ReadSingle();
			float y = buf.ReadSingle();
			float z = buf.ReadSingle();
			float w = buf.ReadSingle();
			
			arr[i] = new Quaternion(x,y,z,w);
		}
	}
	
	//Read Float
	private static void ReadFloatArray16bit(float[] arr, BinaryReader buf)
	{
		// Each element is a raw 4-byte float with no range header.
		int i,l = arr.Length;
		if(l == 0) return; //fuck empty array
		
		for(i = 0; i < l; ++i)
		{
			arr[i] = buf.ReadSingle();
		}
	}
}
