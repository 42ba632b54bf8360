// J39 power (batteries, solar array, fuel tank, lights, extractor) and J40 hydraulics and joint actuators, joined through PartRig.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests power and hydraulic parts built on a PartRig, which adds parts from a prefab plus value
/// strings, adds batteries, and turns on the rig's inputs with ActivateInput. Parts are linked by
/// ID through string values such as "string consumers-battery &lt;id&gt;"; Id reads that ID from
/// the workshop_component on the parent of the part's spawned instance. Each test builds its parts,
/// runs a few frames, calls ActivateInput, waits, and then holds "x", the key the tests press for
/// inputs bound to Activate1. Later checks read part fields or the forces the physics bodies last
/// received.
/// </summary>
public class PowerTests : GameTest {
	static string Id (Component c) { return c.transform.parent.GetComponent<workshop_component>().GetValue("ID"); }

	[Fact]
	public void BatteriesPowerALightByTheirVoltsUntilOvervolt () {
		PartRig rig = new PartRig();
		GameObject d = Engine.Prefab("lamp");
		hb_light hl = d.AddComponent<hb_light>();
		hl.lights = new[] { Child(d, "bulb", typeof(Light)).GetComponent<Light>() };
		hl.light_overlays = new Transform[0];
		// The light's toggle is bound to Activate1.
		GameObject lamp = rig.AddPart("Light", d, "input toggle_light Activate1");
		hb_battery b1 = rig.AddBattery(60, lamp), b2 = rig.AddBattery(60, lamp);
		// The second battery is emptied, so only the first supplies power at the start.
		b2.cur_power = 0;
		Engine.RunFrames(3);
		rig.ActivateInput();
		Engine.Run(1.1f);
		Light light = lamp.GetComponentInChildren<Light>();
		Hold("x", 0.1f);
		Assert.True(light.enabled);
		// With one battery the range is 20; the two-battery check below expects 40, so the
		// asserted range follows the volts.
		Assert.Equal(20f, light.range);

		b2.Recharge(60);      // a second 12 V battery joins: 24 V
		Engine.Run(1f);
		Assert.Equal(40f, light.range);
		// Running the light draws down the first battery's charge.
		Assert.True(b1.cur_power < 60f);

		b2.volt = 150;         // past the overheat volts the light breaks
		Engine.Run(1f);
		Assert.False(light.enabled);
		// Two more toggles, one step apart, do not bring the broken light back.
		Hold("x", 0.1f); Engine.Step(); Hold("x", 0.1f);
		Assert.False(light.enabled);
	}

	[Fact]
	public void SolarArrayChargesItsBatteryInTheLightAndNotInTheShade () {
		PartRig rig = new PartRig();
		Transform sun = Make("sun").transform;
		// A 90 degree turn about x points the sun straight down.
		sun.rotation = Quaternion.Euler(90, 0, 0);
		Camera.main.GetComponent<workshop_controler>().main_light_source = sun;
		hb_battery bat = rig.AddBattery(60);
		// The battery starts half full, at 30 of 60.
		bat.cur_power = 30;
		GameObject d = Engine.Prefab("solar");
		hb_solarpower_array sa = d.AddComponent<hb_solarpower_array>();
		sa.array_pieces = new[] { Child(d, "piece").transform };
		// Mask 1 is layer 0, the default layer, which new objects such as the roof below are on.
		sa.block_layer = 1;
		sa = rig.AddPart("SolarPannel", d, "string consumers-battery " + Id(bat)).GetComponentInChildren<hb_solarpower_array>();
		Engine.Run(2f);
		Assert.Equal(1f, sa.recharge_rate);
		// At a rate of 1 for 2 s, the charge goes from 30 to between 33 and 35.
		Assert.InRange(bat.cur_power, 33f, 35f);

		GameObject roof = Build("roof", go => go.AddComponent<BoxCollider>().size = new Vector3(10, 1, 10));
		roof.transform.position = Vector3.up * 10;
		Engine.Run(1f);
		// One second passes under the roof before the charge is recorded, and it must not change
		// in the following second.
		float charged = bat.cur_power;
		Engine.Run(1f);
		Assert.Equal(0f, sa.recharge_rate);
		Assert.Equal(charged, bat.cur_power);
	}

	[Fact]
	public void ActivationKeyTogglesTheNosTankAndTheExtractorBeam () {
		PartRig rig = new PartRig();
		GameObject td = Engine.Prefab("nos");
		td.AddComponent<hb_fuel_tank>().fuel = 50;
		hb_fuel_tank tank = rig.AddPart("NosTank", td, "input activation_input Activate1").GetComponentInChildren<hb_fuel_tank>();
		GameObject ed = Engine.Prefab("extractor");
		hb_extractor ex = ed.AddComponent<hb_extractor>();
		ex.extraction_beam = Child(ed, "beam").transform;
		GameObject extractor = rig.AddPart("Extractor", ed, "input activation_input Activate1");
		rig.AddBattery(60, extractor);
		Engine.RunFrames(3);
		Transform beam = extractor.transform.Find("extractor(Clone)/beam");
		// Before activation the tank holds no fuel and the beam is off.
		Assert.Equal(0f, tank.cur_fuel);
		Assert.False(beam.gameObject.activeSelf);
		rig.ActivateInput();
		Engine.Run(1.1f);
		Hold("x", 0.1f);
		Assert.Equal(50f, tank.cur_fuel);
		Assert.True(beam.gameObject.activeSelf);
		// A step between the two holds makes the second one a separate toggle, which shuts the
		// tank and the beam again.
		Engine.Step();
		Hold("x", 0.1f);
		Assert.Equal(0f, tank.cur_fuel);
		Assert.False(beam.gameObject.activeSelf);
	}

