using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Whether the player sees the unit through the fog: always while forced (its battle turn),
/// otherwise when the hero is within sightRadius of it.
/// </summary>
public class FogLogic : MonoBehaviour {
	public float sightRadius = 10f;

	bool forcedVisible;
	Hero heroReference;

	public bool visible {
		get {
			if (forcedVisible) {
				return true;
			}
			if (heroReference == null) {
				heroReference = FindObjectOfType<Hero>();
			}
			return heroReference != null && Vector3.Distance(heroReference.transform.position, transform.position) <= sightRadius;
		}
	}

	public void SetForcedVisible(bool value) {
		forcedVisible = value;
	}
}
