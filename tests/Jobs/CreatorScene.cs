// The main creator (main_controler with its settings panel, selectors and cockpit layout panel) and Dpart prefabs.
using System;
using UnityEngine;

public static class CreatorScene {
	static int Layer (string name) { return LayerMask.NameToLayer(name); }
	static GameObject At (GameObject root, string path, params Type[] c) { return WorkshopScene.At(root, path, c); }
	/// <summary>
	/// The tween is added disabled, so it stays still until the code under test plays it.
	/// </summary>
	static GameObject Tween (GameObject go) { go.AddComponent<TweenPosition>().enabled = false; return go; }

	// A Dpart prefab registered as Resources "Dparts/<name>", tagged as the links find it.
	public static GameObject Dpart (string name, string tag = "Untagged", params Type[] c) {
		GameObject p = Engine.Prefab(name);
		p.tag = tag;
		foreach (Type t in c) p.AddComponent(t);
		// It is registered by its Transform, so a load of "Dparts/<name>" yields a Transform.
		Engine.RegisterResource("Dparts/" + name, p.transform);
		return p;
	}

	// A settings widget prefab: its setting_applyer, the NGUI piece it edits, labels and a Background tween.
	static Transform Input (string name, params Type[] c) {
		GameObject p = Engine.Prefab(name);
		p.AddComponent<setting_applyer>();
		foreach (Type t in c) p.AddComponent(t);
		At(p, "Label", typeof(UILabel)); At(p, "Label_var", typeof(UILabel));
		Tween(At(p, "Background"));
		return p.transform;
	}
	static Transform Popup (string name) {
		Transform p = Input(name);
		advanced_popup ap = At(p.gameObject, "popup", typeof(advanced_popup)).GetComponent<advanced_popup>();
		ap.paths = new[] { "Inputs" }; ap.label = At(ap.gameObject, "Label", typeof(UILabel)).transform;
		return p;
	}

	// Puts main_controler, as the workshop scene holds it, on the (inactive) main creator object.
	public static main_controler MainCreator (Workshop w) {
		GameObject m = w.main;
		main_controler mc = m.AddComponent<main_controler>();
		mc.main_container = At(m, "main_container").transform;
		mc.fixed_node = At(m, "main_container/fixed_node").transform;
		mc.menu_camera = w.menu.transform;
		GameObject set = At(w.menu, "RightTopAnchor/SettingsPanel/SetPanel/settings", typeof(box_spacer));
		set.GetComponent<box_spacer>().sprites = new Transform[0];
		set.GetComponent<box_spacer>().items = new Transform[0];
		mc.settings_panel = set.transform;
		mc.spacerA = At(set, "spacerA", typeof(spacer)).transform;
		mc.spacerB = At(set, "spacerB", typeof(spacer)).transform;
		mc.main_bake_indicator = Tween(At(m, "bake_indicator")).transform;

		GameObject sel = Engine.Prefab("component_selector");
		sel.AddComponent<MeshFilter>(); sel.AddComponent<MeshRenderer>();
		sel.AddComponent<Rigidbody>().isKinematic = true;   // its own body, so that a ray's hit.transform is the selector
		sel.layer = Layer("component_selector");
		// All 32 layers are ignored, including the selector's own layer.
		for (int l = 0; l < 32; l++) Physics.IgnoreLayerCollision(sel.layer, l);   // the project's layer collision matrix: selectors touch nothing
		mc.component_selector = sel.transform;
		mc.link_selector = Selector("link_selector"); mc.already_linked_selector = Selector("already_linked_selector");
		GameObject dot = Engine.Prefab("link_dot"); At(dot, "line", typeof(LineRenderer));
		link_dot_controler ldc = dot.AddComponent<link_dot_controler>();
		ldc.input_controler_mat = ldc.fuel_mat = ldc.power_mat = ldc.pressure_mat = new Material((Shader)null);   // the line materials
		mc.link_dot = dot.transform;
		GameObject chassis = Engine.Prefab("empty_chassis");
		chassis.AddComponent<MeshFilter>(); chassis.AddComponent<MeshRenderer>(); chassis.AddComponent<Rigidbody>();
		mc.empty_chassis = chassis.transform;
		mc.empty_gameObject = Engine.Prefab("empty_gameObject").transform;
		GameObject label = Engine.Prefab("labelA");
		At(label, "InfoButton", typeof(info_holder), typeof(UIButtonMessage)); At(label, "Label", typeof(UILabel));
		mc.labelA = label.transform;
		mc.settings_string_input = Input("string", typeof(UIInput)); mc.settings_float_input = Input("float", typeof(UIInput));
		mc.settings_int_input = Input("int", typeof(UIInput)); mc.settings_bool_input = Input("bool", typeof(UICheckbox));
		mc.settings_link_input = Input("link"); mc.settings_singlelink_input = Input("singlelink");
		mc.settings_button_input = Input("button"); mc.settings_screen_input = Input("screen"); mc.settings_controle_input = Input("controle");
		mc.settings_inputaxal_input = Popup("inputaxal"); mc.settings_input_input = Popup("input");
		mc.settings_wheeltype_input = Popup("wheeltype"); mc.settings_cammode_input = Popup("cammode");
		mc.widget_panel = WidgetPanel(w, mc.main_container).transform;
		// These are layer masks, so layer index 9 would give 1 << 9 = 512.
		w.ws.component_selector_layer = 1 << Layer("component_selector");
		w.ws.link_selector_layer = 1 << Layer("link_selector");
		return mc;
	}
	static Transform Selector (string name) {
		GameObject s = Engine.Prefab(name);
		s.AddComponent<SphereCollider>().radius = 0.4f;
		s.AddComponent<Rigidbody>().isKinematic = true;
		s.layer = Layer("link_selector");
		return s.transform;
	}

