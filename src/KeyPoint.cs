using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A place in a zone where units go to do something (rest, wander, scavenge, trade). Its progress
/// is the time since a unit last set out for it; the zone offers the point left alone longest.
/// </summary>
public class KeyPoint : AObject {
	public float radius = 1f;

	float resetTime = float.NegativeInfinity;

	/// <summary>
	/// Seconds since ResetProgress, infinite for a point never chosen.
	/// </summary>
	public float progress {
		get { return Time.time - resetTime; }
	}

	/// <summary>
	/// Called by a unit that has chosen the point.
	/// </summary>
	public void ResetProgress() {
		resetTime = Time.time;
	}
}
