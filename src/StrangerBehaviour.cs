/*
 * Makes a stranger wander between wander points, idle at each for a random time while glancing
 * around, and rest at the nearest camp once tiredness builds up. UpdateBehaviour steps a stage
 * machine whose helpers, Wait and Rest, stop movement and arm waitTimer, which times both idling
 * and resting. Dialog and focus store the stage in previousStage, and the Focus case restores it
 * and restarts warming for Rest. Init and the None stage need the zone from OnInitInZone. Init
 * also fetches this wastelander's side quest for GetDialog.
 */
using UnityEngine;

public class StrangerBehaviour : WastelanderBehaviour
{
	const float MAX_TIREDNESS = 0.75f;

	public enum Stage
	{
		None = 0,
		Follow,
		Wait,
		Rest,
		Focus
	}

	public Stage stage = Stage.None;

	public Interval waitTime;
	public Interval restTime;

	public Interval rotateTime;
	public Interval ratateAngle;

	public Dialog defaultDialog	= null;

	public KeyPoint	keyPoint = null;

	Zone zone	= null;

	float		waitTimer		= 0f;
	float		rotateTimer		= 0f;
	Vector3		focusPoint		= default( Vector3 );
	float		tiredness		= 0f;
	Stage		previousStage	= Stage.None;

	Quest		quest			= null;

	public override bool IsAggressiveBehaviour()
	{
		// Aggression depends only on the sign of loyalty: any negative value, such as -1, makes
		// the behaviour aggressive.
		return wastelander.loyalty < 0;
	}

