// J16-J20, J24: the workshop (workshop_controler, the part, chassis and vehicle creators, the browser, popups and tools).
using System.IO;
using UnityEngine;
using Xunit;

public class WorkshopTests : GameTest {
	[Fact]
	public void VehicleAssemblerJoinsCpartsAndBakesTheVehicleFile () {
		WorkshopScene.CpartPrefab("seat");
		WorkshopScene.CpartPrefab("wheel");
		string file = WorkshopScene.WriteVehicle("t", "seat", "wheel");

		// baked: one body (fixed node and both parts), and both components with their IDs
		BinaryReader r = new BinaryReader(new MemoryStream(File.ReadAllBytes(file)));
		Assert.Equal(1, r.ReadUInt16());
		Assert.Single(Directory.GetFiles(Path.Combine(pdp, "t", "VehiclesEditable", "temp"), "*.txt"));
		// after baking, the editable vehicle is loaded back: two parts, held by fixed joints on the fixed node
		vehicle_creator_controler vcc = WorkshopScene.current.vcc;
		// The fixed node plus the two parts.
		Assert.Equal(3, vcc.vehicle_container.childCount);
		Assert.Equal(2, vcc.fixed_node.GetComponents<FixedJoint>().Length);
		string[] ids = System.Array.ConvertAll(vcc.vehicle_container.GetComponentsInChildren<workshop_component>(), c => c.GetValue("ID"));
		Assert.Equal(2, ids.Length);
		Assert.NotEqual(ids[0], ids[1]);
		// "-" joins IDs in list values such as "wheels-wheel", so an ID must not contain it.
		Assert.DoesNotContain("-", ids);

		// owning one seat, a second one is refused; a wheel of three owned comes, and its side lights when clicked
		Workshop w = WorkshopScene.current;
		persistant pers = w.pers.GetComponent<persistant>();
		// The loaded vehicle already holds one seat and one wheel, so owning one seat leaves none
		// to spawn and owning three wheels leaves two.
		pers.unlocked_parts.Find(u => u.part_name == "seat").part_count = 1;
		pers.unlocked_parts.Find(u => u.part_name == "wheel").part_count = 3;
		Assert.Null(WorkshopScene.SpawnCpart(w, "seat"));
		Assert.Equal("You do not own enough parts of that type.", w.Find<UILabel>("CenterAnchor/ErrorPanel/ErrorLabel").text);
		Transform side = WorkshopScene.SpawnCpart(w, "wheel").Find("node0/side");
		WorkshopScene.Click(side.position);
		// An alpha of 1 is the lit state of a clicked side.
		Assert.Equal(1f, side.renderer.material.GetColor("_TintColor").a);
	}

	[Fact]
	public void ShellSwitchesCreatorsOpensTheMenuAndTakesThePicture () {
		Workshop w = WorkshopScene.Load("X");
		Assert.Equal("X", w.ws.vehiclename_label.GetComponent<UILabel>().text);
		// The workshop sets this gravity on load.
		Assert.Equal(new Vector3(0f, -20f, 0f), Physics.gravity);
		Assert.True(w.main.activeSelf);
		Assert.False(w.part_creator.activeSelf || w.chassis_creator.activeSelf || w.vehicle_creator.activeSelf);
		Assert.Equal(w.main.transform.Find("cam_point").position, w.cam.transform.position);

		w.ws.SwitchToPartCreator();
		Assert.True(w.part_creator.activeSelf);
		Assert.False(w.main.activeSelf);
		Assert.Equal(w.part_creator.transform.Find("cam_point").position, w.cam.transform.position);
		w.ws.SwitchToChassisCreator();
		Assert.True(w.chassis_creator.activeSelf && !w.part_creator.activeSelf);
		Assert.Equal(w.chassis_creator.transform.Find("cam_point").position, w.cam.transform.position);

		// the free camera flies forward on the move key (J24)
		Hold("w", 0.3f);
		Vector3 flown = w.cam.transform.position;
		Assert.True(flown.z > w.chassis_creator.transform.Find("cam_point").position.z + 0.01f);

		// Back opens the menu (its tween plays back to the shown place) and stops the free camera; Back again closes it
		TweenPosition menu = w.Find<TweenPosition>("CenterAnchor/MenuPanel");
		// Moved away from zero so that the hidden place and the shown place differ.
		menu.to = new Vector3(0f, 1000f, 0f);
		Hold("escape", 0.05f);
		Engine.Run(1.5f);
		Assert.Equal(Vector3.zero, menu.transform.localPosition);
		// Cleared so that drift left from the earlier flight is not counted as movement.
		w.cam.rigidbody.velocity = Vector3.zero;
		flown = w.cam.transform.position;
		Engine.SetKey("w", true);
		Engine.Run(0.2f);
		Assert.Equal(flown, w.cam.transform.position);
		Engine.SetKey("w", false);
		Hold("escape", 0.05f);
		Engine.Run(1.5f);
		Assert.Equal(menu.to, menu.transform.localPosition);

		w.ws.TakeVehiclePicture();
		Texture2D shot = new Texture2D(2, 2);
		Assert.True(shot.LoadImage(File.ReadAllBytes(Path.Combine(pdp, "X", "Vehicles", "X_img.png"))));
		// LoadImage resizes the 2x2 texture to the picture's size.
		Assert.Equal(256, shot.width);
		Assert.Equal(256, shot.height);
	}

