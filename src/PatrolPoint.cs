using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A route walked point after point, back to the first after the last.
/// </summary>
public class PatrolPoint : MonoBehaviour {
	public Transform[] points;

	int index = -1;

	public Vector3 GetNextPoint() {
		index = (index + 1) % points.Length;
		return points[index].position;
	}
}
