using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A box holding items, kept per player and box id. Taking from a box that has an owner is a theft:
/// it leaves a warning in the nearest zone for its guards and bandits.
/// </summary>
public class ItemBox : InteractiveElement {
	public string ITEMS { get { return string.Format("player.{0}.box.{1}.items", Player.id, id); } }
	/// <summary>
	/// The items in the box, held as inactive children of it.
	/// </summary>
	public List<Item> items = new List<Item>();
	public string id;
	/// <summary>
	/// The box belongs to someone: taking from it is noticed.
	/// </summary>
	public bool owner;
	/// <summary>
	/// Range of the warning a theft leaves: the hero within it is attacked by whoever sees the spot.
	/// </summary>
	public float warningRange = 5f;

	Player playerReference;
	public Player player {
		get {
			if (playerReference == null) {
				playerReference = Player.Find();
			}
			return playerReference;
		}
	}

	/// <summary>
	/// True while the box is open and its items are shown.
	/// </summary>
	public bool opened { get; set; }

	void Start() {
		RegisterElement();
		LoadItems();
	}

	public void PutItem(Item item) {
		items.Add(item);
		item.transform.parent = transform;
		item.gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves the item from the box to the taker's inventory; a quest item tells the Scenario it was taken.
	/// </summary>
	public void TakeItem(Item item, Unit taker) {
		items.Remove(item);
		taker.AddItem(item);
		if (item.quest) {
			Scenario.Find().OnQuestItemTaken(item);
		}
		if (owner) {
			Zone.Warning warning = new Zone.Warning();
			warning.point = position;
			warning.range = warningRange;
			GetClosestZone().warnings.Add(warning);
		}
	}

	public void Close() {
		opened = false;
	}

	public virtual void Open() {
		opened = true;
	}

	public virtual void SaveData() {
		ItemLibrary.SaveItems(ITEMS, items);
	}

	/// <summary>
	/// Saved items, if any were saved, replace the ones the box holds.
	/// </summary>
	public void LoadItems() {
		if (PlayerPrefs.HasKey(ITEMS)) {
			RemoveItems();

			List<Item> saved = ItemLibrary.LoadItems(ITEMS);
			for (int i = 0; i < saved.Count; i++) {
				PutItem(saved[i]);
			}
		}
	}

	/// <summary>
	/// Destroys the items the box holds.
	/// </summary>
	public void RemoveItems() {
		for (int i = 0; i < items.Count; i++) {
			items[i].Remove();
		}
		items.Clear();
	}

	Zone GetClosestZone() {
		Zone closest = null;
		float distance = float.MaxValue;
		List<Zone> zones = Zone.FindAll();
		for (int i = 0; i < zones.Count; i++) {
			float zoneDistance = (zones[i].transform.position - position).sqrMagnitude;
			if (zoneDistance < distance) {
				closest = zones[i];
				distance = zoneDistance;
			}
		}
		return closest;
	}
}
