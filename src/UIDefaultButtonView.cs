/*
 * Button view with one UIElement per State, indexed by the enum value; SetState shows only the
 * matching element, and only while visible. Show(false) hides them all but keeps state, so
 * Show(true) restores it. Press, Disable and Select with false all return to Normal, whichever
 * state was active.
 */
using UnityEngine;

public class UIDefaultButtonView : UIButtonView {
	
	const int STATES = 4;
	
	public enum State {
		Normal = 0,
		Pressed = 1,
		Disabled = 2,
		Selected = 3,
	}
	
	public State state;
	bool visible;
	public UIElement[] states = new UIElement[STATES];
	
	public override void Show( bool value ) {
		visible = value;
		if ( value )
		{
			SetState( state );
		}
		else
		{
			foreach (var state in states) {
				if ( state != null )
					state.show = false;
			}
		}
	}
	
	public override void Press( bool value ) {
		SetState( value ? State.Pressed : State.Normal );
	}
	
	public override void Disable( bool value ) {
		SetState( value ? State.Disabled : State.Normal );
	}
	
	public override void Select( bool value ) {
		SetState( value ? State.Selected : State.Normal );
	}
	
	public void SetState( State value ) {
		state = value;
		for (int i = 0; i < states.Length; i++) {
			if ( states[i] != null )
				states[i].show = visible && i == (int)state;
		}
	}
	
}
