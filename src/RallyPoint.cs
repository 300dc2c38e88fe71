/*
 * Holds a rally position and a path capped at pointsLimit points. Its disable flag is cleared only
 * when a rally point is set with a non-empty path.
 */
using UnityEngine;
using System.Collections.Generic;

public class RallyPoint : InteractiveElement
{
	public List<Vector3> path;

	public RallyPoint Instantiate()
	{
		RallyPoint copy = Instantiate(this);
		// Unity gives clones a changed name, so the original name is restored.
		copy.name = name;
		return copy;
	}

	private void Start()
	{
		RegisterElement();
	}

	public void SetRallyPoint(Vector3 point, List<Vector3> points, int pointsLimit)
	{
		position = point;

		Reset();
		for (int i = 0; i < points.Count; i++)
		{
			if (i < pointsLimit)
				path.Add(points[i]);
		}

		// SetPathToTarget skips this step, so a path set that way leaves the point disabled.
		if (path.Count > 0)
			disable = false;
	}

	public void SetPathToTarget(List<Vector3> points, int pointsLimit)
	{
		Reset();
		for (int i = 0; i < points.Count; i++)
		{
			if (i < pointsLimit)
				path.Add(points[i]);
		}
	}

	public void Reset()
	{
		path.Clear();
		disable = true;
	}
}
