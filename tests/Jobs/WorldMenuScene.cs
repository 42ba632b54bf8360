// The world scene of the world-menu jobs (J3-J8): the Player with its menu camera (worldmenu_controler, panels,
// grids, widget prefabs), Camera.main, and the "persistant" object; only what the game's code finds.
using System;
using UnityEngine;

/// <summary>
/// Builds a world scene with a menu camera, a Player and a Main Camera, then a "persistant" object,
/// and gives tests ways to find and click the menu. Open registers level builders, loads a level,
/// steps once, builds the persistant object and runs half a second. World builds every object
/// inactive, then wires the worldmenu_controler's panels, grids, labels, settings widgets and item
/// prefabs through Add, and activates everything at the end. Add turns "path:Type,Type=function"
/// specs into child objects and components, and Tween, Grid and Widget are thin wrappers over it.
/// Player, Menu, Panel, IsOpen and Click only work once World has run.
/// </summary>
public static class WorldMenuScene {
	/// <summary>
	/// Each of these goes into panel_transforms in this order, so a panel's index in that list is
	/// its index here. Each also gets a TweenPosition from Tween.
	/// </summary>
	public static readonly string[] panels = {
		"ActionPanel", "MainMenuPanel", "ShopPanel", "MapPanel", "VehiclePanel", "ArtifactPanel", "EnlistPanel",
		"NewVehiclePanel", "VehicleStatsPanel", "ShareVehiclePanel", "ShureRemoveVehiclePanel", "ShureCloneVehiclePanel",
		"GamePanel", "SettingsPanel", "NetworkPanel", "ShureExitGamePanel", "ExitSaveGamePanel", "TheatrePanel",
		"ShureNewGamePanel", "LoadGamePanel", "SaveGamePanel", "PlayerKeyBindingsPanel", "VehicleKeyBindingsPanel",
		"ShureBuyPanel", "HighscorePanel", "ShureSaveGamePanel", "ShureRemoveSaveGamePanel", "RenameVehiclePanel",
		"ManualShopPanel", "ResolutionCountdownPanel", "ErrorPanel", "NewUnlockedPartPanel" };

	// Registers the game's levels (the world ones build this scene, the workshop ToolsScene's), loads `level`, then wakes the persistant object.
	public static persistant Open (string level) {
		// "login" builds nothing, so loading it gives a level with no Player and no menu.
		Engine.RegisterLevel("login", () => {});
		Engine.RegisterLevel("orkshop_hangar", () => ToolsScene.Workshop());
		// Both world levels share the same builder, World.
		foreach (string l in new[] { "freeland_sea", "dannyjoe_dome" }) Engine.RegisterLevel(l, World);
		Application.LoadLevel(level);
		// The persistant object is built only after this step that follows the load.
		Engine.Step();
		persistant pers = null;
		// pers is set inside the build callback and returned after 0.5 s have run.
		GameTest.Build("persistant", go => {
			go.tag = "persistant";
			pers = go.AddComponent<persistant>();
			pers.picture_cam = Engine.Prefab("picture_cam").AddComponent<Camera>().transform;
			GameTest.AddInput(go);
			go.AddComponent<network_controler>();
			go.AddComponent<world_tutorial_controler>();
		});
		Engine.Run(0.5f);
		return pers;
	}

	/// <summary>
	/// Unity returns null when nothing carries the tag, so Menu and the calls that use it fail
	/// before World has run.
	/// </summary>
	public static GameObject Player { get { return GameObject.FindGameObjectWithTag("Player"); } }
	/// <summary>
	/// Follows the link that World sets in pc.menu_camera to the "Camera" child under "UI Root".
	/// </summary>
	public static worldmenu_controler Menu { get { return Player.GetComponent<player_controler>().menu_camera.GetComponent<worldmenu_controler>(); } }
	/// <summary>
	/// The name is a path relative to the menu camera, such as "MapPanel/Objective".
	/// </summary>
	public static Transform Panel (string name) { return Menu.transform.Find(name); }
	/// <summary>
	/// Tween sends a panel towards (0, 3000, 0), so a panel counts as open only near the local
	/// origin. At y 3000 the magnitude is 3000, which counts as closed, and at (0, 1, 0) it is 1,
	/// which counts as open.
	/// </summary>
	public static bool IsOpen (string name) { return Panel(name).localPosition.magnitude < 2f; }
	// A click on a widget's button: NGUI sends OnClick to it, its UIButtonMessage does the rest.
	public static void Click (Transform button) { button.SendMessage("OnClick"); Engine.RunFrames(10); }

