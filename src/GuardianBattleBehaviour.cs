/*
 * Decides when a guard unit joins a battle and turns hostile. IsActInBattle enters battle when the
 * hero is within aggroDistance while IsAggressiveBehaviour holds, raising this unit's alarm in its
 * zone, or when the unit stands near any alarm point of its zone, in which case its loyalty drops
 * to -1. OnBattleEnded clears the unit's alarm from the zone.
 */
using UnityEngine;

/// <summary>
/// Custom battle behaviour for guardians
/// </summary>
public class GuardianBattleBehaviour : BattleBehaviour
{
    // Link to the owner point
    public GuardPoint guardPoint;

    /// <summary>
    /// Is aggressive behaviour
    /// </summary>
    public override bool IsAggressiveBehaviour()
    {
        if (guardPoint != null)
        {
            // && binds tighter than ||, so this reads: alwaysAggressive, or negative loyalty, or
            // (hero inside guardPoint and reputation below securityLevel). Reputation 10 against
            // securityLevel 20 is hostile only while the hero is inside.
            return alwaysAggressive || wastelander.loyalty < 0 || guardPoint.Contains(player.hero.position) && player.reputation < guardPoint.securityLevel;
        }

        return base.IsAggressiveBehaviour();
    }

    /// <summary>
    /// Called every frame for search active behaviours
    /// </summary>
    protected override bool IsActInBattle()
    {
        if (Utils.IsRangeLow(hero.position, wastelander.position, aggroDistance) && IsAggressiveBehaviour())
        {
            if (zone != null)
            {
                zone.SetAlarm(wastelander);
            }

            return true;
        }

        if (zone != null)
        {
            var points = zone.GetAlarmsPoints();
            for (int i = 0; i < points.Count; i++)
            {
                var alarm = points[i];
                if (Utils.IsRangeLow(wastelander.position, alarm, aggroDistance))
                {
                    if (wastelander.loyalty != -1)
                    {
                        // Negative loyalty makes IsAggressiveBehaviour return true on later checks
                        // whenever guardPoint is set.
                        wastelander.loyalty = -1;
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Called after start battle
    /// </summary>
    protected override void OnBattleBegin()
    {
        // A guard that is not yet hostile still turns hostile when the hero is both close and
        // inside its guard point, whatever the reputation, and aims at the hero as a warning.
        if (!IsAggressiveBehaviour() && guardPoint != null)
        {
            if (Utils.IsDistanceLow(hero.position, wastelander.position, aggroDistance) && guardPoint.Contains(player.hero.position))
            {
                wastelander.loyalty = -1;
                wastelander.Aim(hero.position);
                wastelander.SetEmotion(EmotionSystem.Emotion.Warning);
                wastelander.view.miniMapPoint.SetAggressiveColor();
            }
        }
    }

    /// <summary>
    /// Called when battle was finished
    /// </summary>
    protected override void OnBattleEnded()
    {
        if (zone != null)
        {
            zone.RemoveAlarm(wastelander);
        }
    }
}
