// J3-J8: save/load/new game, settings, world menu panels, the vehicle library on disk, the shop, the map.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the world menu of a level opened through WorldMenuScene much as a player would: it clicks
/// buttons, taps keys and sets widget values, then runs the engine clock and checks the files under
/// pdp, the persistant's fields and which panels are open. The static helpers give short access to
/// the menu, to grid rows by index and to a key tap that is followed by ten frames. Files and
/// resources a test needs, such as vehicles.txt or Cparts entries, are put in place before
/// WorldMenuScene.Open is called.
/// </summary>
public class WorldMenuTests : GameTest {
	static worldmenu_controler Menu { get { return WorldMenuScene.Menu; } }
	static Transform Item (Transform grid, int index) { return grid.GetChild(index); }
	/// <summary>
	/// A tap holds the key for one step so the menu sees it pressed, then releases it and runs ten
	/// frames so the panel change it starts is complete before the next check.
	/// </summary>
	static void Press (string key) { Engine.SetKey(key, true); Engine.Step(); Engine.SetKey(key, false); Engine.RunFrames(10); }

	[Fact]
	public void SaveLoadDeleteAndNewGameThroughTheGameMenu () {
		// The wheel is unlocked while the secret part keeps its cost_mapper default; after the new
		// game below, the wheel is the only buyable part expected.
		GameObject wheel = Engine.Prefab("wheel"); wheel.AddComponent<cost_mapper>().locked = false;
		Engine.RegisterResource("Cparts/wheel", wheel);
		Engine.RegisterResource("Cparts/secret", Engine.Prefab("secret").AddComponent<cost_mapper>().gameObject);
		persistant pers = WorldMenuScene.Open("dannyjoe_dome");
		Engine.Run(1f);
		GameObject player = WorldMenuScene.Player;
		player.transform.position = new Vector3(1f, 2f, 3f);
		player.GetComponent<player_controler>().SetCurrentVehicleName("car");
		pers.orb_a_count = 7;

		Menu.OpenSaveGamePanel();
		WorldMenuScene.Click(Item(Menu.savegame_grid, 0).Find("SaveGameButton"));
		// Save slot 0 writes savegame1 as a text file plus a png and logs it as a line starting
		// with savegame1*.
		Assert.True(File.Exists(Path.Combine(pdp, "savegame1.txt")) && File.Exists(Path.Combine(pdp, "savegame1.png")));
		Assert.StartsWith("savegame1*", File.ReadAllLines(Path.Combine(pdp, "savegame_log.txt"))[0]);
		// a second save a while later, elsewhere, then that one is removed
		player.transform.position = new Vector3(50f, 0f, 50f); pers.orb_a_count = 0;
		Engine.Run(1.1f);
		WorldMenuScene.Click(Item(Menu.savegame_grid, 1).Find("SaveGameButton"));
		Assert.Equal(2, pers.ReadSaveGames().Count);
		// Deleting asks first: the file pair goes only after YesShureDeleteSaveGame answers the
		// confirmation panel.
		WorldMenuScene.Click(Item(Menu.savegame_grid, 1).Find("DeleteButton"));
		Assert.True(WorldMenuScene.IsOpen("ShureRemoveSaveGamePanel"));
		Menu.YesShureDeleteSaveGame();
		Assert.False(File.Exists(Path.Combine(pdp, "savegame2.txt")) || File.Exists(Path.Combine(pdp, "savegame2.png")));
		Assert.Single(pers.ReadSaveGames());

		Engine.RunFrames(2);
		Menu.OpenLoadGamePanel();
		WorldMenuScene.Click(Item(Menu.loadgame_grid, 0).Find("LoadGameButton"));
		Engine.RunFrames(3);
		// The load changes level, so the player is looked up again instead of reusing the
		// reference from before the load.
		player = WorldMenuScene.Player;
		Assert.Equal("dannyjoe_dome", Application.loadedLevelName);
		// These are the values of the first save (position, vehicle and seven orbs), not the ones
		// set before the second save.
		Assert.Equal(new Vector3(1f, 2f, 3f), player.transform.position);
		Assert.Equal("car", player.GetComponent<player_controler>().current_vehicle_name);
		Assert.Equal(7, pers.orb_a_count);

		Menu.OpenNewGamePanel();
		Menu.YesShureNewGame();
		Engine.RunFrames(2);
		Assert.Equal("freeland_sea", Application.loadedLevelName);
		// The new game takes the name savegame2, which is free again after the deletion while
		// savegame1 is still on disk.
		Assert.Equal("savegame2", pers.current_savegame_name);
		Assert.Equal(new[] { "wheel" }, pers.buyable_parts.Select(b => b.part_name));
		Assert.Equal(11, pers.unlocked_parts.Count);
		Assert.Equal(0, pers.orb_a_count);
	}

