/*
 * Decides whether a bandit joins a battle. It acts when the hero is within aggroDistance and it is
 * aggressive, raising a zone alarm for itself. It also acts when it stands near an alarm point
 * already raised in its zone, which sets its loyalty to -1 so that IsAggressiveBehaviour passes on
 * later checks.
 */
using UnityEngine;
using System.Collections.Generic;

public class BanditBattleBehaviour : BattleBehaviour {
	public int banditReputation;

	public override bool IsAggressiveBehaviour() {
		return alwaysAggressive || wastelander.loyalty < 0 || player.reputation > banditReputation;
	}

	protected override bool IsActInBattle() {
		if (Utils.IsRangeLow(hero.position, wastelander.position, aggroDistance) && IsAggressiveBehaviour()) {
			if (zone != null) {
				zone.SetAlarm(wastelander);
			}
			return true;
		} else if (zone != null) {
			List <Vector3> alarms = zone.GetAlarmsPoints();
			for(int i = 0; i < alarms.Count; i++) {
				if (Utils.IsRangeLow(wastelander.position, alarms[i], aggroDistance)) {
					if (wastelander.loyalty != -1) {
						wastelander.loyalty = -1;
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Drops this bandit's alarm so other bandits stop answering it.
	/// </summary>
	protected override void OnBattleEnded() {
		if (zone != null) {
			zone.RemoveAlarm(wastelander);
		}
	}
}
