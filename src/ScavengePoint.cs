using UnityEngine;
using System;
using System.Collections.Generic;

public class ScavengePoint : KeyPoint {
	/// <summary>
	/// Prefabs of what can be found here.
	/// </summary>
	public Item[] items = new Item[0];

	/// <summary>
	/// One of the prefabs at random (the finder instantiates it), or null when there are none.
	/// </summary>
	public Item GetRandomItem() {
		if (items.Length == 0) {
			return null;
		}
		return items[UnityEngine.Random.Range(0, items.Length)];
	}
}
