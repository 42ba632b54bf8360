// J15: the NGUI panel helpers the menus call (grid_page_maker, panel_hider, input_restrictor, sound_on_play).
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
		Assert.Equal(2, pages.page_count);
		Assert.True(rows[19].gameObject.activeSelf);
		Assert.False(rows[20].gameObject.activeSelf);
		Assert.True(pages.inc_button.gameObject.activeSelf);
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
		Engine.Run(1f);
		Assert.Equal(Vector3.zero, slide.transform.localPosition);
		Engine.Run(2.6f);
		Assert.Equal(new Vector3(0, 100, 0), slide.transform.localPosition);

		// input_restrictor: a float field keeps only the number typed into it
		UIInput field = Build("Value", go => {
			UIInput input = go.AddComponent<UIInput>();
			go.AddComponent<input_restrictor>().input = input;
		}).GetComponent<UIInput>();
		field.text = "1a.5 ";
		field.SendMessage("OnInput");
		Assert.Equal("1.5", field.text);

		// sound_on_play: a tween opening (Play(false)) clicks
		GameObject button = Make("button", typeof(AudioSource));
		button.AddComponent<sound_on_play>().sound = AudioClip.Create("click", 4410, 1, 44100, false, false);
		button.SendMessage("Play", false);
		Assert.True(button.audio.isPlaying);
	}
}
