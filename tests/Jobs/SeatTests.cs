// J44 seats and part ownership, joined through PartRig; World() adds the in-game player the world scene holds.
using UnityEngine;
using Xunit;

public class SeatTests : GameTest {
	// The world's player (its controller asleep, as the scene holds it before Start) and game_controler on the main camera.
	public static player_controler World () {
		// Reuses a camera already tagged MainCamera, so World() can follow ToolsScene.WorldCamera
		// or Workshop without a second main camera; only when none exists is one built.
		GameObject cam = GameObject.FindWithTag("MainCamera") ?? Build("Main Camera", go => { go.tag = "MainCamera"; go.AddComponent<Camera>(); });
		// Added disabled, so its Start and Update never run in these tests; only its Awake does.
		cam.AddComponent<game_controler>().enabled = false;
		return Player();
	}
	// The player alone, with the menu_camera panels a seat and its gauges use.
	public static player_controler Player () {
		player_controler pc = null;
		Build("player", go => {
			go.tag = "Player";
			go.AddComponent<Rigidbody>(); go.AddComponent<CapsuleCollider>();
			// Disabled before any frame runs; the seat and the assertions drive the player through
			// its fields, not its Update.
			pc = go.AddComponent<player_controler>(); pc.enabled = false;
			pc.tasja = Child(go, "tasja").transform;
			Child(go, "player_pivot");
			pc.menu_camera = Child(go, "menu_camera").transform;
			// The seat's key list: while f1 is held, rows are added under ControlePanel/grid, and
			// they are cleared on release.
			GameObject panel = Child(Child(pc.menu_camera.gameObject, "LeftTopGUI"), "ControlePanel", typeof(TweenPosition));
			Child(panel, "grid", typeof(UIGrid));
			PlayerScene.Node(pc.menu_camera.gameObject, "WidgetPanel/Center/Panel");
		});
		return pc;
	}

	[Fact]
	public void SeatIsEnteredByThePlayerAndControlsItsPartsWithAKeyList () {
		PartRig rig = new PartRig();
		player_controler pc = World();
		hb_seat seat = rig.seat.GetComponent<hb_seat>();
		GameObject widget = Engine.Prefab("controle_widget");
		Child(widget, "Label", typeof(UILabel));
		seat.controle_widget = widget.transform;
		GameObject td = Engine.Prefab("nos");
		// 50 is the fuel cur_fuel should read once Activate1 (held "x") reaches the tank through a
		// seated player; until then it stays 0.
		td.AddComponent<hb_fuel_tank>().fuel = 50;
		hb_fuel_tank tank = rig.AddPart("NosTank", td, "input activation_input Activate1").GetComponentInChildren<hb_fuel_tank>();
		GameObject lamp = Engine.Prefab("lamp");
		hb_light hl = lamp.AddComponent<hb_light>(); hl.lights = new Light[0]; hl.light_overlays = new Transform[0];
		rig.AddPart("Light", lamp, "input toggle_light AxisVertical1");
		Engine.RunFrames(3);
		Assert.Single(rig.body.GetComponentsInChildren<finder_hb>());   // the light marks itself as seat-controled

		Hold("x", 0.1f);                 // nobody seated: the tank stays shut
		Assert.Equal(0f, tank.cur_fuel);
		// Must come before ExecuteAction: it opens the seat and makes it the target of the
		// player's first action button.
		seat.SendMessage("MakeSeatable");
		Assert.True(seat.can_enter_seat);
		Assert.Equal(rig.seat, pc.action_buttons[0].button_target);
		// as a server, with the player's own avatar (as network_controler spawns it): seated, the seat hands it the parts it controls
		Network.InitializeServer(4, 25000, false);
		pc.network_tasja = Build("other_player", go => {
			go.AddComponent<NetworkView>(); go.AddComponent<Rigidbody>(); go.AddComponent<CapsuleCollider>();
			other_player_controler op = go.AddComponent<other_player_controler>();
			op.body = Child(go, "body").transform;
			op.standing_body = Child(op.body.gameObject, "standing_body").transform; op.seated_body = Child(op.body.gameObject, "seated_body").transform;
		}).transform;
		seat.SendMessage("ExecuteAction");
		Engine.RunFrames(3);
		Assert.True(pc.in_seat);
		Assert.Equal(rig.seat, pc.transform.parent);
		Assert.NotNull(rig.body.GetComponentInChildren<finder_hb>().networkView);
		Hold("x", 0.1f);
		Assert.Equal(50f, tank.cur_fuel);

		// One row per input the seat controls: activation_input from the tank and toggle_light
		// from the lamp, so 2.
		Engine.SetKey("f1", true);
		Engine.RunFrames(2);
		Transform grid = pc.menu_camera.Find("LeftTopGUI/ControlePanel/grid");
		Assert.Equal(2, grid.childCount);
		Assert.StartsWith("activation_input: ", grid.GetChild(0).Find("Label").GetComponent<UILabel>().text);
		Engine.SetKey("f1", false);
		Engine.RunFrames(2);
		Assert.Equal(0, grid.childCount);

		seat.ControleSeatWorkshop(false);   // the workshop toggle takes control away again
		// One frame lets the toggle take effect before "x" is held again.
		Engine.Step();
		Hold("x", 0.1f);
		Assert.Equal(50f, tank.cur_fuel);
	}
}