	public override void Init( WastelanderController controller )
	{
		base.Init( controller );

		wastelander.view.miniMapPoint.SetDefaultColor();

		wastelander.movement.SetUseNavMeshAgent( true );
		wastelander.UnequipWeapon();
		
		// A wounded stranger heads for the nearest camp first. If no camp point exists, the stage
		// is left as it was.
		if ( wastelander.healthRate < 1f )
		{
			CampPoint campPoint = zone.GetClosestCampPoint( wastelander.position );

			if ( campPoint != null )
			{
				if ( Utils.IsRangeLow( campPoint.position, wastelander.position, campPoint.radius ) )
				{
					Rest( campPoint );
				}
				else
				{
					keyPoint = campPoint;
					SetStage( Stage.Follow );
					wastelander.movement.Move( keyPoint.position );
				}
			}
		}
		else
		{
			SetStage( Stage.None );
		}

		// The quest is looked up by wastelander id once and kept across later Init calls.
		if ( quest == null )
		{
			quest = scenario.GetSideQuest( wastelander.id );
		}
	}
	public override void Release( WastelanderController controller )
	{
		if ( stage == Stage.Rest )
			wastelander.Warm( false );

		base.Release( controller );
	}
	public override void OnInitInZone( Zone zone )
	{
		this.zone = zone;
	}
	public override void OnDialogInit( Hero hero )
	{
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
			if ( stage == Stage.Follow )
			{
				wastelander.movement.Stop();
			}
			else if ( stage == Stage.Rest )
			{
				wastelander.Warm( false );
			}
		}
		else if ( stage == Stage.Rest )
		{
			// Only Rest is resumed on waking. A stopped Follow is not restarted here.
			wastelander.Warm( true );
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
	public override void OnWeaponAvailable( Weapon weapon )
	{
		// do nothing
	}
	public override void UpdateBehaviour( float deltaTime )
	{
		switch ( stage )
		{
			#region None Stage
			
				case Stage.None: // find a wander point

					WanderPoint wanderPoint = zone.GetWanderPoint( wastelander.position );

					if ( wanderPoint != null )
					{
						wanderPoint.ResetProgress();

						if ( Utils.IsRangeLow( wanderPoint.position, wastelander.position, wanderPoint.radius ) ) // we are already on the point
						{
							Wait();
						}
						else
						{
							keyPoint = wanderPoint;
							SetStage( Stage.Follow );
							wastelander.movement.Move( keyPoint.position );
						}
					}

					break;
				
			#endregion
			#region Follow Stage

				case Stage.Follow: // move to the point

					if ( Utils.IsRangeLow( keyPoint.position, wastelander.position, keyPoint.radius ) ) // we came to a wander or rest point
					{
						if ( keyPoint as WanderPoint != null )
						{
							Wait();
						}
						else if ( keyPoint as CampPoint )
						{
							Rest( (CampPoint)keyPoint );
						}
						else
						{
							SetStage( Stage.None );
						}
					}
					else if ( Utils.IsRangeHigh( keyPoint.position, wastelander.movement.destinationPoint, keyPoint.radius ) ) // altered point
					{
						// The IsRangeHigh test catches a keyPoint that has moved since the last
						// Move call and re-routes to its new position.
						wastelander.movement.Move( keyPoint.position );
					}

					break;
					
			#endregion
			#region Wait Stage
					
				case Stage.Wait: // stay on the point

					// When the idle time runs out, tiredness grows by Random.value. Above
					// MAX_TIREDNESS (0.75) the stranger goes to rest; otherwise the None stage
					// picks another wander point. Example: 0.3 then 0.6 totals 0.9, so the second
					// wait ends in a rest.
					if ( waitTimer <= 0f ) // time is gone
					{
						tiredness += Random.value;

						if ( tiredness > MAX_TIREDNESS ) // we were waiting too much, it's time to take a rest
						{
							CampPoint campPoint = zone.GetClosestCampPoint( wastelander.position );

							if ( campPoint != null )
							{
								if ( Utils.IsRangeLow( campPoint.position, wastelander.position, campPoint.radius ) )
								{
									Rest( campPoint );
								}
								else
								{
									keyPoint = campPoint;
									SetStage( Stage.Follow );
									wastelander.movement.Move( keyPoint.position );
								}
							}
						}
						else
						{
							SetStage( Stage.None );
						}
					}
					else
					{
						if ( rotateTimer <= 0f )
						{
							rotateTimer = rotateTime.random;

							// Mathf.Sign of Random.value minus 0.5 gives +1 or -1, so the look
							// target is the current forward turned left or right around the Y axis
							// by a random ratateAngle value, e.g. -40 degrees. The next turn waits
							// for a fresh rotateTime delay.
							wastelander.Look( wastelander.position + Quaternion.Euler( 0f, Mathf.Sign( Random.value - 0.5f ) * ratateAngle.random, 0f ) * wastelander.forward );
						}
						else
						{
							rotateTimer -= deltaTime;
						}

						waitTimer -= deltaTime; // wait up
					}

					break;
					
			#endregion
			#region Rest Stage

				case Stage.Rest: // stay on the point

					// Rest reuses waitTimer, armed from restTime. While below full, health rises
					// by 2f × deltaTime each update. When the timer ends, tiredness is cleared and
					// the search restarts from None.
					if ( waitTimer > 0f )
					{
						waitTimer -= deltaTime;

						if ( wastelander.healthRate < 1f )
						{
							wastelander.RestoreHealth( 2f * deltaTime );
						}

						if ( waitTimer <= 0f )
						{
							tiredness = 0f;

							wastelander.Warm( false );

							SetStage( Stage.None );
						}
					}

					break;
					
			#endregion
			#region Focus Stage
					
				case Stage.Focus: // stay focused waiting for focus to be removed

					if ( Utils.IsRangeHigh( hero.position, focusPoint, 1f ) )
					{
						RestoreStage();

						// Entering Focus from Rest switched warming off, so it is restarted here
						// facing keyPoint. Without a keyPoint the unit returns to None.
						if ( stage == Stage.Rest )
						{
							if ( keyPoint != null )
							{
								wastelander.Look( keyPoint.position );
								wastelander.Warm( true );
							}
							else
							{
								SetStage( Stage.None );
							}
						}
					}

					break;
			#endregion
		}
	}
	void SetStage( Stage value, bool savePreviuos = false )
	{
		if ( value != stage )
		{
			if ( savePreviuos )
				previousStage = stage;

			stage = value;
		}
	}
	void RestoreStage()
	{
		// previousStage is set only by saved switches into Focus, so from Focus this returns to
		// the stage held before focus. When the two match, None is used instead.
		if ( stage == previousStage )
		{
			SetStage( Stage.None );
		}
		else
		{
			SetStage( previousStage );
		}
	}
	public override Dialog GetDialog( Player player )
	{
		// While the side quest exists and is not completed, its dialog replaces defaultDialog.
		return quest != null && !quest.completed ? quest.dialog.Instantiate( player, this ) : defaultDialog.Instantiate( player, this );
	}
	void Wait()
	{
		wastelander.movement.Stop();

		SetStage( Stage.Wait );
		
		waitTimer = waitTime.random;
	}
	void Rest( CampPoint point )
	{
		wastelander.movement.Stop();
		wastelander.Aim( point.position );
		wastelander.Warm( true );

		SetStage( Stage.Rest );
		
		waitTimer = restTime.random;
	}
}