	/// <summary>
	/// These are the nine anchors; each gets a "widget_container/&lt;align&gt;/Panel" that gauges
	/// are placed under (for example "Center/Panel").
	/// </summary>
	static readonly string[] aligns = { "Center", "Top", "Bottom", "Left", "Right", "LeftTop", "LeftBottom", "RightTop", "RightBottom" };
	// The cockpit layout panel "CenterAnchor/WidgetPanel" under root (the workshop's menu camera or the player's).
	public static GameObject WidgetPanel (Workshop w, Transform main_container) {
		GameObject panel = At(w.menu, "CenterAnchor/WidgetPanel");
		foreach (string a in aligns) At(panel, "widget_container/" + a + "/Panel");
		foreach (string b in new[] { "CenterBar1", "CenterBar2", "TopBar", "BottomBar", "LeftBar", "RightBar" }) At(panel, "widget_container/view_area/" + b);
		foreach (string b in new[] { "Move", "Stretch", "Grid", "Build" }) Tween(At(panel, b + "Button/Background"));
		Tween(panel);
		advanced_popup align = At(panel, "PopupButtonAlign", typeof(advanced_popup)).GetComponent<advanced_popup>();
		align.paths = new[] { "Align" }; align.label = At(align.gameObject, "Label", typeof(UILabel)).transform;
		// The panel is made inactive before widget_controler is added, so its Awake waits for
		// SetActive(true) after its fields are set.
		panel.SetActive(false);
		widget_controler wc = panel.AddComponent<widget_controler>();
		wc.main_container = main_container;
		wc.widget_container = panel.transform.Find("widget_container");
		wc.align_popup = align.transform;
		GameObject face = Engine.Prefab("widget_face");
		face.AddComponent<UIButtonMessage>().functionName = "FaceButtonPress";
		UIAtlas atlas = At(panel, "atlas", typeof(UIAtlas)).GetComponent<UIAtlas>();
		foreach (string s in new[] { "border_sel", "border_desel" }) atlas.spriteList.Add(new UIAtlas.Sprite { name = s });
		At(face, "Background", typeof(UISlicedSprite)).GetComponent<UISlicedSprite>().atlas = atlas;
		wc.widget_face = face.transform;
		panel.SetActive(true);
		return panel;
	}

	// A gauge widget prefab registered as Resources "Widgets/<name>": Background, a label, ind_widget and the gauge script.
	public static GameObject Widget<T> (string name) where T : MonoBehaviour {
		GameObject p = Engine.Prefab(name);
		At(p, "Background");
		p.AddComponent<ind_widget>();
		T gauge = p.AddComponent<T>();
		// T must declare a public field named "label" that takes a UILabel; otherwise GetField
		// gives null and this throws.
		typeof(T).GetField("label").SetValue(gauge, At(p, "Label", typeof(UILabel)).GetComponent<UILabel>());
		Engine.RegisterResource("Widgets/" + name, p.transform);
		return p;
	}

	// The selector of the loaded component whose HBname is given (the n-th one).
	public static Transform Selector (main_controler mc, string hbname, int n = 0) {
		// Because of &&, n counts down only on components with a matching HBname, so n = 1 returns
		// the second "Wheel", not the second component.
		foreach (workshop_component c in mc.main_container.GetComponentsInChildren<workshop_component>())
			if (c.GetValue("HBname") == hbname && n-- == 0) return c.transform.Find("component_selector(Clone)");
		return null;
	}
	// The settings widget made for var_id (first part of the value id) in the settings panel.
	public static setting_applyer Setting (main_controler mc, string var_id) {
		// A var_id such as "consumers-engine-jetengine-thruster" matches on its first part,
		// "consumers".
		foreach (setting_applyer s in mc.settings_panel.GetComponentsInChildren<setting_applyer>())
			if (s.var_id.Split('-')[0] == var_id) return s;
		return null;
	}
}
