using UnityEngine;
using System;
using System.Collections.Generic;

public class Armor : Item {
	/// <summary>
	/// Armour points of the wearer.
	/// </summary>
	public float armor;
	/// <summary>
	/// Share (0..1) of a hit's damage the armour stops; the higher, the better the armour.
	/// </summary>
	public float penetration;
}
