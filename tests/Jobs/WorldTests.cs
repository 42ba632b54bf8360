// J33 world setup: gravity, grip maps, water ripples, spotlights, clocks, spring joint re-parenting, switches and the nav test.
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
			// The light starts off, so no ray child should exist until it is switched on below.
			go.light.enabled = false;
			spotlight_ray_and_flare s = go.AddComponent<spotlight_ray_and_flare>();
			s.lightray_prefab = Engine.Prefab("ray").transform;
			// The spawned ray is read back through this LineRenderer to check its start width.
			s.lightray_prefab.gameObject.AddComponent<LineRenderer>();
		});
		GameObject hand = Build("minute_hand", go => go.AddComponent<clock_rotator>());
		GameObject agent = Build("walker", go => {
			go.transform.position = new Vector3(20, 1, 0);
			navmesh_test n = go.AddComponent<navmesh_test>();
			n.na = go.AddComponent<NavMeshAgent>(); n.player = w.player.transform;
		});
		// water: a 8x8-cell grid mesh (9x9 vertices), half height
		Mesh grid = new Mesh();
		Vector3[] flat = new Vector3[81];
		// Row-major and centred on the origin: i = 0 gives (-4,0,-4), i = 40 gives the centre
		// (0,0,0), and i = 80 gives the corner (4,0,4).
		for (int i = 0; i < 81; i++) flat[i] = new Vector3(i % 9 - 4, 0, i / 9 - 4);
		grid.vertices = flat;
		rippleSharp ripples = null;
		GameObject pond = Build("pond", go => {
			go.transform.position = new Vector3(60, 0, 60); go.transform.localScale = new Vector3(1, 0.5f, 1);
			go.AddComponent<MeshFilter>().sharedMesh = grid;
			// Eight cells each way matches the 9x9 vertices of the grid.
			ripples = go.AddComponent<rippleSharp>(); ripples.cols = ripples.rows = 8;
		});
		// a spring joint's node ("joint" under a part of the jointed object) with the connected body's node
		GameObject hull = Build("hull", go => { go.transform.position = new Vector3(40, 5, 0); go.AddComponent<Rigidbody>().isKinematic = true; Child(go, "empty_gameObject(Clone)"); });
		GameObject spring = Build("spring", go => go.AddComponent<SpringJoint>().connectedBody = hull.rigidbody);
		GameObject joint = Build("joint", go => {
			joint_mapper m = go.AddComponent<joint_mapper>(); m.default_pos = new Vector3(0, 0, 2); m.default_eulers = new Vector3(0, 90, 0);
			go.AddComponent<springjoint_find_parent>();
			Child(go, "Joint.2");
		}, Child(spring, "part"));
		Engine.RunFrames(2);
		// one ripple step has raised the splash in the middle (1998/1000 of maxWaveHeight 2, at half scale), not the edge
		Assert.Equal(1.998f, ripples.GetHeightOffset(pond.transform.position), 3);
		// Offset (4,0,4) is the corner vertex, which the first step leaves flat.
		Assert.Equal(0f, ripples.GetHeightOffset(pond.transform.position + new Vector3(4, 0, 4)));
		Assert.Equal(new Vector3(0, -20, 0), Physics.gravity);
		Assert.Equal("ice", tgd.GetGrip(1).ground_type);
		Assert.Equal(0.1f, tgd.GetGrip(1).grip[0], 4);
		Assert.Equal(1f, tgd.GetGrip(0).grip[0], 4);
		// The hand turns 6 degrees per minute from -90; for minute 15, -180 wraps to 180. Repeat
		// maps both sides into [0, 360) before comparing.
		Assert.Equal(Mathf.Repeat(-90f - 6 * DateTime.Now.Minute, 360f), Mathf.Repeat(hand.transform.localEulerAngles.z, 360f), 0);

		Assert.Equal(0, lamp.transform.childCount);
		lamp.light.enabled = true;
		Engine.Step();
		Assert.Equal(10f, lamp.transform.GetChild(0).GetComponent<LineRenderer>().startWidth, 3);
		Assert.Equal(spring.transform, joint.transform.parent); // joint_mapper lifted it to the spring; 3 frames: not yet moved on
		Engine.Run(2f);
		Assert.True(Vector3.Distance(agent.transform.position, w.player.transform.position) < 14f);
		// the ripples have spread past the 9 splashed vertices; the joint sits on the hull's node, its Joint.2 back at the spring
		Assert.True(Array.FindAll(pond.GetComponent<MeshFilter>().mesh.vertices, p => p.y != 0f).Length > 9);
		Assert.Equal(hull.transform.Find("empty_gameObject(Clone)"), joint.transform.parent);
		Assert.Equal(new Vector3(0, 0, 2), joint.transform.localPosition);
		Assert.Equal(90f, joint.transform.localEulerAngles.y, 3);
		Assert.Equal(Vector3.zero, spring.transform.Find("Joint.2").localPosition);

		// a powered switch passes the action on to its targets: here a lever that lifts an elevator
		GameObject lift = Build("lift", go => { go.AddComponent<Rigidbody>(); go.AddComponent<elevator_rigidbody_tween>().pos_b = Vector3.up * 5; });
		GameObject lever = Build("lever", go => {
			go.transform.position = new Vector3(50, 0, 0);
			action_button a = go.AddComponent<action_button>(); a.target = lift.transform; a.function = "ToB";
		});
		electric_node node = null;
		GameObject box = Build("switch", go => {
			go.transform.position = new Vector3(1, 1, 1);
			// With no target nodes, the power stays at this node.
			node = go.AddComponent<electric_node>(); node.target_nodes = new Transform[0];
			electric_switch s = go.AddComponent<electric_switch>(); s.power_source = node; s.targets = new[] { lever.transform };
		});
		Engine.Step();
		// Without power the action must not reach the lift.
		box.SendMessage("ExecuteAction");
		Engine.Run(1f);
		Assert.Equal(0f, lift.transform.localPosition.y);
		box.SendMessage("PassPower", 2);
		Assert.True(node.have_power);
		// The key is held for a single step only.
		Engine.SetKey("e", true); Engine.Step(); Engine.SetKey("e", false);
		// Eleven seconds gives the tween time to reach pos_b.
		Engine.Run(11f);
		Assert.Equal(5f, lift.transform.localPosition.y, 3);
	}
}
