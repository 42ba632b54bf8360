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
		vehicle_creator_controler vcc = Object.FindObjectOfType<vehicle_creator_controler>();
		Assert.Equal(3, vcc.vehicle_container.childCount);
		Assert.Equal(2, vcc.fixed_node.GetComponents<FixedJoint>().Length);
		string[] ids = System.Array.ConvertAll(vcc.vehicle_container.GetComponentsInChildren<workshop_component>(), c => c.GetValue("ID"));
		Assert.Equal(2, ids.Length);
		Assert.NotEqual(ids[0], ids[1]);
		Assert.DoesNotContain("-", ids);
	}
}
