using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's unit. Its movement events are passed on as the hero's own; at 0 health it
/// raises onDied and stays in the scene.
/// </summary>
public class Hero : Unit {
	public event Action<Target> onDied;
	public event Action<Hero> onPathCompleted;
	public event Action<Hero> onTurnEnded;
	public DialogView dialogView { get; private set; }

	/// <summary>
	/// The equipped weapon and armour.
	/// </summary>
	public List<Item> equippedItems {
		get {
			List<Item> items = new List<Item>();
			if (equippedWeapon != null) {
				items.Add(equippedWeapon);
			}
			if (equippedArmor != null) {
				items.Add(equippedArmor);
			}
			return items;
		}
	}

	protected override void Awake() {
		base.Awake();
		dialogView = GetComponent<DialogView>();
		movement.onPathCompleted += OnMovementPathCompleted;
		movement.onTurnEnded += OnMovementTurnEnded;
	}

	void OnMovementPathCompleted(Movement movement) {
		if (onPathCompleted != null) onPathCompleted(this);
	}

	void OnMovementTurnEnded(Movement movement) {
		if (onTurnEnded != null) onTurnEnded(this);
	}

	protected override void Die() {
		if (onDied != null) onDied(this);
	}
}
