/*
 * Holds one transform reference together with an offset vector and a set of Euler angles.
 */
using UnityEngine;
using EasyRoads3D;
using System.IO;	// saves and loading
using System.Xml.Serialization;
using System.Collections.Generic;	// Lists

public class Bodie {
	
	public Transform bodie;
	public Vector3 bodie_offset;
	public Vector3 bodie_eulers;
}
