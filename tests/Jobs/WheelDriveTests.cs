// J36: combustion engine, electric motor, wheels and steering wheel joined to a body through the workshop.
using UnityEngine;
using Xunit;

public class WheelDriveTests : GameTest {
	// The wheel Dpart: hb_wheel steering its axal, the WheelCollider on the axal, a stock tire under axal/pivot.
	static GameObject WheelDpart () {
		GameObject d = Engine.Prefab("wheel");
		hb_wheel w = d.AddComponent<hb_wheel>();
		GameObject axal = Child(d, "axal", typeof(WheelCollider));
		Child(Child(axal, "pivot"), "stock_tire", typeof(MeshRenderer));
		// The axal is both the WheelCollider and the steering pivot, so steering angles are read
		// from its local y rotation.
		w.wheel = axal.GetComponent<WheelCollider>();
		w.wheel_pivot = axal.transform;
		return d;
	}

	[Fact]
	public void EngineAndMotorDriveTheirWheelsWheelsSteerAndBrake () {
		PartRig rig = new PartRig();
		rig.body.transform.position = new Vector3(0f, 0.5f, 0f);
		Make("ground", typeof(BoxCollider)).transform.position = new Vector3(0f, -0.5f, 0f);
		GameObject tire = Engine.Prefab("offroad");
		tire.AddComponent<wheel_tire>();
		// Registered as Wheels/offroad, the name the wheels' wheeltype value uses; its clone must
		// replace stock_tire under axal/pivot.
		Engine.RegisterResource("Wheels/offroad", tire);
		GameObject[] wheels = new GameObject[4];
		// Only wheels 0 and 1 (i < 2) can steer, each up to 20°; all four brake with force 1000.
		for (int i = 0; i < 4; i++)
			wheels[i] = rig.AddPart("Wheel", WheelDpart(), "wheeltype wheel_type offroad", "bool can_steer " + (i < 2), "float max_angle 20",
				"bool left_wheel false", "float brake_force 1000", "inputaxal steer_input AxisHorizontal1", "input brake_input Brake");
		GameObject ed = Engine.Prefab("engine");
		ed.AddComponent<hb_engine>().gear_ratio = new[] { 1f, 2f, 1f };
		// The wheels value lists wheels 0 and 1 by their IDs as "id-id"; the motor below takes
		// wheels 2 and 3 the same way.
		GameObject engine = rig.AddPart("CombustionEngine", ed, "input activation_input Activate1", "inputaxal throttle_input AxisVertical1",
			"input gear_up GearUp", "input gear_down GearDown", "string wheels-wheel " + Id(wheels[0]) + "-" + Id(wheels[1]));
		GameObject md = Engine.Prefab("motor");
		md.AddComponent<hb_motor>().gear_ratio = new[] { 1f, 2f };
		md.GetComponent<hb_motor>().onoff_indicator = Child(md, "indicator").transform;
		GameObject motor = rig.AddPart("Motor", md, "input activation_input Activate1", "inputaxal throttle_input AxisVertical1",
			"input gear_up GearUp", "input gear_down GearDown", "float global_gear_ratio 1", "string wheels-wheel " + Id(wheels[2]) + "-" + Id(wheels[3]));
		GameObject sd = Engine.Prefab("steering_wheel");
		sd.AddComponent<hb_stearingwheel>();
		GameObject steering = rig.AddPart("SteeringWheel", sd, "inputaxal steer_input AxisHorizontal1");
		rig.AddFuelTank(100f, engine);
		hb_battery battery = rig.AddBattery(60f, motor);
		Engine.Run(0.1f);
		rig.ActivateInput();
		WheelCollider front = wheels[0].GetComponentInChildren<WheelCollider>(), rear = wheels[2].GetComponentInChildren<WheelCollider>();
		hb_engine e = engine.GetComponentInChildren<hb_engine>();
		hb_motor m = motor.GetComponentInChildren<hb_motor>();

		Assert.NotNull(wheels[0].transform.Find("wheel(Clone)/axal/pivot/offroad(Clone)").GetComponent<wheel_tire>());
		Assert.Null(wheels[0].transform.Find("wheel(Clone)/axal/pivot/stock_tire"));
		// The engine must hold exactly the two front colliders, in that order.
		Assert.Equal(new[] { front, wheels[1].GetComponentInChildren<WheelCollider>() }, e.wheels.ToArray());

		Hold("x", 0.05f);
		Engine.Run(2.5f);
		Assert.True(m.is_on);
		Hold("r", 0.05f);
		Engine.SetKey("w", true);
		Engine.Run(1.5f);
		Assert.Equal(1, e.cur_gear);
		Assert.Equal(1, m.cur_gear);
		// 50 × 2 × 0.02 × 10000 / 60 × 0.4 / 0.5 ≈ 266.67 at the front wheels in gear 1.
		Assert.Equal(50f * 2f * 0.02f * 10000f / 60f * 0.4f / 0.5f, front.lastMotorTorque, 1);	// clutch in, full throttle
		// 50 × 2 × 0.02 × 10000 × 0.01 / 0.5 = 400 at the rear wheels, and the battery must have
		// been drawn on.
		Assert.Equal(50f * 2f * 0.02f * 10000f * 0.01f / 0.5f, rear.lastMotorTorque, 1);
		Assert.True(battery.cur_power < 60f);

		Engine.SetKey("w", false);
		// Two presses of f with a step between take the engine from gear 1 to −1; with w held
		// again both axles then get negative torque.
		Hold("f", 0.05f); Engine.Step(); Hold("f", 0.05f);
		Engine.SetKey("w", true);
		Engine.Run(1.5f);
		Assert.Equal(-1, e.cur_gear);
		Assert.True(front.lastMotorTorque < 0f && rear.lastMotorTorque < 0f);

		Engine.SetKey("w", false);
		Engine.SetKey("d", true);
		Engine.Run(1f);
		// Holding d steers the front wheels to their 20° limit, leaves the rear at 0 and turns the
		// steering wheel to 330°, that is −30° on z.
		Assert.Equal(20f, wheels[0].GetComponentInChildren<hb_wheel>().wheel_pivot.localEulerAngles.y, 1);
		Assert.Equal(0f, wheels[2].GetComponentInChildren<hb_wheel>().wheel_pivot.localEulerAngles.y, 1);
		Assert.Equal(330f, steering.GetComponentInChildren<hb_stearingwheel>().transform.localEulerAngles.z, 1);
		// Brake torque taken before the brake is pressed; holding down for 1 s must then give 1000
		// × 50 × 2 = 100000, with 1% less allowed.
		float rolling = front.lastBrakeTorque;
		Hold("down", 1f);
		Engine.Step();
		Assert.InRange(rolling, 700f, 800f);	// ground resistance 400 at 12/6 solver iterations
		Assert.InRange(front.lastBrakeTorque, 0.99f * 1000f * 50f * 2f, 1000f * 50f * 2f);
	}

