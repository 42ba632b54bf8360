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
		Assert.Equal(3, vcc.vehicle_container.childCount);
		Assert.Equal(2, vcc.fixed_node.GetComponents<FixedJoint>().Length);
		string[] ids = System.Array.ConvertAll(vcc.vehicle_container.GetComponentsInChildren<workshop_component>(), c => c.GetValue("ID"));
		Assert.Equal(2, ids.Length);
		Assert.NotEqual(ids[0], ids[1]);
		Assert.DoesNotContain("-", ids);

		// owning one seat, a second one is refused; a wheel of three owned comes, and its side lights when clicked
		Workshop w = WorkshopScene.current;
		persistant pers = w.pers.GetComponent<persistant>();
		pers.unlocked_parts.Find(u => u.part_name == "seat").part_count = 1;
		pers.unlocked_parts.Find(u => u.part_name == "wheel").part_count = 3;
		Assert.Null(WorkshopScene.SpawnCpart(w, "seat"));
		Assert.Equal("You do not own enough parts of that type.", w.Find<UILabel>("CenterAnchor/ErrorPanel/ErrorLabel").text);
		Transform side = WorkshopScene.SpawnCpart(w, "wheel").Find("node0/side");
		WorkshopScene.Click(side.position);
		Assert.Equal(1f, side.renderer.material.GetColor("_TintColor").a);
	}
}
