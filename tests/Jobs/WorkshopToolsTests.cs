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
		// Set when the world level is built, so the test can see that the travel happened.
		Engine.RegisterLevel("dannyjoe_dome", () => world = true);
		persistant pers = w.pers.GetComponent<persistant>();
		pers.on_danny_tutorial = true;
		// Before leaving, the list holds only "t". After the travel, "Danvan" must be added
		// exactly once.
		File.WriteAllText(Path.Combine(pdp, "vehicles.txt"), "t\n");

		w.ws.GotoWorld();
		// Nothing is baked, so a confirmation is shown and no level loads until OK is pressed.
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

		// The camera looks straight down from (0, 4, 0), so this click hits the grid at its
		// origin.
		WorkshopScene.Click(Vector3.zero);   // the first part: a pipe started where the grid is clicked
		Assert.Equal(1, pc.part_container.childCount);
		Transform part = pc.part_container.GetChild(0);
		// Two quick clicks count as a double click.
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
		// The pipe runs from z 0 to z 1.
		Assert.Equal(1f, read.bounds.size.z, 2);
		Vector3[] nodes = w.ws.ReadNodes(File.ReadAllBytes(Path.Combine(parts, "p1_nodepositions.txt")));
		Assert.Equal(2, nodes.Length);   // the two ends, round the part's centre
		Assert.Equal(1f, Vector3.Distance(nodes[0], nodes[1]), 2);
		Assert.Equal(0, pc.part_container.childCount);   // cleared for the next part
	}

	[Fact]
	public void ChassisCreatorMeasuresJoinsSavesLoadsAndBakesABody () {
		Workshop w = WorkshopScene.Load("t");
		chassis_creator_controler cc = WorkshopScene.ChassisCreator(w);
		WorkshopScene.SavePopup(w);
		WorkshopScene.WritePart(w, "p1");
		// the part's file holds vertices alone and the fixed node's replacer has no UVs: the body gets normals but no UVs
		Mesh bare = cc.fixed_node_replacer.GetComponent<MeshFilter>().sharedMesh;
		// Clears the UVs of the shared replacer mesh for the rest of the test.
		bare.uv = new Vector2[0];
		File.WriteAllBytes(Path.Combine(pdp, "t", "Parts", "p1.txt"), w.ws.WriteMesh(new Mesh { vertices = bare.vertices, triangles = bare.triangles }));
		w.ws.SwitchToChassisCreator();
		Engine.Step();

		// the measure tool: dragged out from a fixed connector, it shows the length in tenths; let go, it is gone
		Transform side = cc.fixed_node.Find("node1/side");
		Engine.SetMousePosition(Camera.main.WorldToScreenPoint(side.position));
		Engine.SetKey("mouse 0", true); Engine.Step();
		// A drag of 0.57 must read "5", not "6".
		Engine.SetMousePosition(Camera.main.WorldToScreenPoint(side.position + new Vector3(0f, 0f, 0.57f)));
		Engine.Step();
		Transform tool = GameObject.Find("measure_tool(Clone)").transform;
		Assert.Equal("5", tool.Find("Joint/digit").GetComponent<TextMesh>().text);
		Engine.SetKey("mouse 0", false); Engine.Step();
		// Unity's == on a destroyed object is true; a plain reference test would be false.
		Assert.True(tool == null);

		// the browser's selected part comes free in front of the camera; its connector, then the fixed node's, are clicked
		cc.OpenBrowser();
		foreach (Transform t in w.browser.grid.GetComponentsInChildren<Transform>()) if (t.name == "part_item(Clone)") t.Find("Button").SendMessage("OnClick");
		cc.SpawnPart();
		Transform part = cc.chassis_container.Find("p1");
		// Free until joined; the join makes it kinematic.
		Assert.False(part.rigidbody.isKinematic);
		WorkshopScene.Click(part.Find("node0/side").position);
		WorkshopScene.Click(side.position);
		Assert.Equal(part.rigidbody, cc.fixed_node.GetComponent<FixedJoint>().connectedBody);
		Assert.True(part.rigidbody.isKinematic);
		Vector3 at = part.position;

		// saved as the editable chassis and loaded back: the same part in the same place, joined again
		cc.SaveChassis();
		WorkshopScene.SaveAs(w, "e1");
		cc.LoadIt("e1");
		Engine.RunFrames(5);
		// The fixed node plus p1.
		Assert.Equal(2, cc.chassis_container.childCount);
		part = cc.chassis_container.Find("p1");
		Assert.True(Vector3.Distance(at, part.position) < 0.01f);
		Assert.Equal(part.rigidbody, cc.fixed_node.GetComponent<FixedJoint>().connectedBody);

		// baked into a body: the part's and the fixed node's meshes in one, with their nodes
		cc.BuildChassis();
		WorkshopScene.SaveAs(w, "b1");
		Engine.RunFrames(12);
		string bodies = Path.Combine(pdp, "t", "Bodies");
		byte[] body = File.ReadAllBytes(Path.Combine(bodies, "b1.txt"));
		Assert.Equal(2, System.BitConverter.ToUInt16(body, 4));   // format 2: normals, no UVs
		// 4 vertices from the part plus 4 from the replacer's Cube give 8.
		Assert.Equal(8, w.ws.ReadMesh(body)?.vertexCount);
		Assert.Equal(3, w.ws.ReadNodes(File.ReadAllBytes(Path.Combine(bodies, "b1_nodepositions.txt"))).Length);
		Assert.Equal(2, cc.chassis_container.childCount);   // and the editable chassis is back
	}

	[Fact]
	public void ToolsDragABodyToggleTheSeatControlAndMoveTheChassisByTheArrow () {
		Workshop w = WorkshopScene.Load("t");
		// on the main creator: a free body holding a seat component, whose control button sits beside it
		physics_drag drag = w.main.AddComponent<physics_drag>();
		drag.drag_from_sphere = Engine.Prefab("drag_from_sphere").transform;
		drag.drag_to_sphere = Engine.Prefab("drag_to_sphere").transform;
		GameObject body = WorkshopScene.At(w.main, "t_0", typeof(Rigidbody), typeof(BoxCollider));
		body.transform.position = new Vector3(0f, 3f, 0f);
		// Without gravity, the body stays put until the mouse pulls it.
		body.rigidbody.useGravity = false;
		WorkshopScene.At(body, "seat_component", typeof(workshop_component));
		GameObject seat = WorkshopScene.At(body, "seat_component/seat(Clone)", typeof(AudioSource), typeof(hb_seat));
		seat.GetComponent<hb_seat>().controle_indicator = Engine.Prefab("controle_indicator").transform;
		// The seat must know its body before its control button is clicked.
		seat.transform.parent.SendMessage("SetBodies", new[] { new Bodie { bodie = body.transform } });
		GameObject button = WorkshopScene.At(seat, "controle_button", typeof(BoxCollider), typeof(Rigidbody));
		button.transform.localPosition = new Vector3(1.5f, 0f, 0f);
		// Kinematic, so the button stays beside the seat and does not fall.
		button.rigidbody.isKinematic = true; button.layer = LayerMask.NameToLayer("phy_part");
		button.GetComponent<BoxCollider>().size = Vector3.one * 0.4f;
		button.AddComponent<controleseat_button>().target = seat.transform;
		Engine.Step();

		// the seat control button: one click gives the seat the workshop's controls, the next takes them back
		WorkshopScene.Click(button.transform.position);
		Assert.NotNull(seat.transform.Find("controle_indicator(Clone)"));
		WorkshopScene.Click(button.transform.position);
		Assert.Null(seat.transform.Find("controle_indicator(Clone)"));

		// held on the body and moved aside, the mouse pulls the body toward it
		Engine.SetMousePosition(Camera.main.WorldToScreenPoint(body.transform.position));
		Engine.SetKey("mouse 0", true); Engine.Step();
		Engine.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(2f, 3f, 0f)));
		Engine.Run(0.5f);
		// Pulled part of the way toward x 2 within half a second, not necessarily all the way.
		Assert.InRange(body.transform.position.x, 0.1f, 2f);
		Transform to = GameObject.Find("drag_to_sphere(Clone)").transform;
		Assert.True(Vector3.Distance(new Vector3(2f, 3f, 0f), to.position) < 0.01f);
		Engine.SetKey("mouse 0", false); Engine.Step();
		// On release, the to-sphere is parked at y = -1000.
		Assert.Equal(-1000f, to.position.y);

		// the move arrow (seen by the menu camera) sends MovePart to the open creator: the chassis's fixed node steps along
		chassis_creator_controler cc = WorkshopScene.ChassisCreator(w);
		w.ws.SwitchToChassisCreator();
		axis_mover mover = w.ws.mover_arrow_transform.GetComponent<axis_mover>();
		// The arrow is on the UI layer and is hit through the menu camera, not the main camera.
		mover.menu_layer = 1 << LayerMask.NameToLayer("UI");
		mover.transform.position = new Vector3(0f, 0f, 5f);
		GameObject arrow = WorkshopScene.At(mover.gameObject, "arrow_right", typeof(BoxCollider));
		arrow.layer = LayerMask.NameToLayer("UI");
		arrow.transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
		Vector3 from = cc.fixed_node.position;
		Engine.Step();
		Engine.SetMousePosition(w.menu.camera.WorldToScreenPoint(arrow.transform.position));
		Engine.SetKey("mouse 0", true); Engine.Step();
		Engine.SetKey("mouse 0", false); Engine.Step();
		// One click moves the fixed node by exactly one unit along +x.
		Assert.True(Vector3.Distance(from + Vector3.right, cc.fixed_node.position) < 0.001f);
	}
}
