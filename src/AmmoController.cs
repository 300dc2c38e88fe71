using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Counts and spends the rounds held as Ammo items in the unit's inventory.
/// </summary>
public class AmmoController : MonoBehaviour {
	public event Action<AmmoController, Ammo> onAmmoUpdated;

	Inventory inventoryReference;
	Inventory inventory {
		get {
			if (inventoryReference == null) {
				inventoryReference = GetComponent<Inventory>();
			}
			return inventoryReference;
		}
	}

	public int GetAmmoCount(AmmoType ammoType) {
		int count = 0;
		List<Ammo> ammos = inventory.GetItems<Ammo>();
		for (int i = 0; i < ammos.Count; i++) {
			if (ammos[i].ammoType == ammoType) {
				count += ammos[i].count;
			}
		}
		return count;
	}

	/// <summary>
	/// Takes one round of ammoType; an emptied Ammo item leaves the inventory. False when none is left.
	/// </summary>
	public bool SpendAmmo(AmmoType ammoType) {
		List<Ammo> ammos = inventory.GetItems<Ammo>();
		for (int i = 0; i < ammos.Count; i++) {
			Ammo ammo = ammos[i];
			if (ammo.ammoType == ammoType && ammo.count > 0) {
				ammo.count--;
				if (ammo.count == 0) {
					inventory.Remove(ammo);
					ammo.Remove();
				}
				if (onAmmoUpdated != null) {
					onAmmoUpdated(this, ammo);
				}
				return true;
			}
		}
		return false;
	}
}
