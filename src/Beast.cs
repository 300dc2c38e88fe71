using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A wild animal driven by its BeastController; it bites with the damage, hitChance and
/// critChance of its own fields.
/// </summary>
public class Beast : Unit {
	public float attackRange = 1.5f;
	public int baseActionPoints = 6;
	public int requirePointsToAttack = 2;
	public Interval damage = new Interval(5f, 10f);
	public float hitChance = 0.8f;
	public float critChance = 0.1f;

	public BeastController controller { get; private set; }

	protected override void Awake() {
		base.Awake();
		controller = GetComponent<BeastController>();
	}

	public void Attack(Target target, AttackObserver observer) {
		Strike(target, observer, damage.random, hitChance, critChance, 0);
	}
}
