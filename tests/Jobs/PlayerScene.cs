// Shared world scene for the player jobs (J27-J33): ground, the Player with its menu_camera, "persistant", Camera.main.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a test world around a working player: a 200 by 200 ground box, a "UI Root" whose
/// menu_camera tree holds the tweened panels and labels, the Player with its controller, motor,
/// input and grab components, a main camera carrying the camera, game and hit-effect controllers,
/// and a "persistant" object with input and state. The constructor runs in a fixed order. The menu
/// nodes come first so the player can point at them, and the player comes before the camera because
/// the camera's target is the player's first child. The world menu is wired last, while the menu is
/// inactive. Node makes any missing path segments, so Item, Grid and the path tables can name deep
/// children without building their parents.
/// </summary>
public class PlayerScene {
	public GameObject pers, player, menu, cam;
	public player_controler pc;
	public persistant state;
	public eInput input;
	public player_cam_controler view;
	public Transform hand;

	// The children a world-menu list item is looked up by (one blank item serves every list).
	static readonly string[] item_paths = { "NameLabel", "DateLabel", "type", "SelectButton/sprite", "LoadGameButton/sprite", "SaveGameButton/sprite" };
	// The menu_camera parts the player, the world menu and the pickups play or write to.
	static readonly string[] tweened = { "LeftTopGUI/Panel", "LeftBottomGUI/ChatPanel", "LeftBottomGUI/ChatInputPanel", "LeftBottomGUI/Panel/quantumcube_icon",
		"LeftBottomGUI/Panel/verrekijker_icon", "BottomGUI/SubtitlePanel", "CenterGUI/Faders/Black", "CenterGUI/Faders/Col", "MainBackgroundPanel",
		"ManualBackgroundPanel", "MainMenuPanel", "ShopPanel", "ActionPanel", "MapPanel" };
	/// <summary>
	/// Each path gets a UILabel, except the three orb_icon paths, which get a UISlicedSprite
	/// through the Contains test below.
	/// </summary>
	static readonly string[] labelled = { "LeftTopGUI/Panel/Label", "LeftBottomGUI/ChatPanel/Label", "BottomGUI/SubtitlePanel/Label", "BottomGUI/SubtitlePanel/skipindicator",
		"WidgetPanel/Center/Panel", "LeftTopGUI/Panel/orb_icon", "LeftTopGUI/Panel/orb_icon2", "LeftTopGUI/Panel/orb_icon3" };