	/// <summary>
	/// Adds a pressure tank whose consumers-autocontrole value holds the given ID list; an empty
	/// string links it to nothing.
	/// </summary>
	static hb_hydrolic_tank Tank (PartRig rig, string consumers) {
		GameObject d = Engine.Prefab("tank");
		d.AddComponent<hb_hydrolic_tank>();
		return rig.AddPart("PressureTank", d, "string consumers-autocontrole " + consumers).GetComponentInChildren<hb_hydrolic_tank>();
	}

	[Fact]
	public void PumpRaisesItsTankPressureUntilTheTankBlows () {
		PartRig rig = new PartRig();
		hb_hydrolic_tank tank = Tank(rig, "");
		GameObject d = Engine.Prefab("pump");
		d.AddComponent<AudioSource>();
		hb_pressure_pump pp = d.AddComponent<hb_pressure_pump>();
		pp.pressurize_speed = 100;
		// The pump is bound to Activate1, set to auto-pressurize, and linked to the tank by its
		// ID.
		GameObject pump = rig.AddPart("PressurePump", d, "input activation_input Activate1", "bool auto_pressurize true", "string pressure_tanks-hydrolic_tank " + Id(tank));
		rig.AddBattery(60, pump);
		Engine.RunFrames(3);
		rig.ActivateInput();
		Engine.Run(1.1f);
		// Before the pump is switched on, the tank reads a pressure of 3.
		Assert.Equal(3f, tank.cur_pressure);
		Hold("x", 0.1f);
		Assert.True(pump.GetComponentInChildren<hb_pressure_pump>().is_on);
		Engine.Run(1.2f);
		Assert.InRange(tank.cur_pressure, 3.5f, 7f);
		Engine.Run(1.5f);
		Assert.Equal(0f, tank.cur_pressure);   // blown: it stays empty of pressure while the pump runs on
	}

	[Fact]
	public void JointMotorTurnsItsHingeWithTheAxisUsingPressure () {
		PartRig rig = new PartRig();
		Rigidbody arm = Build("arm", go => { go.AddComponent<Rigidbody>().useGravity = false; }).rigidbody;
		arm.transform.position = new Vector3(0, 0, 3);
		// The hinge sits on the rig body and joins it to the arm 3 m away.
		HingeJoint hinge = rig.body.AddComponent<HingeJoint>();
		hinge.connectedBody = arm;
		GameObject d = Engine.Prefab("hinge_motor");
		hb_joint_motor jm = d.AddComponent<hb_joint_motor>();
		jm.engine_pressure_exhaust = Child(d, "exhaust", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		GameObject motor = rig.AddPart("HingeJoint", d, "float motor_speed 1", "input activation_input Activate1", "inputaxal controle_input AxisVertical1");
		motor.GetComponent<workshop_component>().JointEnlist(hinge);
		// The tank's consumer list is the motor's ID, so the motor draws from this tank.
		hb_hydrolic_tank tank = Tank(rig, motor.GetComponent<workshop_component>().GetValue("ID"));
		Engine.RunFrames(3);
		rig.ActivateInput();
		Hold("x", 0.1f);
		// The w key is held as the vertical axis through the 1 s run.
		Engine.SetKey("w", true);
		Engine.Run(1f);
		Vector3 turn = arm.lastTorque;
		Assert.True(turn.magnitude > 1000f);
		Assert.Equal(1f, Mathf.Abs(Vector3.Dot(turn.normalized, hinge.axis)), 3);
		// The arm's torque lies along the hinge axis, and the rig body receives the exact opposite
		// torque.
		Assert.Equal(-turn, rig.rb.lastTorque);
		Assert.True(tank.cur_power < 100f);
	}

	[Fact]
	public void JointSpringPullsItsNobTowardTheTargetDistance () {
		PartRig rig = new PartRig();
		// The heavy gravity-free body stands 3 m away and carries the nob part as its child.
		GameObject other = Build("other", go => { Rigidbody b = go.AddComponent<Rigidbody>(); b.useGravity = false; b.mass = 1000; });
		other.transform.position = new Vector3(0, 0, 3);
		GameObject nob_part = Build("nob_part", go => {
			workshop_component wc = go.AddComponent<workshop_component>();
			wc.values = new[] { "string ID nob1" }; wc.Initialize();
		}, other);
		Child(nob_part, "nob").tag = "nob";
		GameObject d = Engine.Prefab("spring");
		d.AddComponent<hb_joint_spring>();
		// A target distance of 2 against a 3 m gap means the spring must pull the bodies together.
		GameObject spring = rig.AddPart("Spring", d, "float target_distance 2", "string connection_nob-nob nob1");
		spring.GetComponent<workshop_component>().bodies = new[] { new Bodie { bodie = rig.body.transform }, new Bodie { bodie = other.transform } };
		Engine.RunFrames(4);
		Assert.True(other.rigidbody.lastForce.z < 0f);
		// The forces point the two bodies toward each other along z.
		Assert.True(rig.rb.lastForce.z > 0f);
	}
}
