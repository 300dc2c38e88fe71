using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Thrown up to range; hits every target within explosionRange of where it lands.
/// </summary>
public class Grenade : Weapon {
	public float explosionRange;

	/// <summary>
	/// Chance to land on the aimed point: the weapon rule, with no cover.
	/// </summary>
	public float GetEstimateHitChance(Vector3 from, Vector3 to, float weaponSkill) {
		return GetHitChance(from, to, weaponSkill, 1f);
	}
}
