/*
 * Coordinates one team against a shared target: a single scene instance, cached by Find, hands out
 * map covers near the target and plans paths toward attack points or away from crowding comrades.
 * Covers move between activeCovers, the free candidates, and coversMapping, the cover each
 * wastelander has claimed, so a claimed cover is kept out of the pool offered to the others.
 * OnBattleInit resets all state, and UpdatedTarget must run before the Get* methods because they
 * read target. Each Get* method clears and fills a list the caller supplies and registers the
 * wastelander on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle formation for unit team
/// </summary>
public class BattleFormation : MonoBehaviour
{
    /// <summary>
    /// Only covers within this distance of the target enter the candidate pool in UpdatedTarget.
    /// </summary>
    public float activeRadius = 12f;

    /// <summary>
    /// Another comrade nearer than this counts as crowding in GetBetterPosition.
    /// </summary>
    public float comradesOffsetRadius = 1f;

    public float offsetAngle = 15f;

    /// <summary>
    /// Passed as the third argument of both map path queries in GetBetterPosition.
    /// </summary>
    public float minAttackDistance = 2f;

    private Map mapReference;

    /// <summary>
    /// Static cache shared by all callers; Unity's null comparison treats a destroyed component as
    /// null, so Find searches the scene again once the cached instance is gone.
    /// </summary>
    private static BattleFormation battleFormationReference;

    private Unit target;

    /// <summary>
    /// Claimed cover per wastelander; its values are the covers UpdatedTarget keeps out of the
    /// pool.
    /// </summary>
    private Dictionary<Wastelander, ObstacleCover> coversMapping = new Dictionary<Wastelander, ObstacleCover>(); 

    private List<Wastelander> comrades = new List<Wastelander>();

    /// <summary>
    /// Free covers near the current target, tried in list order by GetCoveredPosition.
    /// </summary>
    private List<ObstacleCover> activeCovers = new List<ObstacleCover>();

    protected Map map
    {
        get
        {
            if (mapReference == null)
            {
                mapReference = Map.Find();
            }
            return mapReference;
        }
    }

    /// <summary>
    /// Search active components in scene
    /// </summary>
    public static BattleFormation Find()
    {
        if (battleFormationReference == null)
        {
            // FindObjectOfType searches the whole scene, so the result is kept for later calls.
            battleFormationReference = FindObjectOfType<BattleFormation>();
        }

        return battleFormationReference;
    }

    /// <summary>
    /// Called when battle is created
    /// </summary>
    public void OnBattleInit(Unit target)
    {
        // The target argument is not stored; the target field keeps its old value until
        // UpdatedTarget runs.
        activeCovers.Clear();
        comrades.Clear();
        coversMapping.Clear();
    }

    /// <summary>
    /// Called when target changed
    /// </summary>
    public void UpdatedTarget(Unit target)
    {
        this.target = target;
        // The candidate pool is rebuilt from every map cover near the new target that no comrade
        // holds.
        activeCovers.Clear();

        var point = target.position;
        var covers = map.covers;
        for (int i = 0; i < covers.Length; i++)
        {
            var cover = covers[i];
            // ContainsValue scans every claimed cover. A claimed cover stays with its holder even
            // if it now lies outside activeRadius; GetCoveredPosition rechecks it on the holder's
            // next call.
            if (Utils.IsRangeLow(cover.position, point, activeRadius) && !coversMapping.ContainsValue(cover))
            {
                activeCovers.Add(cover);
            }
        }
    }

    /// <summary>
    /// Add comrade to list
    /// </summary>
    public void AddComrade(Wastelander wastelander)
    {
        comrades.Add(wastelander);
        // AddComrade does no duplicate check, so the Contains guard in each Get* method is what
        // keeps one list entry and one onDestroyed handler per wastelander.
        wastelander.onDestroyed += OnComradeDestroyed;
    }

    /// <summary>
    /// Get better cover
    /// </summary>
    public bool GetCoveredPosition(Wastelander wastelander, float minHitChance, List<Vector3> path)
    {
        if (!comrades.Contains(wastelander))
        {
            AddComrade(wastelander);
        }

        path.Clear();

        // A held cover is reused when possible: standing in it with the target in weapon range and
        // enough hit chance returns true with an empty path, meaning stay put; otherwise a path to
        // its attack point is tried.
        if (coversMapping.ContainsKey(wastelander))
        {
            var cover = coversMapping[wastelander];
            if (cover.Contains(wastelander.position))
            {
                if (Utils.IsRangeLow(wastelander.position, target.position, wastelander.weapon.range) && 
                    wastelander.weapon.GetHitChance(wastelander.position, target, wastelander.weaponSkill) >= minHitChance)
                {
                    return true;
                }
            }
            else
            {
                var point = cover.GetAttackPoint(target.position);
                if (Utils.IsRangeLow(target.position, point, wastelander.weapon.range))
                {
                    var chance = wastelander.weapon.GetHitChance(point, target, wastelander.weaponSkill);
                    if (chance >= minHitChance)
                    {
                        path.AddRange(map.GetPath(wastelander.position, point, 0.5f));

                        // An empty path returns false here while the cover stays claimed.
                        return path.Count > 0;
                    }
                }
            }

            // Reaching this line means the held cover failed its checks, so it goes back to the
            // pool before the search below, which may pick it again.
            activeCovers.Add(coversMapping[wastelander]);
            coversMapping.Remove(wastelander);
        }

        for (int i = 0; i < activeCovers.Count; i++)
        {
            var cover = activeCovers[i];
            var point = cover.GetAttackPoint(target.position);

            if (Utils.IsRangeLow(point, target.position, wastelander.weapon.range))
            {
                // The dot product is negative only when the angle at the attack point between the
                // directions to the target and to the wastelander exceeds 90°, so the point lies
                // roughly between them. Target at origin, wastelander at (10,0,0): point (5,0,1)
                // gives (5,0,1)·(-5,0,1) = -24 and is accepted; point (12,0,0) gives 12·2 = 24 and
                // is rejected as behind the wastelander.
                if (Vector3.Dot(point - target.position, point - wastelander.position) < 0)
                {
                    var chance = wastelander.weapon.GetHitChance(point, target, wastelander.weaponSkill);
                    if (chance >= minHitChance)
                    {
                        path.AddRange(map.GetPath(wastelander.position, point, 0.5f));

                        // An unreachable cover leaves path empty, so the loop goes on to the next
                        // candidate.
                        if (path.Count > 0)
                        {
                            // Claiming removes the cover from the pool so later comrades skip it.
                            coversMapping.Add(wastelander, cover);
                            activeCovers.Remove(cover);
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Get better atack point
    /// </summary>
    public bool GetAttackPosition(Wastelander wastelander, float minHitChance, List<Vector3> result)
    {
        if (!comrades.Contains(wastelander))
        {
            AddComrade(wastelander);
        }

        // Result becomes the path prefix up to and including the first point in weapon range with
        // hit chance at least minHitChance; no movement limit is applied here. When no point
        // qualifies, result holds the whole path and false is returned.
        result.Clear();

        var targetPoint = target.position;
        var path = map.GetPath(wastelander.position, targetPoint, target.bound);
        for (int i = 0; i < path.Count; i++)
        {
            var point = path[i];
            result.Add(point);

            if (Utils.IsRangeLow(point, targetPoint, wastelander.weapon.range))
            {
                var chance = wastelander.weapon.GetHitChance(point, target, wastelander.weaponSkill);
                if (chance >= minHitChance)
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Get better position for wastelander
    /// </summary>
    public bool GetBetterPosition(Wastelander wastelander, int movementPoints, List<Vector3> result)
    {
        if (!comrades.Contains(wastelander))
        {
            AddComrade(wastelander);
        }

        result.Clear();

        var originalPoint = wastelander.position;
        // Crowding takes priority: when another comrade is within comradesOffsetRadius, the move
        // spreads the team out instead of improving hit chance.
        if (CheckComradesOffsetCollision(wastelander, originalPoint, comradesOffsetRadius))
        {
            
            var offsetVector = GetComradesOffsetVector(wastelander, originalPoint, comradesOffsetRadius);
            // Adds the unit vector away from the nearest crowding comrade to the unit vector
            // toward the target and scales by half the movement points. Comrade 0.5 to the -x
            // side, target along +z, movementPoints 4: (1,0,0)+(0,0,1) times 2 gives an offset of
            // (2,0,2). The sum is not renormalized, so its length runs from 0, when the two
            // directions are opposite, to 2 before scaling.
            var midPoint = wastelander.position + (offsetVector.normalized + (target.position - wastelander.position).normalized) * movementPoints * 0.5f;

            var path = map.GetPath(wastelander.position, midPoint, minAttackDistance);
            Debug.Log("Collision with comrades, avoid vector : " + (midPoint - wastelander.position) + " => " + path.Count);
            for (int i = 0; i < path.Count; i++)
            {
                if (i < movementPoints)
                {
                    var point = path[i];
                    // Points are kept only while still crowded; the first uncrowded point is not
                    // added and ends the walk, returning whether any crowded points came before
                    // it.
                    if (CheckComradesOffsetCollision(wastelander, point, comradesOffsetRadius))
                    {
                        result.Add(point);
                    }
                    else
                    {
                        Debug.Log("Found at point : " + i);
                        return result.Count > 0;
                    }
                }
                else
                {
                    break;
                }
            }
        }
        else
        {
            var path = map.GetPathToTarget(wastelander.position, target.position, minAttackDistance);
            var originalChance = wastelander.weapon.GetHitChance(wastelander.position, target, wastelander.weaponSkill);
            for (int i = 0; i < path.Count; i++)
            {
                if (i < movementPoints)
                {
                    var point = path[i];
                    var chance = wastelander.weapon.GetHitChance(point, target, wastelander.weaponSkill);
                    // coverChance is the target's own chance to hit this point, computed by
                    // target.weapon, or 0 when the point lies outside the target's weapon range.
                    var coverChance = Utils.IsRangeLow(target.position, point, target.weapon.range) ? target.weapon.GetHitChance(target.position, point, wastelander.obstacle, wastelander.weaponSkill) : 0f;
                    // The walk stops at the first point that fails to beat both the starting hit
                    // chance and coverChance, or that lands within comradesOffsetRadius of a
                    // comrade, returning whether any points came before it.
                    if (chance > originalChance && chance > coverChance && !CheckComradesOffsetCollision(wastelander, point, comradesOffsetRadius))
                    {
                        result.Add(point);
                    }
                    else
                    {
                        return result.Count > 0;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Get points around center
    /// </summary>
    private Vector3[] GetPointsArount(Vector3 startPoint, Vector3 centerPoint, float angle)
    {
        var quaternion = Quaternion.Euler(Vector3.up * angle);
        // Point count is 360 divided by the step, truncated: 15° gives 24 points and 7° gives 51,
        // each rotated about the vertical axis from the one before.
        var points = new Vector3[(int)(360f / Mathf.Abs(angle))];
        var vector = startPoint - centerPoint;

        for (int i = 0; i < points.Length; i++)
        {
            points[i] = centerPoint + vector;
            vector = quaternion * vector;
        }

        return points;
    }

    /// <summary>
    /// True when any comrade other than wastelander is within radius of point.
    /// </summary>
    private bool CheckComradesOffsetCollision(Wastelander wastelander, Vector3 point, float radius)
    {
        for (int i = 0; i < comrades.Count; i++)
        {
            if (comrades[i] != wastelander)
            {
                if (Utils.IsRangeLow(comrades[i].position, point, radius))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private Vector3 GetComradesOffsetVector(Wastelander wastelander, Vector3 point, float radius)
    {
        // Comparing squared distances avoids square roots; starting at radius squared means only
        // comrades strictly inside radius count, and the nearest one wins.
        var lastMagnitude = radius * radius;
        var vector = Vector3.zero;

        for (int i = 0; i < comrades.Count; i++)
        {
            var comrade = comrades[i];
            if (comrade != wastelander)
            {
                var magnitude = (wastelander.position - comrade.position).sqrMagnitude;
                if (magnitude < lastMagnitude)
                {
                    lastMagnitude = magnitude;
                    // The vector points from the comrade to the wastelander, away from the
                    // comrade; Vector3.zero is returned when no comrade qualifies.
                    vector = wastelander.position - comrade.position;
                }
            }
        }

        return vector;
    }

    private void OnComradeDestroyed(Target target)
    {
        // Subscribed in AddComrade, so the sender is a registered wastelander; its claimed cover
        // goes back to the pool for the others.
        var wastelander = (Wastelander)target;
        comrades.Remove(wastelander);

        if (coversMapping.ContainsKey(wastelander))
        {
            activeCovers.Add(coversMapping[wastelander]);
            coversMapping.Remove(wastelander);
        }
    }
}
