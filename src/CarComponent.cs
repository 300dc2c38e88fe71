using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A car part. Installed is kept per player and per part prefab, so every copy of the part shares it.
/// </summary>
public class CarComponent : Item {
	string INSTALLED { get { return string.Format("player.{0}.car.{1}.installed", Player.id, (prefab != null ? prefab : this).name); } }

	public bool installed { get { return PlayerPrefs.GetInt(INSTALLED, 0) == 1; } }

	public void Install() {
		PlayerPrefs.SetInt(INSTALLED, 1);
	}
}
