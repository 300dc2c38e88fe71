using UnityEngine;
using System;

/// <summary>
/// A screen opened and closed over the game; its sounds hang on onShowed and onClosed.
/// </summary>
public class UIScreen : UIController {
	public event Action<UIScreen> onShowed;
	public event Action<UIScreen> onClosed;

	public void Show() {
		show = true;
		if (onShowed != null) onShowed(this);
	}

	public void Close() {
		show = false;
		if (onClosed != null) onClosed(this);
	}
}
