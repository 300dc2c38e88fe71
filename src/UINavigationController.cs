/*
 * Keeps a stack of controllers where only the top one is shown. Push hides the current top before
 * showing the new one, and Pop hides and removes the top, then reshows the one beneath. Show and
 * Hide set rootControler and wrap the show change in the Will and Did hooks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UINavigationController : UIController {

	Stack<UIController> stack = new Stack<UIController>();

	public UIController activeController {
		get {
			// Stack.Peek throws when the stack is empty.
			return stack.Peek();
		}
	}

	public void Push( UIController controller ) {
		if ( stack.Count > 0 ) {
			Hide( stack.Peek() );
		}
		// Shown before being pushed, so during its appear hooks it is not yet activeController.
		Show( controller );
		stack.Push(controller);
	}

	public void Pop() {
		if ( stack.Count > 0 ) {
			Hide( stack.Pop() );
		}
		if ( stack.Count > 0 ) {
			Show( stack.Peek() );
		}
	}

	void Show( UIController controller ) {
		controller.rootControler = this;
		controller.ViewWillAppear();
		controller.show = true;
		controller.ViewDidAppear();
	}

	void Hide( UIController controller ) {
		controller.rootControler = null;
		controller.ViewWillDisappear();
		controller.show = false;
		controller.ViewDidDisappear();
	}

}
