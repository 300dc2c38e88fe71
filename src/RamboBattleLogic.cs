/*
 * Turn logic that fights in the open: after any queued commands it closes to weapon range and
 * attacks at once in melee. With a ranged weapon it either advances until the ammo-based minimum
 * hit chance is met or, when already above it, spends the movement left after reserving attacks on
 * a path to the best hit chance before attacking. Init draws minAttackDistance once from
 * minAttackRange.
 */
using UnityEngine;

/// <summary>
/// Custom battle logic that attacks head-on
/// </summary>
public class RamboBattleLogic : BattleBehaviourLogic
{
    private float minAttackDistance;

    public Interval minAttackRange = new Interval(0.2f, 0.4f);

    /// <summary>
    /// Called before begin behaviour logic
    /// </summary>
    public override void Init(BattleBehaviour battleBehaviour, Wastelander wastelander, Unit target)
    {
        base.Init(battleBehaviour, wastelander, target);

        minAttackDistance = minAttackRange.random;
    }

    /// <summary>
    /// Called during turn behaviour
    /// </summary>
    public override bool UpdateLogic(Wastelander wastelander, Unit target, int actionPoints)
    {
        if (commands.Count > 0)
        {
            return base.UpdateLogic(wastelander, target, actionPoints);
        }

        var weapon = wastelander.weapon;

        if (Utils.IsRangeLow(wastelander.position, target.position, weapon.range))
        {
            if (weapon.melee)
            {
                return battleBehaviour.Attack(target);
            }

            var minHitChance = GetMinHitChance(wastelander, target);
            var currentHitChance = weapon.GetHitChance(wastelander.position, target, wastelander.weaponSkill);

            if (currentHitChance < minHitChance)
            {
                // All action points go to movement here, since reaching an acceptable chance comes
                // before keeping attacks in reserve; the path stops at the first point whose
                // chance exceeds minHitChance.
                var path = GetPointWithMinHitChance(wastelander, target, minHitChance, battleBehaviour.GetMovementPoints(actionPoints));
                if (battleBehaviour.Move(path))
                {
                    return true;
                }

                // When Move returns false, any nonzero chance still gets an attack; zero returns
                // false.
                return currentHitChance > 0 ? battleBehaviour.Attack(target) : false;
            }
            else
            {
                var attackCount = GetAttackCount(weapon, actionPoints);

                var movementPoints = battleBehaviour.GetMovementPoints(actionPoints - attackCount * weapon.requiredPoints);

                if (movementPoints > 0)
                {
                    // The approach never comes within weapon.range times minAttackDistance of the
                    // target, 2 to 4 for range 10.
                    var path = GetPointWithMaxHitChance(wastelander, target, currentHitChance, movementPoints, weapon.range * minAttackDistance);
                    if (battleBehaviour.Move(path))
                    {
                        return true;
                    }
                }

                return battleBehaviour.Attack(target);
            }
        }
        else
        {
            return battleBehaviour.Move(map.GetPathToTarget(wastelander.position, target.position, weapon.range));
        }
    }
}
