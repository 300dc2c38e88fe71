/*
 * Show stores the message and then shows or hides the view by value.
 */
using UnityEngine;

public class MessageView : UIElement {
	public string message { get; private set; }

	public void Show(string message, bool value) {
		this.message = message;
		show = value;
	}
}
