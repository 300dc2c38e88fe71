/*
 * Walks the wastelander to its camp point and keeps it warming there, using a four-stage machine
 * that UpdateBehaviour steps once per update. Dialog or focus from a hero stores the current stage
 * in previousStage and switches to Focus. When the hero moves away, RestoreStage returns to the
 * stored stage and relights the fire if that stage was Rest. On the first scenario day, a savior
 * with a recall point tries once, while resting, to open its dialog with the player.
 */
using UnityEngine;

public class SaviorBehaviour : WastelanderBehaviour
{
	const float DIALOG_DELAY = 1f;
				
	public enum Stage
	{
		None,
		Follow,
		Rest,
		Focus
	}

	public Dialog		defaultDialog	= null;

	public CampPoint	campPoint		= null;
	public Transform	recallPoint		= null;

	public Stage stage		= Stage.None;

	Vector3		focusPoint		= default( Vector3 );
	Stage		previousStage	= Stage.None;

	bool		startDialog		= false;	
	bool		dialogInitiated	= false;

	public override void Init( WastelanderController controller )
	{
		base.Init( controller );

		wastelander.view.miniMapPoint.SetDefaultColor();
		wastelander.movement.SetUseNavMeshAgent( true );

		SetStage( Stage.None );

		// dialogInitiated keeps its value across re-initialisation, so once a dialog has happened
		// startDialog is not recomputed and the day-one prompt does not repeat.
		if ( !dialogInitiated )
		{
			startDialog = recallPoint != null && Scenario.days == 1;
		}
	}
	public override void Release( WastelanderController controller )
	{
		if ( stage == Stage.Rest )
			wastelander.Warm( false );

		base.Release( controller );
	}
	void InitDialog()
	{
		// The dialog starts only when the IsRangeLow check places the player within the
		// wastelander's interaction radius. Otherwise the Rest stage tries again on the next
		// update.
		if ( Utils.IsRangeLow( wastelander.position, player.location, wastelander.interactionRadius ) )
			player.controller.StartDialog( wastelander );
	}

	public override Dialog GetDialog( Player player )
	{
		return defaultDialog.Instantiate( player, this );
	}
	public override void OnDialogInit( Hero hero )
	{
		dialogInitiated = true;

		if ( stage == Stage.Rest )
			wastelander.Warm( false );

		wastelander.movement.Stop();
		wastelander.Aim( hero.position );

		focusPoint = hero.position;

		SetStage( Stage.Focus, true );
	}
	public override void OnSleep( bool value )
	{
		if ( value )
		{
			wastelander.Destroy();
		}
	}
	public override void OnPause( bool value )
	{
		if ( value )
		{
			if ( stage == Stage.Follow )
			{
				wastelander.movement.Stop();
			}
		}
	}
	public override void OnFocusSet( Hero hero )
	{
		if ( Utils.IsRangeLow( hero.position, wastelander.position, wastelander.interactionRadius ) )
		{
			if ( stage == Stage.Follow )
			{
				wastelander.movement.Stop();
			}
			else if ( stage == Stage.Rest )
			{
				wastelander.Warm( false );
			}

			wastelander.Look( hero.position );

			wastelander.view.soundSystem.Play( UnitSoundSystem.Sound.Focus );

			focusPoint = hero.position;

			SetStage( Stage.Focus, true );
		}
	}
	void SetStage( Stage value, bool savePreviuos = false )
	{
		if ( value != stage )
		{
			// previousStage changes only on saved switches into Focus, and a call with the current
			// stage is ignored. A second focus while already focused therefore keeps the stage
			// from before the first one.
			if ( savePreviuos )
				previousStage = stage;

			stage = value;
		}
	}
	public override void UpdateBehaviour( float deltaTime )
	{
		switch ( stage )
		{
			case Stage.None:
				if ( campPoint != null )
				{
					if ( Utils.IsRangeLow( campPoint.position, wastelander.position, campPoint.radius ) )
					{
						Rest( campPoint );
					}
					else
					{
						SetStage( Stage.Follow );

						wastelander.movement.Move( campPoint.position );
					}
				}
				break;

			case Stage.Follow:
				if ( Utils.IsRangeLow( campPoint.position, wastelander.position, campPoint.radius ) )
				{
					Rest( campPoint );
				}
				else if ( Utils.IsRangeHigh( campPoint.position, wastelander.movement.destinationPoint, campPoint.radius ) )
				{
					wastelander.movement.Move( campPoint.position );
				}

				break;

			case Stage.Rest:
				if ( Utils.IsRangeHigh( wastelander.position, campPoint.position, campPoint.radius ) )
				{
					SetStage( Stage.Follow );

					wastelander.movement.Move( campPoint.position );
				}
				else if ( !dialogInitiated && startDialog )
				{
					// Fires once the hero passes the 0.5 IsRangeHigh test against the recall
					// point, and retries each update until OnDialogInit sets dialogInitiated.
					if ( Utils.IsRangeHigh( recallPoint.position, hero.position, 0.5f ) )
					{
						InitDialog();
					}
				}

				break;

			case Stage.Focus:
				if ( Utils.IsRangeHigh( hero.position, focusPoint, 1f ) )
				{
					RestoreStage();

					// Entering Focus from Rest called Warm(false), so warming is restarted here
					// facing the camp. Without a camp point the unit drops to None instead.
					if ( stage == Stage.Rest )
					{
						if ( campPoint != null )
						{
							wastelander.Look( campPoint.position );
							wastelander.Warm( true );
						}
						else
						{
							SetStage( Stage.None );
						}
					}
				}
				break;
		}
	}
	void RestoreStage()
	{
		if ( stage == previousStage )
		{
			SetStage( Stage.None );
		}
		else
		{
			SetStage( previousStage );
		}
	}
	void Rest( CampPoint point )
	{
		wastelander.movement.Stop();
		wastelander.Aim( point.position );
		wastelander.Warm( true );

		SetStage( Stage.Rest );
	}
}
