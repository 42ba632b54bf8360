// J34: thrust engines (propeller, hovercraft propeller, jet, ramjet, rocket) joined to a body through the workshop.
using System;
using UnityEngine;
using Xunit;

public class ThrustEngineTests : GameTest {
	/// <summary>
	/// Builds a propeller-style Dpart for an engine type given as a Type, so its fields are filled
	/// by reflection through Set.
	/// </summary>
	static GameObject Prop (string name, Type engine) {
		GameObject d = Engine.Prefab(name);
		Component e = d.AddComponent(engine);
		Set(e, "blade", Child(d, "blade", typeof(MeshRenderer)).transform);
		Set(e, "blur_blade", Child(d, "blur_blade", typeof(MeshRenderer)).transform);
		Set(e, "loop_audio", d.AddComponent<AudioSource>());
		return d;
	}
	/// <summary>
	/// Sets a public instance field by name; if the type has no such public field, GetField returns
	/// null and the call throws.
	/// </summary>
	static void Set (object o, string field, object v) { o.GetType().GetField(field).SetValue(o, v); }

	[Fact]
	public void PropellerStartsSpinsUpPushesAndStopsWhenDry () {
		PartRig rig = new PartRig();
		GameObject part = rig.AddPart("PropellorEngine", Prop("prop_engine", typeof(hb_propellor_engine)),
			"input activation_input Activate1", "input increase_throttle ThrottleUp1");
		hb_fuel_tank tank = rig.AddFuelTank(100f, part);
		Engine.Step(); Engine.Step();
		rig.ActivateInput();
		hb_propellor_engine prop = part.GetComponentInChildren<hb_propellor_engine>();

		// A short press and 2.5 s bring the engine to 500 rpm; holding p for 2 s then raises it
		// into 1000–1200 rpm, with forward force on the body and fuel drawn from the tank.
		Hold("x", 0.05f);
		Engine.Run(2.5f);
		Assert.Equal(500f, prop.cur_rpm, 1);
		Hold("p", 2f);
		Engine.Run(0.1f);
		Assert.InRange(prop.cur_rpm, 1000f, 1200f);
		Assert.True(rig.rb.lastForce.z > 0f);
		Assert.True(tank.cur_fuel < 100f);

		// With the tank emptied, 4 s later the rpm has fallen to 0 and no force at all is applied.
		tank.cur_fuel = 0f;
		Engine.Run(4f);
		Assert.Equal(0f, prop.cur_rpm, 1);
		Assert.Equal(Vector3.zero, rig.rb.lastForce);
	}

	[Fact]
	public void HovercraftPropellerPushesAlongItsFlapAndJetAfterburnerRaisesForce () {
		PartRig rig = new PartRig();
		// Frozen rotation keeps the body's axes fixed, so the measured force direction stays tied
		// to the flap's orientation.
		rig.rb.freezeRotation = true; rig.rb.mass = 1e6f;
		GameObject hd = Prop("hover_prop", typeof(hb_hovercraft_propellor_engine));
		GameObject flap = Child(hd, "flap");
		// The flap is turned 90° about y, so the hovercraft propeller's push is expected along −x
		// with almost nothing along z.
		flap.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
		hd.GetComponent<hb_hovercraft_propellor_engine>().flaps = new[] { flap.transform };
		GameObject hover = rig.AddPart("HovercraftPropellor", hd, "input activation_input Activate1");
		GameObject jd = Engine.Prefab("jet_engine");
		hb_jetengine jd_jet = jd.AddComponent<hb_jetengine>();
		jd_jet.max_rpm = 1000f; jd_jet.loop_audio = jd.AddComponent<AudioSource>(); jd_jet.burner_loop_audio = jd.AddComponent<AudioSource>();
		jd_jet.afterburner_effect = Child(jd, "afterburner").transform;
		GameObject jet = rig.AddPart("JetEngine", jd, "input afterburner_input Boost1");
		rig.AddFuelTank(100f, hover, jet);
		Engine.Step(); Engine.Step();
		rig.ActivateInput();

		Hold("x", 0.05f);
		Engine.Run(2.5f);
		Assert.Equal(500f, hover.GetComponentInChildren<hb_hovercraft_propellor_engine>().cur_rpm, 1);
		Assert.True(rig.rb.lastForce.x < -1f && Mathf.Abs(rig.rb.lastForce.z) < 1e-3f);

		hb_jetengine j = jet.GetComponentInChildren<hb_jetengine>();
		// Only afterburner_input is bound for the jet, so it is started by message instead of an
		// activation key.
		j.SendMessage("BeginEngine");
		Engine.Run(2.5f);
		Assert.Equal(500f, j.cur_rpm, 1);
		// Force with the jet at 500 rpm and no afterburner; holding left shift must show the
		// afterburner object and give 1.5 times this value (1.49–1.51).
		float plain = rig.rb.lastForce.z;
		Engine.SetKey("left shift", true);
		Engine.Run(0.1f);
		Assert.True(j.transform.Find("afterburner").gameObject.activeSelf);
		Assert.InRange(rig.rb.lastForce.z / plain, 1.49f, 1.51f);
		Assert.Contains(Engine.log, l => l.Contains("PlayNotime"));
	}

	[Fact]
	public void RamjetThrottlesUpAndRocketPushesAfterActivation () {
		PartRig rig = new PartRig();
		rig.rb.mass = 1e6f;
		GameObject rd = Engine.Prefab("ramjet");
		rd.AddComponent<AudioSource>();
		hb_ramjet r = rd.AddComponent<hb_ramjet>();
		// A flat curve of 1 between speeds 0 and 1, so the speed factor leaves the ramjet's force
		// unchanged in that range.
		r.force_over_speed = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		r.afterburner_effect = Child(rd, "afterburner").transform;
		GameObject ram = rig.AddPart("RamJet", rd, "input throttle_button_input ThrottleUp1");
		GameObject kd = Engine.Prefab("rocket");
		hb_rocketengine k = kd.AddComponent<hb_rocketengine>();
		k.loop_audio = kd.AddComponent<AudioSource>();
		k.afterburner_effect = Child(kd, "afterburner").transform;
		// The max_throttle_effect of 0.5 set here is the 0.5 factor in the rocket's force bound
		// below.
		GameObject rocket = rig.AddPart("RocketEngine", kd, "input activation_input Activate1", "input throttle_axis_input AxisVertical1", "float max_throttle_effect 0.5");
		rig.AddFuelTank(100f, ram, rocket);
		Engine.Step(); Engine.Step();
		Engine.Run(1.1f);
		rig.ActivateInput();

		Hold("p", 1f);
		// 850 × 10000 × 0.02 = 170000, with down to 1% less (168300) allowed; one second after
		// release the force must be back within 0–1000.
		Assert.InRange(rig.rb.lastForce.z, 0.99f * 850f * 10000f * 0.02f, 850f * 10000f * 0.02f);
		Engine.Run(1f);
		Assert.InRange(rig.rb.lastForce.z, 0f, 1000f);

		Hold("x", 0.05f);
		Engine.Run(2.5f);
		Engine.SetKey("w", true);
		Engine.Run(1f);
		// 850 × 0.5 × 0.02 × 10000 = 85000, with 84150 as the lower bound, for the rocket with the
		// vertical axis held.
		Assert.InRange(rig.rb.lastForce.z, 0.99f * 850f * 0.5f * 0.02f * 10000f, 850f * 0.5f * 0.02f * 10000f);
	}
}