	[Fact]
	public void BrowserListsPartsAndTheLoadPopupLoadsTheNewestEditableVehicle () {
		WorkshopScene.CpartPrefab("seat");
		WorkshopScene.WriteVehicle("t", "seat");
		Workshop w = WorkshopScene.current;
		string parts = Path.Combine(pdp, "t", "Parts");
		// Of these three empty files, only "a" is expected in the list.
		foreach (string f in new[] { "a", "a_nodepositions", "a," }) File.WriteAllText(Path.Combine(parts, f + ".txt"), "");

		w.browser.SendMessage("OpenPartsTabButton");
		Transform[] items = System.Array.FindAll(w.browser.grid.GetComponentsInChildren<Transform>(), t => t.name == "part_item(Clone)");
		Assert.Single(items);
		Assert.Equal("a", items[0].Find("NameLabel").GetComponent<UILabel>().text);
		items[0].Find("Button").SendMessage("OnClick");
		Assert.Equal("Parts/a", w.browser.selection);
		// A part, unlike a Cpart, has no owned count.
		Assert.Equal(0, w.browser.selection_count);
		w.browser.search_input.GetComponent<UIInput>().text = "x";
		w.browser.SendMessage("OnSubmit");
		Engine.Step();
		// No part name contains "x", so the search leaves the grid empty.
		Assert.DoesNotContain(w.browser.grid.GetComponentsInChildren<Transform>(), t => t.name == "part_item(Clone)");

		// saved twice under one name: the popup lists it once and loads the newest version
		GameObject panel = w.menu.transform.Find("CenterAnchor/LoadPanel").gameObject;
		load_popup popup = panel.AddComponent<load_popup>();
		popup.items = new System.Collections.Generic.List<Transform>();
		WorkshopScene.At(panel, "DraggablePanel/Grid", typeof(UIGrid));
		GameObject item = Engine.Prefab("load_item");
		WorkshopScene.At(item, "Image Button", typeof(item_button));
		WorkshopScene.At(item, "Image Button/Label", typeof(UILabel));
		popup.empty_item = item.transform;
		string editable = Path.Combine(pdp, "t", "VehiclesEditable");
		w.vcc.SaveIt("e1");
		File.Copy(Path.Combine(editable, "e1.txt"), Path.Combine(editable, "e1,.txt"));
		File.WriteAllText(Path.Combine(editable, "e1.txt"), "");   // only the newest version, e1, reads
		w.vcc.LoadVehicle();
		Engine.Step();
		Assert.Single(popup.items);
		popup.items[0].Find("Image Button").SendMessage("OnClick");
		Engine.RunFrames(8);
		// The fixed node plus the one seat.
		Assert.Equal(2, w.vcc.vehicle_container.childCount);
		Assert.Single(w.fixed_node.GetComponents<FixedJoint>());
	}
}
