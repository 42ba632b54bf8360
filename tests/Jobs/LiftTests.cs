// J38: blimp and hot-air balloon lift, supersonic boom, joined to a body through the workshop.
using UnityEngine;
using Xunit;

public class LiftTests : GameTest {
	[Fact]
	public void BlimpLosesLiftWhenHitAndHealsBalloonBurnsAndBoomFollowsSpeed () {
		PartRig rig = new PartRig();
		// The large mass keeps the lift forces from moving the body, so only the forces themselves
		// are measured.
		rig.rb.mass = 1e6f;
		GameObject bd = Engine.Prefab("blimp");
		bd.AddComponent<BoxCollider>();
		bd.AddComponent<hb_blimp>();
		GameObject blimp = rig.LoadPart("Blimp", bd);
		GameObject hd = Engine.Prefab("hotair_balloon");
		hd.AddComponent<BoxCollider>();
		hb_hotair_balloon h = hd.AddComponent<hb_hotair_balloon>();
		h.burner_effect = Child(hd, "burner", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		h.loop_audio = hd.AddComponent<AudioSource>();
		GameObject balloon = rig.AddPart("HotairBalloon", hd, "input burn_gas Activate1");
		rig.AddFuelTank(100f, balloon);
		GameObject sd = Engine.Prefab("supersonic");
		hb_supersonic s = sd.AddComponent<hb_supersonic>();
		s.supersonic_object = Engine.Prefab("cone").transform;
		s.audio_oneshot_prefab = Engine.Prefab("boom").transform;
		GameObject sonic = rig.LoadPart("Supersonic", sd);
		Engine.Run(1.2f);
		rig.ActivateInput();
		hb_blimp b = blimp.GetComponentInChildren<hb_blimp>();
		hb_hotair_balloon hot = balloon.GetComponentInChildren<hb_hotair_balloon>();

		Engine.Step();
		// Blimp lift 300 plus balloon lift 1000, times 1000 and 0.02: 1300 × 1000 × 0.02 = 26000
		// upward.
		Assert.Equal((300f + 1000f) * 1000f * 0.02f, rig.rb.lastForce.y, 0);
		b.SendMessage("OnKineticDie", Vector3.zero);
		// A kinetic death drops the blimp's lift at once to 250, from which it heals by about 3 a
		// second, giving 253 after 1 s.
		Assert.Equal(250f, b.cur_lift_force);
		Engine.Run(1f);
		Assert.Equal(253f, b.cur_lift_force, 0);

		Engine.SetKey("x", true);
		Engine.Run(2f);
		// Holding x burns gas and lifts the balloon from 1000 to about 1050 in 2 s; once released,
		// the burner stops emitting and lift sinks slowly, to about 1040 after 2 s.
		Assert.InRange(hot.cur_lift_force, 1045f, 1055f);
		Assert.True(hot.burner_effect.enableEmission);
		Engine.SetKey("x", false);
		Engine.Run(2f);
		Assert.False(hot.burner_effect.enableEmission);
		Assert.InRange(hot.cur_lift_force, 1035f, 1045f);

		// At 400 along z the part spawns its cone and a boom; back at 300 the cone is destroyed,
		// so the boom threshold lies between those speeds.
		rig.rb.velocity = new Vector3(0f, 0f, 400f);
		Engine.Step();
		Transform cone = sonic.transform.Find("supersonic(Clone)/cone(Clone)");
		Assert.NotNull(cone);
		Assert.NotNull(GameObject.Find("boom(Clone)"));
		rig.rb.velocity = new Vector3(0f, 0f, 300f);
		Engine.Step();
		Assert.True(cone == null);
	}
}
