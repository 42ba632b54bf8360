// J13: storyline props (storyline_controler) and cinematics with subtitles (scinematic_starter, scinematic_subtitles).
using UnityEngine;
using Xunit;

public class StoryTests : GameTest {
	[Fact]
	public void TheMissionCinematicPlaysWithSubtitlesAndEndsIntoTheNextMission () {
		// The persistant object exists before the level loads, so the mission bookkeeping checked
		// at the end is read from this same instance.
		persistant pers = ToolsScene.Persistant();
		GameObject scene = Engine.Prefab("intro_scinematic");
		// A 20-second linear take, long enough that the animation is still playing when it is
		// checked three frames after the level loads.
		AnimationClip take = new AnimationClip { name = "intro_take" };
		take.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, 20, 1));
		scene.AddComponent<Animation>().clip = take;
		scinematic_starter starter = scene.AddComponent<scinematic_starter>();
		starter.start_on_awake = true;
		starter.next_mission_on_end = true;
		starter.next_mission = "find_danny";
		starter.scinematic_camera = Child(scene, "scinematic_camera", typeof(Camera), typeof(AudioListener)).camera;
		// It starts disabled, so the later assertion that it is enabled shows that starting the
		// cinematic switched it on.
		starter.scinematic_camera.enabled = false;
		scene.AddComponent<scinematic_subtitles>().dialoge = ProjectText("src/TextAssets/intro_subtitles.txt");
		// Registered under StorylinePrefabs so the storyline can spawn them; their clones are then
		// found under the storyline by their "(Clone)" names.
		Engine.RegisterResource("StorylinePrefabs/intro_scinematic", scene);
		Engine.RegisterResource("StorylinePrefabs/crashed_plane", Engine.Prefab("crashed_plane"));
		// Assigned inside the level builder, so it stays null until LoadLevel runs that builder.
		storyline_controler story = null;
		Engine.RegisterLevel("freeland_sea", () => {
			worldmenu_controler wm = ToolsScene.WorldMenu();
			Rigidbody body = wm.transform.parent.gameObject.AddComponent<Rigidbody>();
			body.isKinematic = true;
			ToolsScene.WorldCamera();
			story = Build("storyline", go => go.AddComponent<storyline_controler>().storyline_data = ProjectText("src/TextAssets/storyline_data.txt")).GetComponent<storyline_controler>();
		});
		Application.LoadLevel("freeland_sea");
		Engine.RunFrames(3);

		// the current mission's cinematic is spawned under the storyline and starts on the player
		Transform cine = story.transform.Find("intro_scinematic(Clone)");
		Assert.True(cine.GetComponentInChildren<Camera>().enabled);
		Assert.True(cine.animation.isPlaying);
		player_controler player = GameObject.FindGameObjectWithTag("Player").GetComponent<player_controler>();
		Assert.True(player.in_scinematic);

		// animation events: a subtitle line, then the end
		cine.SendMessage("NextLine");
		// The NextLine event writes the first line of intro_subtitles into the subtitle label on
		// the player's menu camera.
		Assert.Equal("Where am I?", player.menu_camera.Find("BottomGUI/SubtitlePanel/Label").GetComponent<UILabel>().text);
		cine.SendMessage("EndScinematic");
		// After EndScinematic and 4.2 s: the player is out of the cinematic, intro is completed,
		// the mission is find_danny, the cinematic is destroyed and the crashed_plane prop has
		// been spawned.
		Engine.Run(4.2f);
		Assert.False(player.in_scinematic);
		Assert.Contains("intro", pers.completed_missions);
		Assert.Equal("find_danny", pers.current_mission);
		Assert.True(cine == null);
		Assert.NotNull(story.transform.Find("crashed_plane(Clone)"));
	}
}
