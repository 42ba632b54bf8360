// J21-J23, J25: the main creator, configurable components, cockpit widgets and spawning a baked vehicle in the world.
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class CreatorTests : GameTest {
	// The Cparts (and their Dparts) joined in this order and baked by the vehicle assembler into Vehicles/t.txt.
	static Workshop Vehicle (params string[] cparts) {
		// Each value reads "<type> <id> [value]". A value left out, as with "string ID", starts as
		// "-" until an ID is given.
		WorkshopScene.CpartPrefab("wheel", "string HBname Wheel", "string filename wheel_dp", "float brake_force 500", "string ID");
		WorkshopScene.CpartPrefab("tank", "string HBname FuelTank", "string filename tank_dp", "link consumers-engine-jetengine-thruster", "string ID");
		WorkshopScene.CpartPrefab("engine", "string HBname Engine", "string filename engine_dp", "string ID",
			"drawlink gear-seat_cam", "drawdata gear wd_engine_gear*Center*10*20*1*1");
		WorkshopScene.CpartPrefab("seat", "string HBname Player", "string filename seat_dp", "drawscreen screen", "string ID");
		WorkshopScene.CpartPrefab("battery", "string HBname Battery", "string filename battery_dp", "link consumers-motor-user", "string ID");
		CreatorScene.Dpart("wheel_dp"); CreatorScene.Dpart("tank_dp"); CreatorScene.Dpart("engine_dp", "engine"); CreatorScene.Dpart("seat_dp", "seat_cam");
		CreatorScene.Dpart("battery_dp", "Untagged", typeof(hb_battery));
		GameObject motor = CreatorScene.Dpart("motor_dp", "Untagged", typeof(hb_motor));
		motor.GetComponent<hb_motor>().onoff_indicator = Child(motor, "indicator").transform;
		// a joint Cpart: its hinge holds an arm (joint_mapper) with a motor, that the assembler bakes as a second body
		GameObject hinge = WorkshopScene.CpartPrefab("hinge", "string HBname Hinge", "string ID");
		// Both the Cpart and its hinge_component carry the "joint" tag.
		hinge.tag = hinge.transform.Find("hinge_component").gameObject.tag = "joint";
		GameObject arm = Child(hinge, "arm", typeof(Rigidbody), typeof(joint_mapper));
		Child(arm, "motor_component", typeof(workshop_component)).GetComponent<workshop_component>().values = new[] { "string HBname Motor", "string filename motor_dp", "string ID" };
		// default_pos is given the same point the arm sits at.
		arm.transform.localPosition = arm.GetComponent<joint_mapper>().default_pos = new Vector3(0f, 0f, -1f);
		HingeJoint hj = hinge.AddComponent<HingeJoint>();
		// The tests later read the max limit of 45 back from the baked and spawned joints.
		hj.connectedBody = arm.rigidbody; hj.axis = Vector3.up; hj.useLimits = true; hj.limits = new JointLimits { min = -30f, max = 45f };
		WorkshopScene.WriteVehicle("t", Link, cparts);
		Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "t", "Loadouts"));
		return WorkshopScene.current;
	}
	// Before the bake, a battery is linked to feed the arm's motor, as the main creator would link it.
	static void Link (Workshop w) {
		Transform battery = w.vcc.vehicle_container.Find("type3_ycsf_battery/battery_component"), motor = w.vcc.vehicle_container.Find("arm/motor_component");
		// A vehicle without a battery is left unlinked.
		if (battery != null) battery.GetComponent<workshop_component>().SetValue("consumers-motor-user", motor.GetComponent<workshop_component>().GetValue("ID"));
	}
	static bool Holds (string file, params string[] triple) {
		MemoryStream m = new MemoryStream();
		// Each string is written as its UTF-16 byte count, then a zero byte, then its UTF-16LE
		// bytes. For example, "float" gives 10, 0 and then 10 bytes.
		foreach (string s in triple) { byte[] b = Encoding.Unicode.GetBytes(s); m.WriteByte((byte)b.Length); m.WriteByte(0); m.Write(b, 0, b.Length); }
		// Latin1 maps every byte to one char, so Contains becomes a byte-sequence search in the
		// file.
		return Encoding.Latin1.GetString(File.ReadAllBytes(file)).Contains(Encoding.Latin1.GetString(m.ToArray()));
	}

	[Fact]
	public void MainCreatorLoadsSelectsEditsLinksTestsPhysicsAndBakes () {
		Workshop w = Vehicle("wheel", "tank", "wheel", "engine");
		main_controler mc = CreatorScene.MainCreator(w);
		w.ws.SwitchToMainCreator();
		Engine.RunFrames(20);
		Rigidbody body = mc.main_container.GetComponentInChildren<Rigidbody>();
		Assert.True(body.isKinematic);
		Assert.Equal(4, mc.main_container.GetComponentsInChildren<workshop_component>().Length);
		Transform wheel_a = CreatorScene.Selector(mc, "Wheel"), wheel_c = CreatorScene.Selector(mc, "Wheel", 1);
		Assert.NotNull(wheel_a.collider);

		// a wheel, then the tank and the other wheel with Shift: the settings panel shows the wheels' brake force
		WorkshopScene.Click(wheel_a.position);
		// Holding Shift adds the next clicks to the current selection instead of replacing it.
		Engine.SetKey("left shift", true);
		WorkshopScene.Click(CreatorScene.Selector(mc, "FuelTank").position);
		WorkshopScene.Click(wheel_c.position);
		Engine.SetKey("left shift", false);
		// One Step lets the settings panel be rebuilt for the selection before it is read.
		Engine.Step();
		setting_applyer brake = CreatorScene.Setting(mc, "brake_force");
		Assert.Equal("500", brake.GetComponent<UIInput>().text);

		// typing 700 sets it on both wheels (one selection group) and rewrites the loadout
		brake.GetComponent<UIInput>().text = "700";
		brake.SendMessage("OnInputSet");
		Engine.RunFrames(2);
		Assert.Equal("700", wheel_a.parent.GetComponent<workshop_component>().GetValue("brake_force"));
		Assert.Equal("700", wheel_c.parent.GetComponent<workshop_component>().GetValue("brake_force"));
		string loadout = Path.Combine(pdp, "t", "Loadouts", "loadout.txt");
		Assert.True(Holds(loadout, "float", "brake_force", "700"));

		// linking the tank's consumers to the engine stores the engine's ID
		CreatorScene.Setting(mc, "consumers").SendMessage("OnLink");
		// After OnLink, the next click on a component picks the link's target.
		Transform engine = CreatorScene.Selector(mc, "Engine").parent;
		WorkshopScene.Click(engine.position);
		Engine.Step();
		workshop_component tank = CreatorScene.Selector(mc, "FuelTank").parent.GetComponent<workshop_component>();
		Assert.Equal(engine.GetComponent<workshop_component>().GetValue("ID"), tank.GetValue("consumers-engine-jetengine-thruster"));

		// test physics: the bodies turn dynamic and fall under the workshop's gravity, then are put back kinematic where they were
		GameObject phy = GameTest.Make("phy_button"); GameTest.Child(phy, "BackgroundB", typeof(UISlicedSprite));
		// The position is taken before physics runs, so that the exact restore can be checked.
		Vector3 at = body.position;
		mc.TogglePhysics(phy);
		Engine.Run(0.3f);
		Assert.False(body.isKinematic);
		Vector3 fell = body.position - at;
		Assert.True(fell.y < -1f && new Vector2(fell.x, fell.z).magnitude < 0.01f, "moved by " + fell);
		Assert.Equal(new Vector3(0f, -20f, 0f), Physics.gravity);
		Assert.Equal("phy_button_on", phy.transform.Find("BackgroundB").GetComponent<UISlicedSprite>().spriteName);
		mc.TogglePhysics(phy);
		Assert.True(body.isKinematic);
		Assert.Equal(at, body.position);

		// baking writes the edited and linked values into the vehicle file
		string file = Path.Combine(pdp, "t", "Vehicles", "t.txt");
		// Before baking, the vehicle file does not yet hold the edit.
		Assert.False(Holds(file, "float", "brake_force", "700"));
		mc.ApplyLoadouts();
		Engine.RunFrames(20);
		Assert.False(mc.forgot_to_bake);
		Assert.True(Holds(file, "float", "brake_force", "700"));
		Assert.True(Holds(file, "link", "consumers-engine-jetengine-thruster", tank.GetValue("consumers-engine-jetengine-thruster")));
	}

	// J25: the world, with the in-game player (tagged, its menu_camera), its quantum cube and the camera's game_controler.
	static quantum_cube_controler World (out game_controler gc) {
		game_controler g = null; quantum_cube_controler q = null;
		Engine.RegisterLevel("world", () => {
			GameObject cam = Build("Main Camera", go => {
				go.tag = "MainCamera"; go.AddComponent<Camera>();
				g = go.AddComponent<game_controler>();
				g.fixed_node_prefab = Engine.Prefab("fixed_node").transform;
				GameObject bodie = Engine.Prefab("empty_bodie");
				bodie.AddComponent<MeshFilter>(); bodie.AddComponent<MeshRenderer>(); bodie.AddComponent<Rigidbody>();
				g.empty_bodie = bodie.transform;
				g.empty_wscomponent = Engine.Prefab("empty_wscomponent").transform;
				g.creation_effect = Engine.Prefab("creation_effect").transform;
			});
			player_controler pc = SeatTests.Player();
			pc.current_vehicle_name = "t";
			GameObject cube = Engine.Prefab("throwable_quantum_cube");
			cube.tag = "quantum_cube";
			cube.AddComponent<Rigidbody>(); cube.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
			quantum_cube qc = cube.AddComponent<quantum_cube>();
			qc.fail_effect = Engine.Prefab("fail_effect").transform;
			qc.check_layer = 1 << LayerMask.NameToLayer("ground");
			q = Build("quantum_cube", go => {
				quantum_cube_controler c = go.AddComponent<quantum_cube_controler>();
				c.player_code = pc; c.throwable_quantum_cube = cube.transform; c.throw_force = 500f;
				c.throw_pivot = Child(go, "throw_pivot").transform;
			}).GetComponent<quantum_cube_controler>();
			q.transform.position = new Vector3(0f, 2f, 0f);
		});
		Application.LoadLevel("world");
		Engine.RunFrames(2);
		gc = g;
		return q;
	}

	[Fact]
	public void QuantumCubeThrowSpawnsTheBakedVehicleWhereItLands () {
		Vehicle("seat", "wheel", "tank", "hinge");
		quantum_cube_controler q = World(out game_controler gc);
		q.EnableUse();
		q.Fire();
		Transform cube = q.cur_cube;
		Vector3 landed = Vector3.zero;
		// The loop steps until the cube turns kinematic on landing, recording its last position
		// before that, for at most 300 steps.
		for (int i = 0; i < 300 && !cube.rigidbody.isKinematic; i++) { landed = cube.position; Engine.Step(); }
		// It then waits up to 600 steps for the cube to be destroyed as the vehicle spawns.
		for (int i = 0; i < 600 && cube != null; i++) Engine.Step();
		Assert.True(cube == null);
		// Bodies are named by vehicle and index: "t_0" is the main body and "t_1" is the arm the
		// hinge joins.
		GameObject body = GameObject.Find("t_0");
		Assert.True(Vector3.Distance(landed, body.transform.position) < 3f);
		Assert.False(body.rigidbody.isKinematic);
		Assert.Equal(4, body.GetComponentsInChildren<workshop_component>().Length);
		Assert.NotNull(body.transform.GetComponentInChildren<BoxCollider>());
		Assert.Equal(LayerMask.NameToLayer("vehicle_phy"), body.GetComponentInChildren<BoxCollider>().gameObject.layer);
		Assert.Single(GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>().vehicle_list);
		// the hinge joins the arm's body to the main body with its settings, enlisted to the hinge's component
		HingeJoint hinge = body.GetComponent<HingeJoint>();
		// The arm's body is found under the name "t_1", the index-1 body of vehicle "t".
		Assert.Equal(GameObject.Find("t_1").rigidbody, hinge.connectedBody);
		Assert.Equal(Vector3.down, hinge.axis);   // the part is turned over where it joins the node
		Assert.True(hinge.useLimits);
		Assert.Equal(45f, hinge.limits.max);
		// Index 3 is the hinge, the fourth of "seat", "wheel", "tank" and "hinge".
		Assert.Equal(hinge, body.GetComponentsInChildren<workshop_component>()[3].enlisted_joint);

		// no such vehicle: the cube is told FailedSpawn, shows its fail effect and goes
		GameObject other = (Object.Instantiate(q.throwable_quantum_cube) as Transform).gameObject;
		gc.SpawnVehicle("nothing", other.transform);
		Engine.Step();
		Assert.True(other == null);
		Assert.NotNull(GameObject.Find("fail_effect(Clone)"));
	}

	[Fact]
	public void TestDriveLoadsTheCurrentVehicle () {
		Vehicle("seat", "battery", "hinge");
		Engine.RegisterLevel("test_drive", () => Build("spawner", go => {
			temp_vehicle_spawner s = go.AddComponent<temp_vehicle_spawner>();
			s.cam = Build("Main Camera", c => {   // the level's camera, with the workshop's (sleeping) controler and its cockpit layout panel
				c.tag = "MainCamera"; c.AddComponent<Camera>(); c.AddComponent<Rigidbody>();
				// The workshop's controler is disabled, so its Update never runs in the test-drive
				// level.
				workshop_controler ws = c.AddComponent<workshop_controler>(); ws.enabled = false; ws.menu_camera = c.transform;
				CreatorScene.WidgetPanel(new Workshop { menu = c }, go.transform);
			}).transform;
			s.fixed_node = Child(go, "fixed_node").transform;
			GameObject chassis = Engine.Prefab("empty_chassis");
			chassis.AddComponent<MeshFilter>(); chassis.AddComponent<MeshCollider>(); chassis.AddComponent<Rigidbody>();
			s.empty_chassis = chassis.transform;
			s.empty_gameObject = Engine.Prefab("empty_gameObject").transform;
		}));
		Application.LoadLevel("test_drive");
		Engine.Run(1.5f);
		temp_vehicle_spawner sp = Object.FindObjectOfType<temp_vehicle_spawner>();
		Assert.Equal(4, sp.GetComponentsInChildren<workshop_component>().Length);
		// Once spawned, the level's camera hangs under the seat-tagged object.
		Assert.Equal(GameObject.FindGameObjectWithTag("seat_cam").transform, sp.cam.parent);
		Assert.Equal(45f, sp.GetComponentInChildren<HingeJoint>().limits.max);   // read past the joint's component index
		Assert.Equal(Object.FindObjectOfType<hb_battery>(), Assert.Single(Object.FindObjectOfType<hb_motor>().batteries));   // the battery feeds the arm's motor
		Assert.Equal(new Vector3(0f, -20f, 0f), Physics.gravity);
	}

	// J22: a part object on a body, as the spawners make it: values set, given an ID, its Dpart loaded under it.
	static workshop_component Part (GameObject body, params string[] values) {
		workshop_component wc = Child(body, "part", typeof(workshop_component)).GetComponent<workshop_component>();
		wc.values = values;
		// The ID is given before other parts are made, because the engine and tank values below
		// link to it.
		wc.InitializeWithID();
		wc.LoadFromFilename();
		wc.SetBodies(new[] { new Bodie { bodie = body.transform } });
		return wc;
	}

	[Fact]
	public void ComponentValuesBytesDpartsAndWiring () {
		Build("persistant", go => { go.tag = "persistant"; AddInput(go); });
		Build("Main Camera", go => {
			go.tag = "MainCamera"; go.AddComponent<Camera>();
			workshop_controler ws = go.AddComponent<workshop_controler>(); ws.enabled = false; ws.menu_camera = go.transform;
		});
		GameObject body = Build("body", go => go.AddComponent<Rigidbody>().isKinematic = true);
		GameObject wheel_dp = CreatorScene.Dpart("wheel_dp", "wheel", typeof(WheelCollider), typeof(hb_wheel));
		wheel_dp.GetComponent<hb_wheel>().wheel = wheel_dp.GetComponent<WheelCollider>();
		wheel_dp.GetComponent<hb_wheel>().wheel_pivot = wheel_dp.transform;
		CreatorScene.Dpart("engine_dp", "engine", typeof(hb_engine)).GetComponent<hb_engine>().gear_ratio = new[] { 3f, 2f };
		CreatorScene.Dpart("tank_dp", "Untagged", typeof(hb_fuel_tank)).GetComponent<hb_fuel_tank>().fuel = 50f;

		string[] wheel_values = { "string HBname Wheel", "string filename wheel_dp", "float brake_force 20000", "string ID" };
		workshop_component defaults = Make("defaults", typeof(workshop_component)).GetComponent<workshop_component>();
		defaults.values = wheel_values;
		defaults.Initialize();
		// The value "string ID", written with no value, initializes to "-".
		Assert.Equal(new[] { "Wheel", "wheel_dp", "20000", "-" }, defaults.vals);

		workshop_component wheel = Part(body, wheel_values);
		workshop_component engine = Part(body, "string HBname CombustionEngine", "string filename engine_dp", "link wheels-wheel " + wheel.GetValue("ID"), "string ID");
		workshop_component tank = Part(body, "string HBname FuelTank", "string filename tank_dp", "link consumers-engine-jetengine-thruster " + engine.GetValue("ID"), "string ID");
		// InitializeWithID replaces the "-", and each part gets its own ID.
		Assert.NotEqual("-", wheel.GetValue("ID"));
		Assert.NotEqual(wheel.GetValue("ID"), engine.GetValue("ID"));
		Assert.NotNull(wheel.transform.Find("wheel_dp(Clone)").GetComponent<hb_wheel>());

		// bytes round-trip: each value's type and id, and its current value
		defaults.ReadComponentFromBytes(tank.WriteComponentToBytes());
		// The value at index 2 keeps its type and link id through the byte round-trip.
		Assert.Equal("link consumers-engine-jetengine-thruster", defaults.values[2]);
		Assert.Equal(tank.vals, defaults.vals);

		// applied: the brake force clamped into the wheel, the wheel given to the engine, the tank feeding the engine
		foreach (workshop_component c in new[] { wheel, engine, tank }) c.SendMessage("ApplyComponent");
		Engine.RunFrames(3);
		// The brake force of 20000 comes back clamped to 10000, both in the value and in the
		// wheel.
		Assert.Equal("10000", wheel.GetValue("brake_force"));
		Assert.Equal(10000f, wheel.GetComponentInChildren<hb_wheel>().brake_torque);
		hb_engine motor = engine.GetComponentInChildren<hb_engine>();
		Assert.Equal(new[] { wheel.GetComponentInChildren<WheelCollider>() }, motor.wheels);
		Assert.Equal(new[] { tank.GetComponentInChildren<hb_fuel_tank>() }, motor.fueltanks);
	}

	[Fact]
	public void CockpitLayoutPlacesDragsAndSavesAGauge () {
		Workshop w = Vehicle("seat", "hinge", "tank", "engine");
		CreatorScene.Widget<wd_engine_gear>("wd_engine_gear");
		CreatorScene.Dpart("seat_dp", "seat_cam", typeof(hb_seat), typeof(AudioSource));
		hb_engine motor = CreatorScene.Dpart("engine_dp", "engine", typeof(hb_engine)).GetComponent<hb_engine>();
		motor.gear_ratio = new[] { 3f, 2f }; motor.engine_exhausts = new ParticleSystem[0];
		main_controler mc = CreatorScene.MainCreator(w);
		w.ws.SwitchToMainCreator();
		Engine.RunFrames(20);
		Transform seat = CreatorScene.Selector(mc, "Player"), engine = CreatorScene.Selector(mc, "Engine");
		workshop_component engine_c = engine.parent.GetComponent<workshop_component>();

		// the engine's gear gauge is drawn on the seat's screen
		WorkshopScene.Click(engine.position);
		Engine.Step();
		CreatorScene.Setting(mc, "gear").SendMessage("OnLink");
		WorkshopScene.Click(seat.parent.position);
		// The drawlink id "gear-seat_cam" now holds the seat's ID.
		Assert.Equal(seat.parent.GetComponent<workshop_component>().GetValue("ID"), engine_c.GetValueWithType("gear-seat_cam", "drawlink"));

		// editing the seat's screen places the gauge where its drawdata says
		WorkshopScene.Click(seat.position);
		Engine.Step();
		CreatorScene.Setting(mc, "screen").SendMessage("OnDrawEdit");
		Engine.RunFrames(2);
		widget_controler wc = mc.widget_panel.GetComponent<widget_controler>();
		Transform gauge = Assert.Single(wc.widgets);
		Assert.Equal(wc.widget_container.Find("Center/Panel"), gauge.parent);
		Assert.Equal(new Vector3(10f, 20f, 0f), gauge.localPosition);
		Assert.Equal(engine.parent, gauge.GetComponent<ind_widget>().GetWidgetTarget());

		// pressed and dragged over the panel it moves; applying the layout writes its drawdata
		UICamera.hoveredObject = gauge.gameObject;
		// With the gauge set as hovered, the press and drag below land on it.
		Engine.SetMousePosition(new Vector3(100f, 100f, 0f));
		gauge.Find("widget_work_face").SendMessage("OnClick");
		Engine.SetKey("mouse 0", true);
		Engine.SetMousePosition(new Vector3(130f, 140f, 0f));
		Engine.Step();
		Engine.SetKey("mouse 0", false);
		Engine.Step();
		// The drag moves the mouse from (100, 100) to (130, 140), a shift of (30, 40), which takes
		// the gauge from (10, 20) to (40, 60).
		Assert.Equal(new Vector3(40f, 60f, 0f), gauge.localPosition);
		mc.ApplyLayoutSettings();
		// The new position is written into the drawdata; the align and the trailing "1*1" are
		// kept.
		Assert.Equal("wd_engine_gear*Center*40*60*1*1", engine_c.GetValueWithType("gear", "drawdata"));

		// baked and spawned in the world: seated, the player sees the gauge where it was laid out, reading the engine's gear
		mc.ApplyLoadouts();
		Engine.RunFrames(20);
		quantum_cube_controler q = World(out game_controler gc);
		gc.SpawnVehicle("t", Object.Instantiate(q.throwable_quantum_cube) as Transform);
		Engine.Run(1f);
		Transform panel = q.player_code.menu_camera.Find("WidgetPanel/Center/Panel");
		Assert.Equal(1, panel.childCount);   // the baked layout's gauge, made at spawn, hidden until someone sits
		Assert.False(panel.GetChild(0).gameObject.activeSelf);
		hb_seat seat_cam = Object.FindObjectOfType<hb_seat>();
		seat_cam.SendMessage("ExecuteAction");
		Engine.RunFrames(2);
		Transform shown = Assert.Single(seat_cam.transform.parent.GetComponent<workshop_component>().widgets);
		Assert.Equal(panel, shown.parent);
		Assert.True(shown.gameObject.activeSelf);
		Assert.Equal(new Vector3(40f, 60f, 0f), shown.localPosition);
		Assert.Equal("N", shown.GetComponent<wd_engine_gear>().label.text);
		// A cur_gear of -1 reads as "R" on the gauge.
		Object.FindObjectOfType<hb_engine>().cur_gear = -1;
		Engine.Step();
		Assert.Equal("R", shown.GetComponent<wd_engine_gear>().label.text);
	}
}
