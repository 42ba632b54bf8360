// J26 walking, running, jumping and swimming; J29 damage, death and debris: the game's own
// scripts on the stand-in's plain physics.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PhysicsJobTests : GameTest {
	/// <summary>
	/// A static box with no rigidbody; layer 0 unless a layer such as Water is given.
	/// </summary>
	static GameObject Box (string name, Vector3 position, Vector3 size, int layer = 0) {
		GameObject box = Make(name, typeof(BoxCollider));
		box.transform.position = position;
		box.GetComponent<BoxCollider>().size = size;
		box.layer = layer;
		return box;
	}

	// The world menu's anchor and the "persistant" object with the player's input, as the world scene holds them;
	// the game has its login level (without it persistant plays the demo and continues a saved game).
	static void WorldBasics () {
		Engine.RegisterLevel("login", () => {});
		// The world menu anchor, found through its GameController tag.
		Child(Make("UI Root", typeof(UIRoot)), "menu_anchor").tag = "GameController";
		Build("persistant", go => { go.tag = "persistant"; AddInput(go); go.AddComponent<persistant>(); });
	}

	static rigidbody_character_motor Walker (Vector3 position) {
		GameObject player = Build("Player", go => {
			go.tag = "Player";
			go.transform.position = position;
			rigidbody_character_motor motor = go.AddComponent<rigidbody_character_motor>();
			// Relies on the motor having added a Rigidbody, since no other line adds one.
			go.rigidbody.mass = 9f;
			go.AddComponent<AudioSource>();
			player_input_controler pic = go.AddComponent<player_input_controler>();
			pic.motor = motor;
			pic.player_pivot = Child(go, "player_pivot").transform;
			// One short clip is shared by all three arrays, so each jump, step and swim sound has
			// a clip to play.
			pic.jump_sounds = pic.road_footstep_sounds = pic.swim_sounds = new[] { AudioClip.Create("step", 441, 1, 44100, false, false) };
			motor.buoyancy_pivots = new[] { Child(go, "float_pivot").transform };
		});
		return player.GetComponent<rigidbody_character_motor>();
	}

	/// <summary>
	/// Horizontal speed only, so jumps and falls don't count; a velocity of (3, 5, 4) gives 5.
	/// </summary>
	static float Speed (Rigidbody body) { return new Vector3(body.velocity.x, 0f, body.velocity.z).magnitude; }

	[Fact]
	public void PlayerWalksRunsJumpsAndFloats () {
		WorldBasics();
		// The ground's top face is at y = 0, and the player starts 1 above it.
		Box("ground", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
		rigidbody_character_motor motor = Walker(new Vector3(0f, 1f, 0f));
		Rigidbody body = motor.rigidbody;
		Engine.Run(0.5f);
		Assert.True(motor.grounded);

		Hold("w", 1f);
		// Walking settles between 8 and 12; with shift held, running is expected at about double
		// that, 16 to 24.
		Assert.InRange(Speed(body), 8f, 12f);
		Assert.True(body.velocity.z > 0f && motor.transform.position.z > 3f);

		Engine.SetKey("left shift", true);
		Hold("w", 1f);
		Engine.SetKey("left shift", false);
		Assert.InRange(Speed(body), 16f, 24f);

		// Lets the player stop and settle before the ground height is taken.
		Engine.Run(1f);
		float ground_y = motor.transform.position.y;
		Hold("space", 0.1f);
		Assert.True(body.velocity.y > 3f);
		Engine.Run(0.2f);
		Assert.True(motor.transform.position.y > ground_y + 0.5f);

		// under a water surface (a collider on the Water layer) the player floats up
		Box("sea", new Vector3(0f, 20f, 300f), new Vector3(200f, 1f, 200f), LayerMask.NameToLayer("Water")).collider.isTrigger = true;
		motor.transform.position = new Vector3(0f, 10f, 300f);
		// Zeroed so that only buoyancy lifts the player; more than 0.3 of rise in 1 s counts as
		// floating.
		body.velocity = Vector3.zero;
		Engine.Run(1f);
		Assert.True(motor.is_onwater);
		Assert.True(motor.transform.position.y > 10.3f);
	}

	/// <summary>
	/// Records the death and damage messages a crate receives, in the order they arrive.
	/// </summary>
	class Hits : MonoBehaviour {
		public List<string> got = new List<string>();
		void OnKineticDamage (Vector3 p) { got.Add("damage"); }
		void OnKineticDie (Vector3 p) { got.Add("die"); }
		void OnVaporizeDie () { got.Add("vaporize"); }
	}

	static GameObject Crate (Vector3 position, Vector3 velocity, float resistance) {
		GameObject crate = Build("crate", go => {
			go.transform.position = position;
			go.AddComponent<BoxCollider>();
			// No gravity, so each crate moves only with the velocity it is given.
			go.AddComponent<Rigidbody>().useGravity = false;
			go.AddComponent<AudioSource>();
			mortal m = go.AddComponent<mortal>();
			m.mass = 10f;
			m.kinetic_resistance = resistance;
			m.collision_damage = true;
			breakdown b = go.AddComponent<breakdown>();
			b.kinetic_die_effect = Engine.Prefab("debris").transform;
			b.vaporize_die_effect = Engine.Prefab("vapour").transform;
			go.AddComponent<Hits>();
		});
		crate.rigidbody.velocity = velocity;
		return crate;
	}

	[Fact]
	public void HitsDamageAndKillMortalsThatLeaveDebris () {
		// the world's bounds come from game_controler on the main camera; mortal finds the player's network object
		Build("Main Camera", go => {
			go.tag = "MainCamera";
			go.AddComponent<Camera>();
			game_controler gc = go.AddComponent<game_controler>();
			gc.world_bounds = new Bounds(Vector3.zero, new Vector3(1000f, 1000f, 1000f));
			gc.enabled = false;
		});
		Build("Player", go => { go.tag = "Player"; go.AddComponent<player_controler>().enabled = false; });
		Box("wall", new Vector3(0f, 0f, 10f), new Vector3(10f, 10f, 1f));

		// The wall spans x from -5 to 5, so the slow crate at x = 20 hits nothing; the fast one
		// starts about 3 m from the wall's face and hits it within about 0.1 s at 30 m/s.
		GameObject slow = Crate(new Vector3(20f, 0f, 8f), new Vector3(0f, 0f, 0.5f), 100f);
		GameObject fast = Crate(new Vector3(0f, 0f, 6f), new Vector3(0f, 0f, 30f), 100f);
		Engine.Run(0.5f);

		Assert.Empty(slow.GetComponent<Hits>().got);
		Assert.Equal(100f, slow.GetComponent<mortal>().kinetic_resistance);
		Assert.Equal(new[] { "damage", "die" }, fast.GetComponent<Hits>().got);
		// Death leaves the resistance at 0 and spawns the kinetic debris effect.
		Assert.Equal(0f, fast.GetComponent<mortal>().kinetic_resistance);
		Assert.NotNull(GameObject.Find("debris(Clone)"));

		mortal m = slow.GetComponent<mortal>();
		m.DoKineticDamage(50f);
		// The test fixes the result of 50 damage on 100 resistance at 65, to three decimals, so
		// any change to the damage formula shows up here.
		Assert.Equal(65f, m.kinetic_resistance, 3);

		// y = 900 lies outside the ±500 world bounds, so the crate vaporizes; the earlier "damage"
		// entry comes from the DoKineticDamage call above.
		slow.transform.position = new Vector3(0f, 900f, 0f);
		Engine.Run(0.2f);
		Assert.Equal(new[] { "damage", "vaporize" }, slow.GetComponent<Hits>().got);
		Assert.NotNull(GameObject.Find("vapour(Clone)"));
	}
}
