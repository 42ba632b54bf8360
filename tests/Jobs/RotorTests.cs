// J35: helicopter rotor and tail rotor joined to a body through the workshop.
using UnityEngine;
using Xunit;

/// <summary>
/// Builds a helicopter rotor and a tail rotor as parts on a PartRig body, links the tail to the
/// rotor by its ID, and feeds the rotor from a fuel tank. The test then checks rpm, the tail's
/// share and the lift direction. Blades makes the blade and blur_blade renderers and hands them
/// back through out parameters straight into each rotor's fields.
/// </summary>
public class RotorTests : GameTest {
	static void Blades (GameObject d, out Transform blade, out Transform blur) {
		blade = Child(d, "blade", typeof(MeshRenderer)).transform;
		blur = Child(d, "blur_blade", typeof(MeshRenderer)).transform;
	}

	[Fact]
	public void RotorLiftsAlongPivotTiltsWithRollAndFeedsTailRotor () {
		PartRig rig = new PartRig();
		// The frozen rotation and the 1e6 mass keep the body still, so the forces can be read from
		// lastForce.
		rig.rb.freezeRotation = true; rig.rb.mass = 1e6f;
		GameObject td = Engine.Prefab("tail_rotor");
		hb_helicopter_back_rotor t = td.AddComponent<hb_helicopter_back_rotor>();
		Blades(td, out t.blade, out t.blur_blade);
		t.loop_audio = td.AddComponent<AudioSource>();
		GameObject tail = rig.AddPart("TailRotor", td);
		GameObject rd = Engine.Prefab("rotor");
		rd.AddComponent<BoxCollider>();
		hb_helicopter_rotor r = rd.AddComponent<hb_helicopter_rotor>();
		Blades(rd, out r.blade, out r.blur_blade);
		r.pivot = Child(rd, "pivot").transform;
		r.heli_dust_effect = Child(rd, "dust", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		r.water_effect = Child(rd, "water", typeof(ParticleSystem), typeof(AudioSource)).GetComponent<ParticleSystem>();
		r.loop_audio = rd.AddComponent<AudioSource>();
		// The rotor takes activation, throttle-up and the horizontal axis as roll, with a 10
		// degree roll limit.
		GameObject rotor = rig.AddPart("Rotor", rd, "input activation_input Activate1", "input increase_throttle ThrottleUp1",
			"input rotor_roll AxisHorizontal1", "float max_roll_angle 10", "string tail_rotors-tailrotor " + tail.GetComponent<workshop_component>().GetValue("ID"));
		rig.AddFuelTank(100f, rotor);
		// Two steps pass before the inputs are activated.
		Engine.Step(); Engine.Step();
		rig.ActivateInput();
		hb_helicopter_rotor heli = rotor.GetComponentInChildren<hb_helicopter_rotor>();
		hb_helicopter_back_rotor back = tail.GetComponentInChildren<hb_helicopter_back_rotor>();

		Hold("x", 0.05f);
		Engine.Run(2.5f);
		// Holding p for 2 s raises the throttle.
		Hold("p", 2f);
		Assert.True(heli.cur_rpm > 200f);
		// The tail rotor's factor is expected to equal the rotor's rpm as a fraction of max_rpm.
		Assert.Equal(heli.cur_rpm / heli.max_rpm, back.cur_fac, 3);
		Assert.True(rig.rb.lastForce.y > 0f);
		Assert.True(rig.rb.lastForce.x > 0f);	// the tail rotor pushes along its right

		// Holding d drives the roll axis to its limit, so the pivot tilts the full max_roll_angle
		// of 10 on z.
		Engine.SetKey("d", true);
		Engine.Run(1f);
		Assert.Equal(10f, heli.pivot.localEulerAngles.z, 1);
		Assert.True(rig.rb.lastForce.x < 0f);	// lift now leans along the tilted pivot
	}
}
