/*
 * Base screen controller around one UIElement view. show reads false and ignores writes when view
 * is null, and the four empty lifecycle hooks are for subclasses to override.
 */
using UnityEngine;

public class UIController : MonoBehaviour {

	public UIElement view;
	public UIController rootControler;

	public bool show {
		get {
			return view != null ? view.show : false;
		}
		set {
			if ( view != null )
				view.show = value;
		}
	}

	public static T Find<T>() where T : UIController {
		return FindObjectOfType<T>();
	}
	
	public virtual void ViewWillAppear() {
	
	}
	
	public virtual void ViewDidAppear() {
	
	}
	
	public virtual void ViewWillDisappear() {
	
	}
	
	public virtual void ViewDidDisappear() {
	
	}
	
}