	[Fact]
	public void SettingsAreWrittenAppliedKeptAndTheResolutionRevertsUnlessKept () {
		// started where its menu anchor has no UI root above it, the persistant's Start goes on past the resolution
		Engine.RegisterLevel("login", () => {});
		Child(Make("login"), "anchor").tag = "GameController";
		persistant first = Build("persistant", go => go.AddComponent<persistant>().edit_mode = true).GetComponent<persistant>();
		Engine.Step();
		Assert.Equal("playonline", first.play_online);
		// The first persistant is removed and the settings file deleted, so the check below shows
		// that opening the scene writes a new file.
		Object.DestroyImmediate(first.gameObject);
		File.Delete(Path.Combine(pdp, "settings.txt"));
		persistant pers = WorldMenuScene.Open("dannyjoe_dome");
		Assert.True(File.Exists(Path.Combine(pdp, "settings.txt")));
		// 60 is the field of view before any setting is applied; the FOV slider at its top gives
		// 70 below.
		Assert.Equal(60f, Camera.main.fieldOfView);
		Transform settings = WorldMenuScene.Panel("SettingsPanel");
		Menu.OpenSettingsPanel();
		settings.Find("FOV/FOVSlider").GetComponent<UISlider>().sliderValue = 1f;
		settings.Find("Shadows/ShadowsOn").GetComponent<UICheckbox>().isChecked = false;
		settings.Find("GameVolume/GameVolumeSlider").GetComponent<UISlider>().sliderValue = 0.25f;
		Menu.ApplySettings();
		Assert.Equal(70f, Camera.main.fieldOfView);
		// With shadows off, the shadow distance is expected to be zero.
		Assert.Equal(0f, QualitySettings.shadowDistance);
		Assert.Equal(0.25f, AudioListener.volume);
		// the settings file carries them into the next level
		Application.LoadLevel("dannyjoe_dome");
		// The reload needs some clock time before the menu is back; the values then come from the
		// settings file, and the slider shows them too.
		Engine.Run(3.5f);
		Assert.Equal(70f, Camera.main.fieldOfView);
		Assert.Equal(1f, WorldMenuScene.Panel("SettingsPanel/FOV/FOVSlider").GetComponent<UISlider>().sliderValue);

		UIPopupList resolution = WorldMenuScene.Panel("SettingsPanel/Resolution/Resolution").GetComponent<UIPopupList>();
		resolution.selection = "1920/1080";
		Menu.OnResolutionChange();
		// The new resolution is used at once, but only as a trial: the countdown panel is open and
		// will revert it unless KeepResolution is called.
		Engine.RunFrames(10);
		Assert.Equal(1920, Screen.width);
		Assert.True(WorldMenuScene.IsOpen("ResolutionCountdownPanel"));
		Engine.Run(9.5f);
		// With no answer within 9.5 s, the width is back to 1280 and the popup shows its old
		// selection.
		Assert.Equal(1280, Screen.width);
		Assert.Equal("1280/720", resolution.selection);
		Engine.Run(1.1f);
		resolution.selection = "1920/1080";
		Menu.OnResolutionChange();
		// Keeping ends the countdown: ten seconds later the width holds and the persistant records
		// the choice.
		Menu.KeepResolution();
		Engine.Run(10f);
		Assert.Equal(1920, Screen.width);
		Assert.Equal("1920/1080", pers.settings_resolution);
	}

