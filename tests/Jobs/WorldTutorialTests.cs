// J10: the world tutorial (world_tutorial_controler on the "persistant" object) and the default vehicles it installs.
using System.IO;
using UnityEngine;
using Xunit;

public class WorldTutorialTests : GameTest {
	[Fact]
	public void FirstVisitInstallsDefaultVehiclesAndWalkingAwayAdvancesTheTask () {
		ToolsScene.Streaming(streaming, "DefaultVehicles");
		// Lists mycar first. The test later expects the file to be rewritten with doombringer
		// first.
		File.WriteAllText(Path.Combine(pdp, "vehicles.txt"), "mycar\ndoombringer\n");
		// The tutorial controller is created on the persistant object before the world level
		// loads.
		world_tutorial_controler wt = ToolsScene.Persistant(typeof(world_tutorial_controler)).GetComponent<world_tutorial_controler>();
		music_controler music = null;
		// Keeps the music_controler that WorldCamera returns, for the music checks at the end.
		Engine.RegisterLevel("freeland_sea", () => { ToolsScene.WorldMenu(); music = ToolsScene.WorldCamera(); });
		Application.LoadLevel("freeland_sea");
		Engine.Run(3.5f);

		Transform player = GameObject.FindGameObjectWithTag("Player").transform;
		// The tutorial places the player at a fixed start position.
		Assert.Equal(new Vector3(4187.27f, 254.2f, -2049.2f), player.position);
		Assert.Equal(new[] { "doombringer", "mycar" }, File.ReadAllLines(Path.Combine(pdp, "vehicles.txt")));
		foreach (string d in new[] { "Bodies", "BodiesEditable/temp", "Loadouts", "Parts", "VehiclesEditable/temp" })
			Assert.True(Directory.Exists(Path.Combine(pdp, "doombringer", d)));
		foreach (string f in new[] { "doombringer.txt", "doombringer_img.png" })
			Assert.True(File.Exists(Path.Combine(pdp, "doombringer/Vehicles", f)));
		Transform menu = player.GetComponent<player_controler>().menu_camera;
		// The first item in the action grid should be doombringer.
		Assert.Equal("doombringer", ToolsScene.Label(menu.GetComponent<worldmenu_controler>().action_grid.GetChild(0), "NameLabel"));
		string label = menu.Find("TopGUI/TutorialPanel/Label").GetComponent<UILabel>().text;
		Assert.StartsWith("Use the [ffdd00]wasd[-] keys to move, hold [ffdd00]left shift[-] to run", label);

		// the first task is done once the player walks away from the start
		player.position += new Vector3(10, 0, 0);
		// After moving 10 units away from the start and running 1.2 s, the task index should
		// advance from the first task to 1.
		Engine.Run(1.2f);
		Assert.Equal(1, wt.cur_task_index);
		Assert.StartsWith("Homebrew is all about inventing vehicles", wt.cur_text);
		Assert.Equal("track0", music.track_audio.clip.name);
		Assert.True(music.track_audio.isPlaying);
	}
}
