using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A spot beside an obstacle, sheltered from the side the obstacle is on.
/// </summary>
public class ObstacleCover : AObject {
	public Obstacle obstacle;
	public float radius = 0.5f;

	public bool Contains(Vector3 point) {
		return Utils.IsRangeLow(point, position, radius);
	}

	/// <summary>
	/// Half the radius aside from the centre, to the side of the target, so a shot passes the
	/// obstacle while the point stays in the cover.
	/// </summary>
	public Vector3 GetAttackPoint(Vector3 target) {
		Vector3 side = Vector3.ProjectOnPlane(target - position, obstacle.transform.position - position);
		side.y = 0;
		return position + side.normalized * radius * 0.5f;
	}

	/// <summary>
	/// The point is in the cover and the obstacle is on the target's side of it.
	/// </summary>
	public bool CheckCover(Vector3 point, Vector3 target) {
		return Contains(point) && Vector3.Dot((obstacle.transform.position - point).normalized, (target - point).normalized) > 0;
	}
}
