using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A person of the wasteland, driven by its WastelanderController. Each level above the
/// prefab's adds healthPerLevel to maxHealth and weaponSkillPerLevel to weaponSkill.
/// </summary>
public class Wastelander : Unit {
	public int level;
	public float healthPerLevel = 10f;
	public float weaponSkillPerLevel = 0.05f;
	public float weaponSkill = 0.5f;
	public float critChance = 0.1f;
	public int strength = 1;
	public int agility = 1;
	/// <summary>
	/// Action points a step costs in battle.
	/// </summary>
	public int movementPrice = 1;
	public float interactionRadius = 2f;
	public int loyalty;

	bool started;

	public WastelanderController controller { get; private set; }
	public Obstacle obstacle { get; private set; }
	public bool warming { get; private set; }
	public bool scavenging { get; private set; }

	/// <summary>
	/// Full health (maxHealth).
	/// </summary>
	public float health { get { return maxHealth; } }
	public float healthRate { get { return healthCondition / maxHealth; } }
	public bool visible { get { return fogLogic.visible; } }

	protected override void Awake() {
		base.Awake();
		controller = GetComponent<WastelanderController>();
		obstacle = GetComponent<Obstacle>();
	}

	/// <summary>
	/// Raises the stats from the current level to level and restores full health.
	/// </summary>
	public void SetLevel(int level) {
		maxHealth += healthPerLevel * (level - this.level);
		weaponSkill = Mathf.Clamp01(weaponSkill + weaponSkillPerLevel * (level - this.level));
		this.level = level;
		healthCondition = maxHealth;
	}

	/// <summary>
	/// Sits warming at a fire (true) or gets up (false).
	/// </summary>
	public void Warm(bool value) {
		warming = value;
	}

	/// <summary>
	/// Searches the ground (true) or stops (false).
	/// </summary>
	public void Scavenge(bool value) {
		scavenging = value;
	}

	protected override void Start() {
		base.Start();
		started = true;
	}

	/// <summary>
	/// Puts item in the inventory and, once the wastelander has started (its controller has a
	/// behaviour; a spawner's kit comes before), offers a weapon or armour to that behaviour.
	/// </summary>
	public override void AddItem(Item item) {
		base.AddItem(item);
		if (!started) {
			return;
		}
		if (item is Weapon) {
			controller.OnWeaponAvailable((Weapon)item);
		} else if (item is Armor) {
			controller.OnArmorAvailable((Armor)item);
		}
	}

	protected override void OnWeaponDisabled() {
		controller.OnWeaponDisable();
	}

	public List<Item> GetItems() {
		return inventory.GetItems();
	}

	public List<T> GetItems<T>() {
		return inventory.GetItems<T>();
	}

	/// <summary>
	/// The first item of type T in the inventory, or null.
	/// </summary>
	public T FindItem<T>() {
		List<T> items = inventory.GetItems<T>();
		return items.Count > 0 ? items[0] : default(T);
	}
}