	// weapons: what the player carries, index 0 first (the empty hand is made here when none are given).
	public PlayerScene (params Transform[] weapons) {
		// An empty "login" level is registered, so a level by that name exists for the engine to
		// load.
		Engine.RegisterLevel("login", () => {});
		GameObject ground = new GameObject("ground");
		// One unit thick and centred at y -0.5, so its top face lies at y 0 under the player, who
		// starts at y 1.
		ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
		ground.transform.position = new Vector3(0, -0.5f, 0);

		menu = GameTest.Child(GameTest.Make("UI Root", typeof(UIRoot)), "menu_camera");
		// The tweens are added disabled, so none plays until code turns it on.
		foreach (string p in tweened) Node(menu, p).AddComponent<TweenPosition>().enabled = false;
		foreach (string p in labelled) Node(menu, p).AddComponent(p.Contains("orb_icon") ? typeof(UISlicedSprite) : typeof(UILabel));
		Node(menu, "LeftBottomGUI/ChatInputPanel/Input").AddComponent<UIInput>();

		player = GameTest.Build("Player", go => {
			go.tag = "Player";
			go.transform.position = new Vector3(0, 1, 0);
			go.AddComponent<Rigidbody>();
			go.AddComponent<CapsuleCollider>();
			// player_pivot is the player's first child, and the camera's
			// player.transform.GetChild(0) relies on that; making another child before it would
			// change the camera's target.
			GameObject pivot = GameTest.Child(go, "player_pivot");
			pc = go.AddComponent<player_controler>();
			pc.menu_camera = menu.transform;
			// One AudioSource serves all three audio slots.
			pc.o_audio = pc.drown_audio = pc.chat_audio = go.AddComponent<AudioSource>();
			// One empty clip fills both arrays, and the same array is reused for the footstep,
			// swim and jump sounds below.
			pc.die_sounds = pc.vaporize_sounds = new[] { new AudioClip() };
			pc.tasja = GameTest.Child(go, "tasja").transform;
			pc.trigger_hand = GameTest.Child(pivot, "trigger_hand").transform;
			pc.left_bag = GameTest.Child(go, "left_bag").transform;
			pc.right_bag = GameTest.Child(go, "right_bag").transform;
			pc.action_button_widget = Engine.Prefab("action_widget").transform;
			// With no weapons passed, a "hand" child of the player becomes the only weapon. Passed
			// weapons are kept in the order given, so the first argument is weapon 0.
			if (weapons.Length == 0) weapons = new[] { GameTest.Child(go, "hand").transform };
			pc.weapons = new List<Transform>(weapons);
			rigidbody_character_motor motor = go.AddComponent<rigidbody_character_motor>();
			// The motor gets an empty array rather than no buoyancy pivots at all.
			motor.buoyancy_pivots = new Transform[0];
			player_input_controler pic = go.AddComponent<player_input_controler>();
			pic.motor = motor; pic.controler = pc; pic.player_pivot = pivot.transform;
			pic.road_footstep_sounds = pic.swim_sounds = pic.jump_sounds = pc.die_sounds;
			go.AddComponent<player_physics_grab>();
		});
		// The tests check that the current weapon is parented to this trigger hand.
		hand = pc.trigger_hand;

		cam = GameTest.Build("Main Camera", go => {
			go.tag = "MainCamera";
			go.AddComponent<Camera>();
			// The rigidbody starts kinematic; the tests expect it to stop being kinematic in the
			// loose vehicle view.
			go.AddComponent<Rigidbody>().isKinematic = true;
			go.AddComponent<BlurEffect>().enabled = false;
			view = go.AddComponent<player_cam_controler>();
			view.target = player.transform.GetChild(0);
			view.water_wall = GameTest.Child(go, "water_wall", typeof(MeshRenderer)).transform;
			game_controler gc = go.AddComponent<game_controler>();
			// One "empty" prefab fills all three prefab slots.
			gc.fixed_node_prefab = gc.empty_wscomponent = gc.creation_effect = Engine.Prefab("empty").transform;
			gc.empty_bodie = Engine.Prefab("empty_bodie").transform;
			foreach (Type t in new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody) }) gc.empty_bodie.gameObject.AddComponent(t);
			camera_hit_effect hits = go.AddComponent<camera_hit_effect>();
			hits.hit_widget = Engine.Prefab("hit_widget").transform;
			GameTest.Child(go, "pickup_orb_source", typeof(AudioSource));
		});

		pers = GameTest.Build("persistant", go => {
			go.tag = "persistant";
			input = GameTest.AddInput(go);
			state = go.AddComponent<persistant>();
		});

		// Components added to an inactive object in Unity wait for activation before they Awake.
		// worldmenu_controler therefore wakes only at the SetActive(true) below, after every grid
		// and item field has been set.
		menu.SetActive(false);
		worldmenu_controler wm = menu.AddComponent<worldmenu_controler>();
		// One blank item is the template for every list the world menu fills.
		Transform item = Item();
		Node(menu, "PlayerKeyBindingsPanel").SetActive(false); // closed panels: their 66 key rows stay asleep
		Node(menu, "VehicleKeyBindingsPanel").SetActive(false);
		wm.action_grid = Grid("ActionPanel/Grid");
		wm.vehicle_grid = Grid("VehiclePanel/Grid");
		wm.loadgame_grid = Grid("LoadGamePanel/Grid");
		wm.savegame_grid = Grid("SaveGamePanel/Grid");
		wm.player_keybind_grid = Grid("PlayerKeyBindingsPanel/Grid");
		wm.vehicle_keybind_grid = Grid("VehicleKeyBindingsPanel/Grid");
		wm.action_item = wm.vehicle_item = wm.new_vehicle_item = wm.loadgame_item = wm.savegame_item = wm.newsavegame_item = wm.keybind_item = item;
		menu.SetActive(true);
	}

	/// <summary>
	/// Builds an "item" prefab with one child per item_paths entry. The last path segment picks the
	/// component: "type" gets a UISlicedSprite, "sprite" gets a UITexture, and anything else gets a
	/// UILabel. For "NameLabel" there is no slash, so LastIndexOf gives -1 and Substring(0) returns
	/// the whole name. For "SelectButton/sprite" the leaf is "sprite", which gives a UITexture
	/// under SelectButton.
	/// </summary>
	static Transform Item () {
		GameObject item = Engine.Prefab("item");
		foreach (string p in item_paths) {
			string leaf = p.Substring(p.LastIndexOf('/') + 1);
			Node(item, p).AddComponent(leaf == "type" ? typeof(UISlicedSprite) : leaf == "sprite" ? typeof(UITexture) : typeof(UILabel));
		}
		return item.transform;
	}

	/// <summary>
	/// Makes a world-menu grid: a UIGrid plus a grid_page_maker whose dec and inc buttons are new
	/// children of the grid.
	/// </summary>
	Transform Grid (string path) {
		GameObject g = Node(menu, path);
		g.AddComponent<UIGrid>();
		grid_page_maker pages = g.AddComponent<grid_page_maker>();
		pages.dec_button = GameTest.Child(g, "dec").transform;
		pages.inc_button = GameTest.Child(g, "inc").transform;
		return g.transform;
	}

	// The object at path under root, made with its parents where missing.
	public static GameObject Node (GameObject root, string path) {
		Transform t = root.transform;
		// Each segment is looked up under the current transform and made only if missing. A second
		// call with the same path therefore returns the same object, and "ActionPanel/Grid" reuses
		// the ActionPanel that the tweened table already made.
		foreach (string name in path.Split('/')) {
			Transform next = t.Find(name);
			t = next != null ? next : GameTest.Child(t.gameObject, name).transform;
		}
		return t.gameObject;
	}
}

