// J9: the key-binding editors (worldmenu_controler, workshop_controler) over eInput.
using System.IO;
using UnityEngine;
using Xunit;

public class KeyBindingTests : GameTest {
	[Fact]
	public void WorldMenuRebindsAKeyAndARestartReadsItBack () {
		// The persistant object must exist before the menu, which finds eInput on it; the Step
		// lets the menu fill its key-bind grid.
		ToolsScene.Persistant();
		worldmenu_controler wm = ToolsScene.WorldMenu();
		eInput input = GameObject.FindGameObjectWithTag("persistant").GetComponent<eInput>();
		Engine.Step();
		Transform action = ToolsScene.Row(wm.player_keybind_grid, "Action");
		Assert.Equal("e", ToolsScene.Label(action, "KeyboardKey/Label"));
		// These bytes are the default bindings: the file must differ from them after the rebind
		// and match them again after the reset.
		byte[] before = File.ReadAllBytes(Path.Combine(pdp, "inputManager.txt"));

		// clicking the key button starts the binding; a new key held for a moment binds it
		action.Find("KeyboardKey").gameObject.SendMessage("OnClick");
		// binding stays true while eInput waits for a key, and turns false once the held key is
		// taken.
		Assert.True(input.binding);
		Hold("k", 0.5f);
		Assert.False(input.binding);
		Assert.Equal("k", ToolsScene.Label(action, "KeyboardKey/Label"));
		Assert.NotEqual(before, File.ReadAllBytes(Path.Combine(pdp, "inputManager.txt")));

		// the axis switches of an analog row
		Transform move = ToolsScene.Row(wm.player_keybind_grid, "Move");
		int m = input.FindButtonIndex("Move");
		wm.InputAdvanced(move.Find("KeyboardKey").gameObject);
		// Each switch changes the Move button's settings and the row's sprite name, so both the
		// data and the screen are checked.
		wm.KeyboardInvert(move.Find("KeyboardInvert").gameObject);
		Assert.True(input.buttons[m].keyboard_axis_invert);
		Assert.Equal("invert_invert", move.Find("KeyboardInvert/type").GetComponent<UISlicedSprite>().spriteName);
		wm.ChangeKeyboardAxisType(move.Find("KeyboardType").gameObject);
		Assert.False(input.buttons[m].keyboard_axis_via_keys);
		Assert.Equal("axis_axis", move.Find("KeyboardType/type").GetComponent<UISlicedSprite>().spriteName);
		Assert.True(move.Find("KeyboardAxis").gameObject.activeSelf);

		// a restart reads the saved bindings back
		Engine.Reset();
		eInput again = null;
		Build("persistant", go => again = AddInput(go));
		Assert.Equal("k", again.buttons[again.FindButtonIndex("Action")].keyboard_key);
		Assert.False(again.buttons[m].keyboard_axis_via_keys);

		// ResetKeyBindings puts the defaults back, on screen and on disk
		ToolsScene.Persistant();
		wm = ToolsScene.WorldMenu();
		Engine.Step();
		wm.ResetKeyBindings();
		Engine.Step();
		Assert.Equal("e", ToolsScene.Label(ToolsScene.Row(wm.player_keybind_grid, "Action"), "KeyboardKey/Label"));
		// Resetting rewrites the file byte for byte as it first was.
		Assert.Equal(before, File.ReadAllBytes(Path.Combine(pdp, "inputManager.txt")));
	}
}

public class WorkshopKeyBindingTests : GameTest {
	[Fact]
	public void WorkshopRebindsAKey () {
		ToolsScene.Persistant();
		workshop_controler ws = ToolsScene.Workshop();
		Engine.Step();
		Transform jump = ToolsScene.Row(ws.player_keybind_grid, "Jump");
		Assert.Equal("space", ToolsScene.Label(jump, "KeyboardKey/Label"));
		jump.Find("KeyboardKey").gameObject.SendMessage("OnClick");
		Hold("j", 0.5f);
		Assert.Equal("j", ToolsScene.Label(jump, "KeyboardKey/Label"));
		// The same restart check for the workshop's editor: the new eInput must read "j" for JUMP
		// from the saved file.
		Engine.Reset();
		eInput again = null;
		Build("persistant", go => again = AddInput(go));
		Assert.Equal("j", again.buttons[again.JUMP].keyboard_key);
	}
}