	[Fact]
	public void PanelsOpenCloseAndEscapeGoesBackAndErrorsShow () {
		// One vehicle in vehicles.txt gives the action grid the row 0 used below.
		File.WriteAllText(Path.Combine(pdp, "vehicles.txt"), "car\n");
		WorldMenuScene.Open("dannyjoe_dome");
		Press("escape");
		Assert.True(WorldMenuScene.IsOpen("MainMenuPanel"));
		Menu.OpenGamePanel(); Engine.RunFrames(10);
		Engine.RunFrames(2);
		Menu.OpenLoadGamePanel(); Engine.RunFrames(10);
		// Opening a panel replaces the one before it instead of stacking both.
		Assert.True(WorldMenuScene.IsOpen("LoadGamePanel") && !WorldMenuScene.IsOpen("GamePanel"));
		Press("escape");
		// Escape walks back one panel at a time, from LoadGamePanel to GamePanel to MainMenuPanel,
		// and then out of the menu, which clears the player's in_menu.
		Assert.True(WorldMenuScene.IsOpen("GamePanel"));
		Press("escape");
		Assert.True(WorldMenuScene.IsOpen("MainMenuPanel"));
		Press("escape");
		Assert.False(WorldMenuScene.IsOpen("MainMenuPanel"));
		Assert.False(WorldMenuScene.Player.GetComponent<player_controler>().in_menu);

		// Escape from the remove and clone questions goes back to the action panel
		WorldMenuScene.Player.SendMessage("OpenActionMenu");
		Engine.RunFrames(2);
		Transform select = Item(Menu.action_grid, 0).Find("SelectButton");
		// The first click selects the row; after that, each click on the same button brings the
		// action popup under it.
		WorldMenuScene.Click(select);
		foreach (string action in new[] { "RemoveVehicle", "CloneVehicle" }) {
			WorldMenuScene.Click(select);
			WorldMenuScene.Click(select.Find("action_advanced_popup(Clone)/" + action));
			Assert.True(WorldMenuScene.IsOpen("Shure" + action + "Panel"));
			Press("escape");
			Assert.True(WorldMenuScene.IsOpen("ActionPanel"));
		}

		// ShowError is reached by message name; the panel carries the text and closes on its own
		// within five and a half seconds.
		Menu.SendMessage("ShowError", "Could not connect");
		Engine.RunFrames(10);
		Assert.True(WorldMenuScene.IsOpen("ErrorPanel"));
		Assert.Equal("Could not connect", WorldMenuScene.Panel("ErrorPanel/Info").GetComponent<UILabel>().text);
		Engine.Run(5.5f);
		Assert.False(WorldMenuScene.IsOpen("ErrorPanel"));

		// editing the selected vehicle takes the action popup away and goes to the workshop with it
		WorldMenuScene.Player.SendMessage("OpenActionMenu");
		Engine.RunFrames(2);
		WorldMenuScene.Click(select);
		WorldMenuScene.Click(select.Find("action_advanced_popup(Clone)/EditVehicle"));
		// The popup goes at once, and within 3.5 s the workshop level is loaded with the vehicle
		// name held in the persistant.
		Assert.Null(select.Find("action_advanced_popup(Clone)"));
		Engine.Run(3.5f);
		Assert.Equal("orkshop_hangar", Application.loadedLevelName);
		Assert.Equal("car", GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>().current_vehiclename);
	}

