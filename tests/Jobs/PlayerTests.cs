// J27 player hub, J28 camera and grab, J30 pickups, J31 beacon: the Player in the world scene (PlayerScene).
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest {
	static void Press (string key) { Engine.SetKey(key, true); Engine.Step(); Engine.SetKey(key, false); Engine.Step(); }

	[Fact]
	public void EscapeMenuAndActionPointsRunTheNearestAction () {
		PlayerScene w = new PlayerScene();
		Engine.RunFrames(3);
		Press("escape");
		Engine.Step();
		Assert.True(w.pc.in_menu);
		Assert.False(Screen.lockCursor);
		Press("escape");
		Engine.Step();
		Assert.False(w.pc.in_menu);
		Assert.True(Screen.lockCursor);

		// an action_button 2 m away calls its function on its target: the elevator goes to its other stop
		GameObject lift = Build("lift", go => {
			go.AddComponent<Rigidbody>();
			elevator_rigidbody_tween e = go.AddComponent<elevator_rigidbody_tween>();
			e.pos_b = new Vector3(0, 10, 0); e.duration = 1;
		});
		GameObject lever = Build("lever", go => {
			go.transform.position = new Vector3(2, 1, 0);
			action_button a = go.AddComponent<action_button>();
			a.button_text = "Up"; a.target = lift.transform; a.function = "ToB";
		});
		Engine.Step();
		Assert.Single(w.pc.action_buttons);
		Press("e");
		Engine.Run(1.2f);
		Assert.Equal(10f, lift.transform.localPosition.y, 3);

		// a traveler nearer than the lever: the load screen, the travel location kept, the level loaded 2 s later
		Engine.RegisterLevel("island", () => new GameObject("island_ground"));
		Build("door", go => {
			go.transform.position = new Vector3(1, 1, 0);
			traveler t = go.AddComponent<traveler>();
			t.levelname = "island"; t.location = new Vector3(5, 6, 7);
		});
		Engine.Step();
		Press("e");
		Assert.Equal(new Vector3(5, 6, 7), w.state.travel_location);
		Assert.Equal("", Application.loadedLevelName);
		Engine.Run(2.1f);
		Assert.Equal("island", Application.loadedLevelName);
		Assert.True(w.pers != null);
		Assert.True(w.player == null);
	}
}
