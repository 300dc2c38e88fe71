using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Every item prefab of the game, the kits handed out per level, and the saving of item lists by
/// prefab name.
/// </summary>
public class ItemLibrary : MonoBehaviour {
	[Serializable]
	public class ItemsKit {
		public Item[] items;
	}

	public List<Item> items;
	/// <summary>
	/// Starting kit of a wastelander, indexed by level.
	/// </summary>
	public ItemsKit[] startingKits;
	/// <summary>
	/// Goods of a trader, indexed by level.
	/// </summary>
	public ItemsKit[] traderSets;

	static ItemLibrary libraryReference;
	public static ItemLibrary Find() {
		if (libraryReference == null) {
			libraryReference = FindObjectOfType<ItemLibrary>();
		}
		return libraryReference;
	}

	/// <summary>
	/// Copies of the items saved under key, made from the library's prefabs. Ammo gets back its count.
	/// </summary>
	public static List<Item> LoadItems(string key) {
		ItemLibrary library = Find();
		List<Item> list = new List<Item>();
		string data = PlayerPrefs.GetString(key, string.Empty);
		if (data.Length == 0) {
			return list;
		}
		foreach (string entry in data.Split(';')) {
			string[] parts = entry.Split(':');
			Item item = library.items.Find(x => x.name == parts[0]).Instantiate();
			Ammo ammo = item as Ammo;
			if (ammo != null) {
				ammo.count = int.Parse(parts[1]);
			}
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Keeps the items under key as "prefab name" entries, "prefab name:count" for ammo.
	/// </summary>
	public static void SaveItems(string key, List<Item> items) {
		string[] entries = new string[items.Count];
		for (int i = 0; i < items.Count; i++) {
			Item item = items[i];
			entries[i] = (item.prefab != null ? item.prefab : item).name;
			Ammo ammo = item as Ammo;
			if (ammo != null) {
				entries[i] += ":" + ammo.count;
			}
		}
		PlayerPrefs.SetString(key, string.Join(";", entries));
	}

	/// <summary>
	/// The kit's prefabs (a new list; callers instantiate them).
	/// </summary>
	public List<Item> GetStartingKit(int level) {
		return new List<Item>(startingKits[level].items);
	}

	public List<Item> GetTraderSet(int level) {
		return new List<Item>(traderSets[level].items);
	}
}
