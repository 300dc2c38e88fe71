/*
 * Battle logic that keeps a wastelander heading for a chosen point away from its target and fires
 * when the target is in weapon range. The helper supplies the point: a secure point when peaceful,
 * a bandits point otherwise. It is picked at Init and re-picked at turn start once reached.
 * UpdateLogic runs queued commands first, then attacks or walks toward the point. Below a randomly
 * drawn health threshold, it queues a retreat path before attacking.
 */
using System.Collections.Generic;
using UnityEngine;

public class SurvivalBattleLogic : BattleBehaviourLogic
{
    public bool peaceful;

    /// <summary>
    /// Bounds for the health fraction below which the unit retreats after attacking; one value is
    /// drawn per Init.
    /// </summary>
    public Interval minHealthRange = new Interval(0.0f, 0.75f);

    private Vector3 destinationPoint;

    private float minHealthRate;

    public override void Init(BattleBehaviour battleBehaviour, Wastelander wastelander, Unit target)
    {
        base.Init(battleBehaviour, wastelander, target);

        if (peaceful)
        {
            destinationPoint = helper.GetSecurePoint(wastelander.position, target.position, battleBehaviour.aggroDistance);
        }
        else
        {
            destinationPoint = helper.GetBanditsPoint(wastelander.position, target.position, battleBehaviour.aggroDistance);
        }

        minHealthRate = minHealthRange.random;
    }

    public override bool StartTurn(Wastelander wastelander, Unit target, int actionPoints)
    {
        // Once the unit is within aggroDistance of its point, a new point is picked from the
        // current positions.
        if (Utils.IsRangeLow(wastelander.position, destinationPoint, battleBehaviour.aggroDistance))
        {
            if (peaceful)
            {
                destinationPoint = helper.GetSecurePoint(wastelander.position, target.position, battleBehaviour.aggroDistance);
            }
            else
            {
                destinationPoint = helper.GetBanditsPoint(wastelander.position, target.position, battleBehaviour.aggroDistance);
            }
        }

        // Commands left from the previous turn are dropped.
        commands.Clear();

        // Reports whether the target is within aggroDistance.
        return Utils.IsRangeLow(wastelander.position, target.position, battleBehaviour.aggroDistance);
    }

    public override bool UpdateLogic(Wastelander wastelander, Unit target, int actionPoints)
    {
        // Queued commands, such as the retreat path added below, take precedence over new
        // decisions.
        if (commands.Count > 0)
        {
            return base.UpdateLogic(wastelander, target, actionPoints);
        }

        if (Utils.IsRangeLow(wastelander.position, target.position, wastelander.weapon.range))
        {
            int attackCount = GetAttackCount(wastelander.weapon, actionPoints);

            // With more than one attack available and health below minHealthRate, the retreat path
            // is queued and then one attack is made, so the next call follows the path. Example:
            // minHealthRate 0.4 and healthRate 0.3 queue the retreat.
            if (attackCount > 1)
            {
                if (wastelander.healthRate < minHealthRate)
                {
                    List<Vector3> path = map.GetPath(wastelander.position, destinationPoint, 0.5f);

                    if (path.Count > 0)
                    {
                        AddCommand(path);
                    }
                }

                return battleBehaviour.Attack(target);
            }
            
            if (attackCount > 0)
            {
                return battleBehaviour.Attack(target);
            }
        }

        // Out of range or without an attack available, the unit moves toward destinationPoint, not
        // toward the target.
        return battleBehaviour.Move(map.GetPath(wastelander.position, destinationPoint, 0.5f));
    }
}
