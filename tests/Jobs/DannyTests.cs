// J32 Danny the NPC: walking through his NavMeshAgent, the dialogue on eButton.X, the Danvan tutorial.
using System.IO;
using UnityEngine;
using Xunit;

public class DannyTests : GameTest {
	[Fact]
	public void DannyWalksTalksAndStartsTheDanvanTutorial () {
		// File.Copy does not overwrite, so the test's streaming folder must not already hold these
		// files. Each file keeps its path relative to src/StreamingAssets, so the car sits under
		// DanvanTutorialCar as it does in the project.
		foreach (string f in Directory.GetFiles(ProjectFile("src/StreamingAssets/DanvanTutorialCar"), "*", SearchOption.AllDirectories)) {
			string to = Path.Combine(streaming, Path.GetRelativePath(ProjectFile("src/StreamingAssets"), f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		// The dialogue ends by loading this level, so it must be registered before then or the
		// final assertion has no scene to load.
		Engine.RegisterLevel("orkshop_hangar", () => ToolsScene.Workshop());
		PlayerScene w = new PlayerScene();
		danny_controler danny = null;
		Build("danny", go => {
			go.tag = "danny";
			go.transform.position = new Vector3(3, 0, 0);
			danny = go.AddComponent<danny_controler>();
			danny.anim = go.AddComponent<Animator>();
			danny.navigator = go.AddComponent<NavMeshAgent>();
			danny.tasja = Make("tasja_cinematic").transform;
			danny.dialoge_camera_target = danny.dialoge_camera_target3 = Make("cam_target").transform;
			danny.danvan_spawnpoint = Make("danvan_spawnpoint").transform;
			danny.danvan_spawnpoint.position = new Vector3(-6, 2, 0);
			danny.nodes = new[] { Make("node").transform };
			danny.nodes[0].position = new Vector3(3, 0, 2);
		});
		// the opening: the Danvan spawns at its spawn point and comes to rest on the ground
		Engine.Run(1.5f);
		Assert.Equal(0, danny.state);
		Assert.Equal(0.5f, GameObject.Find("Danvan_0").transform.position.y, 2);
		danny.SendMessage("WalkToNet", "0");
		Engine.Run(1f);
		Assert.True(Vector3.Distance(danny.transform.position, danny.nodes[0].position) < 0.01f);

		// talking: each line waits for X ("x"); 10 s after the opening dialogue Danny asks to fix his ride
		UILabel line = w.menu.transform.Find("BottomGUI/SubtitlePanel/Label").GetComponent<UILabel>();
		danny.SendMessage("ExecuteAction");
		Engine.Step();
		Assert.Equal("Tasja glad to see you're back safe", line.text);
		// Eight presses of X get through the opening dialogue before the 10 s wait.
		for (int i = 0; i < 8; i++) X();
		Engine.Run(10f);
		Assert.Equal(1, danny.state);
		Assert.Single(w.pc.action_buttons);
		// The key is set for one frame and cleared on the next, so it counts as a single press of
		// the one action button.
		Engine.SetKey("e", true); Engine.Step(); Engine.SetKey("e", false); Engine.Step();
		Assert.Equal("I knew you would help me out", line.text);
		X();
		Assert.Equal("Let's get started!", line.text);
		X();

		// the tutorial car is copied into persistentDataPath and the workshop level loads
		Assert.True(File.Exists(Path.Combine(pdp, "Danvan/Vehicles/Danvan.txt")));
		Assert.Equal("Danvan", w.state.current_vehiclename);
		Engine.Run(3.5f);
		Assert.Equal("orkshop_hangar", Application.loadedLevelName);
	}
	/// <summary>
	/// X is held for two frames, then released, then 0.5 s passes so the next line is showing
	/// before the caller asserts on it.
	/// </summary>
	static void X () { Engine.SetKey("x", true); Engine.RunFrames(2); Engine.SetKey("x", false); Engine.Run(0.5f); }
}
