/*
 * Runs a scavenger's loop: walk to a point, scavenge for a timed spell, sell surplus loot at a
 * trade point, and rest at a camp when tired. UpdateBehaviour drives this as a stage machine. The
 * helpers Scavenge, Trade, Rest and None stop movement, start the matching animation, arm timer
 * and switch stage, while keyPoint holds the current target. Zone must be supplied by OnInitInZone
 * before Init or the None stage runs, because both query it. Dialog and focus store the stage in
 * previousStage, and the Focus case restores it and restarts whichever animation was switched off.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScavengerBehaviour : WastelanderBehaviour
{
	const float MAX_TIREDNESS = 0.75f;

	public enum Stage
	{
		None,
		Follow,
		Scavenge,
		Trade,
		Rest,
		Focus
	}

	public Stage stage = Stage.None;
	
	public Interval scavengeTime;
	public Interval tradeTime;
	public Interval restTime;
	
	public KeyPoint keyPoint;			// scavenge, trade or rest point

	public int credits = 0;

	public Dialog defaultDialog	= null;
	public Dialog waryDialog	= null;

	public int	minUnnecessaryItems		= 1;
	public int	maxUnnecessaryItems		= 4;

	public int	maxItemsCount			= 10;

	public int	minReputation			= -5;

	Zone zone	= null;

	/// <summary>
	/// tiredness grows by Random.value (0 to 1) after each finished scavenge and is cleared only
	/// when a rest completes. Above MAX_TIREDNESS the unit heads for a camp. Example: 0.4 then 0.5
	/// totals 0.9, which exceeds 0.75.
	/// </summary>
	float		tiredness		= 0f;
	float		timer			= 0f;
	Vector3		focusPoint		= default( Vector3 );
	Stage		previousStage	= Stage.None;

	bool				isInformationProvided	= false;
	ItemLocationInfo	itemLocationInfo		= null;

	public override void Init( WastelanderController controller )
	{
		base.Init( controller );

		wastelander.movement.SetUseNavMeshAgent( true );
		wastelander.UnequipWeapon();
		wastelander.view.miniMapPoint.SetDefaultColor();

		// A wounded scavenger starts by going to the nearest camp so the Rest stage can heal it.
		// If there is no camp, it goes straight to scavenging.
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
					wastelander.movement.Move( campPoint.position );
				}
			}
			else
			{
				None();
			}
		}
		else
		{
			None();
		}
	}
	public override Dialog GetDialog( Player player )
	{
		// Reputation must be strictly above minReputation. At the default of -5, a player with
		// exactly -5 gets waryDialog.
		return player.reputation > minReputation ? defaultDialog.Instantiate( player, this ) : waryDialog.Instantiate( player, this );
	}
	public override ItemLocationInfo GetItemLocationInfo()
	{
		// The 50% roll happens once and is cached, so repeated calls return the same answer until
		// OnSleep clears isInformationProvided.
		if ( !isInformationProvided )
		{
			if ( Random.value < 0.5f )
				itemLocationInfo = scenario.GetItemLocationInfo( position );
			else
				itemLocationInfo = null;

			isInformationProvided = true;
		}

		return itemLocationInfo;
	}
	public override void OnInitInZone( Zone zone )
	{
		this.zone = zone;
	}
	public override void Release( WastelanderController controller )
	{
		// Switches off the scavenge or warm animation belonging to the current stage before the
		// base release runs.
		if ( stage == Stage.Scavenge )
			wastelander.Scavenge( false );
		else if ( stage == Stage.Rest )
			wastelander.Warm( false );

		base.Release( controller );
	}
	public override void UpdateBehaviour( float deltaTime )
	{
		switch ( stage )
		{
			#region None Stage
			
				case Stage.None: // find a point to scavenge or rest
					
					ScavengePoint point = zone.GetScavengePoint( wastelander.position );

					if ( point != null )
					{
						point.ResetProgress();

						if ( Utils.IsRangeLow( point.position, wastelander.position, point.radius ) )
						{
							Scavenge( point );
						}
						else
						{
							keyPoint = point;
							SetStage( Stage.Follow );
							wastelander.movement.Move( keyPoint.position );
						}
					}
				
					break;

			#endregion
			#region Follow Stage

				case Stage.Follow: // move to a scavenge, trade or rest point
					
					if ( Utils.IsRangeLow( keyPoint.position, wastelander.position, keyPoint.radius ) ) // we came to a scavenge, trade or rest point
					{
						if ( keyPoint as ScavengePoint != null )
						{
							Scavenge( (ScavengePoint)keyPoint );
						}
						else if ( keyPoint as TradePoint != null )
						{
							Trade( (TradePoint)keyPoint );
						}
						else if ( keyPoint as CampPoint )
						{
							Rest( (CampPoint)keyPoint );
						}
						else
						{
							None();
						}
					}
					else if ( Utils.IsRangeHigh( wastelander.movement.destinationPoint, keyPoint.position, keyPoint.radius ) ) // the player has just altered a point for example move a trade point
					{
						wastelander.movement.Move( keyPoint.position );
					}

					break;

			#endregion
			#region Scavenge Stage

				case Stage.Scavenge: // scavenge on the scavenge point
					
					// The countdown runs only while timer is positive. On the update it reaches
					// zero, scavenging ends and the next stage is chosen in this order: trade if
					// there is enough surplus, rest if tired, otherwise look for a new point.
					if ( timer > 0f )
					{
						timer -= deltaTime;

						if ( timer <= 0f )
						{
							wastelander.Scavenge( false );

							// add an item on the scavenge point

							Item item = ( keyPoint as ScavengePoint ).GetRandomItem();

							if ( item != null )
							{
								wastelander.AddItem( item.Instantiate() );
							}

							// we've been finding for some time, take a rest

							tiredness += Random.value;

							// get list of unnecessary items
								
							List<Item> unnecessaryItems = GetUnnecessaryItems();

							// unnecessary items enough for trading

							if ( unnecessaryItems.Count >= Random.Range( minUnnecessaryItems, maxUnnecessaryItems ) )
							{
								// Integer Random.Range excludes its maximum, so with the defaults
								// of 1 and 4 the surplus needed is 1 to 3 items, rolled anew each
								// time.
								TradePoint tradePoint = zone.GetTradePoint( wastelander.position );

								if ( tradePoint != null && tradePoint.trader != null )
								{
									if ( Utils.IsRangeLow( tradePoint.position, wastelander.position, tradePoint.radius ) )
									{
										Trade( tradePoint );
									}
									else
									{
										keyPoint = tradePoint;
										SetStage( Stage.Follow );
										wastelander.movement.Move( keyPoint.position );
									}
								}
								else
								{
									// remove the last items

									for ( int i = wastelander.inventory.itemsCount - maxItemsCount; i > 0 && unnecessaryItems.Count > 0; i-- )
									{
										// The loop bound is the item count above maxItemsCount,
										// read once. With 13 items and a cap of 10, up to 3 random
										// surplus items are discarded, fewer if the surplus list
										// runs out first, and none at 10 or fewer.
										Item unnecessaryItem = unnecessaryItems[Random.Range( 0, unnecessaryItems.Count )];

										wastelander.RemoveItem( unnecessaryItem );
										unnecessaryItems.Remove( unnecessaryItem );

										// The item is taken out of the inventory and the list
										// first, then Remove is called on the item itself.
										unnecessaryItem.Remove();
									}

									None();
								}
							}
							else if ( tiredness > MAX_TIREDNESS )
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
										wastelander.movement.Move( campPoint.position );
									}
								}
								else
								{
									None();
								}
							}
							else
							{
								None();
							}
						}
					}

					break;

			#endregion
			#region Trade Stage

				case Stage.Trade: // wait until the trade will be complete
					
					if ( timer > 0f )
					{
						timer -= deltaTime;

						if ( timer <= 0f )
						{
							None();
						}
					}

					break;

			#endregion
			#region Rest Stage

				case Stage.Rest: // wait until rest will be complete
					
					if ( timer > 0f )
					{
						timer -= deltaTime;

						// While below full health, the unit regains 2f × deltaTime each update,
						// e.g. 0.1 on a 0.05 s frame, until the rest timer ends.
						if ( wastelander.healthRate < 1f )
						{
							wastelander.RestoreHealth( 2f * deltaTime );
						}

						if ( timer <= 0f ) // rest has been limited
						{
							wastelander.Warm( false );

							tiredness = 0f;

							None();
						}
					}

					break;

			#endregion
			#region Focus Stage

				case Stage.Focus: // stay focused, waiting for focus to be removed
					
					if ( Utils.IsRangeHigh( hero.position, focusPoint, 1f ) )
					{
						RestoreStage();

						// Entering Focus switched the scavenge or warm animation off, so it is
						// restarted here facing keyPoint. A missing keyPoint sends the unit to
						// None.
						if ( stage == Stage.Scavenge )
						{
							if ( keyPoint != null )
							{
								wastelander.Look( keyPoint.position );
								wastelander.Scavenge( true );
							}
							else
							{
								None();
							}
						}
						else if ( stage == Stage.Rest )
						{
							if ( keyPoint != null )
							{
								wastelander.Look( keyPoint.position );
								wastelander.Warm( true );
							}
							else
							{
								None();
							}
						}
					}

					break;

			#endregion
		}
	}
	List<Item> GetUnnecessaryItems()
	{
		// Collects the items the scavenger may sell or drop. That is everything except quest
		// items, the weapon the controller picks as optimal, medkits and, when that weapon is
		// ranged, ammo of its ammoType. With a melee weapon or no weapon, all ammo counts as
		// surplus.
		List<Item>	unnecessaryItems	= new List<Item>();
		List<Item>	items				= wastelander.GetItems();

		Weapon		optimalWeapon	= controller.GetOptimalWeapon( wastelander.GetItems<Weapon>() );
		RangeWeapon	rangeWeapon		= optimalWeapon as RangeWeapon;

		for ( int i = 0; i < items.Count; i++ )
		{
			Item item = items[i];

			if ( item.quest || item == optimalWeapon ) // dont trade this item
				continue;
			
			if ( item as MedKit != null ) // dont trade medkits
				continue;

			if ( rangeWeapon == null ) // we use a melee weapon
			{
				unnecessaryItems.Add( item );
			}
			else // we use a range weapon
			{
				Ammo ammo = item as Ammo;

				if ( ammo == null || ammo.ammoType != rangeWeapon.ammoType ) // dont trade our's ammo
				{
					unnecessaryItems.Add( item );
				}
			}
		}

		return unnecessaryItems;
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
		if ( stage == previousStage )
		{
			SetStage( Stage.None );
		}
		else
		{
			SetStage( previousStage );
		}
	}
	void Scavenge( ScavengePoint point )
	{
		keyPoint = point;

		wastelander.movement.Stop();
		wastelander.Aim( point.position );
		wastelander.Scavenge( true );

		timer = scavengeTime.random;

		SetStage( Stage.Scavenge );
	}
	void Trade( TradePoint point )
	{
		// Uses the same surplus rule the Scavenge stage used to decide on trading. Every listed
		// item leaves the inventory, and the value point.Sell returns is added to credits.
		List<Item> unnecessaryItems = GetUnnecessaryItems();

		// remove the unnecessary items

		for ( int i = 0; i < unnecessaryItems.Count; i++ )
		{
			wastelander.RemoveItem( unnecessaryItems[i] );
		}

		// add credits

		credits += point.Sell( wastelander.position, unnecessaryItems );

		// start trading

		wastelander.movement.Stop();
		wastelander.Aim( point.position );

		timer = tradeTime.random;

		SetStage( Stage.Trade );
	}
	void Rest( CampPoint point )
	{
		wastelander.movement.Stop();
		wastelander.Warm( true );
		wastelander.Aim( point.position );

		timer = restTime.random;

		SetStage( Stage.Rest );
	}
	void None()
	{
		// Clearing the target makes the None stage pick a fresh scavenge point on the next update.
		keyPoint = null;

		SetStage( Stage.None );
	}
	
	public override void OnDialogInit( Hero hero )
	{
		// Only the animation tied to the current stage is stopped. The unit then faces the hero,
		// and Focus records the stage to return to.
		if ( stage == Stage.Scavenge )
			wastelander.Scavenge( false );
		else if ( stage == Stage.Rest )
			wastelander.Warm( false );

		wastelander.movement.Stop();
		wastelander.Aim( hero.position );

		focusPoint = hero.position;

		SetStage( Stage.Focus, true );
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
	public override void OnSleep( bool value )
	{
		if ( value )
		{
			// Sleeping clears the cached answer, so GetItemLocationInfo rolls again after waking.
			// The running action is paused, and on waking scavenging or warming resumes, while
			// Follow movement is not restarted here.
			isInformationProvided = false;

			// stop current action

			if ( stage == Stage.Scavenge )
			{
				wastelander.Scavenge( false );
			}
			else if ( stage == Stage.Follow )
			{
				wastelander.movement.Stop();
			}
			else if ( stage == Stage.Rest )
			{
				wastelander.Warm( false );
			}
		}
		else
		{
			if ( stage == Stage.Scavenge )
			{
				wastelander.Scavenge( true );
			}
			else if ( stage == Stage.Rest )
			{
				wastelander.Warm( true );
			}
		}
	}
	public override void OnWeaponAvailable( Weapon weapon )
	{
		// do nothing
	}
	public override void OnFocusSet( Hero hero )
	{
		// Focus is taken only when the hero passes the IsRangeLow test against interactionRadius.
		// Otherwise the call changes nothing.
		if ( Utils.IsRangeLow( hero.position, wastelander.position, wastelander.interactionRadius ) )
		{
			if ( stage == Stage.Follow )
			{
				wastelander.movement.Stop();
			}
			else if ( stage == Stage.Scavenge )
			{
				wastelander.Scavenge( false );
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
}