	static void World () {
		// The root stays inactive, so its components don't wake until every reference has been
		// assigned.
		GameObject ui = new GameObject("UI Root"); ui.SetActive(false);
		ui.AddComponent<UIRoot>();
		GameObject menu = GameTest.Child(ui, "Camera", typeof(Camera));
		worldmenu_controler wm = menu.AddComponent<worldmenu_controler>();
		foreach (string p in panels) wm.panel_transforms.Add(Tween(menu, p));
		// These get tweens but are not added to panel_transforms. "MapPanel/Objective" is found
		// again when map_objective_panel is set.
		foreach (string p in new[] { "MainBackgroundPanel", "ManualBackgroundPanel", "CenterGUI/Faders/Black", "CenterGUI/Faders/Col", "MapPanel/Objective", "LeftTopGUI/Panel" }) Tween(menu, p);
		Add(menu, "ErrorPanel/Info:UILabel", "ResolutionCountdownPanel/Timer:UILabel", "NewVehiclePanel/Input:UIInput",
			"RenameVehiclePanel/Input:UIInput", "RenameVehiclePanel/OldName:UILabel", "ManualShopPanel/Title:UILabel", "ManualShopPanel/Info:UILabel",
			"NewUnlockedPartPanel/Image:UITexture", "NewUnlockedPartPanel/Title:UILabel", "MapPanel/Objective/Label:UILabel",
			"LeftBottomGUI/ChatPanel/Label:UILabel", "LeftBottomGUI/ChatInputPanel/Input:UIInput");
		// Makes three labels per orb letter, for example "ShopPanel/orb_A_label", "orb_A_label2"
		// and "orb_A_add_label2", which gives nine in all.
		foreach (string o in new[] { "A", "B", "C" }) Add(menu, "ShopPanel/orb_" + o + "_label:UILabel", "ShopPanel/orb_" + o + "_label2:UILabel", "ShopPanel/orb_" + o + "_add_label2:UILabel");
		foreach (string s in new[] { "SpeakerMode/SpeakerMode:UIPopupList", "GameVolume/GameVolumeSlider:UISlider", "AmbientVolume/AmbientVolumeSlider:UISlider",
			"MusicVolume/MusicVolumeSlider:UISlider", "GameVolume/GameVolumeOn:UICheckbox", "AmbientVolume/AmbientVolumeOn:UICheckbox",
			"MusicVolume/MusicVolumeOn:UICheckbox", "FullScreen/FullScreenOn:UICheckbox", "Resolution/Resolution:UIPopupList",
			"ViewDistance/ViewDistanceSlider:UISlider", "FOV/FOVSlider:UISlider", "FOV/FOVValue:UILabel", "TextureQuality/TQ:UIPopupList",
			"ThreeDistance/ThreeDistanceSlider:UISlider", "Grass/GrassOn:UICheckbox", "GrassDetail/GrassDetail:UIPopupList",
			"Shadows/ShadowsOn:UICheckbox", "ShadowDistance/ShadowDistanceSlider:UISlider", "ShadowQuallity/ShadowQuallity:UIPopupList",
			"AA/AAOn:UICheckbox", "DepthOfField/DepthOfFieldOn:UICheckbox", "Bloom/BloomOn:UICheckbox", "VolumetricLight/VolumetricLightOn:UICheckbox",
			"MotionBlur/MotionBlurOn:UICheckbox", "vSync/vSyncOn:UICheckbox", "LookSensitivity/LookSensitivitySlider:UISlider", "Subtitles/SubtitlesOn:UICheckbox" })
			Add(menu, "SettingsPanel/" + s);
		// A spec with no type part only creates the path, here an empty "map_pivot" under
		// "MapPanel".
		wm.map_pivot = Add(menu, "MapPanel/map_pivot");
		// Find succeeds because the tween step above already created "MapPanel/Objective".
		wm.map_objective_panel = menu.transform.Find("MapPanel/Objective");
		wm.map_waypoint_indicator = Engine.Prefab("waypoint_indicator").transform;
		wm.map_objective_indicator = Engine.Prefab("objective_indicator").transform;
		wm.map_action_indicator = Engine.Prefab("action_indicator").transform;
		wm.action_grid = Grid(menu, "ActionPanel"); wm.vehicle_grid = Grid(menu, "VehiclePanel");
		wm.loadgame_grid = Grid(menu, "LoadGamePanel"); wm.savegame_grid = Grid(menu, "SaveGamePanel"); wm.shop_grid = Grid(menu, "ShopPanel");
		wm.player_keybind_grid = Grid(menu, "PlayerKeyBindingsPanel"); wm.vehicle_keybind_grid = Grid(menu, "VehicleKeyBindingsPanel");
		// Each prefab gets its children from specs. The text after '=' becomes the
		// UIButtonMessage's functionName.
		wm.action_item = Widget("action_item", "NameLabel:UILabel", "SelectButton:UIButtonMessage=ActionSelectVehicle", "SelectButton/sprite:UITexture");
		wm.vehicle_item = Widget("vehicle_item", "NameLabel:UILabel", "SelectButton:UIButtonMessage=SelectVehicle", "SelectButton/sprite:UITexture");
		wm.new_vehicle_item = Widget("new_vehicle_item", "NewButton:UIButtonMessage=NewVehicle");
		string[] actions = { "EditVehicle:UIButtonMessage=ActionEditVehicle", "RenameVehicle:UIButtonMessage=ActionRenameVehicle", "StatsVehicle:UIButtonMessage=ActionStatsVehicle",
			"CloneVehicle:UIButtonMessage=ActionCloneVehicle", "RemoveVehicle:UIButtonMessage=ActionRemoveVehicle", "ShareVehicle:UIButtonMessage=ActionShareVehicle" };
		// The same action spec list fills two separate prefabs, so both popups get identical
		// buttons.
		wm.action_options_popup = Widget("action_options_popup", actions);
		wm.action_advanced_popup = Widget("action_advanced_popup", actions);
		wm.vehicle_options_popup = Widget("vehicle_options_popup", "EditVehicle:UIButtonMessage=EditVehicle", "RenameVehicle:UIButtonMessage=RenameVehicle",
			"CloneVehicle:UIButtonMessage=CloneVehicle", "RemoveVehicle:UIButtonMessage=RemoveVehicle");
		wm.loadgame_item = Widget("loadgame_item", "NameLabel:UILabel", "DateLabel:UILabel", "LoadGameButton:UIButtonMessage=LoadGame", "LoadGameButton/sprite:UITexture");
		wm.savegame_item = Widget("savegame_item", "NameLabel:UILabel", "DateLabel:UILabel", "SaveGameButton:UIButtonMessage=SaveGame", "SaveGameButton/sprite:UITexture",
			"DeleteButton:UIButtonMessage=DeleteSaveGame");
		wm.newsavegame_item = Widget("newsavegame_item", "NameLabel:UILabel", "SaveGameButton:UIButtonMessage=SaveNewGame");
		// InfoButton gets two components, info_holder and UIButtonMessage. Only the
		// UIButtonMessage takes the function name.
		wm.shop_item = Widget("shop_item", "unlocked_container/Image:UITexture", "unlocked_container/InfoButton:info_holder,UIButtonMessage=OpenShopManual",
			"unlocked_container/NameLabel:UILabel", "unlocked_container/CountLabel:UILabel", "locked_container/Image:UITexture", "locked_container/NameLabel:UILabel");
		// Add looks each name up with Find first, so these specs reuse the "unlocked_container"
		// and "locked_container" children made above instead of duplicating them.
		foreach (string o in new[] { "A", "B", "C" })
			Add(wm.shop_item.gameObject, "unlocked_container/orb_" + o + "_label:UILabel", "unlocked_container/orb_" + o + "_progress:UISlider",
				"unlocked_container/orb_" + o + "_button:UIButtonMessage=BuyOrb" + o, "locked_container/show/orb_" + o + "_progress:UISlider", "locked_container/show/orb_" + o + "_icon");
		wm.keybind_item = Widget("keybind_item", "NameLabel:UILabel", "type:UISlicedSprite", "lockKeyboard", "lockJoystick");
		foreach (string k in new[] { "KeyboardAxis", "JoystickAxis", "KeyboardAxisLeftKey", "KeyboardAxisRightKey", "JoystickAxisLeftKey", "JoystickAxisRightKey", "KeyboardKey", "JoystickKey" })
			Add(wm.keybind_item.gameObject, k + "/Label:UILabel");
		foreach (string k in new[] { "KeyboardType", "JoystickType", "KeyboardInvert", "JoystickInvert" }) Add(wm.keybind_item.gameObject, k + "/type:UISlicedSprite");
		foreach (string k in new[] { "C", "D", "E", "F" }) Add(wm.keybind_item.gameObject, "AdvancedContainer/AdvInfoLabel" + k, "AdvancedContainer/AdvPointer" + k);

		GameObject player = new GameObject("Tasja"); player.SetActive(false);
		player.tag = "Player";
		player.AddComponent<Rigidbody>().useGravity = false;
		player_controler pc = player.AddComponent<player_controler>();
		// Menu relies on this link to reach the worldmenu_controler.
		pc.menu_camera = menu.transform;
		pc.o_audio = player.AddComponent<AudioSource>();
		pc.trigger_hand = Add(player, "trigger_hand"); pc.left_bag = Add(player, "left_bag"); pc.right_bag = Add(player, "right_bag");
		pc.tasja = Add(player, "tasja");

		GameObject cam = new GameObject("Main Camera"); cam.SetActive(false);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>(); cam.AddComponent<Rigidbody>(); cam.AddComponent<BlurEffect>();
		player_cam_controler pcc = cam.AddComponent<player_cam_controler>();
		pcc.target = player.transform;
		pcc.water_wall = GameTest.Make("water_wall", typeof(MeshRenderer)).transform;
		Add(cam, "count_money_source:AudioSource", "buyparts_source:AudioSource");

		// Activated only after all references are set, in the order UI, then camera, then player.
		ui.SetActive(true); cam.SetActive(true); player.SetActive(true);
	}

