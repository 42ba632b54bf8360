// J42 guns and projectiles, J43 missiles and heat targets, joined through PartRig.
using System;
using UnityEngine;
using Xunit;

public class WeaponTests : GameTest {
	/// <summary>
	/// A projectile prefab on hit_layer 1, used as the shot by every shooter in these tests.
	/// </summary>
	static GameObject Bullet () {
		GameObject b = Engine.Prefab("bullet");
		b.AddComponent<MeshRenderer>();
		b.AddComponent<projectile>().hit_layer = 1;
		return b;
	}

	// A gun Dpart: the gun behaviour and its shooter on one object, with head and barrel pivots.
	static GameObject Gun<T> (string name, Action<T, Transform, Transform> pivots) where T : Component {
		GameObject d = Engine.Prefab(name);
		d.AddComponent<AudioSource>();
		Transform head = Child(d, "head").transform, barrel = Child(head.gameObject, "barrel").transform;
		// The callback gets the new gun component with its head and barrel, so each test wires its
		// own type's pivot fields; the shooter then fires from the barrel with no sounds.
		pivots(d.AddComponent<T>(), head, barrel);
		shooter s = d.AddComponent<shooter>();
		s.projectile = Bullet().transform; s.pivot = barrel; s.sounds = new AudioClip[0];
		return d;
	}

