/*
 * Turn logic for a companion that keeps a preferred standoff distance from its target. Init draws
 * a random factor from minAttackRange; multiplied by weapon range it gives the distance below
 * which the unit backs off. Each UpdateLogic call first drains queued commands, then closes to
 * weapon range, attacks in melee, backs off, or repositions for a better hit chance with the
 * movement left after reserving attacks; with zero hit chance it moves to a point whose chance
 * beats GetMinHitChance. Both GetPointWithBetterRange overloads pick a reachable point on a circle
 * around the target, searched in the order GetPointsAround gives.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Custom battle logic for Kemper companion
/// </summary>
public class KemperBattleBehaviour : BattleBehaviourLogic
{
    /// <summary>
    /// Extra distance added to the standoff range when repositioning, so the chosen point does not
    /// sit right at the back-off threshold.
    /// </summary>
    private const float BUFFER_RANGE = 1f;

    private float minAttackDistance;

    public Interval minAttackRange = new Interval(0.5f, 0.8f);

    /// <summary>
    /// Called before begin behaviour logic
    /// </summary>
    public override void Init(BattleBehaviour battleBehaviour, Wastelander wastelander, Unit target)
    {
        base.Init(battleBehaviour, wastelander, target);

        // Drawn once per Init, so the standoff factor stays fixed until the next Init and varies
        // between units.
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

            var currentHitChance = wastelander.weapon.GetHitChance(wastelander.position, target, wastelander.weaponSkill);
            if (currentHitChance > 0f)
            {
                var attackCount = GetAttackCount(weapon, actionPoints);
                // Range 10 with factor 0.6 gives 6; closer than that the unit backs off.
                var minAttackRange = wastelander.weapon.range * minAttackDistance;
                
                if (Utils.IsRangeLow(wastelander.position, target.position, minAttackRange))
                {
                    // With two or more attacks affordable, the retreat is queued and the attack
                    // happens now, so the queued move runs on a later UpdateLogic through the base
                    // class; with one attack it moves first and attacks only if Move returns
                    // false.
                    if (attackCount > 1)
                    {
                        var betterPath = GetPointWithBetterRange(wastelander.position, target.position, minAttackRange);
                        if (betterPath.Count > 0)
                        {
                            AddCommand(betterPath);
                        }

                        return battleBehaviour.Attack(target);
                    }
                    else
                    {
                        var betterPath = GetPointWithBetterRange(wastelander.position, target.position, minAttackRange);
                        if (battleBehaviour.Move(betterPath))
                        {
                            return true;
                        }

                        return battleBehaviour.Attack(target);
                    }
                }
                else
                {
                    // Movement uses only the action points left after reserving attacks: 10 points
                    // with requiredPoints 4 reserve 8 for 2 attacks and leave 2 for
                    // GetMovementPoints.
                    var movementPoints = battleBehaviour.GetMovementPoints(actionPoints - attackCount * weapon.requiredPoints);
                    if (movementPoints > 0)
                    {
                        // The path ends at the point with the highest hit chance above the current
                        // one and never enters within standoff range plus BUFFER_RANGE of the
                        // target.
                        var path = GetPointWithMaxHitChance(wastelander, target, currentHitChance, movementPoints, minAttackRange + BUFFER_RANGE);
                        if (battleBehaviour.Move(path))
                        {
                            return true;
                        }
                    }
                }

                return battleBehaviour.Attack(target);
            }
            else
            {
                // A zero hit chance while in range means moving to a point judged against the
                // ammo-based minimum chance instead of attacking.
                var minHitChance = GetMinHitChance(wastelander, target);
                var path = GetPointWithBetterRange(wastelander, target, wastelander.weapon.range * minAttackDistance, minHitChance);

                return battleBehaviour.Move(path);
            }
        }
        else
        {
            return battleBehaviour.Move(map.GetPathToTarget(wastelander.position, target.position, weapon.range));
        }
    }

    /// <summary>
    /// Get path with safety point or direct
    /// </summary>
    private List<Vector3> GetPointWithBetterRange(Wastelander wastelander, Target target, float range, float minHitChance)
    {
        // The candidate lies on the line from the target through the wastelander, 0.5 beyond
        // range: target at origin, wastelander at (2,0,0), range 6 gives (6.5,0,0).
        var point = target.position + (wastelander.position - target.position).normalized * (range + 0.5f);
        var hitChance = wastelander.weapon.GetHitChance(point, target, wastelander.weaponSkill);
        if (map.CheckPoint(point, 0.5f) && hitChance > minHitChance)
        {
            return map.GetPath(wastelander.position, point, 0.5f);
        }

        // As a fallback, points on the circle of that radius around the target are tried, nearest
        // the direct spot first; an empty list leaves Move with no path.
        var points = GetPointsAround(target.position, point, 0.5f);
        for (int i = 0; i < points.Count; i++)
        {
            var candidate = points[i];
            hitChance = wastelander.weapon.GetHitChance(candidate, target, wastelander.weaponSkill);
            if (map.CheckPoint(points[i], 0.5f) && hitChance > minHitChance)
            {
                return map.GetPath(wastelander.position, candidate, 0.5f);
            }
        }

        return new List<Vector3>();
    }

    private List<Vector3> GetPointWithBetterRange(Vector3 point, Vector3 target, float range)
    {
        Vector3 rangePoint = target + (point - target).normalized * (range + 0.5f);
        if (map.CheckPoint(rangePoint, 0.5f))
        {
            return map.GetPath(point, rangePoint, 0.5f);
        }

        List<Vector3> pointsAround = GetPointsAround(target, rangePoint, 0.5f);
        for (int i = 0; i < pointsAround.Count; i++)
        {
            if (map.CheckPoint(pointsAround[i], 0.5f))
            {
                return map.GetPath(point, pointsAround[i], 0.5f);
            }
        }

        return new List<Vector3>();
    }

    /// <summary>
    /// Get points around center, alternating sides starting from the given point
    /// </summary>
    private List<Vector3> GetPointsAround(Vector3 center, Vector3 point, float step)
    {
        var points = new List<Vector3>();
        // angle is the rotation that covers an arc of length step on the circle through point:
        // radius 3 and step 0.5 give about 9.55° and 37 points.
        var angle = step * 360f / (2f * Mathf.PI * Vector3.Distance(center, point));
        var vector = point - center;
        var count = (int)(360f / angle);

        // Index 0 is the start point; odd i rotate by +angle·(i/2+1) and even i by -angle·(i/2)
        // with integer division, so the order runs 0, +1, -1, +2, -2 steps out.
        for (int i = 0; i < count; i++)
        {
            if (i == 0)
            {
                points.Add(center + vector);
            }
            else if ((i & 1) > 0)
            {
                points.Add(center + Quaternion.Euler(Vector3.up * angle * (i / 2 + 1)) * vector);
            }
            else
            {
                points.Add(center + Quaternion.Euler(Vector3.up * -angle * (i / 2)) * vector);
            }
        }

        return points;
    }
}
