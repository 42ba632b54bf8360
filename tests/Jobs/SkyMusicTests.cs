// J12 music and ambient crossfade (music_controler); J14 night sky (starmap_controler) and hover tooltips (tooltip).
using UnityEngine;
using Xunit;

/// <summary>
/// Checks three scene pieces by running engine time. The music test takes the music_controler from
/// ToolsScene.WorldCamera and sets its start flags before the first frame, then follows the track
/// and the two ambient sources through a crossfade. The starmap test places stars by height and
/// expects only high ones to be active, with a recheck after they move. The tooltip test makes a
/// button hovered directly through UICamera and waits for the widget under the panel.
/// </summary>
public class SkyMusicTests : GameTest {
	[Fact]
	public void MusicPlaysAtStartAndTheAmbientCrossfadesToAnotherClip () {
		music_controler music = ToolsScene.WorldCamera();
		// Both start flags are set before any frame runs, so the controller sees them from its
		// first update.
		music.play_track_at_awake = true;
		music.start_on_awake = true;
		Engine.Run(16f);
		Assert.True(music.track_audio.isPlaying);
		Assert.Equal(0.8f, music.track_audio.volume);
		Assert.Equal("planes", music.ambient_audio_b.clip.name);
		Assert.Equal(0.5f, music.ambient_audio_b.volume, 2);

		// After 5 s the new clip is still fading in on the a source; by 11 s it is at 0.5 and the
		// b source is silent.
		music.AmbientShore();
		Engine.Run(5f);
		Assert.Equal("shore", music.ambient_audio_a.clip.name);
		Assert.InRange(music.ambient_audio_a.volume, 0.1f, 0.4f);
		Engine.Run(6f);
		Assert.Equal(0.5f, music.ambient_audio_a.volume, 2);
		Assert.Equal(0f, music.ambient_audio_b.volume, 2);

		// when the track ends, the next one follows 2-4 minutes after the start
		Engine.Run(45f, 0.1f);
		Assert.False(music.track_audio.isPlaying);
		while (!music.track_audio.isPlaying && Time.time < 300f) Engine.Step(0.5f);
		Assert.InRange(Time.time, 120f, 241f);
	}

	[Fact]
	public void OnlyStarsHighAboveTheSkyAreShown () {
		GameObject sky = Make("starmap");
		GameObject orion = Child(sky, "orion");
		GameObject high = Child(orion, "betelgeuse");
		// Betelgeuse is placed at y 900 and rigel at y 100; only the higher one is expected to be
		// shown.
		high.transform.position = new Vector3(0, 900, 0);
		GameObject low = Child(orion, "rigel");
		low.transform.position = new Vector3(0, 100, 0);
		sky.AddComponent<starmap_controler>();
		Engine.Step();
		Assert.True(high.activeSelf);
		Assert.False(low.activeSelf);
		low.transform.position = new Vector3(0, 800, 0);
		// The move is picked up within 1.1 s, so visibility is rechecked over time and not only at
		// the start.
		Engine.Run(1.1f);
		Assert.True(low.activeSelf);
	}

	[Fact]
	public void HoveringShowsATooltipWidgetAndLeavingRemovesIt () {
		GameObject widget = Engine.Prefab("tooltip_widget");
		Child(widget, "Label", typeof(UILabel));
		GameObject panel = Make("panel");
		GameObject button = Child(panel, "SaveButton");
		tooltip tip = button.AddComponent<tooltip>();
		tip.tooltip_text = "Save the vehicle";
		tip.tooltip_widget = widget.transform;
		// Setting hoveredObject directly stands for the pointer hovering the button.
		UICamera.hoveredObject = button;
		Engine.Run(1.2f);
		Assert.Equal(1, panel.transform.childCount);
		Engine.Run(0.5f);
		// The label text is read through the widget clone placed under the panel.
		Assert.Equal("Save the vehicle", panel.transform.Find("tooltip_widget(Clone)/Label").GetComponent<UILabel>().text);
		UICamera.hoveredObject = null;
		Engine.Step();
		Assert.Equal(1, panel.transform.childCount);
	}
}
