/*
 * Keeps a trader standing in place with NavMeshAgent off, offering its dialog and the first
 * available quest from its list. Its minimap point stays hidden until the minimap controller
 * reports its position visible. Init subscribes to onVisibilityUpdated, and the handler shows the
 * point and unsubscribes, as OnDestroy also does. Focus only turns the trader toward a nearby
 * hero.
 */
using UnityEngine;
using System.Collections.Generic;

public class TraderBehaviour : WastelanderBehaviour
{
    [Header("Trader behaviour")]
    public Dialog defaultDialog	= null;

    public List<Quest> quests;

    MiniMapPoint	miniMapPoint	= null;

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
    void OnDestroy()
    {
        MiniMapController miniMapManager = MiniMapController.Find();

        if ( miniMapManager != null )
        {
            // Detaching here keeps the controller's event from calling this handler after the
            // trader is destroyed while still hidden.
            miniMapManager.onVisibilityUpdated -= OnVisibilityUpdated;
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
        // Quests are checked in list order, so the earliest one whose CheckAviability passes for
        // the player is returned. The result is null when none passes.
        for ( int i = 0; i < quests.Count; i++ )
        {
            Quest quest = quests[i];

            if ( quest.CheckAviability( player ) )
            {
                return quest;
            }
        }

        return null;
    }
    public override void OnFocusSet( Hero hero )
    {
        if ( Utils.IsRangeLow( hero.position, wastelander.position, wastelander.interactionRadius ) )
        {
            wastelander.Look( hero.position );
        }
    }
    /// <summary>
    /// Empty overrides, so offered armor and weapons get no reaction from this behaviour.
    /// </summary>
    public override void OnArmorAvailable( Armor armor )
    {
        // do nothing
    }
    public override void OnWeaponAvailable( Weapon weapon )
    {
        // do nothing
    }
}
