using UnityEngine;
using UnityEngine.AI;
using System;
using System.Collections.Generic;

/// <summary>
/// Walks a unit. Outside battle Move(point) hands the point to the NavMeshAgent; in battle
/// Move(path) steps from cell to cell at speed, one turn per step.
/// </summary>
public class Movement : MonoBehaviour {
	/// <summary>
	/// Metres per second while stepping along a path.
	/// </summary>
	public float speed = 2f;

	NavMeshAgent agent;
	List<Vector3> path;
	int step;
	bool interrupted;

	public event Action<Movement> onPathCompleted;
	public event Action<Movement> onTurnEnded;
	public Vector3 destinationPoint { get; private set; }
	/// <summary>
	/// True while the unit blocks its cell for the others' paths (outside its battle turn).
	/// </summary>
	public bool staticObstacle { get; set; } = true;

	void Awake() {
		agent = GetComponent<NavMeshAgent>();
		destinationPoint = transform.position;
	}

	public void Move(Vector3 point) {
		destinationPoint = point;
		agent.SetDestination(point);
	}

	/// <summary>
	/// Starts stepping along path; false when it is empty.
	/// </summary>
	public bool Move(List<Vector3> path) {
		if (path.Count == 0) {
			return false;
		}
		this.path = new List<Vector3>(path);
		step = 0;
		interrupted = false;
		destinationPoint = path[path.Count - 1];
		return true;
	}

	public void Stop() {
		path = null;
		agent.ResetPath();
		destinationPoint = transform.position;
	}

	/// <summary>
	/// Ends the path once the current step is done.
	/// </summary>
	public void Interrupt() {
		interrupted = true;
	}

	/// <summary>
	/// Turning the agent off ends its walk; turning it on keeps a walk already ordered.
	/// </summary>
	public void SetUseNavMeshAgent(bool value) {
		if (!value) {
			agent.ResetPath();
		}
		agent.enabled = value;
	}

	void Update() {
		if (path == null) {
			return;
		}
		Vector3 point = path[step];
		Vector3 direction = point - transform.position;
		direction.y = 0f;
		if (direction != Vector3.zero) {
			transform.rotation = Quaternion.LookRotation(direction);
		}
		transform.position = Vector3.MoveTowards(transform.position, point, speed * Time.deltaTime);
		if (transform.position == point) {
			step++;
			bool completed = step == path.Count || interrupted;
			if (completed) {
				path = null;
				destinationPoint = transform.position;
			}
			if (onTurnEnded != null) onTurnEnded(this);
			if (completed && onPathCompleted != null) onPathCompleted(this);
		}
	}
}
