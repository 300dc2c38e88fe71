/*
 * The three kinds of rounds; Ammo items and RangeWeapons each name one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public enum AmmoType {
	Pistol, Rifle, Shotgun
}
