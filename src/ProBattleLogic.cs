/*
 * Turn logic for a unit that prefers fighting from map covers. StartTurn keeps or replaces
 * optimalCover: melee drops it, a cover another zone member now holds or whose attack point is out
 * of range is dropped, and GetCover picks a new one. UpdateLogic drains queued commands, then
 * heads for the cover's attack point and attacks once within 0.5 of it. Without a cover, or when
 * that move returns false, it closes range, advances until the ammo-based minimum hit chance is
 * met, or spends leftover movement toward its comrades' average position or a better firing point
 * before attacking.
 */
using UnityEngine;

/// <summary>
/// Custom battle logic that uses covers
/// </summary>
public class ProBattleLogic : BattleBehaviourLogic
{
    private float minAttackDistance;

    /// <summary>
    /// This factor times weapon range is the distance inside which GetPointWithMaxHitChance stops
    /// approaching.
    /// </summary>
    public Interval minAttackRange = new Interval(0.2f, 0.4f);

    /// <summary>
    /// Carried across turns; set only by Init and StartTurn.
    /// </summary>
    ObstacleCover optimalCover;

    /// <summary>
    /// Called before begin behaviour logic
    /// </summary>
    public override void Init(BattleBehaviour battleBehaviour, Wastelander wastelander, Unit target)
    {
        base.Init(battleBehaviour, wastelander, target);

        optimalCover = null;
        minAttackDistance = minAttackRange.random;
    }

    /// <summary>
    /// Called when turn start
    /// </summary>
    public override bool StartTurn(Wastelander wastelander, Unit target, int actionPoints)
    {
        if (wastelander.weapon.melee)
        {
            optimalCover = null;
        }
        else
        {
            if (optimalCover != null)
            {
                // Dropped only when this unit is outside the cover and some zone member is inside
                // it.
                if (!optimalCover.Contains(wastelander.position) && CheckComradesInCover(optimalCover))
                {
                    optimalCover = null;
                }
                else
                {
                    var attackPoint = optimalCover.GetAttackPoint(target.position);
                    // The attack point depends on the target's position, so a kept cover is also
                    // dropped once that point falls outside weapon range of the target.
                    if (Utils.IsRangeHigh(attackPoint, target.position, wastelander.weapon.range))
                    {
                        optimalCover = null;
                    }
                }
            }

            if (optimalCover == null)
            {
                // Half a unit of margin keeps the chosen cover and its attack point inside weapon
                // range.
                optimalCover = GetCover(wastelander.position, target.position, wastelander.weapon.range - 0.5f);
            }
        }

        return true;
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

        if (optimalCover != null)
        {
            var attackPoint = optimalCover.GetAttackPoint(target.position);

            // Within 0.5 of the attack point counts as arrived; a Move that returns false falls
            // through to the logic below.
            if (Utils.IsDistanceLow(attackPoint, wastelander.position, 0.5f))
            {
                return battleBehaviour.Attack(target);
            }

            var path = map.GetPath(wastelander.position, attackPoint, 0.5f);
            if (battleBehaviour.Move(path))
            {
                return true;
            }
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

            // GetMinHitChance lowers the bar when ammo is plentiful: target health 30 and average
            // damage 10 need 4 shots; 2 rounds give Lerp(0.75, 0.25, 0.5) = 0.5, while 4 or more
            // give 0.25.
            if (currentHitChance < minHitChance)
            {
                // If hit chance is less than need - move to target with max movement point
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
                var reservedActionPoint = attackCount * weapon.requiredPoints;
                var movementPoints = battleBehaviour.GetMovementPoints(actionPoints - reservedActionPoint);

                if (movementPoints > 0)
                {
                    // Check for pretty safe position
                    var goodPoint = ComradesSupportPoint(wastelander, target);

                    // ComradesSupportPoint returns the unit's own position when no zone member is
                    // out of range, which selects the else branch.
                    if (goodPoint != wastelander.position)
                    {
                        if (weapon.GetHitChance(goodPoint, target, wastelander.weaponSkill) > weapon.GetHitChance(wastelander.position, target, wastelander.weaponSkill))
                        {
                            var path = map.GetPath(wastelander.position, goodPoint, 0.5f);
                            if (path.Count > movementPoints)
                            {
                                // The path to the support point is cut to its first movementPoints
                                // points so the reserved attacks stay affordable.
                                path = path.GetRange(0, movementPoints);
                            }

                            if (battleBehaviour.Move(path))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        var path = GetPointWithMaxHitChance(wastelander, target, currentHitChance, movementPoints, weapon.range * minAttackDistance);
                        if (battleBehaviour.Move(path))
                        {
                            return true;
                        }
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

    /// <summary>
    /// Get better cover for attack target
    /// </summary>
    private ObstacleCover GetCover(Vector3 point, Vector3 target, float range)
    {
        ObstacleCover result = null;
        ObstacleCover[] covers = map.covers;
        // Direction from the target to this unit; its dot with each attack-point direction
        // measures how close a cover is to the unit's own side. maxDot starting at 0 admits only
        // covers with a positive dot, and null is returned when none qualifies.
        Vector3 direction = (point - target).normalized;
        float maxDot = 0f;
        for (int i = 0; i < covers.Length; i++)
        {
            ObstacleCover obstacleCover = covers[i];
            // Covers out of range or already occupied are skipped, as are those whose attack point
            // is out of range or fails map.CheckPoint.
            if (Utils.IsRangeLow(obstacleCover.position, target, range) && !CheckComradesInCover(obstacleCover))
            {
                Vector3 attackPoint = obstacleCover.GetAttackPoint(target);
                if (Utils.IsRangeLow(attackPoint, target, range) && map.CheckPoint(attackPoint, 0.5f))
                {
                    float dot = Vector3.Dot(direction, (attackPoint - target).normalized);
                    if (dot > maxDot)
                    {
                        maxDot = dot;
                        result = obstacleCover;
                    }
                }
            }
        }

        return result;
    }

    private bool CheckComradesInCover(ObstacleCover cover)
    {
        // True when any wastelander in this unit's zone stands inside the cover.
        var list = battleBehaviour.GetWastlandersInZone();
        for (int i = 0; i < list.Count; i++)
        {
            if (cover.Contains(list[i].position))
            {
                return true;
            }
        }

        return false;
    }

    private Vector3 ComradesSupportPoint(Wastelander wastelander, Target target)
    {
        var wastelanders = battleBehaviour.GetWastlandersInZone();
        var point = Vector3.zero;
        var count = 0;

        for (int i = 0; i < wastelanders.Count; i++)
        {
            var w = wastelanders[i];
            // Averages the members still out of their own weapon range of the target: two at
            // (0,0,10) and (4,0,10) give (2,0,10).
            if (Utils.IsRangeHigh(w.position, target.position, w.weapon.range))
            {
                point = point + w.position;
                count++;
            };
        }

        return count > 0 ? point / count : wastelander.position;
    }
}