	[Fact]
	public void VehicleLibraryRenamesClonesRemovesAndCreatesVehiclesOnDisk () {
		File.WriteAllText(Path.Combine(pdp, "vehicles.txt"), "car\n");
		Directory.CreateDirectory(Path.Combine(pdp, "car/Vehicles"));
		File.WriteAllText(Path.Combine(pdp, "car/Vehicles/car.txt"), "vehicle");
		// A blank 4 by 4 texture serves as the vehicle's image, so rename and clone have a png to
		// move and copy.
		File.WriteAllBytes(Path.Combine(pdp, "car/Vehicles/car_img.png"), new Texture2D(4, 4).EncodeToPNG());
		// The project's default parts and bodies are copied to the streaming folder, and the new
		// vehicle created at the end is expected to get files from them.
		foreach (string d in new[] { "DefaultParts", "DefaultBodies" })
			foreach (string f in Directory.GetFiles(ProjectFile("src/StreamingAssets/" + d)))
				{ Directory.CreateDirectory(Path.Combine(streaming, d)); File.Copy(f, Path.Combine(streaming, d, Path.GetFileName(f))); }
		WorldMenuScene.Open("dannyjoe_dome");
		WorldMenuScene.Player.SendMessage("OpenActionMenu");
		Engine.RunFrames(2);
		// Opens the action popup on row 0 with two clicks and presses the named action in it,
		// returning the popup so a caller can check whether it was destroyed.
		System.Func<string, Transform> action = name => {
			Transform select = Item(Menu.action_grid, 0).Find("SelectButton");
			WorldMenuScene.Click(select); WorldMenuScene.Click(select);
			Transform popup = select.Find("action_advanced_popup(Clone)");
			WorldMenuScene.Click(popup.Find(name));
			return popup;
		};

		action("RenameVehicle");
		Assert.Equal("car", WorldMenuScene.Panel("RenameVehiclePanel/OldName").GetComponent<UILabel>().text);
		WorldMenuScene.Panel("RenameVehiclePanel/Input").GetComponent<UIInput>().text = "van";
		// Renaming changes the list, the folder and the files named after the vehicle: car.txt
		// becomes van.txt and car_img.png becomes van_img.png.
		Menu.ProceedRenameVehicle();
		Assert.Equal(new[] { "van" }, File.ReadAllLines(Path.Combine(pdp, "vehicles.txt")));
		Assert.True(File.Exists(Path.Combine(pdp, "van/Vehicles/van.txt")) && File.Exists(Path.Combine(pdp, "van/Vehicles/van_img.png")));
		Assert.False(Directory.Exists(Path.Combine(pdp, "car")));
		Engine.RunFrames(2);

		action("CloneVehicle");
		// The clone takes the name with 2 appended and is added at the end of the list.
		Menu.YesShureCloneVehicle();
		Assert.Equal(new[] { "van", "van2" }, File.ReadAllLines(Path.Combine(pdp, "vehicles.txt")));
		Assert.True(File.Exists(Path.Combine(pdp, "van2/Vehicles/van2.txt")) && File.Exists(Path.Combine(pdp, "van2/Vehicles/van2_img.png")));
		Engine.RunFrames(2);

		foreach (string a in new[] { "StatsVehicle", "ShareVehicle" }) {
			Menu.OpenActionPanel();
			// Unity's overloaded == makes a destroyed popup equal to null, which is what this
			// checks; the panel is reopened for each action.
			Assert.True(action(a) == null);   // the action popup goes when its action is taken
		}

		Menu.OpenActionPanel();
		action("RemoveVehicle");
		Menu.YesShureRemoveVehicle();
		// Removing deletes the vehicle's whole folder as well as its line in the list.
		Assert.Equal(new[] { "van2" }, File.ReadAllLines(Path.Combine(pdp, "vehicles.txt")));
		Assert.False(Directory.Exists(Path.Combine(pdp, "van")));
		Engine.RunFrames(2);

		// a new vehicle: an empty name is refused, a fresh one gets its folders and the default parts and bodies
		WorldMenuScene.Click(Item(Menu.action_grid, 1).Find("NewButton"));
		Assert.True(WorldMenuScene.IsOpen("NewVehiclePanel"));
		Menu.SendMessage("ProceedNewVehicle");
		Engine.RunFrames(10);
		// With the input left empty, the name is refused and the error panel shows why.
		Assert.Equal("invalid name", WorldMenuScene.Panel("ErrorPanel/Info").GetComponent<UILabel>().text);
		WorldMenuScene.Panel("NewVehiclePanel/Input").GetComponent<UIInput>().text = "foo";
		Menu.SendMessage("ProceedNewVehicle");
		foreach (string d in new[] { "Bodies", "BodiesEditable/temp", "Loadouts", "Parts", "Vehicles", "VehiclesEditable/temp" })
			Assert.True(Directory.Exists(Path.Combine(pdp, "foo", d)));
		Assert.True(File.Exists(Path.Combine(pdp, "foo/Parts/box.txt")) && File.Exists(Path.Combine(pdp, "foo/Bodies/box_chassis_nodepositions.txt")));
		// The new name is appended after the existing one, and the workshop then opens with it.
		Assert.Equal(new[] { "van2", "foo" }, File.ReadAllLines(Path.Combine(pdp, "vehicles.txt")));
		Engine.Run(3.5f);
		Assert.Equal("orkshop_hangar", Application.loadedLevelName);
		Assert.Equal("foo", GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>().current_vehiclename);
	}

