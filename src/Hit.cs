using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One blow that reached a target: the damage left after its armour.
/// </summary>
public class Hit {
	public float damage { get; private set; }

	public Hit(float damage) {
		this.damage = damage;
	}
}
