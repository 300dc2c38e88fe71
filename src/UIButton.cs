using UnityEngine;
using System;

/// <summary>
/// A button driving its view by state. Click and Focus are what a tap and a hover do; a disabled
/// button ignores both.
/// </summary>
public class UIButton : UIElement {
	public event Action<UIButton> onFocused;
	public event Action<UIButton> onClicked;
	public UIButtonView view;

	bool disableValue;

	public bool disable {
		get { return disableValue; }
		set {
			disableValue = value;
			if (view != null) view.Disable(value);
		}
	}

	public override bool show {
		get { return base.show; }
		set {
			base.show = value;
			if (view != null) view.Show(value);
		}
	}

	/// <summary>
	/// The view is pressed while onClicked runs and released after it, to Disabled when onClicked
	/// disabled the button.
	/// </summary>
	public void Click() {
		if (disable) return;
		if (view != null) view.Press(true);
		if (onClicked != null) onClicked(this);
		if (view != null) {
			view.Press(false);
			if (disable) view.Disable(true);
		}
	}

	public void Focus() {
		if (disable) return;
		if (view != null) view.Select(true);
		if (onFocused != null) onFocused(this);
	}
}
