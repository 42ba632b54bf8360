// J11: the manual (manual_controler) and the side-view tutorial (tutorial_controler, opened by workshop_controler).
using System.IO;
using UnityEngine;
using Xunit;

public class ManualTests : GameTest {
	/// <summary>
	/// Builds the manual panel with both navigation texts, its labels and grids, and item and
	/// dialogue prefabs; tutorial rows reuse the manual item prefab, and each dialogue carries
	/// Info, Number and Image children.
	/// </summary>
	static manual_controler Manual () {
		return Build("ManualMainPanel", go => {
			manual_controler mc = go.AddComponent<manual_controler>();
			mc.manual_navigation = ProjectText("src/TextAssets/manual_navigation.txt");
			mc.tutorial_navigation = ProjectText("src/TextAssets/tutorial_navigation.txt");
			mc.manual_header = Child(go, "Header", typeof(UILabel)).transform;
			mc.manual_label = Child(go, "Text", typeof(UILabel)).transform;
			mc.tab_label = Child(go, "Tab", typeof(UILabel)).transform;
			mc.grid = Child(go, "Grid").transform;
			mc.dia_grid = Child(go, "DiaGrid", typeof(UIGrid)).transform;
			mc.manual_widget = Engine.Prefab("manual_item").transform;
			Child(mc.manual_widget.gameObject, "Name", typeof(UILabel));
			mc.tutorial_widget = mc.manual_widget;
			mc.tutorial_dialoge = Engine.Prefab("dialogue").transform;
			foreach (string n in new[] { "Info", "Number" }) Child(mc.tutorial_dialoge.gameObject, n, typeof(UILabel));
			Child(mc.tutorial_dialoge.gameObject, "Image", typeof(UITexture));
			mc.tutorial_activator = Child(go, "tutorial_activator").transform;
			ToolsScene.At(go, "tutorial_activator/Check/Background", typeof(UISlicedSprite));
		}).GetComponent<manual_controler>();
	}

	[Fact]
	public void ManualPagesAndASideViewTutorialThatAWorkshopReloadReopens () {
		ToolsScene.Streaming(streaming, "Manual");
		ToolsScene.Streaming(streaming, "Tutorials");
		persistant pers = ToolsScene.Persistant();
		ToolsScene.Workshop();
		manual_controler mc = Manual();
		Engine.Step();

		// navigation: categories at x 0, their pages indented, one row every 15 down
		Transform controls = mc.grid.Find("Controls");
		// Three rows: Controls is a page, indented to x 15 on row 1, and Workshop is a category
		// back at x 0 on row 2, 30 down.
		Assert.Equal(3, mc.grid.childCount);
		Assert.Equal(new Vector3(15, -15, 0), controls.localPosition);
		Assert.Equal(new Vector3(0, -30, 0), mc.grid.Find("Workshop").localPosition);
		mc.OpenManual(controls.gameObject);
		Assert.Equal("Controls", mc.manual_header.GetComponent<UILabel>().text);
		Assert.StartsWith("Walk with the move keys", mc.manual_label.GetComponent<UILabel>().text);

		// the tutorial tab: a tutorial opens as numbered dialogues, and activating it opens the side-view panel
		mc.ToggleTab();
		Engine.Step();
		// Opening "Fix Danvan" lays out one dialogue per page, numbered from 1, so the second
		// shows "2".
		mc.gameObject.SendMessage("OpenTutorial", mc.grid.Find("Fix Danvan").gameObject);
		Engine.Step();
		Assert.Equal(3, mc.dia_grid.childCount);
		Assert.Equal("2", mc.dia_grid.GetChild(1).Find("Number").GetComponent<UILabel>().text);
		// Activating stores the tutorial's name on persistant and opens the side-view panel at its
		// first page; NextPage then stores page 1 there too.
		mc.ActivateTutorial();
		Assert.Equal("Fix Danvan", pers.sideview_tutorial);
		tutorial_controler tc = Object.FindObjectOfType<tutorial_controler>();
		Assert.Equal("Open the Danvan in the vehicle creator.", tc.tutorial_label.GetComponent<UILabel>().text);
		tc.NextPage();
		Assert.Equal(1, pers.sideview_tutorial_page);

		// reloading the workshop reopens the tutorial at its page
		Engine.RegisterLevel("orkshop_hangar", () => ToolsScene.Workshop());
		// The persistant object outlives the level load, so the new workshop's tutorial_controler
		// reopens the stored tutorial at page 1; two frames give it time to start.
		Application.LoadLevel("orkshop_hangar");
		Engine.RunFrames(2);
		tc = Object.FindObjectOfType<tutorial_controler>();
		Assert.Equal(1, tc.page);
		Assert.Equal("Replace the broken wheel.", tc.tutorial_label.GetComponent<UILabel>().text);

		// a shorter tutorial opened on the last page of this one starts at its first page
		tc.NextPage();
		File.WriteAllText(Path.Combine(streaming, "Tutorials/Short.txt"), "One./Two.");
		Camera.main.SendMessage("OpenSideViewTutorial", "Short");
		Assert.Equal(0, pers.sideview_tutorial_page);
		Assert.Equal("One.", tc.tutorial_label.GetComponent<UILabel>().text);
	}
}
