using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Where a trader stands and buys. What the trader holds is kept per player and point.
/// </summary>
public class TradePoint : KeyPoint {
	public Wastelander trader { get; private set; }

	string TRADER_ITEMS { get { return string.Format("player.{0}.trade.{1}.items", Player.id, name); } }

	/// <summary>
	/// Saved goods, if any were saved, replace the ones the trader came with.
	/// </summary>
	public void InitTrader(Wastelander trader) {
		this.trader = trader;
		if (PlayerPrefs.HasKey(TRADER_ITEMS)) {
			List<Item> items = new List<Item>(trader.GetItems());
			for (int i = 0; i < items.Count; i++) {
				trader.RemoveItem(items[i]);
				items[i].Remove();
			}
			List<Item> saved = ItemLibrary.LoadItems(TRADER_ITEMS);
			for (int i = 0; i < saved.Count; i++) {
				trader.AddItem(saved[i]);
			}
		}
	}

	/// <summary>
	/// The trader takes the items, turns to the seller at point, and pays their price.
	/// </summary>
	public int Sell(Vector3 point, List<Item> items) {
		int price = 0;
		for (int i = 0; i < items.Count; i++) {
			price += items[i].price;
			trader.AddItem(items[i]);
		}
		trader.Look(point);
		return price;
	}

	public void SaveData() {
		if (trader != null) {
			ItemLibrary.SaveItems(TRADER_ITEMS, trader.GetItems());
		}
	}
}
