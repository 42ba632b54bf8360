// Scene pieces for the key-binding, tutorial, music, story, sky and NGUI helper jobs (J9-J15).
using System;
using System.IO;
using UnityEngine;

public static class ToolsScene {
	// The "persistant" object as the login scene leaves it (its Awake found the GameController menu anchor under a UIRoot).
	public static persistant Persistant (params Type[] more) {
		// An empty login level is registered so a load of "login" from these jobs finds a scene.
		Engine.RegisterLevel("login", () => {});
		GameObject root = GameTest.Make("UI Root", typeof(UIRoot));
		// The tagged GameController exists before persistant is built, so its Awake can find it.
		GameTest.Child(root, "GameController").tag = "GameController";
		return GameTest.Build("persistant", go => {
			go.tag = "persistant";
			go.AddComponent<persistant>();
			GameTest.AddInput(go);
			foreach (Type t in more) go.AddComponent(t);
		}).GetComponent<persistant>();
	}

	// A paging grid as the menus hold it: UIGrid, grid_page_maker and its two page buttons.
	public static Transform Grid (GameObject parent, string name) {
		GameObject g = GameTest.Child(parent, name, typeof(UIGrid));
		grid_page_maker p = g.AddComponent<grid_page_maker>();
		// Page buttons are siblings of the grid, named after it with Dec and Inc.
		p.dec_button = GameTest.Child(parent, name + "Dec").transform;
		p.inc_button = GameTest.Child(parent, name + "Inc").transform;
		return g.transform;
	}

	// The key-binding row prefab: name, type icon, a button per binding (Label, Background tween), switches and locks.
	public static Transform KeyBindItem () {
		GameObject item = Engine.Prefab("keybind_item");
		GameTest.Child(item, "NameLabel", typeof(UILabel));
		GameTest.Child(item, "type", typeof(UISlicedSprite));
		foreach (string b in new[] { "KeyboardKey", "JoystickKey", "KeyboardAxis", "JoystickAxis", "KeyboardAxisLeftKey", "KeyboardAxisRightKey", "JoystickAxisLeftKey", "JoystickAxisRightKey" }) {
			GameObject button = GameTest.Child(item, b);
			// A click on each binding button sends Change plus its name, such as
			// ChangeKeyboardKey.
			button.AddComponent<UIButtonMessage>().functionName = "Change" + b;
			GameTest.Child(button, "Label", typeof(UILabel));
			GameTest.Child(button, "Background", typeof(TweenPosition));
		}
		foreach (string s in new[] { "KeyboardType", "JoystickType", "KeyboardInvert", "JoystickInvert" })
			GameTest.Child(GameTest.Child(item, s), "type", typeof(UISlicedSprite));
		GameObject adv = GameTest.Child(item, "AdvancedContainer");
		foreach (string c in new[] { "C", "D", "E", "F" }) { GameTest.Child(adv, "AdvInfoLabel" + c); GameTest.Child(adv, "AdvPointer" + c); }
		GameTest.Child(item, "lockKeyboard");
		GameTest.Child(item, "lockJoystick");
		return item.transform;
	}

	// The world menu on the player's menu camera, with the grids, panels and row prefabs its Start fills;
	// the player's own controller is left asleep (these jobs need only the menu camera it names).
	public static worldmenu_controler WorldMenu () {
		// The player comes first, asleep, and the menu camera is built as its child.
		GameObject player = GameTest.Build("player", go => { go.tag = "Player"; go.AddComponent<player_controler>().enabled = false; });
		return GameTest.Build("menu_camera", go => {
			worldmenu_controler wm = go.AddComponent<worldmenu_controler>();
			player.GetComponent<player_controler>().menu_camera = go.transform;
			foreach (string panel in new[] { "VehicleKeyBindingsPanel", "PlayerKeyBindingsPanel", "ActionPanel" }) {
				TweenPosition closed = At(go, panel, typeof(TweenPosition)).GetComponent<TweenPosition>();
				// From, to and position all sit at (0, 1000, 0), so playing the tween leaves these
				// panels where they are.
				closed.from = closed.to = closed.transform.localPosition = new Vector3(0, 1000, 0);
			}
			At(go, "TopGUI/TutorialPanel", typeof(TweenPosition));
			At(go, "TopGUI/TutorialPanel/Label", typeof(UILabel));
			At(go, "BottomGUI/SubtitlePanel", typeof(TweenPosition));
			At(go, "BottomGUI/SubtitlePanel/Label", typeof(UILabel));
			wm.map_objective_panel = At(go, "MapObjective", typeof(TweenPosition)).transform;
			At(go, "MapObjective/Label", typeof(UILabel));
			wm.action_item = Engine.Prefab("action_item").transform;
			GameTest.Child(wm.action_item.gameObject, "NameLabel", typeof(UILabel));
			At(wm.action_item.gameObject, "SelectButton/sprite", typeof(UITexture));
			// Vehicle rows use the same prefab as action rows.
			wm.vehicle_item = wm.action_item;
			GameTest.Child(GameTest.Child(GameTest.Child(go, "CenterGUI"), "Faders"), "Black", typeof(TweenPosition));
			wm.action_grid = Grid(go, "ActionGrid");
			wm.vehicle_grid = Grid(go, "VehicleGrid");
			wm.loadgame_grid = Grid(go, "LoadGameGrid");
			wm.savegame_grid = Grid(go, "SaveGameGrid");
			wm.player_keybind_grid = Grid(go, "PlayerKeyBindGrid");
			wm.vehicle_keybind_grid = Grid(go, "VehicleKeyBindGrid");
			wm.new_vehicle_item = Engine.Prefab("new_vehicle_item").transform;
			wm.newsavegame_item = Engine.Prefab("newsavegame_item").transform;
			GameTest.Child(wm.newsavegame_item.gameObject, "NameLabel", typeof(UILabel));
			wm.keybind_item = KeyBindItem();
		}, player).GetComponent<worldmenu_controler>();
	}

