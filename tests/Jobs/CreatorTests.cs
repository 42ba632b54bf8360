// J21-J23, J25: the main creator, configurable components, cockpit widgets and spawning a baked vehicle in the world.
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class CreatorTests : GameTest {
	// Cparts wheel, tank, wheel, engine (and their Dparts) joined and baked by the vehicle assembler; the main creator added.
	static main_controler BakedVehicle (out Workshop w) {
		WorkshopScene.CpartPrefab("wheel", "string HBname Wheel", "string filename wheel_dp", "float brake_force 500", "string ID");
		WorkshopScene.CpartPrefab("tank", "string HBname FuelTank", "string filename tank_dp", "link consumers-engine-jetengine-thruster", "string ID");
		WorkshopScene.CpartPrefab("engine", "string HBname Engine", "string filename engine_dp", "string ID");
		CreatorScene.Dpart("wheel_dp"); CreatorScene.Dpart("tank_dp"); CreatorScene.Dpart("engine_dp", "engine");
		WorkshopScene.WriteVehicle("t", "wheel", "tank", "wheel", "engine");
		w = WorkshopScene.current;
		Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "t", "Loadouts"));
		return CreatorScene.MainCreator(w);
	}
	static bool Holds (string file, params string[] triple) {
		MemoryStream m = new MemoryStream();
		foreach (string s in triple) { byte[] b = Encoding.Unicode.GetBytes(s); m.WriteByte((byte)b.Length); m.WriteByte(0); m.Write(b, 0, b.Length); }
		return Encoding.Latin1.GetString(File.ReadAllBytes(file)).Contains(Encoding.Latin1.GetString(m.ToArray()));
	}

	[Fact]
	public void MainCreatorLoadsSelectsEditsLinksTestsPhysicsAndBakes () {
		main_controler mc = BakedVehicle(out Workshop w);
		w.ws.SwitchToMainCreator();
		Engine.RunFrames(20);
		Rigidbody body = mc.main_container.GetComponentInChildren<Rigidbody>();
		Assert.True(body.isKinematic);
		Assert.Equal(4, mc.main_container.GetComponentsInChildren<workshop_component>().Length);
		Transform wheel_a = CreatorScene.Selector(mc, "Wheel"), wheel_c = CreatorScene.Selector(mc, "Wheel", 1);
		Assert.NotNull(wheel_a.collider);

		// a wheel, then the tank and the other wheel with Shift: the settings panel shows the wheels' brake force
		WorkshopScene.Click(wheel_a.position);
		Engine.SetKey("left shift", true);
		WorkshopScene.Click(CreatorScene.Selector(mc, "FuelTank").position);
		WorkshopScene.Click(wheel_c.position);
		Engine.SetKey("left shift", false);
		Engine.Step();
		setting_applyer brake = CreatorScene.Setting(mc, "brake_force");
		Assert.Equal("500", brake.GetComponent<UIInput>().text);

		// typing 700 sets it on both wheels (one selection group) and rewrites the loadout
		brake.GetComponent<UIInput>().text = "700";
		brake.SendMessage("OnInputSet");
		Engine.RunFrames(2);
		Assert.Equal("700", wheel_a.parent.GetComponent<workshop_component>().GetValue("brake_force"));
		Assert.Equal("700", wheel_c.parent.GetComponent<workshop_component>().GetValue("brake_force"));
		string loadout = Path.Combine(pdp, "t", "Loadouts", "loadout.txt");
		Assert.True(Holds(loadout, "float", "brake_force", "700"));

		// linking the tank's consumers to the engine stores the engine's ID
		CreatorScene.Setting(mc, "consumers").SendMessage("OnLink");
		Transform engine = CreatorScene.Selector(mc, "Engine").parent;
		WorkshopScene.Click(engine.position);
		Engine.Step();
		workshop_component tank = CreatorScene.Selector(mc, "FuelTank").parent.GetComponent<workshop_component>();
		Assert.Equal(engine.GetComponent<workshop_component>().GetValue("ID"), tank.GetValue("consumers-engine-jetengine-thruster"));

		// test physics: the bodies turn dynamic under the workshop's gravity, then are put back kinematic where they were
		GameObject phy = GameTest.Make("phy_button"); GameTest.Child(phy, "BackgroundB", typeof(UISlicedSprite));
		Vector3 at = body.position;
		mc.TogglePhysics(phy);
		Engine.Run(0.3f);
		Assert.False(body.isKinematic);
		Assert.Equal(new Vector3(0f, -20f, 0f), Physics.gravity);
		Assert.Equal("phy_button_on", phy.transform.Find("BackgroundB").GetComponent<UISlicedSprite>().spriteName);
		mc.TogglePhysics(phy);
		Assert.True(body.isKinematic);
		Assert.Equal(at, body.position);

		// baking writes the edited and linked values into the vehicle file
		string file = Path.Combine(pdp, "t", "Vehicles", "t.txt");
		Assert.False(Holds(file, "float", "brake_force", "700"));
		mc.ApplyLoadouts();
		Engine.RunFrames(20);
		Assert.False(mc.forgot_to_bake);
		Assert.True(Holds(file, "float", "brake_force", "700"));
		Assert.True(Holds(file, "link", "consumers-engine-jetengine-thruster", tank.GetValue("consumers-engine-jetengine-thruster")));
	}
}
