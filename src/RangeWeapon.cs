using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Fires rounds of ammoType from the holder's AmmoController.
/// </summary>
public class RangeWeapon : Weapon {
	public AmmoType ammoType;

	public override bool isAvailable { get { return holderAmmo != null && holderAmmo.GetAmmoCount(ammoType) > 0; } }
	public override string ammoInfo { get { return holderAmmo != null ? holderAmmo.GetAmmoCount(ammoType).ToString() : "0"; } }
}
