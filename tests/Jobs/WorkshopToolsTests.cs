// J16 (leaving for the world), J17 part creator, J18 chassis creator and measure tool, J24 workshop tools.
using System.IO;
using UnityEngine;
using Xunit;

public class WorkshopToolsTests : GameTest {
	[Fact]
	public void GotoWorldAsksAboutTheBakeThenTravelsAndGivesTheDanvanOnce () {
		Workshop w = WorkshopScene.Load("t");
		w.ws.SwitchToVehicleCreator();
		w.main.AddComponent<main_controler>();   // the main creator, not baked yet (asleep while another creator is open)
		WorkshopScene.At(w.menu, "CenterAnchor/world_OVERSHIELD").SetActive(false);
		bool world = false;
		Engine.RegisterLevel("dannyjoe_dome", () => world = true);
		persistant pers = w.pers.GetComponent<persistant>();
		pers.on_danny_tutorial = true;
		File.WriteAllText(Path.Combine(pdp, "vehicles.txt"), "t\n");

		w.ws.GotoWorld();
		Assert.Equal("You didn't bake are you sure you want to leave?", w.Find<UILabel>("CenterAnchor/ShurePanel/ShureLabel").text);
		Assert.False(world);
		w.menu.transform.Find("CenterAnchor/ShurePanel/OkButton").SendMessage("OnClick");
		Engine.Run(0.5f);

		Assert.True(world);
		Assert.Equal("dannyjoe_dome", Application.loadedLevelName);
		Assert.Equal(new Vector3(5.3f, 1.6f, -21.3f), pers.travel_location);
		Assert.True(pers.finished_danny_tutorial && !pers.on_danny_tutorial);
		Assert.Equal(new[] { "t", "Danvan" }, File.ReadAllLines(Path.Combine(pdp, "vehicles.txt")));
	}
}