	[Fact]
	public void ShopCountsNewOrbsInAndSpendsThemOnParts () {
		persistant pers = WorldMenuScene.Open("dannyjoe_dome");
		pers.buyable_parts.Add(new BuyablePart { part_name = "wheel", orb_a_cost = 2 });
		// the gear unlocks at 3 orbs in total, the rocket at 4
		pers.buyable_parts.Add(new BuyablePart { part_name = "gear", orb_a_cost = 1, orb_a_unlock = 3 });
		pers.buyable_parts.Add(new BuyablePart { part_name = "rocket", orb_a_cost = 1, orb_a_unlock = 4 });
		// Three new orbs wait to be counted in; the shop opens before they are added, so on its
		// first step the gear still shows as locked.
		pers.orb_a_new = 3;
		Engine.RegisterResource("Cparts/wheel_info", new TextAsset("Wheel*A round part"));
		Engine.RegisterResource("Cparts/gear_info", new TextAsset("Gear*A toothed part"));
		WorldMenuScene.Player.SendMessage("OpenShopMenu");
		Engine.Step();
		Transform gear = Item(Menu.shop_grid, 1), rocket = Item(Menu.shop_grid, 2);
		Assert.True(gear.Find("locked_container").gameObject.activeSelf);
		Assert.False(gear.Find("unlocked_container").gameObject.activeSelf);
		// A second later they are counted: 3 orbs reach the gear's unlock of 3 but not the
		// rocket's 4, and the new-part panel takes its title from the text before the asterisk in
		// the gear's info asset.
		Engine.Run(1f);
		Assert.True(WorldMenuScene.IsOpen("NewUnlockedPartPanel"));
		Assert.Equal("Gear", WorldMenuScene.Panel("NewUnlockedPartPanel/Title").GetComponent<UILabel>().text);
		Assert.True(gear.Find("unlocked_container").gameObject.activeSelf);
		Assert.False(gear.Find("locked_container").gameObject.activeSelf);
		Assert.True(rocket.Find("locked_container").gameObject.activeSelf);
		Assert.False(rocket.Find("unlocked_container").gameObject.activeSelf);
		Assert.Equal(3, pers.orb_a_count);
		Assert.Equal("3", WorldMenuScene.Panel("ShopPanel/orb_A_label").GetComponent<UILabel>().text);

		Transform part = Item(Menu.shop_grid, 0).Find("unlocked_container");
		// Each click puts one orb in, and at the wheel's cost of 2 the orbs put in become one
		// wheel, so two clicks take the count from 3 to 1.
		WorldMenuScene.Click(part.Find("orb_A_button"));
		WorldMenuScene.Click(part.Find("orb_A_button"));
		Assert.Equal(1, pers.orb_a_count);
		Assert.Equal(1, pers.unlocked_parts.Single(p => p.part_name == "wheel").part_count);
		Assert.Equal("1", part.Find("CountLabel").GetComponent<UILabel>().text);
		// one orb goes in, then there are none left to spend
		WorldMenuScene.Click(part.Find("orb_A_button"));
		WorldMenuScene.Click(part.Find("orb_A_button"));
		Assert.Equal(0, pers.orb_a_count);
		// The last orb stays put in toward the next wheel, which still needs one more.
		Assert.Equal(1, pers.buyable_parts[0].orb_a_inned);
		Assert.Equal(1, pers.unlocked_parts.Single(p => p.part_name == "wheel").part_count);

		WorldMenuScene.Click(part.Find("InfoButton"));
		Assert.True(WorldMenuScene.IsOpen("ManualShopPanel"));
		Assert.Equal("Wheel", WorldMenuScene.Panel("ManualShopPanel/Title").GetComponent<UILabel>().text);
	}

	[Fact]
	public void MapShowsTheWaypointAndTheObjectiveUntilCleared () {
		WorldMenuScene.Open("dannyjoe_dome");
		WorldMenuScene.Player.SendMessage("OpenMap");
		Engine.RunFrames(10);
		Assert.True(WorldMenuScene.IsOpen("MapPanel"));

		Menu.SetObjective(new Vector3(100f, 0f, 200f), "Find Danny");
		Engine.RunFrames(10);
		// The objective indicator is placed at the given world point, and the map panel shows the
		// objective text.
		Assert.Equal(new Vector3(100f, 0f, 200f), GameObject.Find("objective_indicator(Clone)").transform.position);
		Assert.True(WorldMenuScene.IsOpen("MapPanel/Objective"));
		Assert.Equal("Find Danny", WorldMenuScene.Panel("MapPanel/Objective/Label").GetComponent<UILabel>().text);

		// a click on the map (zoom 1.5, centred on the player at the origin) sets the waypoint there, replacing the last one
		Engine.SetMousePosition(new Vector3(640f + 30f, 360f + 60f, 0f));
		Menu.MapTowardsOrWaypoint();
		// The screen centre is 640 by 360; the offset (150, 300) divided by the zoom of 1.5 gives
		// (100, 200) on x and z, the point asserted below, while the first click's offset would
		// give (20, 40).
		Engine.SetMousePosition(new Vector3(640f + 150f, 360f + 300f, 0f));
		Menu.MapTowardsOrWaypoint();
		Engine.Step();
		// Only one waypoint indicator remains after the two clicks.
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "waypoint_indicator(Clone)");
		Assert.Equal(new Vector3(100f, 0f, 200f), GameObject.Find("waypoint_indicator(Clone)").transform.position);

		Menu.ClearObjective();
		Engine.RunFrames(10);
		Assert.Null(GameObject.Find("objective_indicator(Clone)"));
		Assert.False(WorldMenuScene.IsOpen("MapPanel/Objective"));
		// Clearing empties the label as well as hiding the Objective part.
		Assert.Equal("", WorldMenuScene.Panel("MapPanel/Objective/Label").GetComponent<UILabel>().text);
	}
}