	// Children by path, each spec "a/b/c:Type,Type=function" (types from the engine, NGUI or the game; '=' names a UIButtonMessage's function).
	static Transform Add (GameObject root, params string[] specs) {
		// Returns null for an empty spec list.
		Transform t = null;
		foreach (string spec in specs) {
			// parts[0] holds the path, and parts[1], if present, holds the types and the optional
			// function.
			string[] parts = spec.Split(':');
			// Every spec starts again from the root.
			t = root.transform;
			// An existing child is reused and a missing one is created, so "a/b" followed by "a/c"
			// leaves a single "a".
			foreach (string n in parts[0].Split('/')) t = t.Find(n) ?? GameTest.Child(t.gameObject, n).transform;
			if (parts.Length < 2) continue;
			string[] fn = parts[1].Split('=');
			foreach (string type in fn[0].Split(',')) {
				// Types are tried first as "UnityEngine." plus the name in UnityEngine, then as
				// the bare name in UnityEngine, then in Assembly-CSharp. "AudioSource" resolves on
				// the first try, while "UILabel" and "grid_page_maker" fall through to the game
				// assembly.
				Type found = Type.GetType("UnityEngine." + type + ", UnityEngine") ?? Type.GetType(type + ", UnityEngine") ?? Type.GetType(type + ", Assembly-CSharp");
				Component c = t.gameObject.AddComponent(found);
				// The function name is set only when the spec contains '='.
				if (c is UIButtonMessage && fn.Length > 1) ((UIButtonMessage)c).functionName = fn[1];
			}
		}
		// Returns the transform of the last spec's path only.
		return t;
	}
	static Transform Tween (GameObject menu, string path) {
		Transform t = Add(menu, path + ":TweenPosition");
		TweenPosition tp = t.GetComponent<TweenPosition>();
		// Only `to` and the duration are set here. The 3000 y offset is what IsOpen treats as
		// closed.
		tp.to = new Vector3(0f, 3000f, 0f); tp.duration = 0.1f;
		return t;
	}
	static Transform Grid (GameObject menu, string panel) {
		// Add returns the last spec's transform, which is "inc_button", so g.parent is the panel
		// itself.
		Transform g = Add(menu, panel + "/Grid:UIGrid,grid_page_maker", panel + "/dec_button", panel + "/inc_button");
		grid_page_maker pm = g.parent.Find("Grid").GetComponent<grid_page_maker>();
		pm.dec_button = g.parent.Find("dec_button"); pm.inc_button = g.parent.Find("inc_button");
		// Returns the Grid transform, not g.
		return pm.transform;
	}
	static Transform Widget (string name, params string[] specs) {
		// The prefab comes from Engine.Prefab, and Add fills it with the spec children.
		GameObject prefab = Engine.Prefab(name);
		Add(prefab, specs);
		return prefab.transform;
	}
}
