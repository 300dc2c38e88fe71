/*
 * Sends the wastelander to escapePoint and removes it when it arrives or is put to sleep. A hero
 * setting focus stops it and turns it toward them. Focus lasts until the hero moves more than one
 * unit from where they stood, and while focused a pause does not stop it and an unpause does not
 * restart it.
 */
using UnityEngine;

public class RunBehaviour : WastelanderBehaviour
{
	public Vector3		escapePoint		= default( Vector3 );
	public Dialog		dialog			= null;

	bool										focused		= false;
	Vector3										focusPoint	= default( Vector3 );

	public override void Init( WastelanderController controller )
	{
		base.Init( controller );

		wastelander.movement.SetUseNavMeshAgent( true );
	}

	public override void UpdateBehaviour( float deltaTime )
	{
		// While focused the unit stays put. Once the hero passes the 1f IsRangeHigh test, the flag
		// clears and escaping resumes on later updates.
		if ( focused )
		{
			if ( Utils.IsRangeHigh( hero.position, focusPoint, 1f ) )
				focused = false;
		}
		else if ( Utils.IsRangeLow( wastelander.position, escapePoint, STOPPING_DISTANCE ) )
		{
			wastelander.Destroy();
		}
		else if ( Utils.IsRangeHigh( wastelander.movement.destinationPoint, escapePoint, STOPPING_DISTANCE ) )
		{
			wastelander.movement.Move( escapePoint );
		}
	}
	public override Dialog GetDialog( Player player )
	{
		return dialog.Instantiate( player, this );
	}
	public override void OnPause( bool value )
	{
		if ( value )
		{
			if ( !focused )
				wastelander.movement.Stop();
		}
		else
		{
			if ( !focused )
				wastelander.movement.Move( escapePoint );
		}
	}
	public override void OnSleep( bool value )
	{
		if ( value )
		{
			wastelander.Destroy();
		}
	}
	public override void OnFocusSet( Hero hero )
	{
		focused = true;

		wastelander.movement.Stop();
		wastelander.Look( hero.position );

		focusPoint = hero.position;
	}
}
