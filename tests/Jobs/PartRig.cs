// Vehicle-part rig: a body as the workshop joins parts to it (workshop_component + Dpart prefab, a seat, fuel tanks, batteries).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each part lives under one body. Part IDs run part1, part2, ... per rig.
/// </summary>
public class PartRig {
	public GameObject body;
	public Rigidbody rb;
	public eInput input;
	public Transform seat;
	int ids;

	// The persistant object with eInput, a main camera holding a (sleeping) workshop_controler, the body and its seat.
	public PartRig (bool gravity = false) {
		GameTest.Build("persistant", go => { go.tag = "persistant"; input = GameTest.AddInput(go); });
		GameTest.Build("Main Camera", go => {
			go.tag = "MainCamera"; go.AddComponent<Camera>();
			workshop_controler wc = go.AddComponent<workshop_controler>();
			// The workshop_controler is disabled so it runs no update of its own, but parts can
			// still find it on the camera.
			wc.enabled = false; wc.menu_camera = go.transform;
		});
		// Gravity is off by default, so the body stays where it is unless the parts move it.
		body = GameTest.Build("body", go => { rb = go.AddComponent<Rigidbody>(); rb.useGravity = gravity; rb.mass = 1000f; });
		// AddPart's input_controler value points to this ID, "seat1".
		GameObject part = Part("Player", "seat1");
		GameObject cam = GameTest.Child(part, "seat_cam(Clone)", typeof(AudioSource), typeof(hb_seat));
		cam.GetComponent<hb_seat>().controle_indicator = Engine.Prefab("controle_indicator").transform;
		seat = cam.transform;
	}

	// A workshop part object under the body: values are "type id value" lines; HBname and ID are added.
	public GameObject Part (string hbname, string id, params string[] values) {
		List<string> all = new List<string> { "string HBname " + hbname, "string ID " + id };
		all.AddRange(values);
		return GameTest.Build(hbname + "_" + id, go => {
			workshop_component wc = go.AddComponent<workshop_component>();
			wc.values = all.ToArray();
			wc.Initialize();
			// The bodies are set after Initialize.
			wc.bodies = new Bodie[] { new Bodie { bodie = body.transform } };
		}, body);
	}

	// A part loaded from its Dpart prefab (registered as Resources "Dparts/<filename>"), controled by the seat, then applied.
	public GameObject AddPart (string hbname, GameObject dpart, params string[] values) {
		List<string> all = new List<string> { "string input_controler-seat_cam seat1" };
		all.AddRange(values);
		return LoadPart(hbname, dpart, all.ToArray());
	}
	// The same without a seat (parts that take no input).
	public GameObject LoadPart (string hbname, GameObject dpart, params string[] values) {
		string filename = dpart.name;
		Engine.RegisterResource("Dparts/" + filename, dpart);
		List<string> all = new List<string> { "string filename " + filename };
		all.AddRange(values);
		// The counter is pre-incremented, so the first loaded part gets "part1".
		GameObject part = Part(hbname, "part" + (++ids), all.ToArray());
		// The Dpart has to be loaded from its filename before ApplyComponent is sent.
		part.GetComponent<workshop_component>().LoadFromFilename();
		part.SendMessage("ApplyComponent");
		return part;
	}

	// A fuel tank part feeding the given parts.
	public hb_fuel_tank AddFuelTank (float fuel, params GameObject[] consumers) {
		GameObject dpart = Engine.Prefab("fuel_tank");
		dpart.AddComponent<hb_fuel_tank>().fuel = fuel;
		// A fuel tank takes input from the seat, unlike a battery, which uses LoadPart.
		GameObject part = AddPart("FuelTank", dpart, "string consumers-engine-jetengine-thruster " + Ids(consumers));
		return part.GetComponentInChildren<hb_fuel_tank>();
	}

	// A battery part powering the given parts.
	public hb_battery AddBattery (float power, params GameObject[] consumers) {
		GameObject dpart = Engine.Prefab("battery");
		hb_battery b = dpart.AddComponent<hb_battery>();
		b.power = power; b.cur_power = power;
		GameObject part = LoadPart("Battery", dpart, "string consumers-motor-user " + Ids(consumers));
		return part.GetComponentInChildren<hb_battery>();
	}

	static string Ids (GameObject[] parts) {
		List<string> ids = new List<string>();
		foreach (GameObject p in parts) ids.Add(p.GetComponent<workshop_component>().GetValue("ID"));
		// Consumer IDs are joined by '-', as in "part1-part2". No consumers gives an empty list
		// value.
		return string.Join("-", ids);
	}

	// The seat takes control of the vehicle, as the workshop's seat toggle does.
	public void ActivateInput () { seat.SendMessage("ControleSeatWorkshop", true); }
}