	// The row of the key-binding grid that shows the named button.
	public static Transform Row (Transform grid, string button) {
		// First row whose NameLabel matches, or null; every row needs a NameLabel or Find throws.
		foreach (Transform t in grid)
			if (t.Find("NameLabel").GetComponent<UILabel>().text == button) return t;
		return null;
	}
	public static string Label (Transform row, string path) { return row.Find(path).GetComponent<UILabel>().text; }

	// A child at a '/' path under root, made where missing, with the components given on the last one.
	public static GameObject At (GameObject root, string path, params Type[] components) {
		GameObject go = root;
		foreach (string n in path.Split('/')) {
			Transform t = go.transform.Find(n);
			// Existing parts of the path are reused, so paths sharing a prefix share parents.
			go = t != null ? t.gameObject : GameTest.Child(go, n);
		}
		// Components are added on every call, also when the object already existed; a second call
		// on the same path adds them again.
		foreach (Type c in components) go.AddComponent(c);
		return go;
	}

	// The workshop camera (Camera.main) with its creators, menu anchors, key-binding grids and side-view tutorial panel.
	public static workshop_controler Workshop () {
		GameObject menu = GameTest.Make("menu_camera");
		foreach (string panel in new[] { "LeftTopAnchor/MainPanel/MainCreatorPanel", "RightTopAnchor/SettingsPanel/SetPanel", "LeftTopAnchor/ChassisPanel", "LeftTopAnchor/PartPanel", "LeftTopAnchor/VehiclePanel", "BottomLeftAnchor/MainPanel", "LeftTopAnchor/BrowserPanel", "CenterAnchor" })
			At(menu, panel, typeof(TweenPosition), typeof(panel_hider));
		// MainPanel was made above only as a path step, without components, so it gets its tween
		// here.
		At(menu, "LeftTopAnchor/MainPanel", typeof(TweenPosition));
		At(menu, "RightTopAnchor/SettingsPanel", typeof(TweenPosition));
		At(menu, "LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture", typeof(UITexture));
		GameObject tutorial = GameTest.Build("TutorialPanel", go => {
			go.AddComponent<TweenPosition>();
			tutorial_controler tc = go.AddComponent<tutorial_controler>();
			tc.tutorial_label = GameTest.Child(go, "Label", typeof(UILabel)).transform;
			tc.tutorial_image = GameTest.Child(go, "Image", typeof(UITexture)).transform;
			GameTest.Child(go, "Title", typeof(UILabel));
		}, At(menu, "BottomRightAnchor"));
		return GameTest.Build("Main Camera", go => {
			go.tag = "MainCamera";
			go.AddComponent<Camera>();
			// Gravity off so the free camera's body does not fall between steps.
			go.AddComponent<Rigidbody>().useGravity = false;
			go.AddComponent<free_cam_controler>();
			workshop_controler ws = go.AddComponent<workshop_controler>();
			ws.menu_camera = menu.transform;
			ws.main_transform = GameTest.Make("main").transform;
			GameTest.Child(ws.main_transform.gameObject, "cam_point");
			ws.part_creator_transform = GameTest.Make("part_creator").transform;
			ws.chassis_creator_transform = GameTest.Make("chassis_creator").transform;
			ws.vehicle_creator_transform = GameTest.Make("vehicle_creator").transform;
			ws.mover_arrow_transform = GameTest.Make("mover_arrow", typeof(axis_mover)).transform;
			ws.vehiclename_label = GameTest.Make("vehiclename", typeof(UILabel)).transform;
			ws.player_keybind_grid = Grid(menu, "PlayerKeyBindGrid");
			ws.vehicle_keybind_grid = Grid(menu, "VehicleKeyBindGrid");
			ws.keybind_item = KeyBindItem();
		}).GetComponent<workshop_controler>();
	}

	// A folder shipped under src/StreamingAssets, copied into the test's streamingAssetsPath.
	public static void Streaming (string streaming, string folder) {
		string from = GameTest.ProjectFile("src/StreamingAssets/" + folder);
		foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) {
			// Keeps each file's path below the folder, and overwrites so a repeated copy replaces
			// it.
			string to = Path.Combine(streaming, folder, Path.GetRelativePath(from, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to, true);
		}
	}

	// The world's main camera with its task sound, and the music controler the tutorial cues.
	public static music_controler WorldCamera () {
		GameObject cam = GameTest.Make("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		GameTest.Child(cam, "new_task_source", typeof(AudioSource));
		return GameTest.Build("music", go => {
			go.tag = "music_controler";
			music_controler mc = go.AddComponent<music_controler>();
			mc.track_audio = go.AddComponent<AudioSource>();
			mc.ambient_audio_a = GameTest.Child(go, "ambient_a", typeof(AudioSource)).audio;
			mc.ambient_audio_b = GameTest.Child(go, "ambient_b", typeof(AudioSource)).audio;
			// 44100 × 60 samples at 44100 Hz make 60 s tracks; the ambient clips are 30 s.
			mc.tracks = new[] { AudioClip.Create("track0", 44100 * 60, 1, 44100, false, false), AudioClip.Create("track1", 44100 * 60, 1, 44100, false, false) };
			mc.ambient_planes = AudioClip.Create("planes", 44100 * 30, 1, 44100, false, false);
			mc.ambient_shore = AudioClip.Create("shore", 44100 * 30, 1, 44100, false, false);
		}).GetComponent<music_controler>();
	}
}
