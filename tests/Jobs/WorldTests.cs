// J33 world setup: gravity, grip maps, spotlights, clocks, spring joint re-parenting, switches and the nav test.
using System;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest {
	[Fact]
	public void WorldPiecesSetThemselvesUp () {
		PlayerScene w = new PlayerScene();
		Build("gravity", go => go.AddComponent<gravity_modifyer>().grav = new Vector3(0, -20, 0));
		terrain_ground_definer tgd = null;
		Build("terrain", go => { tgd = go.AddComponent<terrain_ground_definer>(); tgd.ground_types = new[] { "sand", "ice" }; });
		GameObject lamp = Build("spot", go => {
			go.AddComponent<Light>().range = 50;
			go.light.enabled = false;
			spotlight_ray_and_flare s = go.AddComponent<spotlight_ray_and_flare>();
			s.lightray_prefab = Engine.Prefab("ray").transform;
			s.lightray_prefab.gameObject.AddComponent<LineRenderer>();
		});
		GameObject hand = Build("minute_hand", go => go.AddComponent<clock_rotator>());
		GameObject agent = Build("walker", go => {
			go.transform.position = new Vector3(20, 1, 0);
			navmesh_test n = go.AddComponent<navmesh_test>();
			n.na = go.AddComponent<NavMeshAgent>(); n.player = w.player.transform;
		});
		Engine.RunFrames(2);
		Assert.Equal(new Vector3(0, -20, 0), Physics.gravity);
		Assert.Equal("ice", tgd.GetGrip(1).ground_type);
		Assert.Equal(0.1f, tgd.GetGrip(1).grip[0], 4);
		Assert.Equal(1f, tgd.GetGrip(0).grip[0], 4);
		Assert.Equal(Mathf.Repeat(-90f - 6 * DateTime.Now.Minute, 360f), Mathf.Repeat(hand.transform.localEulerAngles.z, 360f), 0);

		Assert.Equal(0, lamp.transform.childCount);
		lamp.light.enabled = true;
		Engine.Step();
		Assert.Equal(10f, lamp.transform.GetChild(0).GetComponent<LineRenderer>().startWidth, 3);
		Engine.Run(2f);
		Assert.True(Vector3.Distance(agent.transform.position, w.player.transform.position) < 14f);

		// a powered switch passes the action on to its targets: here a lever that lifts an elevator
		GameObject lift = Build("lift", go => { go.AddComponent<Rigidbody>(); go.AddComponent<elevator_rigidbody_tween>().pos_b = Vector3.up * 5; });
		GameObject lever = Build("lever", go => {
			go.transform.position = new Vector3(50, 0, 0);
			action_button a = go.AddComponent<action_button>(); a.target = lift.transform; a.function = "ToB";
		});
		electric_node node = null;
		GameObject box = Build("switch", go => {
			go.transform.position = new Vector3(1, 1, 1);
			node = go.AddComponent<electric_node>(); node.target_nodes = new Transform[0];
			electric_switch s = go.AddComponent<electric_switch>(); s.power_source = node; s.targets = new[] { lever.transform };
		});
		Engine.Step();
		box.SendMessage("ExecuteAction");
		Engine.Run(1f);
		Assert.Equal(0f, lift.transform.localPosition.y);
		box.SendMessage("PassPower", 2);
		Assert.True(node.have_power);
		Engine.SetKey("e", true); Engine.Step(); Engine.SetKey("e", false);
		Engine.Run(11f);
		Assert.Equal(5f, lift.transform.localPosition.y, 3);
	}
}
