/*
 * Adds nothing; every turn decision comes from BattleBehaviourLogic.
 */
using UnityEngine;

public class UniversalBattleLogic : BattleBehaviourLogic
{
}
