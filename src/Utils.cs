using UnityEngine;
using System;
using System.Collections.Generic;

public static class Utils {
	/// <summary>
	/// The points are closer than range.
	/// </summary>
	public static bool IsRangeLow(Vector3 a, Vector3 b, float range) {
		return (a - b).sqrMagnitude < range * range;
	}
	/// <summary>
	/// The points are farther than range.
	/// </summary>
	public static bool IsRangeHigh(Vector3 a, Vector3 b, float range) {
		return (a - b).sqrMagnitude > range * range;
	}
	public static bool IsDistanceLow(Vector3 a, Vector3 b, float distance) {
		return Vector3.Distance(a, b) < distance;
	}
}
