/*
 * Keeps the item whose details are shown, whether it is usable, and its use points, all set
 * together by ShowItemInfo.
 */
using UnityEngine;

public class InventoryScreen : UIScreen {
	public Item item { get; private set; }
	public bool usable { get; private set; }
	public int usePoints { get; private set; }

	public void ShowItemInfo(Item item, bool usable, int usePoints) {
		this.item = item;
		this.usable = usable;
		this.usePoints = usePoints;
	}
}
