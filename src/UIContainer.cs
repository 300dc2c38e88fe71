/*
 * Showing or hiding a container passes the same value to each direct child that has a UIElement
 * component.
 */
using UnityEngine;

public class UIContainer : UIElement {
	
	public override bool show {
		get {
			return base.show;
		}
		set {
			base.show = value;
			foreach (var child in uiTransform) {
				var element = ((Transform)child).GetComponent<UIElement>();
				if ( element != null ) {
					element.show = value;
				}
			}
		}
	}

}
