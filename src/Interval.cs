/*
 * A serializable float range that gives a random value between min and max, or a value
 * interpolated between them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class Interval {
	public float min;
	public float max;

	public Interval(float min, float max) {
		this.min = min;
		this.max = max;
	}
	public float random {
		get { return UnityEngine.Random.Range(min, max); }
	}
	public float Lerp(float t) {
		return Mathf.Lerp(min, max, t);
	}
}