	[Fact]
	public void CanonsStartOnActivationShootWhileFireIsHeldAndRecoil () {
		PartRig rig = new PartRig();
		GameObject canon = rig.AddPart("Canon", Gun<hb_canon>("canon", (c, h, b) => { c.head_pivot = c.head2_pivot = h; c.barrel_pivot = b; }),
			"input activation_input Activate1", "input fire_input Fire1");
		GameObject auto = rig.AddPart("AutoCanon", Gun<hb_autocanon>("autocanon", (c, h, b) => { c.head_pivot = c.head2_pivot = h; c.barrel_pivot = b; }),
			"input activation_input Activate1", "input fire_input Fire1");
		// The battery is joined to the autocanon part only.
		rig.AddBattery(60, auto);
		Engine.RunFrames(3);
		rig.ActivateInput();
		Engine.Run(1.1f);
		// The body is given 50 along x before firing; the final loop then requires each shot to
		// have positive x and to lie beyond z 100.
		rig.rb.velocity = new Vector3(50, 0, 0);
		Hold("x", 0.1f);
		Hold("right ctrl", 1f);   // still starting up: no shot
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<projectile>());
		Engine.Run(1f);
		Assert.True(canon.GetComponentInChildren<hb_canon>().is_running && auto.GetComponentInChildren<hb_autocanon>().is_running);
		Hold("right ctrl", 1.2f);  // shots at 0, 0.5 and 1 s from each gun
		projectile[] shots = UnityEngine.Object.FindObjectsOfType<projectile>();
		Assert.Equal(6, shots.Length);
		// After the six shots the body's z velocity must be 6 × 15000 × 0.02 / 1000 = 1.8, within
		// ±0.01.
		Assert.InRange(rig.rb.velocity.z, 6 * 15000 * 0.02f / 1000 - 0.01f, 6 * 15000 * 0.02f / 1000 + 0.01f);
		foreach (projectile p in shots) Assert.True(p.transform.position.z > 100 && p.transform.position.x > 0);
	}

	[Fact]
	public void AiShooterHitsAMortalWhichTakesDamageAndShowsTheHitEffect () {
		SeatTests.World();
		GameObject spark = Engine.Prefab("hit_metal");
		// The hit effect is registered at HitEffects/hit_metal so the hit can spawn it; exactly
		// one clone is expected.
		Engine.RegisterResource("HitEffects/hit_metal", spark);
		mortal target = Build("target", go => { go.AddComponent<BoxCollider>().size = new Vector3(4, 4, 1); go.AddComponent<mortal>().kinetic_resistance = 1000; }).GetComponent<mortal>();
		target.transform.position = new Vector3(30, 0, 100);
		ai_shooter gun = Build("turret", go => { go.AddComponent<AudioSource>(); go.AddComponent<ai_shooter>(); }).GetComponent<ai_shooter>();
		// The bullet is marked my_bullet and fired from the turret's own transform toward a target
		// 100 ahead and 30 to the side.
		gun.projectile = Bullet().transform; gun.projectile.GetComponent<projectile>().my_bullet = true; gun.pivot = gun.transform; gun.sounds = new AudioClip[0];
		gun.SendMessage("Shoot", target.transform);
		Engine.Run(0.5f);
		// From 1000, the single hit must leave kinetic_resistance between 250 and 400, and no
		// projectile may remain afterwards.
		Assert.InRange(target.kinetic_resistance, 250f, 400f);
		Assert.Single(Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "hit_metal(Clone)"));
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<projectile>());
	}

	[Fact]
	public void LauncherFiresAMissileThatLocksOnAHeatTargetAndDamagesItThenReloads () {
		PartRig rig = new PartRig();
		// Looked up by tag, so an object tagged persistant must exist by this point;
		// target_controler goes on it before the world is built.
		GameObject.FindWithTag("persistant").AddComponent<target_controler>();
		SeatTests.World();
		mortal target = Build("target", go => { go.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10); go.AddComponent<mortal>().kinetic_resistance = 1000; go.AddComponent<heated_part>(); }).GetComponent<mortal>();
		target.transform.position = new Vector3(20, 0, 500);
		GameObject m = Engine.Prefab("missile");
		// The missile body has no gravity and drag 8; right after firing its z velocity must be
		// 245–255.
		Rigidbody mb = m.AddComponent<Rigidbody>(); mb.useGravity = false; mb.drag = 8;
		hb_missile hm = m.AddComponent<hb_missile>();
		hm.explosion = Engine.Prefab("boom").transform; hm.explosion_damage = 400; hm.explosion_range = 20; hm.explosion_hit = 1;
		GameObject d = Engine.Prefab("launcher");
		hb_hellfire_missile_launsher ml = d.AddComponent<hb_hellfire_missile_launsher>();
		ml.missile_prefab = m.transform; ml.laser_pivot = Child(d, "laser").transform;
		ml.missiles = new[] { Child(d, "slot1").transform, Child(d, "slot2").transform };
		GameObject launcher = rig.AddPart("HellfireLaunsher", d, "input activation_input Activate1", "input fire_input Fire1");
		rig.AddBattery(60, launcher);
		Engine.RunFrames(3);
		rig.ActivateInput();
		Engine.Run(1.1f);
		Hold("x", 0.1f);
		Hold("right ctrl", 0.1f);
		Transform slot1 = launcher.transform.Find("launcher(Clone)/slot1"), slot2 = launcher.transform.Find("launcher(Clone)/slot2");
		// The first shot empties slot1 while slot2 still holds its missile.
		Assert.False(slot1.gameObject.activeSelf);
		Assert.True(slot2.gameObject.activeSelf);
		hb_missile fired = UnityEngine.Object.FindObjectOfType<hb_missile>();
		Assert.InRange(fired.rigidbody.velocity.z, 245f, 255f);
		// After 2.5 s the missile is destroyed, the heated target has lost resistance and a boom
		// clone exists.
		Engine.Run(2.5f);
		Assert.True(fired == null);
		Assert.True(target.kinetic_resistance < 1000);
		Assert.NotNull(GameObject.Find("boom(Clone)"));

		Hold("right ctrl", 0.1f);   // the last slot: then the launcher reloads in 15 s
		Assert.False(slot2.gameObject.activeSelf);
		// 14 s after the second shot slot1 is still empty; by 15.5 s both slots show again.
		Engine.Run(14f);
		Assert.False(slot1.gameObject.activeSelf);
		Engine.Run(1.5f);
		Assert.True(slot1.gameObject.activeSelf && slot2.gameObject.activeSelf);
	}
}
