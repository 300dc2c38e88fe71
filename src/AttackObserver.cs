/*
 * Receives an attack's per-target hit results and its completion notice.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public interface AttackObserver {
	void OnAttackCompleted(Target target);
	void OnTargetHit(AttackResult result, Target target, Hit hit);
}
