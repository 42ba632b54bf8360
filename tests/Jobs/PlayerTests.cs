// J27 player hub, J28 camera and grab, J30 pickups, J31 beacon: the Player in the world scene (PlayerScene; the shop in WorldMenuScene's).
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the player through the PlayerScene world, or through WorldMenuScene for the shop, and
/// checks the outcome after stepping the engine. Press holds a key for one step and releases it on
/// the next, so each press spans two frames; assertions made right after a press see the state two
/// frames on. Most tests run three frames before the first input so the scene's components are
/// already running. Scene objects are then built at chosen distances from the player at (0, 1, 0),
/// and the nearest action point decides what the action key "e" does.
/// </summary>
public class PlayerTests : GameTest {
	static void Press (string key) { Engine.SetKey(key, true); Engine.Step(); Engine.SetKey(key, false); Engine.Step(); }

	[Fact]
	public void EscapeMenuAndActionPointsRunTheNearestAction () {
		PlayerScene w = new PlayerScene();
		Engine.RunFrames(3);
		Press("escape");
		// One more step after the press before the menu state is read.
		Engine.Step();
		Assert.True(w.pc.in_menu);
		// The escape menu unlocks the cursor; closing it with escape locks the cursor again.
		Assert.False(Screen.lockCursor);
		Press("escape");
		Engine.Step();
		Assert.False(w.pc.in_menu);
		Assert.True(Screen.lockCursor);

		// an action_button 2 m away calls its function on its target: the elevator goes to its other stop
		GameObject lift = Build("lift", go => {
			go.AddComponent<Rigidbody>();
			elevator_rigidbody_tween e = go.AddComponent<elevator_rigidbody_tween>();
			e.pos_b = new Vector3(0, 10, 0); e.duration = 1;
		});
		GameObject lever = Build("lever", go => {
			// At (2, 1, 0) the lever is 2 m from the player at (0, 1, 0).
			go.transform.position = new Vector3(2, 1, 0);
			action_button a = go.AddComponent<action_button>();
			a.button_text = "Up"; a.target = lift.transform; a.function = "ToB";
		});
		Engine.Step();
		// Exactly one action point is registered for the lever.
		Assert.Single(w.pc.action_buttons);
		Press("e");
		Engine.Run(1.2f);
		Assert.Equal(10f, lift.transform.localPosition.y, 3);

		// a traveler nearer than the lever: the load screen, the travel location kept, the level loaded 2 s later
		Engine.RegisterLevel("island", () => new GameObject("island_ground"));
		Build("door", go => {
			// At 1 m the door is nearer than the lever at 2 m, so the next action key picks the
			// traveler.
			go.transform.position = new Vector3(1, 1, 0);
			traveler t = go.AddComponent<traveler>();
			t.levelname = "island"; t.location = new Vector3(5, 6, 7);
		});
		Engine.Step();
		Press("e");
		Assert.Equal(new Vector3(5, 6, 7), w.state.travel_location);
		// Right after the press no level has loaded yet; the load comes only after the 2 s wait.
		Assert.Equal("", Application.loadedLevelName);
		Engine.Run(2.1f);
		Assert.Equal("island", Application.loadedLevelName);
		// Once the level has loaded, the "persistant" object survives and the Player compares
		// equal to null because it was destroyed.
		Assert.True(w.pers != null);
		Assert.True(w.player == null);
	}

	[Fact]
	public void ActionKeyAtAShopEntranceOpensTheShop () {
		// The shop test uses WorldMenuScene's world and player instead of PlayerScene.
		persistant pers = WorldMenuScene.Open("dannyjoe_dome");
		pers.buyable_parts.Add(new BuyablePart { part_name = "wheel", orb_a_cost = 2 });
		// With 5 A orbs and a wheel costing 2, the shop label is expected to show the count 5.
		pers.orb_a_count = 5;
		player_controler pc = WorldMenuScene.Player.GetComponent<player_controler>();
		// This player is given an action widget prefab and a hand weapon before the shop is
		// placed.
		pc.action_button_widget = Engine.Prefab("action_widget").transform;
		pc.weapons.Add(Child(WorldMenuScene.Player, "hand").transform);
		Press("tab"); // the empty hand: the action key works with weapon 0
		// The shop stands at (1, 0, 0), the nearest action point to the player.
		Build("shop", go => { go.transform.position = new Vector3(1, 0, 0); go.AddComponent<shop_entrance>().actionbutton_text = "Shop"; });
		Engine.Step();
		Press("e");
		Engine.Run(1f);
		Assert.True(pc.in_menu);
		Assert.True(WorldMenuScene.IsOpen("ShopPanel"));
		Assert.Equal("5", WorldMenuScene.Panel("ShopPanel/orb_A_label").GetComponent<UILabel>().text);
		Assert.Equal("wheel", WorldMenuScene.Menu.shop_grid.GetChild(0).Find("unlocked_container/NameLabel").GetComponent<UILabel>().text);
	}

