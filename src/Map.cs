using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Lays a hex grid over the scene, from the map's position along x and z, and finds paths on it
/// through a Pathfinder. Rows lie along x and are cellSize * 0.866 apart; odd rows are shifted
/// half a cell back along x, as Pathfinder's neighbours have them. Cells under an Obstacle lose
/// the ground mask, so no path enters them. A unit whose movement is a static obstacle blocks its
/// cell (a negative weight) for the time of a query, except for the walker's own cell, and a path
/// to it ends beside it.
/// </summary>
public class Map : MonoBehaviour {
	public struct Location {
		public Vector3 position;
		public Quaternion rotation;

		public Location(Vector3 position, Quaternion rotation) {
			this.position = position;
			this.rotation = rotation;
		}
	}

	const int GROUND = 0;
	const float FREE_WEIGHT = 1f;
	const float BLOCKED_WEIGHT = -1f;

	public int width = 64;
	public int height = 64;
	public float cellSize = 1f;

	ObstacleCover[] coverArray;
	Pathfinder pathfinder;

	public ObstacleCover[] covers {
		get {
			if (coverArray == null) {
				coverArray = FindObjectsOfType<ObstacleCover>();
			}
			return coverArray;
		}
	}

	static Map mapReference;
	public static Map Find() {
		if (mapReference == null) {
			mapReference = FindObjectOfType<Map>();
		}
		return mapReference;
	}

	float rowHeight {
		get { return cellSize * Mathf.Sqrt(3f) * 0.5f; }
	}

	Pathfinder grid {
		get {
			if (pathfinder == null) {
				pathfinder = new Pathfinder(width, height, FREE_WEIGHT, 1 << GROUND);
				// A unit's own Obstacle moves with it: it is no part of the ground.
				List<Obstacle> obstacles = new List<Obstacle>(FindObjectsOfType<Obstacle>());
				obstacles.RemoveAll(obstacle => obstacle.GetComponentInParent<Unit>() != null);
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						Pathfinder.Point cell = new Pathfinder.Point(x, y);
						for (int i = 0; i < obstacles.Count; i++) {
							if (obstacles[i].Contains(GetPoint(cell))) {
								pathfinder.RemoveMask(cell, GROUND);
							}
						}
					}
				}
			}
			return pathfinder;
		}
	}

	/// <summary>
	/// Cells from the one after from to the one of to; it stops at the first point within range
	/// of to. Empty when there is no way.
	/// </summary>
	public List<Vector3> GetPath(Vector3 from, Vector3 to, float range = 0) {
		return FindPath(from, to, range, false);
	}

	/// <summary>
	/// As GetPath, but the cell of to is always taken as occupied: the path ends beside it at the
	/// latest.
	/// </summary>
	public List<Vector3> GetPathToTarget(Vector3 from, Vector3 to, float range) {
		return FindPath(from, to, range, true);
	}

	/// <summary>
	/// The point, and the points at radius from it along x and z, are on free cells of the map.
	/// </summary>
	public bool CheckPoint(Vector3 point, float radius) {
		return IsFree(point) &&
			IsFree(point + Vector3.right * radius) && IsFree(point - Vector3.right * radius) &&
			IsFree(point + Vector3.forward * radius) && IsFree(point - Vector3.forward * radius);
	}

	/// <summary>
	/// The centre of the free cell nearest to point within radius; the point itself when there
	/// is none.
	/// </summary>
	public Vector3 GetMapPoint(Vector3 point, float radius) {
		Vector3 result = point;
		float distance = radius * radius;
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				Pathfinder.Point cell = new Pathfinder.Point(x, y);
				Vector3 cellPoint = GetPoint(cell);
				float cellDistance = (cellPoint - point).sqrMagnitude;
				if (cellDistance <= distance && IsFree(cell)) {
					result = cellPoint;
					distance = cellDistance;
				}
			}
		}
		return result;
	}

	List<Vector3> FindPath(Vector3 from, Vector3 to, float range, bool occupiedTarget) {
		Pathfinder.Point start = GetCell(from);
		Pathfinder.Point end = GetCell(to);

		// Blocked cells keep their old weights, to be put back in reverse order.
		List<Pathfinder.Point> blocked = new List<Pathfinder.Point>();
		List<float> weights = new List<float>();
		Unit[] units = FindObjectsOfType<Unit>();
		for (int i = 0; i < units.Length; i++) {
			if (units[i].movement.staticObstacle) {
				Block(GetCell(units[i].position), start, blocked, weights);
			}
		}
		if (occupiedTarget) {
			Block(end, start, blocked, weights);
		}

		List<Pathfinder.Point> cells = grid.GetPath(start, end, 1 << GROUND);

		for (int i = blocked.Count - 1; i >= 0; i--) {
			grid.SetWeight(blocked[i], weights[i]);
		}

		// The cells come from the end back to the start, both included.
		List<Vector3> path = new List<Vector3>();
		if (cells != null) {
			for (int i = cells.Count - 2; i >= 0; i--) {
				Vector3 point = GetPoint(cells[i]);
				path.Add(point);
				if (Utils.IsRangeLow(point, to, range)) {
					break;
				}
			}
		}
		return path;
	}

	void Block(Pathfinder.Point cell, Pathfinder.Point start, List<Pathfinder.Point> blocked, List<float> weights) {
		if (!cell.Equals(start) && grid.Contains(cell)) {
			blocked.Add(cell);
			weights.Add(grid.GetWeight(cell));
			grid.SetWeight(cell, BLOCKED_WEIGHT);
		}
	}

	bool IsFree(Vector3 point) {
		return IsFree(GetCell(point));
	}

	bool IsFree(Pathfinder.Point cell) {
		return grid.Contains(cell) && (grid.GetMask(cell) & (1 << GROUND)) != 0;
	}

	Vector3 GetPoint(Pathfinder.Point cell) {
		return transform.position + new Vector3((cell.x - 0.5f * (cell.y & 1)) * cellSize, 0, cell.y * rowHeight);
	}

	/// <summary>
	/// The cell whose centre is nearest: the nearer of the two rows around the point.
	/// </summary>
	Pathfinder.Point GetCell(Vector3 point) {
		Vector3 local = point - transform.position;
		int row = Mathf.FloorToInt(local.z / rowHeight);
		Pathfinder.Point result = new Pathfinder.Point();
		float distance = float.PositiveInfinity;
		for (int y = row; y <= row + 1; y++) {
			Pathfinder.Point cell = new Pathfinder.Point(Mathf.RoundToInt(local.x / cellSize + 0.5f * (y & 1)), y);
			Vector3 offset = GetPoint(cell) - point;
			offset.y = 0;
			if (offset.sqrMagnitude < distance) {
				distance = offset.sqrMagnitude;
				result = cell;
			}
		}
		return result;
	}
}
