// Scene for the multiplayer jobs (J47, J48): the world level as the networking code finds it, behind the licence gate.
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Base for the network tests. LoadWorld builds the world level, and NoErrors checks the log
/// afterwards.
/// </summary>
public class NetworkScene : GameTest {
	protected persistant pers;
	protected GameObject menu, player;
	protected Transform avatar_prefab;

	// The world level "island": main camera, world menu (with its network panel), Player, and the logged-in persistant object.
	protected void LoadWorld () {
		// An empty login level, so a load of "login" finds a registered level.
		Engine.RegisterLevel("login", () => {});
		// Built once, outside the level. The network_controler spawns from this prefab and
		// RemoteAvatar instantiates from it too, so both make the same avatar.
		avatar_prefab = Avatar();
		Engine.RegisterLevel("island", () => {
			// The tag makes this Camera.main.
			Make("Main Camera", typeof(Camera), typeof(game_controler), typeof(BlurEffect)).tag = "MainCamera";
			menu = Build("menu_camera", WorldMenu, Make("UI Root", typeof(UIRoot)));
			player = Build("Player", go => {
				go.tag = "Player";
				go.AddComponent<Rigidbody>();
				Child(go, "player_pivot");
				Child(go, "quantum_cube", typeof(quantum_cube_controler));
				player_controler pc = go.AddComponent<player_controler>();
				pc.menu_camera = menu.transform;
				pc.enabled = false; // the player hub (J27) and walking (J26) only receive messages here
				go.AddComponent<player_input_controler>().enabled = false;
			});
			Build("persistant", go => {
				go.tag = "persistant";
				pers = go.AddComponent<persistant>();
				pers.play_online = "playonline"; // as the login sets it for an activated game
				AddInput(go);
				go.AddComponent<network_controler>().other_player_prefab = avatar_prefab;
				go.AddComponent<network_debugger>();
			});
		});
		// Two frames let the new level's objects start before the tests send messages.
		Application.LoadLevel("island");
		Engine.RunFrames(2);
	}

	/// <summary>
	/// Any log line starting with "Error" fails the test.
	/// </summary>
	protected static void NoErrors () { Assert.DoesNotContain(Engine.log, line => line.StartsWith("Error")); }

	/// <summary>
	/// The child names and paths below are the ones worldmenu_controler and network_menu_controler
	/// look up.
	/// </summary>
	static void WorldMenu (GameObject go) {
		worldmenu_controler wm = go.AddComponent<worldmenu_controler>();
		wm.action_grid = Grid(go, "ActionGrid"); wm.vehicle_grid = Grid(go, "VehicleGrid");
		wm.loadgame_grid = Grid(go, "LoadGrid"); wm.savegame_grid = Grid(go, "SaveGrid");
		wm.player_keybind_grid = Grid(go, "PlayerKeys"); wm.vehicle_keybind_grid = Grid(go, "VehicleKeys");
		wm.new_vehicle_item = Engine.Prefab("new_vehicle_item").transform;
		wm.newsavegame_item = Engine.Prefab("newsavegame_item").transform;
		Child(wm.newsavegame_item.gameObject, "NameLabel", typeof(UILabel));
		GameObject key = Engine.Prefab("keybind_item");
		foreach (string path in new[] { "NameLabel", "type", "lockKeyboard", "lockJoystick", "AdvancedContainer/AdvInfoLabelC", "AdvancedContainer/AdvInfoLabelD",
			"AdvancedContainer/AdvInfoLabelE", "AdvancedContainer/AdvInfoLabelF", "AdvancedContainer/AdvPointerC", "AdvancedContainer/AdvPointerD",
			"AdvancedContainer/AdvPointerE", "AdvancedContainer/AdvPointerF" }) Path(key, path);
		foreach (string k in new[] { "Keyboard", "Joystick" }) {
			// Each of Keyboard and Joystick gets four "/Label" paths and two "/type" paths. That
			// is twelve in all: eight labels and four sliced sprites.
			foreach (string part in new[] { "Axis", "AxisLeftKey", "AxisRightKey", "Key" }) Path(key, k + part + "/Label");
			foreach (string part in new[] { "Type", "Invert" }) Path(key, k + part + "/type");
		}
		wm.keybind_item = key.transform;
		foreach (string panel in new[] { "MainMenuPanel", "ErrorPanel", "NetworkPanel", "MainBackgroundPanel", "ManualBackgroundPanel", "CenterGUI/Faders/Black" })
			Path(go, panel).AddComponent<TweenPosition>();
		// The menu's Network button starts hidden.
		Path(go, "MainMenuPanel/Network").SetActive(false);
		Path(go, "ErrorPanel/Info").AddComponent<UILabel>();
		// Only these two panels are listed for switching between.
		wm.panel_transforms.Add(go.transform.Find("MainMenuPanel")); wm.panel_transforms.Add(go.transform.Find("NetworkPanel"));
		GameObject net = go.transform.Find("NetworkPanel").gameObject;
		Path(net, "DirectIPServer/ipLabel"); Path(net, "DirectIPConnected"); Path(net, "DirectIPConnect/Input").AddComponent<UIInput>();
		net.AddComponent<network_menu_controler>();
	}

	/// <summary>
	/// A paging grid with the dec and inc buttons grid_page_maker toggles.
	/// </summary>
	static Transform Grid (GameObject parent, string name) {
		grid_page_maker g = Child(parent, name, typeof(UIGrid), typeof(grid_page_maker)).GetComponent<grid_page_maker>();
		g.dec_button = Child(g.gameObject, "dec").transform;
		g.inc_button = Child(g.gameObject, "inc").transform;
		return g.transform;
	}

	// A chain of named children; the last one gets a UILabel if it is called "...Label", a UISlicedSprite if "type".
	static GameObject Path (GameObject parent, string path) {
		GameObject at = parent;
		foreach (string name in path.Split('/')) {
			// Existing children are reused, so paths with a common prefix such as
			// "AdvancedContainer/" share one parent.
			Transform found = at.transform.Find(name);
			at = found != null ? found.gameObject : Child(at, name);
		}
		// Components go only on the last element. The elements in between stay empty.
		if (at.name.EndsWith("Label")) at.AddComponent<UILabel>();
		if (at.name == "type") at.AddComponent<UISlicedSprite>();
		return at;
	}

	// The avatar prefab network_controler spawns: a NetworkView, body, collider, standing and seated bodies, a map marker.
	static Transform Avatar () {
		GameObject a = Engine.Prefab("other_player");
		a.tag = "other_player";
		a.AddComponent<NetworkView>(); a.AddComponent<Rigidbody>(); a.AddComponent<CapsuleCollider>();
		other_player_controler op = a.AddComponent<other_player_controler>();
		op.body = Child(a, "body").transform;
		op.standing_body = Child(op.body.gameObject, "standing_body").transform;
		op.seated_body = Child(op.body.gameObject, "seated_body").transform;
		// The avatar starts standing, so its seated body is off.
		op.seated_body.gameObject.SetActive(false);
		Child(a, "waypoint", typeof(waypoint_drawer));
		return a.transform;
	}
}
