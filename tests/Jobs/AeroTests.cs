// J41 wings, flaps, buoyancy, gyro and parachute, joined through PartRig.
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a vehicle with PartRig, adds named parts with optional setting lines ("type id
/// value"), runs a few frames so they wake, then drives keys or velocity and reads the body.
/// </summary>
public class AeroTests : GameTest {
	[Fact]
	public void WingLiftsAgainstItsFall () {
		PartRig rig = new PartRig();
		GameObject w = Engine.Prefab("wing");
		w.AddComponent<BoxCollider>();
		w.AddComponent<hb_wing>().wing_surface_area = new Vector3(0, 1, 0);
		rig.AddPart("Wing", w);
		Engine.RunFrames(3);
		rig.rb.velocity = new Vector3(0, -10, 0);
		Engine.RunFrames(6);
		// With a downward speed of 10 and a surface area of (0, 1, 0), the lift must come out as
		// 4.8, within one decimal place.
		Assert.Equal(4.8f, rig.rb.lastForce.y, 1);
	}

	[Fact]
	public void BuoyancyNodePushesUpUnderWater () {
		PartRig boat = new PartRig();
		// Layer 4 is Unity's built-in Water layer.
		GameObject water = Build("water", go => { go.layer = 4; go.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100); });
		water.transform.position = new Vector3(0, 101, 0);
		boat.body.transform.position = new Vector3(0, 100, 0);
		boat.AddPart("Float", Make<buoyancy_node>("float"));
		Engine.RunFrames(3);
		Assert.InRange(boat.rb.lastForce.y, 99f, 100.01f);
	}

	[Fact]
	public void FlapFollowsTheAxisAndGyroAddsAngularDragWhileOn () {
		PartRig rig = new PartRig();
		// Holding w for a second drives the flap to its 30° limit; DeltaAngle turns a stored 330
		// into -30.
		hb_flap flap = rig.AddPart("Flap", Make<hb_flap>("flap"), "float max_angle 30", "inputaxal flap_input AxisVertical1").GetComponentInChildren<hb_flap>();
		GameObject g = Make<hb_gyro_disc>("gyro");
		g.GetComponent<hb_gyro_disc>().max_drag = 5;
		g.GetComponent<hb_gyro_disc>().disc = Child(g, "disc").transform;
		GameObject gyro = rig.AddPart("GyroDisc", g, "input activation_input Activate1");
		rig.AddBattery(60, gyro);
		Engine.RunFrames(3);
		rig.ActivateInput();
		Hold("w", 1f);
		Assert.Equal(-30f, Mathf.DeltaAngle(0, flap.transform.localEulerAngles.x), 0);
		Engine.Run(0.2f);
		float drag = rig.rb.angularDrag;
		// The first press of x turns the gyro on, adding its max_drag of 5 to the body's angular
		// drag; after a step, a second press turns it off and the base drag returns.
		Hold("x", 0.1f);
		Assert.Equal(drag + 5f, rig.rb.angularDrag, 3);
		Engine.Step();
		Hold("x", 0.1f);
		Assert.Equal(drag, rig.rb.angularDrag, 3);
	}

	[Fact]
	public void PopperOpensAndReleasesItsParachuteThenWaitsOutItsReload () {
		PartRig rig = new PartRig();
		GameObject chute = Engine.Prefab("parachute");
		chute.AddComponent<Rigidbody>(); chute.AddComponent<hb_parachutte>();
		GameObject d = Make<hb_parachutte_popper>("popper");
		d.GetComponent<hb_parachutte_popper>().parachutte = chute.transform;
		GameObject popper = rig.AddPart("Parachutte", d, "input pop_parachutte Activate1");
		Engine.RunFrames(3);
		rig.ActivateInput();
		rig.rb.velocity = new Vector3(0, -20, 0);
		Engine.SetKey("x", true);
		Engine.Step();                   // it opens with the vehicle's speed
		Transform open = popper.transform.Find("popper(Clone)/parachute(Clone)");
		Assert.Equal(-20f, open.rigidbody.velocity.y, 3);
		Engine.SetKey("x", false);
		Engine.Step();
		Hold("x", 0.1f);
		// Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
		// see.
		Assert.True(open == null);
		Engine.Step();
		Hold("x", 0.1f);                 // reloading: nothing pops
		Assert.Null(popper.transform.Find("popper(Clone)/parachute(Clone)"));
		// 20 seconds outlasts the reload, so the next press pops a new chute.
		Engine.Run(20f);
		Hold("x", 0.1f);
		Assert.NotNull(popper.transform.Find("popper(Clone)/parachute(Clone)"));
	}

	/// <summary>
	/// Builds the part on Engine.Prefab rather than on a scene object, so AddPart can clone it, as
	/// the "popper(Clone)" paths show.
	/// </summary>
	static GameObject Make<T> (string name) where T : Component { GameObject d = Engine.Prefab(name); d.AddComponent<T>(); return d; }
}
