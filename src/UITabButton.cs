/*
 * A tab that passes each click to its onClicked listeners, if there are any.
 */
using UnityEngine;
using System;

public class UITabButton : UIElement {
	public event Action<UITabButton> onClicked;

	public void Click() {
		if (onClicked != null) onClicked(this);
	}
}
