using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A thing a unit can carry, kept on a prefab. Copies made by Instantiate remember their prefab, so
/// SameAs and the saved item lists work by prefab.
/// </summary>
public class Item : MonoBehaviour {
	/// <summary>
	/// requireCount of requireItem given for exchangeCount of exchangeItem.
	/// </summary>
	public class ExchangeInfo {
		public Item requireItem;
		public int requireCount;
		public Item exchangeItem;
		public int exchangeCount;

		public ExchangeInfo(Item requireItem, int requireCount, Item exchangeItem, int exchangeCount) {
			this.requireItem = requireItem;
			this.requireCount = requireCount;
			this.exchangeItem = exchangeItem;
			this.exchangeCount = exchangeCount;
		}
	}

	public string title;
	public string header;
	public string info;
	/// <summary>
	/// Art is a blank placeholder: null unless the scene sets one.
	/// </summary>
	public object icon;
	public bool quest;
	public int usePoints;
	public int price;
	public float weight;
	/// <summary>
	/// The prefab this item was copied from; null on the prefab itself.
	/// </summary>
	public Item prefab;

	public Item Instantiate() {
		Item item = Instantiate(this);
		item.prefab = prefab != null ? prefab : this;
		return item;
	}

	public void Remove() {
		Destroy(gameObject);
	}

	public bool SameAs(Item item) {
		return (prefab != null ? prefab : this) == (item.prefab != null ? item.prefab : item);
	}
}
