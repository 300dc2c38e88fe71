using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Unity stores enums as their int value, so add new types at the end to keep saved values.
/// </summary>
public enum WeaponType {
	Melee, Pistol, Rifle, Shotgun, Grenade
}
