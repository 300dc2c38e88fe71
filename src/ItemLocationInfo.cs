using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A place where a car part may lie, in its box. Whether the part was taken (released) and whether
/// the hero was told of the place (discovered) are kept per player and place.
/// </summary>
public class ItemLocationInfo : AObject {
	public ItemBox box;

	string RELEASED { get { return string.Format("player.{0}.item.location.{1}.released", Player.id, name); } }
	string DISCOVERED { get { return string.Format("player.{0}.item.location.{1}.discovered", Player.id, name); } }

	public bool released {
		get { return PlayerPrefs.GetInt(RELEASED, 0) > 0; }
		private set { PlayerPrefs.SetInt(RELEASED, value ? 1 : 0); }
	}

	public bool discovered {
		get { return PlayerPrefs.GetInt(DISCOVERED, 0) > 0; }
		private set { PlayerPrefs.SetInt(DISCOVERED, value ? 1 : 0); }
	}

	/// <summary>
	/// A new placement: the item goes into the box, not yet taken nor told of; null leaves the
	/// place empty.
	/// </summary>
	public void Init(Item item) {
		Clear();
		if (item != null) {
			released = false;
			discovered = false;
			box.PutItem(item);
		}
	}

	/// <summary>
	/// The saved placement: a copy of the component goes back into the box.
	/// </summary>
	public Item Restore(CarComponent component) {
		Clear();
		Item item = component.Instantiate();
		box.PutItem(item);
		return item;
	}

	/// <summary>
	/// The box holds only what the Scenario places: what it holds and what it saved are dropped,
	/// so its own loading leaves the placement alone.
	/// </summary>
	void Clear() {
		PlayerPrefs.DeleteKey(box.ITEMS);
		box.RemoveItems();
	}

	/// <summary>
	/// The item was taken from here.
	/// </summary>
	public void Release() {
		released = true;
	}

	/// <summary>
	/// The hero was told where this is.
	/// </summary>
	public void Discover() {
		discovered = true;
	}
}
