// J9: rebindable input (eInput on the "persistant" object).
using System.IO;
using UnityEngine;
using Xunit;

public class InputTests : GameTest {
	[Fact]
	public void DefaultBindingsAreWrittenAndHeldKeyRampsTheAxis () {
		eInput input = null;
		Build("persistant", go => { go.tag = "persistant"; input = AddInput(go); });
		// Adding eInput with no saved file writes the default bindings to disk.
		Assert.True(File.Exists(Path.Combine(pdp, "inputManager.txt")));
		Assert.Equal("Move", input.buttons[input.MOVE_FORWARD].name);

		// a reader polls the axis once a frame, as player_input_controler does
		Engine.SetKey("w", true);
		// Over 90 frames the axis ramps from its first value, between 0.01 and 0.2, up to 1,
		// instead of jumping.
		float[] values = new float[90];
		for (int i = 0; i < values.Length; i++) { Engine.Step(); values[i] = input.GetAxis(input.MOVE_FORWARD); }
		Assert.InRange(values[0], 0.01f, 0.2f);
		Assert.True(values[20] > values[0]);
		Assert.Equal(1f, values[89], 3);
	}
}
