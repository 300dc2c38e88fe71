using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A conversation with a wastelander: a prefab copied for each dialog, bound to the player and the
/// behaviour that gave it. Each call is one thing the conversation can do through the behaviour.
/// </summary>
public class Dialog : MonoBehaviour {
	public Player player;
	public WastelanderBehaviour behaviour;
	/// <summary>
	/// Set on a quest's own dialog; other dialogs take the behaviour's available quest.
	/// </summary>
	public Quest quest;

	public Dialog Instantiate(Player player, WastelanderBehaviour behaviour) {
		Dialog dialog = UnityEngine.Object.Instantiate(this);
		dialog.player = player;
		dialog.behaviour = behaviour;
		return dialog;
	}

	Quest GetQuest() {
		return quest != null ? quest : behaviour.GetAvailableQuest();
	}

	/// <summary>
	/// Offers the item as a bribe; the wastelander keeps it only when the bribe works.
	/// </summary>
	public bool Bribe(Item item) {
		if (behaviour.IsBribePossible() && behaviour.OnBribe(item)) {
			GiveItem(item);
			return true;
		}
		return false;
	}

	public Quest TakeQuest() {
		Quest quest = GetQuest();
		if (quest != null) {
			quest.Init();
		}
		return quest;
	}

	/// <summary>
	/// Completes the quest of this dialog if it was taken.
	/// </summary>
	public bool CompleteQuest() {
		Quest quest = GetQuest();
		if (quest != null && quest.initiated) {
			quest.Complete(player);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gives the hero's items for the behaviour's exchange item when they are the required count of
	/// the required item. Returns what the hero got, or null.
	/// </summary>
	public Item Exchange(List<Item> items) {
		Item.ExchangeInfo info = behaviour.GetItemExchangeInfo();
		if (items.Count != info.requireCount) {
			return null;
		}
		for (int i = 0; i < items.Count; i++) {
			if (!items[i].SameAs(info.requireItem)) {
				return null;
			}
		}

		for (int i = 0; i < items.Count; i++) {
			player.hero.RemoveItem(items[i]);
		}

		Item item = behaviour.ExchangeItems(items);
		if (item != null) {
			player.hero.AddItem(item);
		}
		return item;
	}

	/// <summary>
	/// The place the wastelander tells of is discovered; null when it tells none.
	/// </summary>
	public ItemLocationInfo AskItemLocation() {
		ItemLocationInfo info = behaviour.GetItemLocationInfo();
		if (info != null) {
			info.Discover();
		}
		return info;
	}

	/// <summary>
	/// Hands the wastelander the hero's tradable items, in inventory order, until their price
	/// reaches what it demands. Returns the items handed over.
	/// </summary>
	public List<Item> HandOver() {
		int price = behaviour.GetRequiredItemsPrice();
		List<Item> items = player.hero.inventory.GetItems();
		List<Item> handed = new List<Item>();

		for (int i = 0; i < items.Count && price > 0; i++) {
			if (!items[i].quest) {
				price -= items[i].price;
				handed.Add(items[i]);
			}
		}

		for (int i = 0; i < handed.Count; i++) {
			GiveItem(handed[i]);
		}
		return handed;
	}

	void GiveItem(Item item) {
		player.hero.RemoveItem(item);
		behaviour.wastelander.AddItem(item);
	}

	public void Close() {
		player.controller.timeEngine.Pause(false);
		Destroy(gameObject);
	}
}
