using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A guarded area (radius around the point) with the guards' route through it. Heroes below
/// securityLevel without the area's access key are not let in.
/// </summary>
public class GuardPoint : PatrolPoint {
	public int securityLevel;
	public string secureAreaId;
	public float radius = 10f;

	public bool Contains(Vector3 point) {
		return Utils.IsRangeLow(point, transform.position, radius);
	}
}
