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

	[Fact]
	public void PartCreatorDrawsAPipeAndSavesItAsAPartFile () {
		Workshop w = WorkshopScene.Load("t");
		part_creator_controler pc = WorkshopScene.PartCreator(w);
		WorkshopScene.SavePopup(w);
		w.ws.SwitchToPartCreator();
		Engine.Step();

		WorkshopScene.Click(Vector3.zero);   // the first part: a pipe started where the grid is clicked
		Assert.Equal(1, pc.part_container.childCount);
		Transform part = pc.part_container.GetChild(0);
		WorkshopScene.Click(Vector3.zero); WorkshopScene.Click(Vector3.zero);   // a double click on it: pipe mode
		WorkshopScene.Click(new Vector3(0f, 0f, 0.5f));
		WorkshopScene.Click(new Vector3(0f, 0f, 1f));
		WorkshopScene.Click(new Vector3(0f, 0f, 1f)); WorkshopScene.Click(new Vector3(0f, 0f, 1f));   // a double click on its end ends it
		Mesh mesh = part.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(18, mesh.vertexCount);   // three rings of six

		pc.BuildPart();
		WorkshopScene.SaveAs(w, "p1");
		Engine.RunFrames(3);
		string parts = Path.Combine(pdp, "t", "Parts");
		Mesh read = w.ws.ReadMesh(File.ReadAllBytes(Path.Combine(parts, "p1.txt")));
		Assert.Equal(mesh.vertexCount, read.vertexCount);
		Assert.Equal(mesh.triangles, read.triangles);
		Assert.Equal(1f, read.bounds.size.z, 2);
		Vector3[] nodes = w.ws.ReadNodes(File.ReadAllBytes(Path.Combine(parts, "p1_nodepositions.txt")));
		Assert.Equal(2, nodes.Length);   // the two ends, round the part's centre
		Assert.Equal(1f, Vector3.Distance(nodes[0], nodes[1]), 2);
		Assert.Equal(0, pc.part_container.childCount);   // cleared for the next part
	}
}
