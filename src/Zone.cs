using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A part of the world with its spawners, the key points its units walk between, and what its
/// guards share: alarms raised in battle and warnings left by thefts.
/// </summary>
public class Zone : MonoBehaviour {
	public class Warning {
		public Vector3 point;
		public float range;
	}

	public List<Spawner> spawners = new List<Spawner>();
	public List<Zone.Warning> warnings = new List<Zone.Warning>();
	public List<CampPoint> campPoints = new List<CampPoint>();
	public List<WanderPoint> wanderPoints = new List<WanderPoint>();
	public List<ScavengePoint> scavengePoints = new List<ScavengePoint>();
	public List<TradePoint> tradePoints = new List<TradePoint>();
	/// <summary>
	/// A hidden zone hands nothing to its spawners until it is shown and initialised again.
	/// </summary>
	public bool show = true;

	List<Wastelander> alarms = new List<Wastelander>();

	public static List<Zone> FindAll() {
		return new List<Zone>(FindObjectsOfType<Zone>());
	}

	public void Init() {
		if (show) {
			for (int i = 0; i < spawners.Count; i++) {
				spawners[i].Init(this);
			}
		}
	}

	public void SetAlarm(Wastelander wastelander) {
		if (!alarms.Contains(wastelander)) {
			alarms.Add(wastelander);
		}
	}

	public void RemoveAlarm(Wastelander wastelander) {
		alarms.Remove(wastelander);
	}

	/// <summary>
	/// Where the alarmed wastelanders that are still alive stand.
	/// </summary>
	public List<Vector3> GetAlarmsPoints() {
		List<Vector3> points = new List<Vector3>();
		for (int i = 0; i < alarms.Count; i++) {
			if (alarms[i] != null) {
				points.Add(alarms[i].position);
			}
		}
		return points;
	}

	public WanderPoint GetWanderPoint(Vector3 point) {
		return GetNextPoint(wanderPoints, point);
	}

	public CampPoint GetCampPoint(Vector3 point) {
		return GetNextPoint(campPoints, point);
	}

	public CampPoint GetClosestCampPoint(Vector3 point) {
		return GetClosestPoint(campPoints, point);
	}

	public ScavengePoint GetScavengePoint(Vector3 point) {
		return GetNextPoint(scavengePoints, point);
	}

	public TradePoint GetTradePoint(Vector3 point) {
		return GetClosestPoint(tradePoints, point);
	}

	/// <summary>
	/// The point left alone longest (greatest progress), leaving out the one the unit stands at
	/// when there are others; ties are drawn at random.
	/// </summary>
	T GetNextPoint<T>(List<T> points, Vector3 point) where T : KeyPoint {
		T result = null;
		float progress = -1f;
		int ties = 0;
		for (int i = 0; i < points.Count; i++) {
			T keyPoint = points[i];
			if (points.Count > 1 && Utils.IsRangeLow(keyPoint.position, point, keyPoint.radius)) {
				continue;
			}
			if (keyPoint.progress > progress) {
				result = keyPoint;
				progress = keyPoint.progress;
				ties = 1;
			} else if (keyPoint.progress == progress && UnityEngine.Random.Range(0, ++ties) == 0) {
				result = keyPoint;
			}
		}
		return result;
	}

	T GetClosestPoint<T>(List<T> points, Vector3 point) where T : KeyPoint {
		T result = null;
		float distance = float.PositiveInfinity;
		for (int i = 0; i < points.Count; i++) {
			float pointDistance = (points[i].position - point).sqrMagnitude;
			if (pointDistance < distance) {
				result = points[i];
				distance = pointDistance;
			}
		}
		return result;
	}
}
