using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The items a unit carries, held as inactive children of the unit.
/// </summary>
public class Inventory : MonoBehaviour {
	public List<Item> items { get; private set; } = new List<Item>();
	public int itemsCount { get { return items.Count; } }

	public float weight {
		get {
			float value = 0f;
			for (int i = 0; i < items.Count; i++) {
				value += items[i].weight;
			}
			return value;
		}
	}

	public void Add(Item item) {
		items.Add(item);
		item.transform.parent = transform;
		item.gameObject.SetActive(false);
	}

	public void Remove(Item item) {
		items.Remove(item);
		item.transform.parent = null;
	}

	public List<Item> GetItems() {
		return new List<Item>(items);
	}

	public List<T> GetItems<T>() {
		List<T> list = new List<T>();
		for (int i = 0; i < items.Count; i++) {
			if (items[i] is T) {
				list.Add((T)(object)items[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// Sum of the item prices; with tradable set, quest items (which never change hands) are left out.
	/// </summary>
	public int GetPrice(bool tradable) {
		int price = 0;
		for (int i = 0; i < items.Count; i++) {
			if (!tradable || !items[i].quest) {
				price += items[i].price;
			}
		}
		return price;
	}
}
