using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// count rounds of ammoType; spent through the holder's AmmoController.
/// </summary>
public class Ammo : Item {
	public AmmoType ammoType;
	public int count;
}