	[Fact]
	public void WeaponsSeatsDeathAndOrbs () {
		// The hand becomes weapon 0 and the beacon thrower weapon 1.
		GameObject hand = Make("hand"), beam = Make("beacon_thrower", typeof(beacon_controler));
		PlayerScene w = new PlayerScene(hand.transform, beam.transform);
		Build("Respawn", go => { go.tag = "Respawn"; go.transform.position = new Vector3(30, 2, 0); });
		Engine.RunFrames(3);
		// After start-up, weapon 0 sits under the trigger hand.
		Assert.Equal(hand.transform.parent, w.hand);
		Press("tab");
		Assert.Equal(1, w.pc.weapon_index);
		Assert.Equal(beam.transform.parent, w.hand);
		// Switching to weapon 1 moves the beacon thrower into the hand and the previous weapon
		// into the left bag.
		Assert.Equal(hand.transform.parent, w.pc.left_bag);
		Press("tab");
		// With two weapons, a second tab wraps back to index 0.
		Assert.Equal(0, w.pc.weapon_index);

		// a seat made seatable is an action point: the action key seats the player, the parts get ActivateInput
		GameObject body = Build("van_0", go => { go.transform.position = new Vector3(0, 1, 2); go.AddComponent<Rigidbody>().isKinematic = true; });
		// The workshop component has no values and one Bodie pointing at the van body.
		GameObject comp = Child(body, "comp", typeof(workshop_component));
		comp.GetComponent<workshop_component>().values = new string[0];
		comp.GetComponent<workshop_component>().bodies = new[] { new Bodie { bodie = body.transform } };
		GameObject seat = Child(comp, "seat", typeof(AudioSource), typeof(hb_seat));
		// A step passes before MakeSeatable turns the seat into an action point.
		Engine.Step();
		seat.GetComponent<hb_seat>().MakeSeatable();
		Press("e");
		Engine.Step();
		Assert.True(w.pc.in_seat);
		Assert.Equal(seat.transform, w.player.transform.parent);
		// The asserted seated local height is -1.8 to three digits.
		Assert.Equal(-1.8f, w.player.transform.localPosition.y, 3);
		Assert.True(w.player.rigidbody.isKinematic);
		Assert.True(w.pc.GetComponent<player_input_controler>().canControl == false);
		// use_input is a private field of hb_seat, so it is read through reflection.
		Assert.True((bool)typeof(hb_seat).GetField("use_input", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(seat.GetComponent<hb_seat>()));
		// Leaving the seat unparents the player and makes its rigidbody dynamic again.
		Press("escape");
		Assert.False(w.pc.in_seat);
		Assert.Null(w.player.transform.parent);
		Assert.False(w.player.rigidbody.isKinematic);
		// seated inside a rock on the leave-seat layer (top at y 5): leaving lifts the player clear above it
		Engine.Step();
		// The action key seats the player again in the same seat.
		Press("e");
		Engine.Step();
		Assert.True(w.pc.in_seat);
		Build("rock", go => {
			go.layer = LayerMask.NameToLayer("rock");
			go.transform.position = new Vector3(0, 2, 2);
			go.AddComponent<BoxCollider>().size = new Vector3(2, 6, 2);
		});
		// leave_seat_layer is a bit mask, so the rock layer's index is shifted into a single bit.
		w.pc.leave_seat_layer = 1 << LayerMask.NameToLayer("rock");
		Press("escape");
		// Any height from 7 to 10 is accepted, which is above the rock's top.
		Assert.InRange(w.player.transform.position.y, 7f, 10f);

		// death: 5 s later the player is back at "Respawn"
		w.player.SendMessage("OnKineticDie", Vector3.zero);
		Engine.Step();
		Assert.True(w.pc.is_dead);
		// 5.2 s leaves a 0.2 s margin past the respawn time.
		Engine.Run(5.2f);
		Assert.False(w.pc.is_dead);
		// The respawned x is checked against the Respawn object's x of 30, to one digit.
		Assert.Equal(30f, w.player.transform.position.x, 1);

		// orbs and easytoobtainium raise the counts and the orb label
		w.player.SendMessage("AddOrb", 1);
		w.player.SendMessage("AddOrb", 1);
		w.player.SendMessage("PickupEasytoobtainium", 3);
		// Two AddOrb calls with 1 are expected to raise orb_b_new to 2, and the top-left label
		// shows that count.
		Assert.Equal(2, w.state.orb_b_new);
		Assert.Equal("2", w.menu.transform.Find("LeftTopGUI/Panel/Label").GetComponent<UILabel>().text);
		// The easytoobtainium amount 3 lands in earned_eaytoobtainium.
		Assert.Equal(3, w.pc.earned_eaytoobtainium);
	}

	[Fact]
	public void CameraViewsUnderwaterFogHitMarkerAndGrab () {
		PlayerScene w = new PlayerScene();
		GameObject crate = Build("crate", go => {
			// The 0.5 m crate, with mass 5, sits 2 m in front of the player at about camera
			// height.
			go.transform.position = new Vector3(0, 1.2f, 2);
			go.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
			go.AddComponent<Rigidbody>().mass = 5;
		});
		Engine.RunFrames(3);
		// In the start view the camera is parented to the player's pivot.
		Assert.Equal(w.player.transform.GetChild(0), w.cam.transform.parent);
		w.cam.SendMessage("SwitchToView", "tps-vehicle-loose");
		// The loose vehicle view unparents the camera and makes its rigidbody dynamic; the test
		// then switches back to the fps view before grabbing.
		Assert.Null(w.cam.transform.parent);
		Assert.False(w.cam.rigidbody.isKinematic);
		w.cam.SendMessage("SwitchToView", "fps-player");

		// the action key with no action point near grabs the light crate in front of the camera and holds it up
		Press("e");
		Engine.Run(1f);
		Assert.InRange(crate.transform.position.y, 0.8f, 1.3f);
		Press("e");
		Engine.Run(1f);
		// Once dropped, the crate rests on the ground top at y 0 with its centre half its 0.5 m
		// size up, at 0.25, inside the 0.2 to 0.3 range.
		Assert.InRange(crate.transform.position.y, 0.2f, 0.3f);

		// under a water surface (layer 4) the fog goes on and the water wall shows
		Assert.False(RenderSettings.fog);
		GameObject water = Build("water", go => {
			go.layer = 4;
			// A 1 m thick box centred at y 6 spans y 5.5 to 6.5, above the player and camera.
			go.transform.position = new Vector3(0, 6, 0);
			go.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
			Child(go, "surface");
		});
		Engine.Step();
		Assert.True(w.view.is_underwater);
		Assert.True(RenderSettings.fog);
		Assert.True(w.view.water_wall.renderer.enabled);
		Object.Destroy(water);
		// Two frames after the water is destroyed, the fog is expected to be off again.
		Engine.RunFrames(2);
		Assert.False(RenderSettings.fog);

		w.cam.SendMessage("Hit");
		Transform marker = w.menu.transform.Find("WidgetPanel/Center/Panel").GetChild(0);
		// Hit is expected to add a hit_widget clone as the first child of the centre widget panel,
		// scaled 32 on x.
		Assert.Equal("hit_widget(Clone)", marker.name);
		Assert.Equal(32f, marker.localScale.x);
	}

	[Fact]
	public void SandCrystalDropsAnOrbAndPickupsReachThePlayer () {
		PlayerScene w = new PlayerScene();
		// The orb layer index is kept both for the orb's layer and for the picker's mask below.
		int orbs = LayerMask.NameToLayer("orb");
		Transform[] orb = new Transform[3];
		// Makes three orb prefabs named and tagged A, B and C, one letter per index taken from
		// "ABC".
		for (int i = 0; i < 3; i++) { orb[i] = Engine.Prefab("orb" + "ABC"[i]).transform; orb[i].tag = "orb_" + "ABC"[i]; }
		GameObject crystal = Build("crystal", go => {
			// The crystal stands at x 20, away from the player.
			go.transform.position = new Vector3(20, 0, 0);
			sand_crystal_die d = go.AddComponent<sand_crystal_die>();
			d.orbA = orb[0]; d.orbB = orb[1]; d.orbC = orb[2]; d.die_prefab = Engine.Prefab("shards").transform;
		});
		Engine.Step();
		crystal.SendMessage("OnKineticDie", Vector3.zero);
		Engine.Step();
		Assert.True(crystal == null);
		Assert.NotNull(GameObject.Find("shards(Clone)"));
		// Exactly one orb clone of any letter is expected, found by its "orb" prefix and "(Clone)"
		// suffix.
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("orb") && t.name.EndsWith("(Clone)"));

		// orb_picker sweeping through an "orb_A" gives the player one A orb and takes the orb away
		GameObject a = Build("orb_a", go => { go.tag = "orb_A"; go.layer = orbs; go.transform.position = new Vector3(10, 3, 1); go.AddComponent<SphereCollider>(); });
		// The picker starts at z -2 and then jumps to z 4, so it passes through the orb at z 1
		// between frames.
		GameObject picker = Build("picker", go => { go.transform.position = new Vector3(10, 3, -2); go.AddComponent<orb_picker>().orb_layer = 1 << orbs; });
		Engine.Step();
		picker.transform.position = new Vector3(10, 3, 4);
		Engine.RunFrames(3);
		Assert.Equal(1, w.state.orb_a_new);
		Assert.True(a == null);

		// easytoobtainium 5 m away flies in after a second and is picked up
		GameObject e = Build("easytoobtainium", go => {
			// The pickup is placed 5 m from the player and is worth 4.
			go.transform.position = new Vector3(5, 1, 0);
			go.AddComponent<SphereCollider>(); go.AddComponent<Rigidbody>();
			easytoobtainium et = go.AddComponent<easytoobtainium>();
			et.amount = 4; et.height_curve = new AnimationCurve();
		});
		Engine.Run(0.5f);
		// After 0.5 s nothing has been earned yet; 3 s later the full amount of 4 is earned and
		// the object is gone.
		Assert.Equal(0, w.pc.earned_eaytoobtainium);
		Engine.Run(3f);
		Assert.Equal(4, w.pc.earned_eaytoobtainium);
		Assert.True(e == null);
	}

