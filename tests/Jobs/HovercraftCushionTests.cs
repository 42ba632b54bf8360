// J37: hovercraft cushion blower and its nodes joined to a body through the workshop.
using UnityEngine;
using Xunit;

/// <summary>
/// One test wires a cushion blower to two cushion nodes on a rig, then checks the tire mesh drawn
/// through them, the idle state and the throttled push along a tilted ground.
/// </summary>
public class HovercraftCushionTests : GameTest {
	/// <summary>
	/// Builds a cushion-node prefab with its pivot, dust and arrow children and loads it into the
	/// rig as a CussionNode part at (x, 0, 1); a hit_layer mask of 1 selects only layer 0, the
	/// Default layer the ground is made on.
	/// </summary>
	static GameObject Node (PartRig rig, float x) {
		GameObject d = Engine.Prefab("cussion_node");
		hb_cussion_node n = d.AddComponent<hb_cussion_node>();
		n.pivot = Child(d, "pivot").transform;
		n.hover_dust_effect = Child(d, "dust").transform;
		n.direction_arrow = Child(d, "arrow", typeof(MeshRenderer)).transform;
		n.hit_layer = 1;
		GameObject part = rig.LoadPart("CussionNode", d);
		part.transform.localPosition = new Vector3(x, 0f, 1f);
		return part;
	}

	[Fact]
	public void BlowerSpinsUpFeedsItsNodesWhichPushAlongTheGroundNormal () {
		PartRig rig = new PartRig();
		// The huge mass and frozen rotation keep the body from moving or turning noticeably, so
		// the ground under the nodes stays where it was put for the whole test.
		rig.rb.mass = 1e6f; rig.rb.freezeRotation = true;
		GameObject ground = Make("ground", typeof(BoxCollider));
		ground.transform.position = new Vector3(0f, -0.7f, 0f);
		// Tilting the ground 5° about z makes its up differ from world up, so the check on the
		// impulse direction can tell the ground normal apart from a plain vertical push.
		ground.transform.eulerAngles = new Vector3(0f, 0f, 5f);
		ground.transform.localScale = new Vector3(10f, 1f, 10f);
		GameObject left = Node(rig, -1f), right = Node(rig, 1f);
		GameObject bd = Engine.Prefab("cussion_blower");
		hb_cussion_blower b = bd.AddComponent<hb_cussion_blower>();
		b.blade = Child(bd, "blade").transform;
		b.loop_audio = bd.AddComponent<AudioSource>();
		b.start_node = Child(bd, "start").transform;
		b.end_node = Child(bd, "end").transform;
		b.start_node.localPosition = new Vector3(-1f, 0f, -1f);
		b.end_node.localPosition = new Vector3(1f, 0f, -1f);
		b.default_node1 = Child(bd, "default1").transform;
		b.default_node2 = Child(bd, "default2").transform;
		b.tire = Child(bd, "tire", typeof(MeshFilter), typeof(hovercraft_tire)).GetComponent<hovercraft_tire>();
		// The cussion_nodes value joins the node IDs with "-", left then right; that order is the
		// one the tire's node list must show between start and end.
		GameObject blower = rig.AddPart("CussionBlower", bd, "input activation_input Activate1", "input increase_throttle ThrottleUp1",
			"string cussion_nodes-cussion_node " + Id(left) + "-" + Id(right));
		rig.AddFuelTank(100f, blower);
		Engine.Run(0.1f);
		rig.ActivateInput();
		hb_cussion_blower cb = blower.GetComponentInChildren<hb_cussion_blower>();
		hb_cussion_node ln = left.GetComponentInChildren<hb_cussion_node>(), rn = right.GetComponentInChildren<hb_cussion_node>();

		// The tire curve runs from the blower's start node through each listed node pivot to its
		// end node.
		Assert.Equal(new[] { cb.start_node, ln.pivot, rn.pivot, cb.end_node }, cb.tire.nodes.ToArray());
		Mesh tire = cb.tire.GetComponent<MeshFilter>().sharedMesh;
		Assert.True(tire.vertexCount > 4 * 8 && tire.vertexCount % 8 == 0);	// eight-point rings along the curve, from start to end
		// Mesh vertices are in the tire's local space, so the start node's world position is
		// brought into that space before comparing it with the centre of the first ring.
		Assert.True(Vector3.Distance(Ring(tire, 0), cb.tire.transform.InverseTransformPoint(cb.start_node.position)) < 1e-3f);
		Assert.True(Vector3.Distance(Ring(tire, tire.vertexCount / 8 - 1), cb.tire.transform.InverseTransformPoint(cb.end_node.position)) < 1e-3f);

		Hold("x", 0.05f);
		Engine.Run(4f);
		// After a brief x press and 4 s, the blower settles at idle: 500 rpm, and each node gets a
		// power factor of 0.1.
		Assert.Equal(500f, cb.cur_rpm, 1);
		Assert.Equal(0.1f, ln.power_factor, 3);
		Assert.Equal(Vector3.zero, rig.rb.lastImpulse);	// idle is too weak to lift

		// Holding p for 3 s raises the throttle; from then on each node's power factor follows
		// cur_rpm / max_rpm.
		Hold("p", 3f);
		Assert.True(cb.cur_rpm > 1200f);
		Assert.Equal(cb.cur_rpm / cb.max_rpm, rn.power_factor, 3);
		Vector3 normal = ground.transform.up;
		Assert.True(rig.rb.lastImpulse.y > 0f);
		Assert.True(Vector3.Angle(rig.rb.lastImpulse, normal) < 0.1f);
		// The dust child has no component taking Play, so this log line is the proof that a node
		// sent Play to its dust effect.
		Assert.Contains(Engine.log, l => l.Contains("SendMessage Play has no receiver! (dust)"));
	}

	/// <summary>
	/// A ring's centre is the mean of its 8 consecutive vertices from ring * 8; ring 0 is the
	/// first, vertexCount / 8 - 1 the last.
	/// </summary>
	static Vector3 Ring (Mesh m, int ring) {
		Vector3 sum = Vector3.zero;
		for (int i = 0; i < 8; i++) sum += m.vertices[ring * 8 + i];
		return sum / 8f;
	}
	static string Id (GameObject part) { return part.GetComponent<workshop_component>().GetValue("ID"); }
}
