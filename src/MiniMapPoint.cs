using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The unit's mark on the mini-map: shown or not, in the default or the aggressive colour.
/// </summary>
public class MiniMapPoint : MonoBehaviour {
	public Color defaultColor = Color.white;
	public Color aggressiveColor = Color.red;

	public bool show { get; set; } = true;
	public Color color { get; private set; }

	void Awake() {
		color = defaultColor;
	}

	public void SetAggressiveColor() {
		color = aggressiveColor;
	}

	public void SetDefaultColor() {
		color = defaultColor;
	}
}
