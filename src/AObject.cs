using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base of the game's scene objects: the transform's values under short names.
/// </summary>
public class AObject : MonoBehaviour {
	public Vector3 position {
		get { return transform.position; }
		set { transform.position = value; }
	}
	public Quaternion rotation {
		get { return transform.rotation; }
	}
	public Vector3 forward {
		get { return transform.forward; }
	}
	public Vector3 localScale {
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}
	public Transform parent {
		get { return transform.parent; }
		set { transform.parent = value; }
	}
	public Transform goTransform {
		get { return transform; }
	}

	/// <summary>
	/// True once every tick frames.
	/// </summary>
	public bool GetTick(int tick) {
		return Time.frameCount % tick == 0;
	}
}