	// A motor left at its one default gear drives its wheel forward; an engine stops driving once the seat gives up control, "w" still held.
	[Fact]
	public void OneGearMotorDrivesAndEngineLetsGoWhenSeatGivesUpControl () {
		PartRig rig = new PartRig();
		GameObject[] wheels = { rig.LoadPart("Wheel", WheelDpart()), rig.LoadPart("Wheel", WheelDpart()) };
		GameObject ed = Engine.Prefab("engine");
		// Two ratios of 1 for the engine, while the motor gets no gear_ratio at all.
		ed.AddComponent<hb_engine>().gear_ratio = new[] { 1f, 1f };
		GameObject engine = rig.AddPart("CombustionEngine", ed, "input activation_input Activate1", "inputaxal throttle_input AxisVertical1",
			"input gear_up GearUp", "string wheels-wheel " + Id(wheels[0]));
		GameObject md = Engine.Prefab("motor");
		md.AddComponent<hb_motor>().onoff_indicator = Child(md, "indicator").transform;
		GameObject motor = rig.AddPart("Motor", md, "input activation_input Activate1", "inputaxal throttle_input AxisVertical1",
			"float global_gear_ratio 1", "string wheels-wheel " + Id(wheels[1]));
		rig.AddFuelTank(100f, engine);
		rig.AddBattery(60f, motor);
		Engine.Run(0.1f);
		rig.ActivateInput();
		WheelCollider front = wheels[0].GetComponentInChildren<WheelCollider>(), rear = wheels[1].GetComponentInChildren<WheelCollider>();
		Hold("x", 0.05f);
		Engine.Run(2.5f);
		Hold("r", 0.05f);
		Engine.SetKey("w", true);
		Engine.Run(1.5f);
		Assert.True(rear.lastMotorTorque > 0f, "motor torque " + rear.lastMotorTorque);
		Assert.True(front.lastMotorTorque > 0f, "engine torque " + front.lastMotorTorque);

		// The seat gives up control while w is still held; 0.5 s later the engine's wheel must get
		// exactly zero torque.
		rig.seat.SendMessage("ControleSeatWorkshop", false);
		Engine.Run(0.5f);
		Assert.Equal(0f, front.lastMotorTorque);
	}

	/// <summary>
	/// Reads the ID value of the part's workshop_component, used to build the wheels-wheel strings.
	/// </summary>
	static string Id (GameObject part) { return part.GetComponent<workshop_component>().GetValue("ID"); }
}
