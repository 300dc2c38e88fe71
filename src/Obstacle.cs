using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A solid thing on the map. Its BoxCollider is both what blocks sight and its footprint on the
/// map's grid.
/// </summary>
public class Obstacle : MonoBehaviour {
	/// <summary>
	/// How much of the sight through it the obstacle takes; at 1 none is left.
	/// </summary>
	public float visibility = 1f;

	/// <summary>
	/// The point lies over the box, whatever its height.
	/// </summary>
	public bool Contains(Vector3 point) {
		BoxCollider box = GetComponent<BoxCollider>();
		Vector3 local = transform.InverseTransformPoint(point) - box.center;
		return Mathf.Abs(local.x) <= box.size.x * 0.5f && Mathf.Abs(local.z) <= box.size.z * 0.5f;
	}
}
