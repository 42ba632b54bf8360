/*
 * Wraps a single public list of transforms, which starts empty rather than null.
 */
using UnityEngine;
using EasyRoads3D;
using System.Collections.Generic;	// Lists

public class workshop_component_selection {

	public List<Transform> components = new List<Transform>();

}
