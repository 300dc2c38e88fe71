/*
 * Sets a boss-type wastelander up with nav-mesh movement and its best weapon, and picks its dialog
 * by reputation. A player above negativeReputation gets positiveDialog; a player equal to or below
 * it gets negativeDialog.
 */
using UnityEngine;

public class BossCutSceneBehaviour : WastelanderBehaviour
{
    public Dialog positiveDialog;
    public Dialog negativeDialog;
    public int negativeReputation;

    public override void Init(WastelanderController controller)
    {
        base.Init(controller);

        wastelander.movement.SetUseNavMeshAgent(true);
        controller.EquipOptimalWeapon();
    }

    public override Dialog GetDialog(Player player)
    {
        return player.reputation > negativeReputation ? positiveDialog.Instantiate(player, this) : negativeDialog.Instantiate(player, this);
    }
}
