// The workshop level ("orkshop_hangar") as its scene holds it, Cpart prefabs, and a vehicle written by the game's own assembler.
using System.IO;
using UnityEngine;

/// <summary>
/// Handles to the objects of the workshop level that Load built last.
/// </summary>
public class Workshop {
	public GameObject cam, pers, menu, main, part_creator, chassis_creator, vehicle_creator;
	public workshop_controler ws;
	public vehicle_creator_controler vcc;
	public workshop_browser browser;
	public Transform fixed_node;
	public string vehicle;
	/// <summary>
	/// The path is relative to the menu root. A missing path throws, because Find returns null.
	/// </summary>
	public T Find<T> (string path) where T : Component { return menu.transform.Find(path).GetComponent<T>(); }
}

public static class WorkshopScene {
	static int Layer (string name) { return LayerMask.NameToLayer(name); }

	// A named path of objects under root (made where missing), the last one carrying the components.
	public static GameObject At (GameObject root, string path, params System.Type[] components) {
		Transform t = root.transform;
		foreach (string n in path.Split('/')) {
			Transform c = t.Find(n);
			// New objects sit at their parent's origin; objects already on the path keep their
			// place.
			if (c == null) { c = new GameObject(n).transform; c.parent = t; c.localPosition = Vector3.zero; }
			t = c;
		}
		// A component is added only where it is missing, so At can be called again on the same
		// path to reach an object.
		foreach (System.Type type in components) if (t.GetComponent(type) == null) t.gameObject.AddComponent(type);
		return t.gameObject;
	}
	/// <summary>
	/// Four vertices and two triangles spanning 1 along each axis. A mesh of two of them has 8
	/// vertices, the count the chassis bake test expects.
	/// </summary>
	static Mesh Cube () {
		Mesh m = new Mesh();
		m.vertices = new[] { new Vector3(-.5f, -.5f, -.5f), new Vector3(.5f, -.5f, -.5f), new Vector3(.5f, .5f, -.5f), new Vector3(-.5f, .5f, .5f) };
		m.uv = new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up };
		m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		m.RecalculateNormals();
		return m;
	}
	// A connector side (layer "connector") at a node: part -> node -> side, as the creators find them.
	public static Transform Node (GameObject part, string node, Vector3 pos) {
		GameObject n = At(part, node);
		n.transform.localPosition = pos;
		return Side(n);
	}
	static Transform Side (GameObject node) {
		// its own kinematic body, so that a ray's hit.transform is the side, not the part
		GameObject side = At(node, "side", typeof(BoxCollider), typeof(MeshRenderer), typeof(Rigidbody));
		side.GetComponent<Rigidbody>().isKinematic = true;
		side.layer = Layer("connector");
		// A 0.2 box around the node, so a click on the node's position hits the side.
		side.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
		return side.transform;
	}
	// A Cpart prefab registered as Resources "Cparts/<name>": a body with one connector and a workshop_component.
	public static GameObject CpartPrefab (string name, params string[] values) {
		GameObject p = Engine.Prefab(name);
		p.AddComponent<Rigidbody>();
		p.AddComponent<MeshFilter>().sharedMesh = Cube();
		p.AddComponent<MeshRenderer>();
		p.AddComponent<BoxCollider>();
		Node(p, "node0", new Vector3(0f, 0f, 0.5f));
		workshop_component wc = At(p, name + "_component", typeof(workshop_component)).GetComponent<workshop_component>();
		// With no values given, the component has its HBname and an ID with no value.
		wc.values = values.Length > 0 ? values : new[] { "string HBname " + name, "string ID" };
		Engine.RegisterResource("Cparts/" + name, p.transform);
		return p;
	}
	/// <summary>
	/// Disabled, so that a panel stays in place until the controller plays its tween.
	/// </summary>
	static GameObject Tween (GameObject go) { go.AddComponent<TweenPosition>().enabled = false; return go; }

	/// <summary>
	/// Created under the menu so that the controllers' lookups by path find them.
	/// </summary>
	static readonly string[] panels = { "LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture", "LeftTopAnchor/PartPanel/PartCreatorPanel",
		"LeftTopAnchor/ChassisPanel/ChassisCreatorPanel", "LeftTopAnchor/VehiclePanel/VehicleCreatorPanel", "RightTopAnchor/SettingsPanel/SetPanel",
		"RightTopAnchor/NavigationPanel", "BottomLeftAnchor/MainPanel", "BottomAnchor/NavigationPanel", "BottomRightAnchor/PersistantPanel/ManualButton/new_icon",
		"BottomRightAnchor/TutorialPanel/Title", "CenterAnchor/MenuPanel", "CenterAnchor/ManualMainPanel", "CenterAnchor/ManualBackgroundPanel",
		"CenterAnchor/MainBackgroundPanel", "CenterAnchor/ErrorPanel/ErrorLabel", "CenterAnchor/ShurePanel/ShureLabel", "CenterAnchor/ShurePanel/OkButton",
		"CenterAnchor/ProgressBarPanel/Label", "CenterAnchor/ProgressBarPanel/Progress Bar", "CenterAnchor/SavePanel", "CenterAnchor/LoadPanel" };

	// Registers the workshop level and loads it for vehicle; the level is woken in scene order, camera first.
	public static Workshop current;   // the workshop last loaded
	public static Workshop Load (string vehicle = "t") {
		string root = Path.Combine(Application.persistentDataPath, vehicle);
		// The folders under persistentDataPath/<vehicle> that the workshop reads and writes.
		foreach (string d in new[] { "Parts", "Bodies", "BodiesEditable/temp", "Vehicles", "VehiclesEditable/temp" }) Directory.CreateDirectory(Path.Combine(root, d));
		Workshop w = current = new Workshop { vehicle = vehicle };
		// Registered with an empty builder, so loading "login" builds nothing.
		Engine.RegisterLevel("login", () => {});
		// w is captured here and filled when the level is built.
		Engine.RegisterLevel("orkshop_hangar", () => Build(w));
		Application.LoadLevel("orkshop_hangar");
		Engine.Step();
		Engine.Step();
		return w;
	}

	static void Build (Workshop w) {
		// Kept inactive while its controllers are added, so that workshop_controler wakes only at
		// the SetActive(true) below, after all its fields are set.
		GameObject cam = new GameObject("Main Camera"); cam.SetActive(false); cam.tag = "MainCamera";
		cam.AddComponent<Camera>(); cam.AddComponent<Rigidbody>().useGravity = false; cam.AddComponent<AudioSource>();
		w.ws = cam.AddComponent<workshop_controler>(); cam.AddComponent<free_cam_controler>();
		w.cam = cam;
		GameObject menu = w.menu = new GameObject("menu_camera");
		menu.AddComponent<Camera>(); menu.AddComponent<UIRoot>();
		foreach (string p in panels) At(menu, p);
		foreach (string p in new[] { "LeftTopAnchor/MainPanel", "LeftTopAnchor/PartPanel", "LeftTopAnchor/ChassisPanel", "LeftTopAnchor/VehiclePanel", "LeftTopAnchor/BrowserPanel",
			"RightTopAnchor/SettingsPanel", "BottomLeftAnchor/MainPanel", "BottomAnchor/NavigationPanel", "BottomRightAnchor/TutorialPanel", "CenterAnchor/MenuPanel",
			"CenterAnchor/ManualMainPanel", "CenterAnchor/ManualBackgroundPanel", "CenterAnchor/MainBackgroundPanel", "CenterAnchor/ErrorPanel", "CenterAnchor/ShurePanel",
			"CenterAnchor/ProgressBarPanel", "CenterAnchor/SavePanel", "CenterAnchor/LoadPanel" })
			Tween(At(menu, p));
		At(menu, "LeftTopAnchor/MainPanel/MainCreatorPanel/PictureButton/Picture", typeof(UITexture));
		foreach (string p in new[] { "CenterAnchor/ErrorPanel/ErrorLabel", "CenterAnchor/ShurePanel/ShureLabel", "CenterAnchor/ProgressBarPanel/Label" }) At(menu, p, typeof(UILabel));
		At(menu, "CenterAnchor/ProgressBarPanel/Progress Bar", typeof(UISlider));
		At(menu, "CenterAnchor/ShurePanel/OkButton", typeof(UIButtonMessage));
		BuildBrowser(w, At(menu, "LeftTopAnchor/BrowserPanel"));

		w.ws.menu_camera = menu.transform;
		w.ws.vehiclename_label = At(menu, "LeftTopAnchor/MainPanel/MainCreatorPanel/NameLabel", typeof(UILabel)).transform;
		w.ws.panel_transforms = new[] { menu.transform.Find("CenterAnchor/MenuPanel"), menu.transform.Find("CenterAnchor/ManualMainPanel") };
		w.ws.empty_container = Engine.Prefab("empty_container").transform;
		w.ws.keybind_item = Engine.Prefab("keybind_item").transform;
		GameObject keys = At(menu, "CenterAnchor/KeyBindings");
		keys.SetActive(false);   // the keybinding panels are closed
		w.ws.player_keybind_grid = Grid(At(keys, "PlayerGrid")).transform;
		w.ws.vehicle_keybind_grid = Grid(At(keys, "VehicleGrid")).transform;
		// One bit per layer: layer 8 gives 256. A missing layer makes NameToLayer return -1, and 1
		// << -1 shifts by 31 in C#, giving int.MinValue.
		w.ws.connector_layer = 1 << Layer("connector");
		// the project's layer collision matrix: connectors never touch the parts (free, or joined on phy_part) that hold them
		foreach (string l in new[] { "Default", "phy_part" }) Physics.IgnoreLayerCollision(Layer("connector"), Layer(l));
		w.ws.connector_rotator_layer = 1 << Layer("connector_rotator");
		w.ws.connector_joint_layer = 1 << Layer("connector_joint");
		w.ws.phy_part_layer = 1 << Layer("phy_part");
		w.ws.part_layer = 1 << Layer("part");
		w.ws.mover_arrow_transform = new GameObject("mover_arrow", typeof(axis_mover)).transform;
		w.ws.mover_arrow_transform.GetComponent<axis_mover>().menu_camera = menu.transform;

		w.main = Creator(w, "main", new Vector3(0f, 3f, -8f));
		w.part_creator = Creator(w, "part_creator", new Vector3(20f, 5f, 0f));
		w.chassis_creator = Creator(w, "chassis_creator", new Vector3(40f, 1f, -5f));
		w.vehicle_creator = Creator(w, "vehicle_creator", new Vector3(0f, 1f, -5f));
		w.ws.main_transform = w.main.transform;
		w.ws.part_creator_transform = w.part_creator.transform;
		w.ws.chassis_creator_transform = w.chassis_creator.transform;
		w.ws.vehicle_creator_transform = w.vehicle_creator.transform;
		BuildVehicleCreator(w);

		cam.SetActive(true);
		// Also inactive until its vehicle name, picture camera and input are set.
		w.pers = new GameObject("persistant"); w.pers.SetActive(false); w.pers.tag = "persistant";
		persistant pers = w.pers.AddComponent<persistant>();
		pers.current_vehiclename = w.vehicle;
		GameObject shot = Engine.Prefab("picture_cam"); shot.AddComponent<Camera>();
		pers.picture_cam = shot.transform;
		GameTest.AddInput(w.pers);
		w.pers.SetActive(true);
	}
	static GameObject Grid (GameObject g) {
		g.AddComponent<UIGrid>();
		grid_page_maker gp = g.AddComponent<grid_page_maker>();
		gp.dec_button = At(g, "dec").transform; gp.inc_button = At(g, "inc").transform;
		return g;
	}
	static GameObject Creator (Workshop w, string name, Vector3 cam_point) {
		GameObject c = new GameObject(name);
		// The switch to a creator moves the camera to this point, as ShellSwitchesCreators…
		// asserts.
		At(c, "cam_point").transform.position = cam_point;
		At(c, "Grid");
		return c;
	}
	static void BuildBrowser (Workshop w, GameObject panel) {
		w.browser = panel.AddComponent<workshop_browser>();
		UIAtlas atlas = At(panel, "atlas", typeof(UIAtlas)).GetComponent<UIAtlas>();
		foreach (string s in new[] { "loadout_onn", "loadout_off" }) atlas.spriteList.Add(new UIAtlas.Sprite { name = s });
		foreach (string tab in new[] { "PartsButton", "BodiesButton", "CpartsButton" })
			At(panel, tab + "/TabIndicator", typeof(UISlicedSprite)).GetComponent<UISlicedSprite>().atlas = atlas;
		w.browser.grid = Grid(At(panel, "grid")).transform;
		// 100 items per page, so a test's few items all land on the first page.
		w.browser.grid.GetComponent<grid_page_maker>().max_on_page = 100;
		w.browser.search_input = At(panel, "search", typeof(UIInput)).transform;
		w.browser.foreground = Tween(At(panel, "foreground")).transform;
		// popup_buttons holds the "popup" object, the label's parent.
		w.browser.popup_buttons = new[] { At(panel, "popup/Label", typeof(UILabel)).transform.parent };
		w.browser.part_item = Item(false);
		w.browser.cpart_item = Item(true);
	}
	// A browser item: a name label and a select button (its parent is the item), and for Cparts a count, image and info button.
	static Transform Item (bool cpart) {
		GameObject item = Engine.Prefab(cpart ? "cpart_item" : "part_item");
		At(item, "NameLabel", typeof(UILabel));
		At(item, "Button", typeof(UIButtonMessage)).GetComponent<UIButtonMessage>().functionName = "SelectItem";
		if (cpart) {
			At(item, "CountLabel", typeof(UILabel)); Tween(At(item, "NewIndicator"));
			At(item, "Image", typeof(UITexture)); At(item, "InfoButton", typeof(info_holder));
		}
		return item.transform;
	}
	static void BuildVehicleCreator (Workshop w) {
		GameObject vc = w.vehicle_creator;
		w.vcc = vc.AddComponent<vehicle_creator_controler>();
		w.vcc.menu_camera = w.menu.transform;
		w.vcc.connector_layer = 1 << Layer("connector");
		w.vcc.vehicle_container = At(vc, "vehicle_container").transform;
		GameObject fixed_node = At(vc, "vehicle_container/fixed_node", typeof(Rigidbody));
		fixed_node.GetComponent<Rigidbody>().isKinematic = true;
		// Nodes at x = 1.5, -2.5, 3.5, -4.5, alternating sides and moving further out.
		// WriteVehicle joins its i-th Cpart to node i, so it takes at most four Cparts.
		for (int i = 0; i < 4; i++) Node(fixed_node, "node" + i, new Vector3(i % 2 == 0 ? 1.5f + i : -1.5f - i, 0f, 0f));
		w.fixed_node = w.vcc.fixed_node = fixed_node.transform;
		GameObject rotator = Engine.Prefab("connector_rotator");
		rotator.AddComponent<BoxCollider>().size = Vector3.one * 0.1f; rotator.AddComponent<MeshRenderer>();
		rotator.layer = Layer("connector_rotator");
		w.vcc.connector_rotator = rotator.transform;
		GameObject part = Engine.Prefab("empty_chassis_part");
		part.AddComponent<MeshFilter>(); part.AddComponent<MeshCollider>(); part.AddComponent<Rigidbody>(); part.AddComponent<MeshRenderer>();
		// The same prefab serves as both the empty chassis part and the empty chassis.
		w.vcc.empty_chassis_part = w.vcc.empty_chassis = part.transform;
		// The parent of the side is the chassis_node prefab itself.
		w.vcc.chassis_node = Side(Engine.Prefab("chassis_node")).parent;
		w.vcc.measure_tool = Engine.Prefab("measure_tool").transform;
		w.vcc.vehicle_bake_indicator = Tween(At(vc, "bake_indicator")).transform;
		w.vcc.vehicle_save_indicator = Tween(At(vc, "save_indicator")).transform;
	}

	// The part creator as the scene holds it on the part creator object (asleep until switched to): its grid seen
	// from straight above, the hover marker and the pipe prefab whose nodes lie on the "part" layer.
	public static part_creator_controler PartCreator (Workshop w) {
		GameObject pc = w.part_creator;
		Transform cam_point = pc.transform.Find("cam_point");
		// Four above the origin and pitched 90 degrees, looking straight down, so a click on a
		// world point at y 0 lands on the grid there.
		cam_point.position = new Vector3(0f, 4f, 0f); cam_point.rotation = Quaternion.Euler(90f, 0f, 0f);
		part_creator_controler c = pc.AddComponent<part_creator_controler>();
		c.part_layer = 1 << Layer("part");
		c.part_bake_indicator = Tween(At(pc, "bake_indicator")).transform;
		c.grid = At(pc, "Grid").transform;
		c.grid_border = At(pc, "grid_border", typeof(MeshRenderer)).transform;
		c.hover = At(pc, "hover", typeof(MeshRenderer)).transform;
		c.part_container = At(pc, "part_container").transform;
		c.menu_camera = w.menu.transform;
		c.buildable_indicator = Engine.Prefab("buildable_indicator").transform;
		c.allisbuildable_indicator = Engine.Prefab("allisbuildable_indicator").transform;
		GameObject part = Engine.Prefab("pipe");
		part.AddComponent<MeshFilter>(); part.AddComponent<MeshRenderer>();
		pipe p = part.AddComponent<pipe>();
		p.node = PipeNode("node"); p.end_part = PipeNode("end_part");
		c.part = part.transform;
		return c;
	}
	static Transform PipeNode (string name) {
		GameObject n = Engine.Prefab(name);
		n.AddComponent<BoxCollider>().size = Vector3.one * 0.08f;
		n.layer = Layer("part");
		return n.transform;
	}

	// The chassis creator as the scene holds it on the chassis creator object (asleep until switched to): the
	// chassis container with the kinematic fixed node (two connectors) below the camera's view, and its prefabs.
	public static chassis_creator_controler ChassisCreator (Workshop w) {
		GameObject cc = w.chassis_creator;
		chassis_creator_controler c = cc.AddComponent<chassis_creator_controler>();
		c.menu_camera = w.menu.transform;
		c.connector_layer = 1 << Layer("connector");
		c.chassis_container = At(cc, "chassis_container").transform;
		GameObject fixed_node = At(cc, "chassis_container/fixed_node", typeof(Rigidbody));
		fixed_node.GetComponent<Rigidbody>().isKinematic = true;
		// With the cam point at (40, 1, -5), the fixed node lands at (40, 0, 0).
		fixed_node.transform.position = w.chassis_creator.transform.Find("cam_point").position + new Vector3(0f, -1f, 5f);
		Node(fixed_node, "node0", new Vector3(0f, 0f, 0.5f)); Node(fixed_node, "node1", new Vector3(0f, 0f, -0.5f));
		c.fixed_node = fixed_node.transform;
		GameObject replacer = Engine.Prefab("fixed_node_replacer");
		replacer.AddComponent<MeshFilter>().sharedMesh = Cube();
		At(replacer, "node0").transform.localPosition = new Vector3(0f, 0f, 0.5f);
		c.fixed_node_replacer = replacer.transform;
		// These are the vehicle creator's prefabs, so BuildVehicleCreator must have run first;
		// Build always runs it.
		c.connector_rotator = w.vcc.connector_rotator;
		c.empty_chassis_part = c.empty_chassis = w.vcc.empty_chassis_part;
		c.chassis_node = w.vcc.chassis_node;
		GameObject tool = Engine.Prefab("measure_tool");
		MeasureJoint(tool);
		// Each arrow gets its own Joint/Joint.1 and digit, like the tool itself.
		foreach (string a in new[] { "arrow_up", "arrow_down", "arrow_left", "arrow_right" }) MeasureJoint(At(tool, "Joint/Joint.1/" + a));
		c.measure_tool = tool.transform;
		c.chassis_bake_indicator = Tween(At(cc, "bake_indicator")).transform;
		c.chassis_save_indicator = Tween(At(cc, "save_indicator")).transform;
		return c;
	}
	static void MeasureJoint (GameObject go) {
		At(go, "Joint/Joint.1");
		At(go, "Joint/digit", typeof(TextMesh), typeof(MeshRenderer));
	}
	// Writes <pdp>/<vehicle>/Parts/<name>.txt and its node positions with the workshop's own codecs: a unit block
	// with a node at each end along z, as the part creator would have saved it.
	public static void WritePart (Workshop w, string name) {
		string parts = Path.Combine(Application.persistentDataPath, w.vehicle, "Parts");
		File.WriteAllBytes(Path.Combine(parts, name + ".txt"), w.ws.WriteMesh(Cube()));
		// Two nodes at z = ±0.5, one at each end of the unit block.
		File.WriteAllBytes(Path.Combine(parts, name + "_nodepositions.txt"), w.ws.WriteNodes(new[] { new Vector3(0f, 0f, 0.5f), new Vector3(0f, 0f, -0.5f) }));
	}

	// The save popup on CenterAnchor/SavePanel: its name input, the grid listing the folder's files, and the Save button.
	public static save_popup SavePopup (Workshop w) {
		GameObject panel = w.menu.transform.Find("CenterAnchor/SavePanel").gameObject;
		save_popup popup = panel.AddComponent<save_popup>();
		popup.input = At(panel, "Input", typeof(UIInput)).transform;
		At(panel, "DraggablePanel/Grid", typeof(UIGrid));
		GameObject item = Engine.Prefab("save_item");
		At(item, "Image Button", typeof(item_button)); At(item, "Image Button/Label", typeof(UILabel));
		popup.empty_item = item.transform;
		UIButtonMessage save = At(panel, "SaveButton", typeof(UIButtonMessage)).GetComponent<UIButtonMessage>();
		// Clicking the button calls SaveButton on the panel that holds save_popup.
		save.target = panel; save.functionName = "SaveButton";
		return popup;
	}
	// Types a name into the open save popup and presses Save.
	public static void SaveAs (Workshop w, string name) {
		// Throws unless SavePopup has built the panel's Input.
		w.Find<UIInput>("CenterAnchor/SavePanel/Input").text = name;
		w.menu.transform.Find("CenterAnchor/SavePanel/SaveButton").SendMessage("OnClick");
	}

	// A click of mouse 0 (eInput 14) on what is under the world point, as a player makes it.
	public static void Click (Vector3 world, string key = "mouse 0") {
		Engine.SetMousePosition(Camera.main.WorldToScreenPoint(world));
		Engine.SetKey(key, true); Engine.Step();
		// The screen point is recomputed after the step, so the release lands on the same world
		// point even if the camera has moved.
		Engine.SetMousePosition(Camera.main.WorldToScreenPoint(world));
		Engine.SetKey(key, false); Engine.Step();
	}
	// Picks a Cpart in the browser's Cparts tab and spawns it in the vehicle creator; returns the new part.
	public static Transform SpawnCpart (Workshop w, string name) {
		// Opens the Cparts tab first so that the grid lists Cparts. Every item whose label matches
		// is clicked.
		w.browser.SendMessage("OpenCpartsTabButton");
		foreach (Transform item in w.browser.grid)
			if (item.Find("NameLabel") != null && item.Find("NameLabel").GetComponent<UILabel>().text == name) item.Find("Button").SendMessage("OnClick");
		int before = w.vcc.vehicle_container.childCount;
		w.vcc.SpawnPart();
		// Returns null when nothing spawns, for example when too few of the part are owned. The
		// new part is expected as the last child.
		return w.vcc.vehicle_container.childCount > before ? w.vcc.vehicle_container.GetChild(before) : null;
	}

	// Writes <pdp>/<vehicle>/Vehicles/<vehicle>.txt through vehicle_creator_controler.BuildVehicle: the workshop level is
	// loaded, each Cpart (registered with CpartPrefab, owned without limit) is spawned from the browser and joined to the
	// fixed node by clicks, then the vehicle is baked. Returns the file's path.
	public static string WriteVehicle (string vehicle, params string[] cparts) { return WriteVehicle(vehicle, null, cparts); }
	// The same, with joined run on the joined parts just before the bake.
	public static string WriteVehicle (string vehicle, System.Action<Workshop> joined, params string[] cparts) {
		Workshop w = Load(vehicle);
		persistant pers = w.pers.GetComponent<persistant>();
		foreach (string c in cparts)
			if (!pers.unlocked_parts.Exists(u => u.part_name == c)) pers.unlocked_parts.Add(new UnlockedPart { part_name = c, part_count = 0 });
		w.ws.SwitchToVehicleCreator();
		Engine.Step();
		for (int i = 0; i < cparts.Length; i++) {
			Transform part = SpawnCpart(w, cparts[i]);
			// The part's own connector is clicked first, then node i of the fixed node, which
			// joins them.
			Click(part.Find("node0/side").position);
			Click(w.fixed_node.Find("node" + i + "/side").position);
		}
		if (joined != null) joined(w);
		w.vcc.BuildVehicle();
		Engine.RunFrames(12);
		return Path.Combine(Application.persistentDataPath, vehicle, "Vehicles", vehicle + ".txt");
	}
}
