// J34: thrust engines (propeller, hovercraft propeller, jet, ramjet, rocket) joined to a body through the workshop.
using System;
using UnityEngine;
using Xunit;

public class ThrustEngineTests : GameTest {
	static GameObject Prop (string name, Type engine) {
		GameObject d = Engine.Prefab(name);
		Component e = d.AddComponent(engine);
		Set(e, "blade", Child(d, "blade", typeof(MeshRenderer)).transform);
		Set(e, "blur_blade", Child(d, "blur_blade", typeof(MeshRenderer)).transform);
		Set(e, "loop_audio", d.AddComponent<AudioSource>());
		return d;
	}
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

		Hold("x", 0.05f);
		Engine.Run(2.5f);
		Assert.Equal(500f, prop.cur_rpm, 1);
		Hold("p", 2f);
		Engine.Run(0.1f);
		Assert.InRange(prop.cur_rpm, 1000f, 1200f);
		Assert.True(rig.rb.lastForce.z > 0f);
		Assert.True(tank.cur_fuel < 100f);

		tank.cur_fuel = 0f;
		Engine.Run(4f);
		Assert.Equal(0f, prop.cur_rpm, 1);
		Assert.Equal(Vector3.zero, rig.rb.lastForce);
	}
}
