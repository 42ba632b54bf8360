// J15: the NGUI panel helpers the menus call (grid_page_maker, panel_hider, input_restrictor, sound_on_play, grid_popup,
// auto_play_reverse, box_spacer with spacer, open_website) and those of the workshop (advanced_popup, ngui_cursor, info_holder).
using System.IO;
using UnityEngine;
using Xunit;

public class PanelHelperTests : GameTest {
	[Fact]
	public void PagingGridHidingPanelNumberFieldAndClickSound () {
		// grid_page_maker: 45 rows, 20 a page -> pages 0..2, only the current page's rows shown; next/previous wrap
		GameObject root = Make("menu");
		grid_page_maker pages = ToolsScene.Grid(root, "Grid").GetComponent<grid_page_maker>();
		Transform[] rows = new Transform[45];
		for (int i = 0; i < rows.Length; i++) rows[i] = Child(pages.gameObject, "row" + i).transform;
		pages.Refresh(rows);
		// Rows 0–19, 20–39 and 40–44 make three pages, and page_count holds the last index, 2.
		Assert.Equal(2, pages.page_count);
		Assert.True(rows[19].gameObject.activeSelf);
		Assert.False(rows[20].gameObject.activeSelf);
		Assert.True(pages.inc_button.gameObject.activeSelf);
		// From page 0, PrevPage wraps to page 2. From page 2, NextPage wraps back to page 0.
		pages.PrevPage();
		Assert.Equal(2, pages.page);
		Assert.True(rows[44].gameObject.activeSelf);
		Assert.False(rows[0].gameObject.activeSelf);
		pages.NextPage();
		Assert.True(rows[0].gameObject.activeSelf);

		// panel_hider: Open slides the panel in; with nothing hovered it slides back out after its timeout
		TweenPosition slide = null;
		panel_hider hider = Build("SetPanel", go => {
			slide = go.AddComponent<TweenPosition>();
			slide.to = new Vector3(0, 100, 0);
			slide.duration = 0.5f;
			go.AddComponent<panel_hider>();
		}).GetComponent<panel_hider>();
		Engine.Run(1f);
		hider.Open();
		// After one second the 0.5 s slide in is done. 2.6 s more covers the timeout plus the 0.5
		// s slide back out to (0,100,0).
		Engine.Run(1f);
		Assert.Equal(Vector3.zero, slide.transform.localPosition);
		Engine.Run(2.6f);
		Assert.Equal(new Vector3(0, 100, 0), slide.transform.localPosition);

		// input_restrictor: an int field drops a minus sign in the middle of the number
		UIInput field = Build("Value", go => {
			UIInput input = go.AddComponent<UIInput>();
			input_restrictor r = go.AddComponent<input_restrictor>();
			r.input = input; r.input_type = "int";
		}).GetComponent<UIInput>();
		field.selected = true;
		Engine.TypeText("4-2");
		Engine.Step();
		Assert.Equal("42", field.text);
		// a lone minus, the first key of a negative number, stays
		field.text = "";
		Engine.TypeText("-");
		Engine.Step();
		Engine.TypeText("4");
		Engine.Step();
		Assert.Equal("-4", field.text);

		// sound_on_play: a tween opening (Play(false)) clicks
		GameObject button = Make("button", typeof(AudioSource));
		// 4410 samples at 44100 Hz make a 0.1 s clip.
		button.AddComponent<sound_on_play>().sound = AudioClip.Create("click", 4410, 1, 44100, false, false);
		button.SendMessage("Play", false);
		Assert.True(button.audio.isPlaying);

		// grid_popup: a list popup goes away when the click that follows is released
		GameObject list = Make("list_popup", typeof(grid_popup));
		// The press alone leaves the popup. The release on the next step destroys it.
		Engine.SetKey("mouse 0", true);
		Engine.Step();
		Assert.True(list != null);
		Engine.SetKey("mouse 0", false);
		Engine.Step();
		Assert.True(list == null);

		// auto_play_reverse: an indicator played forward plays itself back after its delay
		TweenPosition saved = Build("save_indicator", go => {
			saved = go.AddComponent<TweenPosition>();
			saved.to = new Vector3(0, 50, 0);
			saved.duration = 0.25f;
			saved.enabled = false;
			go.AddComponent<auto_play_reverse>();
		}).GetComponent<TweenPosition>();
		// The 0.25 s tween is off until played. It reaches (0,50,0) within 0.5 s and is back at
		// zero one second later.
		saved.SendMessage("Play", true);
		Engine.Run(0.5f);
		Assert.Equal(new Vector3(0, 50, 0), saved.transform.localPosition);
		Engine.Run(1f);
		Assert.Equal(Vector3.zero, saved.transform.localPosition);

		// box_spacer with spacer: the settings rows stack down by their spacers (a switched-off one takes no room), the background stretches to fit
		GameObject settings = Make("settings", typeof(box_spacer));
		box_spacer box = settings.GetComponent<box_spacer>();
		box.sprites = new[] { Child(settings, "background").transform };
		// One step with only the background set, before any items exist.
		Engine.Step();
		Transform title = Child(settings, "title", typeof(spacer)).transform, row = Child(settings, "row", typeof(spacer)).transform;
		Transform hidden = Child(settings, "hidden", typeof(spacer)).transform, end = Child(settings, "spacerA").transform;
		row.GetComponent<spacer>().space = 30;
		hidden.GetComponent<spacer>().SetActive(false);
		box.items = new[] { title, row, hidden, end };
		box.Refresh();
		// Title takes the default 10 and row takes 30. The hidden spacer takes 0, so end sits at
		// -(10+30) = -40 and the background is scaled to 40.
		Assert.Equal(-10f, row.localPosition.y);
		Assert.Equal(-40f, end.localPosition.y);
		Assert.Equal(40f, box.sprites[0].localScale.y);

		// open_website: its button opens the game's site
		GameObject site = Make("WebsiteButton", typeof(open_website), typeof(UIButtonMessage));
		site.GetComponent<UIButtonMessage>().functionName = "OpenWebsite";
		site.SendMessage("OnClick");
		Assert.Contains("OpenURL www.game-site.example", Engine.log);
	}