	[Fact]
	public void BeaconIsThrownSticksAndComesBack () {
		GameObject beam = Make("beacon_thrower", typeof(MeshRenderer), typeof(beacon_controler));
		beacon_controler bc = beam.GetComponent<beacon_controler>();
		// The thrower's own renderer is the one it hides while the beacon is out.
		bc.rnds = new Renderer[] { beam.renderer };
		GameObject prefab = Engine.Prefab("beacon");
		prefab.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
		prefab.AddComponent<Rigidbody>();
		Animation anim = prefab.AddComponent<Animation>();
		// The beacon prefab has both animation clips the test checks, beacon_up and beacon_down.
		anim.AddClip(new AnimationClip(), "beacon_up"); anim.AddClip(new AnimationClip(), "beacon_down");
		prefab.AddComponent<beacon>().height_curve = new AnimationCurve();
		bc.beacon = prefab.transform;
		// The hand is weapon 0 and the thrower weapon 1, so the single tab below selects the
		// thrower.
		PlayerScene w = new PlayerScene(Make("hand").transform, beam.transform);
		Engine.RunFrames(3);
		Press("tab");
		// The left mouse button throws the beacon.
		Press("mouse 0");
		Engine.Run(1.5f);
		beacon thrown = Object.FindObjectOfType<beacon>();
		Assert.True(thrown.deployed);
		Assert.True(thrown.rigidbody.isKinematic);
		Assert.True(thrown.animation.IsPlaying("beacon_up"));
		// While the beacon is deployed, the thrower's renderer is off.
		Assert.False(beam.renderer.enabled);

		// A second click is expected to bring the beacon back: 3 s later it is destroyed and the
		// thrower shows again.
		Press("mouse 0");
		Engine.Run(3f);
		Assert.True(thrown == null);
		Assert.True(beam.renderer.enabled);
	}
}
