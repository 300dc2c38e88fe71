/*
 * Runs a stationary trader that swaps items. GetItemExchangeInfo asks for requireCount of
 * requireItem in return for one exchangeItem. ExchangeItems consumes the handed items and gives
 * back something from the wastelander's own inventory. Like the trader, it offers the first
 * available quest and keeps its minimap point hidden until the minimap controller reports its
 * position visible.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrashmasterBehaviour : WastelanderBehaviour
{
	public Dialog defaultDialog	= null;

	public List<Quest> quests;

	public Item requireItem;
	public int requireCount;

	public Item exchangeItem;

    MiniMapPoint    miniMapPoint    = null;

	public override void Init( WastelanderController controller )
	{
		base.Init( controller );

		wastelander.movement.SetUseNavMeshAgent( false );

        MiniMapController miniMapManager = MiniMapController.Find();

        if ( miniMapManager != null )
        {
            miniMapPoint = wastelander.view.miniMapPoint;

            if ( miniMapManager.GetVisibility( wastelander.position ) )
            {
                miniMapPoint.show = true;
            }
            else
            {
                miniMapPoint.show = false;
                // Subscribed only while hidden. The handler shows the point and detaches itself
                // once visibility is reported.
                miniMapManager.onVisibilityUpdated += OnVisibilityUpdated;
            }
        }
	}
    void OnVisibilityUpdated( MiniMapController miniMapController )
    {
        if ( miniMapController.GetVisibility( position ) )
        {
            miniMapPoint.show = true;
            miniMapController.onVisibilityUpdated -= OnVisibilityUpdated;
        }
    }
    public override void OnDialogInit( Hero hero )
    {
        wastelander.Aim( hero.position );
    }
	public override Dialog GetDialog( Player player )
	{
		return defaultDialog.Instantiate( player, this );
	}
	public override Quest GetAvailableQuest()
	{
		for ( int i = 0; i < quests.Count; i++ )
		{
			// The first quest in list order that passes CheckAviability for the player is offered.
			if ( quests[i].CheckAviability( player ) )
			{
				return quests[i];
			}
		}

		return null;
	}
	public override Item.ExchangeInfo GetItemExchangeInfo()
	{
		return new Item.ExchangeInfo( requireItem, requireCount, exchangeItem, 1 );
	}
	public override Item ExchangeItems( List<Item> list )
	{
		// Remove is called on every handed item. The result is then a random item taken out of the
		// wastelander's inventory, where integer Random.Range excludes Count so any index is
		// valid, or null when the inventory is empty.
		for ( int i = 0; i < list.Count; i++ )
		{
			list[i].Remove();
		}

		// exchange

		List<Item> items = wastelander.inventory.GetItems();

		if ( items.Count > 0 )
		{
			Item item = items[Random.Range( 0, items.Count )];

			wastelander.RemoveItem( item );

			return item;
		}

		return null;
	}
	public override void OnArmorAvailable( Armor armor )
    {
        // do nothing
    }
    public override void OnWeaponAvailable( Weapon weapon )
    {
        // do nothing
    }
    public override void OnFocusSet( Hero hero )
	{
		if ( Utils.IsRangeLow( hero.position, wastelander.position, wastelander.interactionRadius ) )
		{
			wastelander.Look( hero.position );
            wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Focus);
        }
	}
}
