/*
 * ShowItemInfo stores an item's icon, info and header and shows the bar; Hide hides it but keeps
 * them.
 */
using UnityEngine;

public class ItemBar : UIElement {
	public object icon { get; private set; }
	public string info { get; private set; }
	public string header { get; private set; }

	public void ShowItemInfo(object icon, string info, string header) {
		this.icon = icon;
		this.info = info;
		this.header = header;
		show = true;
	}

	public void Hide() {
		show = false;
	}
}
