// J45 the Tria alien invasion and J46 the target blimps: the game's own enemy scripts, offline.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EnemyTests : GameTest {
	class Deaths : MonoBehaviour { public int count; void OnKineticDie (Vector3 p) { count++; } }

	static GameObject Player (Vector3 position) {
		return Build("Player", go => { go.tag = "Player"; go.transform.position = position; go.AddComponent<Deaths>(); });
	}
	static AudioClip Clip (string name) { return AudioClip.Create(name, 44100, 1, 44100, false, false); }
	static Transform Blank (string name) { return Engine.Prefab(name).transform; }
	static float Flat (Transform a, Transform b) { return Vector2.Distance(new Vector2(a.position.x, a.position.z), new Vector2(b.position.x, b.position.z)); }

	// The invasion prefab the starter holds: the controller with its AudioSource and NetworkView, the final shield and
	// one outer shield as named direct children, and the sheep, big sheep, fast sheep, fighter and mothership prefabs.
	static tria_invasion_controler Invasion (int wave) {
		GameObject inv = Engine.Prefab("invasion");
		inv.AddComponent<AudioSource>();
		inv.AddComponent<NetworkView>();
		tria_invasion_controler c = inv.AddComponent<tria_invasion_controler>();
		c.wave = wave;
		c.spawn_distance = 1000f;
		c.wave_sound = Clip("wave"); c.wave_end_sound = Clip("wave_end");
		tria_shield_target final = Child(inv, "final").AddComponent<tria_shield_target>();
		tria_shield_target outer = Child(inv, "outer").AddComponent<tria_shield_target>();
		outer.transform.localPosition = new Vector3(0f, 0f, 300f);
		final.final = true;
		foreach (tria_shield_target t in new[] { final, outer }) { t.invasion_controler = inv.transform; t.shield_snap_prefab = Blank("shield_snap"); }
		c.final_target = final.transform;
		c.outer_targets = new[] { outer.transform };

		tria_sheep_ai sheep = Engine.Prefab("sheep").AddComponent<tria_sheep_ai>();
		sheep.gameObject.AddComponent<waypoint_drawer>();
		sheep.speed = 150f;
		sheep.die_prefab = Blank("sheep_die"); sheep.blow_effect = Blank("blow"); sheep.charge_effect = Blank("charge");
		sheep.waypoint_a = Blank("waypoint_a"); sheep.waypoint_b = Blank("waypoint_b");
		c.sheep_prefab = sheep.transform;
		c.bigsheep_prefab = Engine.Prefab("bigsheep").AddComponent<tria_bigsheep_ai>().transform;
		c.fastsheep_prefab = Engine.Prefab("fastsheep").AddComponent<tria_fastsheep_ai>().transform;
		c.fastsheep_prefab.GetComponent<tria_fastsheep_ai>().speed = 300f;
		c.fighter_prefab = Engine.Prefab("fighter").transform;

		GameObject mother = Engine.Prefab("mothership");
		mother.AddComponent<AudioSource>();
		tria_mothership_ai ai = mother.AddComponent<tria_mothership_ai>();
		ai.speed = 100f;
		ai.blow_prefab = Blank("mother_blow"); ai.die_prefab = Blank("mother_die");
		ai.laser_charge = Clip("laser_charge"); ai.charge_sound = Clip("charge");
		tria_laser_weapon laser = Child(mother, "laser0").AddComponent<tria_laser_weapon>();
		GameObject beam = Engine.Prefab("laser");
		beam.AddComponent<LineRenderer>();
		laser.laser_prefab = beam.transform; laser.hiteffect_prefab = Blank("laser_hit");
		ai.laser_weapons = new[] { laser.transform };
		tria_mothership_shield shield = Child(mother, "shield0").AddComponent<tria_mothership_shield>();
		shield.mothership = ai; shield.die_prefab = Blank("shield_die");
		c.mothership_prefab = mother.transform;
		return c;
	}

	[Fact]
	public void StandingAtTheStarterBringsSheepThatBreakTheShieldsUntilTheGameIsLost () {
		Engine.RegisterLevel("login", () => {});
		GameObject player = Player(new Vector3(50f, 0f, 0f));
		tria_invasion_controler prefab = Invasion(0);
		prefab.spawn_distance = 2000f; // as in the level, a wave has all come before its first sheep can reach the final shield
		Build("invasion_starter", go => { go.transform.position = new Vector3(50f, 0f, 0f); go.AddComponent<tria_invasion_starter>().invasion_prefab = prefab.transform; });
		Engine.Run(9f);
		Assert.Null(GameObject.Find("invasion(Clone)"));
		Engine.Run(1.2f);
		Transform inv = GameObject.Find("invasion(Clone)").transform;
		player.transform.position = new Vector3(5000f, 0f, 0f); // the player leaves the starter
		Transform outer = inv.Find("outer"), final = inv.Find("final");

		Transform s0 = inv.Find("s0");
		Assert.Same(outer, s0.GetComponent<tria_sheep_ai>().target);
		float d = Flat(s0, outer);
		Engine.Run(0.5f);
		Assert.InRange(Flat(s0, outer), d - 76f, d - 52f); // flies at its target at its speed

		Engine.Run(1f);
		Transform s1 = inv.Find("s1");
		s1.SendMessage("OnKineticDie", Vector3.zero);
		Engine.Step();
		Assert.True(s1 == null);
		Assert.NotNull(GameObject.Find("sheep_die(Clone)"));

		Engine.Run(21f); // the first sheep to reach the outer shield breaks it; the others lose their target
		Assert.True(outer == null);
		Assert.NotNull(GameObject.Find("shield_snap(Clone)"));
		Assert.Equal(0, player.GetComponent<Deaths>().count);

		Engine.Run(60f); // after 30 s the next wave goes for the final shield, whose death ends the game
		Assert.True(final == null);
		Assert.Equal(1, player.GetComponent<Deaths>().count);
		Assert.True(inv == null);
	}

	[Fact]
	public void LaterWavesSendFastAndBigSheepAndAMothershipThatShootsItsLasers () {
		GameObject player = Player(new Vector3(5000f, 0f, 0f));
		Transform inv = ((tria_invasion_controler)Object.Instantiate(Invasion(17))).transform;
		Transform outer = inv.Find("outer"), final = inv.Find("final");
		Engine.Run(0.5f);
		for (int i = 0; i < 8; i++) Assert.Same(outer, inv.Find("fs" + i).GetComponent<tria_fastsheep_ai>().target);

		Engine.Run(6f);
		Assert.True(outer == null); // the fast sheep got there first
		Assert.Null(inv.Find("fs0"));
		List<Transform> big = new List<Transform>();
		for (int i = 0; i < 5; i++) big.Add(inv.Find("sb" + i)); // each big sheep under its own name
		Assert.DoesNotContain(null, big);
		float big_d = Flat(big[0], final);
		tria_mothership_ai mother = inv.GetComponentInChildren<tria_mothership_ai>();
		float d = Flat(mother.transform, final);
		Assert.Same(final, mother.target);

		player.transform.position = mother.transform.position + mother.transform.forward * 300f;
		Engine.Run(1f);
		Assert.InRange(Flat(mother.transform, final), d - 101f, d - 85f);
		Assert.True(Flat(big[0], final) < big_d);
		tria_laser_weapon laser = mother.transform.Find("laser0").GetComponent<tria_laser_weapon>();
		Assert.Same(player.transform, laser.target);
		Assert.NotNull(laser.transform.Find("laser(Clone)"));

		mother.transform.Find("shield0").SendMessage("OnKineticDie", Vector3.zero);
		Assert.Equal(4, mother.shield_count);

		final.SendMessage("Damage"); // the final shield falls: every alien dies and the game is lost
		Engine.Step();
		Assert.True(mother == null && big[0] == null);
		Assert.Equal(1, player.GetComponent<Deaths>().count);
		Engine.Run(3.5f);
		Assert.True(inv == null);
	}

	[Fact]
	public void ALaserHeldOnATargetForItsShotDoesTheSameDamageAtAnyFrameRate () {
		SeatTests.World();
		mortal hull = Build("hull", go => { go.AddComponent<BoxCollider>().size = new Vector3(60, 60, 1); go.AddComponent<mortal>().kinetic_resistance = 1000; }).GetComponent<mortal>();
		hull.transform.position = new Vector3(0, 0, 100);
		tria_laser_weapon laser = Build("laser0", go => go.AddComponent<tria_laser_weapon>()).GetComponent<tria_laser_weapon>();
		laser.hit_layer = ~0; laser.damage_energy = 10f;
		laser.laser_prefab = Engine.Prefab("laser").AddComponent<LineRenderer>().transform; laser.hiteffect_prefab = Blank("laser_hit");
		Engine.Step();
		float[] taken = new float[2];
		for (int i = 0; i < 2; i++) {
			hull.HealKinetic();
			laser.Shoot(hull.transform);
			Engine.Run(1.5f, i == 0 ? 1f / 60f : 1f / 20f);
			taken[i] = 1000 - hull.kinetic_resistance;
		}
		Assert.True(taken[0] > 0f);
		Assert.InRange(taken[1], taken[0] * 0.75f, taken[0] * 1.25f); // a penetrating second hit is left to chance
	}

	[Fact]
	public void ALateJoinerIsToldOfEveryAlienAndBuildsThemOnItsSide () {
		Player(new Vector3(5000f, 0f, 0f));
		Transform prefab = Invasion(17).transform;
		Network.InitializeServer(4, 25000, false); // this game serves the invasion, as the starter brings it
		Transform inv = (Transform)Network.Instantiate(prefab, Vector3.zero, Quaternion.identity, 0);
		Engine.Run(6.5f);
		NetworkPlayer late = NetworkHost.ConnectPlayer();
		List<NetworkHost.SentRPC> told = new List<NetworkHost.SentRPC>();
		foreach (NetworkHost.SentRPC r in NetworkHost.sent) if (r.target.Equals(late)) told.Add(r);
		Assert.Equal(5, told.FindAll(r => r.name == "SpawnBigSheepNet").Count);
		Assert.Single(told.FindAll(r => r.name == "SpawnMotherNet"));

		// then it joins a copy of the game serving the same invasion, which tells it what this server told its late joiner
		Network.Disconnect();
		NetworkHost.Serve("10.0.0.7", 25000, "");
		Network.Connect("10.0.0.7", 25000);
		NetworkPlayer server = Network.connections[0];
		Transform theirs = (Transform)NetworkHost.Instantiate(prefab, Vector3.zero, Quaternion.identity, server);
		Engine.Step();
		Assert.True(inv == null); // a joining peer drops its own invasion
		foreach (NetworkHost.SentRPC r in told) NetworkHost.SendRPC(theirs.networkView, server, r.name, r.args);
		foreach (NetworkHost.SentRPC r in told) Assert.Equal((Vector3)r.args[0], theirs.Find((string)r.args[1]).position);
		Assert.Same(theirs.Find("final"), theirs.GetComponentInChildren<tria_mothership_ai>().target);
		Engine.Run(2f);
		Assert.Equal(2 + told.Count, theirs.childCount); // its two shields and the aliens told: the client spawns none itself

		NetworkHost.EndSession(); // the server goes away: the client's invasion goes with its aliens
		Engine.Step();
		Assert.True(theirs == null);
		Assert.DoesNotContain(Engine.log, l => l.StartsWith("Error"));
	}

	// A target blimp prefab: the blimp with its controller and the wreck it leaves.
	static Transform Blimp (string name) {
		target_blimp_controler b = Engine.Prefab(name).AddComponent<target_blimp_controler>();
		b.speed = 10f;
		b.blimp_die_prefab = Blank("blimp_wreck");
		return b.transform;
	}
	static GameObject BlimpPlayer () {
		return Build("Player", go => { go.tag = "Player"; go.AddComponent<player_controler>().enabled = false; });
	}

	[Fact]
	public void TheBlimpSpawnerSendsBlimpsAlongItsPathOnlyOverTheSea () {
		Random.seed = 7;
		blimp_spawner spawner = null;
		Engine.RegisterLevel("island", () => {
			BlimpPlayer();
			spawner = Build("blimp_spawner", go => {
				blimp_spawner bs = go.AddComponent<blimp_spawner>();
				bs.blimp_prefab = Blimp("target_blimp_v0");
				bs.path_nodes = new Transform[3];
				for (int i = 0; i < 3; i++) {
					bs.path_nodes[i] = Child(go, "node" + i).transform;
					bs.path_nodes[i].position = new Vector3(i == 1 ? 400f : 0f, 100f, i == 2 ? 400f : 0f);
				}
			}).GetComponent<blimp_spawner>();
		});
		Engine.RegisterLevel("freeland_sea", () => BlimpPlayer());
		Application.LoadLevel("island");
		Engine.Run(70f, 0.1f);
		Assert.Null(spawner.transform.Find("blimp0"));

		Application.LoadLevel("freeland_sea");
		Engine.Run(61f, 0.1f);
		Transform blimp = spawner.transform.Find("blimp0");
		Assert.Contains(blimp.GetComponent<target_blimp_controler>().target, spawner.path_nodes);
		Vector3 start = blimp.position;
		Engine.Run(40f, 0.1f);
		Assert.True(Vector3.Distance(start, blimp.position) > 100f);
		Assert.Contains(blimp.GetComponent<target_blimp_controler>().target, spawner.path_nodes);
	}

	[Fact]
	public void ABlimpSkirmishSendsItsWavesAtTheTargetUntilItStops () {
		Random.seed = 7;
		Transform target = Make("blimp_target").transform;
		target.position = new Vector3(0f, 50f, 0f);
		blimp_system_controler sys = Build("blimp_system", go => {
			blimp_system_controler bs = go.AddComponent<blimp_system_controler>();
			bs.wave_audio = go.AddComponent<AudioSource>();
			bs.wave_sound = Clip("wave");
			bs.target = target;
			bs.blimp_container = go.transform;
			bs.blimp_v0 = Blimp("target_blimp_v0"); bs.blimp_v1 = Blimp("target_blimp_v1");
			bs.blimp_v1pack = Blimp("target_blimp_v1pack"); bs.blimp_v2 = Blimp("target_blimp_v2");
			Transform[] containers = new Transform[4];
			for (int c = 0; c < 4; c++) {
				containers[c] = Make("spawners_" + c).transform;
				for (int i = 0; i < (c == 0 ? 20 : 2); i++) {
					Transform s = Child(containers[c].gameObject, "spawner" + i).transform;
					s.position = Quaternion.Euler(0f, i * 18f + c * 5f, 0f) * new Vector3(0f, 100f, 500f);
					s.rotation = Quaternion.LookRotation(target.position - s.position);
				}
			}
			bs.blimp_spawner_container_v0 = containers[0]; bs.blimp_spawner_container_v1 = containers[1];
			bs.blimp_spawner_container_v1pack = containers[2]; bs.blimp_spawner_container_v2 = containers[3];
		}).GetComponent<blimp_system_controler>();
		Time.fixedDeltaTime = 0.5f; // nothing here uses physics: long waves, few fixed steps
		Engine.Run(1f);
		sys.StartBlimpSkirmish();
		Assert.True(sys.wave_audio.isPlaying);
		Engine.Run(25f, 0.1f);
		Transform blimp = sys.transform.Find("blimp0");
		Assert.Same(target, blimp.GetComponent<target_blimp_controler>().target);
		float d = Vector3.Distance(blimp.position, target.position);
		Engine.Run(5f, 0.1f);
		Assert.InRange(Vector3.Distance(blimp.position, target.position), d - 51f, d - 49f); // straight at the target

		blimp.SendMessage("OnKineticDie", Vector3.zero);
		Engine.Step();
		Assert.True(blimp == null);
		Assert.NotNull(GameObject.Find("blimp_wreck(Clone)"));

		Engine.Run(2170f, 0.5f); // waiting after wave 8: the v2, v0 and v1 waves are out
		Assert.True(sys.playing);
		Assert.True(sys.transform.childCount >= 29);
		Engine.Run(400f, 0.5f); // wave 9, then the skirmish stops and clears its blimps
		Assert.False(sys.playing);
		Assert.Equal(0, sys.transform.childCount);

		sys.StartBlimpSkirmish();
		Engine.Run(30f, 0.5f);
		sys.StopBlimpSkirmish(); // stopped while wave 1 waits: no wave follows
		Engine.Run(300f, 0.5f);
		Assert.Equal(0, sys.transform.childCount);
	}
}