	[Fact]
	public void WorkshopSettingPopupCursorAndPartInfo () {
		// The text after '*' is the info that the manual's Info label shows.
		Engine.RegisterResource("Cparts/wheel_info", new TextAsset("Wheel*A round part"));
		Workshop w = WorkshopScene.Load("t");
		string inputs = Path.Combine(streaming, "t", "Inputs");
		Directory.CreateDirectory(inputs);
		// Only "wasd" is listed beside the "___" entry. The "_nodepositions" file and the ".txt"
		// extension are left out.
		foreach (string f in new[] { "wasd.txt", "wasd_nodepositions.txt" }) File.WriteAllText(Path.Combine(inputs, f), "");

		// advanced_popup: a click opens a list of the vehicle's files under its path; picking one sets the selection,
		// shows it on the button, closes the list and calls back its target (a settings widget, which lights up)
		GameObject empty = Engine.Prefab("empty_popup");
		empty.AddComponent<UIPopupList>();
		Child(empty, "Label", typeof(UILabel));
		GameObject widget = Build("input", go => {
			go.AddComponent<setting_applyer>();
			TweenPosition bg = Child(go, "Background", typeof(TweenPosition)).GetComponent<TweenPosition>();
			bg.from = new Vector3(0, 0, -1); bg.enabled = false;
		});
		advanced_popup pop = Build("popup", go => {
			pop = go.AddComponent<advanced_popup>();
			pop.paths = new[] { "Inputs" };
			pop.label = Child(go, "Label", typeof(UILabel)).transform;
			pop.empty_popup = empty.transform;
			pop.func_target = widget.transform;
			pop.func_name = "OnInput";
			go.AddComponent<UIButtonMessage>().functionName = "OpenPopup";
		}, widget).GetComponent<advanced_popup>();
		Engine.Step();
		pop.SendMessage("OnClick");
		Engine.Step();
		UIPopupList opened = widget.transform.Find("empty_popup(Clone)").GetComponent<UIPopupList>();
		Assert.Equal(new[] { "___", "wasd" }, opened.items);
		Assert.True(opened.isOpen);
		Assert.Equal("Inputs", opened.transform.Find("Label").GetComponent<UILabel>().text);
		opened.selection = "wasd";
		// Two frames let the selection reach the popup and the list be destroyed.
		Engine.RunFrames(2);
		Assert.Equal("Inputs/wasd", pop.selection);
		Assert.Equal("wasd", pop.label.GetComponent<UILabel>().text);
		Assert.True(opened == null);
		// The background standing at its from value (0,0,-1) is the widget lit up.
		Assert.Equal(new Vector3(0, 0, -1), widget.transform.Find("Background").localPosition);

		// ngui_cursor: the menu's cursor follows the mouse, and hides while the free camera holds the cursor (right button)
		GameObject cursor = Child(w.menu, "cursor", typeof(UISprite), typeof(ngui_cursor));
		Engine.SetMousePosition(new Vector3(300, 200, 0));
		Engine.Step();
		// The mouse y is measured from the bottom and the UI y from the top, which gives 200 -
		// Screen.height.
		Assert.Equal(new Vector3(300, 200 - Screen.height, 0), cursor.transform.localPosition);
		Engine.SetKey("mouse 1", true);
		Engine.RunFrames(2);
		Assert.False(cursor.GetComponent<UISprite>().enabled);
		Engine.SetKey("mouse 1", false);
		Engine.RunFrames(2);
		Assert.True(cursor.GetComponent<UISprite>().enabled);

		// info_holder: a Cpart's info button in the browser keeps the part's info, which the button opens in the manual
		WorkshopScene.At(w.menu, "CenterAnchor/ManualCpartPanel", typeof(TweenPosition));
		foreach (string label in new[] { "Title", "Info" }) WorkshopScene.At(w.menu, "CenterAnchor/ManualCpartPanel/" + label, typeof(UILabel));
		// Unlocking the wheel makes the Cparts tab list an item for it.
		w.pers.GetComponent<persistant>().unlocked_parts.Add(new UnlockedPart { part_name = "wheel" });
		w.browser.SendMessage("OpenCpartsTabButton");
		w.browser.SendMessage("OpenCpartManual", w.browser.grid.Find("cpart_item(Clone)/InfoButton").gameObject);
		Assert.Equal("A round part", w.Find<UILabel>("CenterAnchor/ManualCpartPanel/Info").text);
	}
}
