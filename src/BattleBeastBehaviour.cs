/*
 * Runs a beast's turns in a turn-based battle. StartTurn joins the fight when the hero is within
 * aggroDistance or an aggressive comrade in the zone is close by; otherwise it hands the turn
 * straight back. A joining beast gets its action points, and after a short delay UpdateLogic
 * attacks if the hero is in range or walks a path toward it. Movement turn ends spend points, and
 * a completed path or an attack on a still-living target calls UpdateLogic again. The loop runs
 * until points run out or no action is possible, then FinishTurn restores obstacle and fog state
 * and releases the turn.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleBeastBehaviour : BeastBehaviour, AttackObserver {
	/// <summary>
	/// Delays in seconds before UpdateLogic runs through Invoke.
	/// </summary>
	private const float INIT_DELAY = 0.5f;
	private const float DELAY = 0.25f;
	public float aggroDistance;

	private DynamicCamera dynamicCamera;

	private Zone zone;
	/// <summary>
	/// Points left this turn. StartTurn resets them, and attacks and movement turn ends spend them.
	/// </summary>
	private int actionPoints;

	void Start() {
		dynamicCamera = DynamicCamera.Find();
	}

	public override void OnInitInZone(Zone zone) {
		this.zone = zone;
	}

	public override void Init(BeastController controller) {
		base.Init(controller);
		beast.movement.SetUseNavMeshAgent(false);
		// These handlers drive the turn loop and are removed in Release.
		beast.movement.onTurnEnded += OnMovementTurnEnded;
		beast.movement.onPathCompleted += OnMovementPathCompleted;
		beast.view.miniMapPoint.SetAggressiveColor();
		if (IsAggressiveBehaviour()) {
			beast.Aim(hero.position);
			beast.SetEmotion(EmotionSystem.Emotion.Warning);
		}
	}

	void OnMovementPathCompleted(Movement movement) {
		UpdateLogic();
	}

	void OnMovementTurnEnded(Movement movement) {
		actionPoints--;
	}

	public override void Release(BeastController controller) {
		beast.movement.onTurnEnded -= OnMovementTurnEnded;
		beast.movement.onPathCompleted -= OnMovementPathCompleted;
		base.Release(controller);
	}

	public override void StartTurn(BeastController controller) {
		if (IsActInBattle()) {
			beast.fogLogic.SetForcedVisible(true);
			dynamicCamera.Follow(new AObject[] { beast, hero });
			// Cleared while the beast acts and set back in FinishTurn.
			beast.movement.staticObstacle = false;
			actionPoints = beast.baseActionPoints;
			// Invoke looks the method up by its name, so renaming UpdateLogic without changing
			// this string breaks the loop without any compile error.
			Invoke("UpdateLogic", INIT_DELAY);
		} else {
			controller.FinishTurn();
		}
	}

	void UpdateLogic() {
		if (actionPoints > 0) {
			if (Utils.IsRangeLow(hero.position, beast.position, beast.attackRange)) {
				if (!Attack(hero)) {
					FinishTurn();
				}
			} else {
				// The path leads to within attackRange of the hero, not onto it.
				List <Vector3> path = map.GetPathToTarget(beast.position, hero.position, beast.attackRange);
				if (!Move(path)) {
					FinishTurn();
				}
			}
		} else {
			FinishTurn();
		}
	}

	bool Attack(Target target) {
		if (actionPoints >= beast.requirePointsToAttack) {
			actionPoints -= beast.requirePointsToAttack;
			beast.Aim(target.position);
			beast.Attack(target, this);
			return true;
		}
		return false;
	}

	public bool Move(List <Vector3> path) {
		if (path.Count > 0 && actionPoints > 0) {
			// The path is cut to the remaining points. With 3 points and a 5-step path only the
			// first 3 steps are sent; with 3 points and 3 steps GetRange(0, 3) sends the whole
			// path.
			if (actionPoints > path.Count) {
				return beast.movement.Move(path);
			} else {
				return beast.movement.Move(path.GetRange(0, actionPoints));
			}
		}
		return false;
	}

	public override bool IsAggressiveBehaviour() {
		return Utils.IsDistanceLow(hero.position, beast.position, aggroDistance);
	}

	public override bool IsBattleRequire() {
		return IsAggressiveBehaviour();
	}

	protected virtual bool IsActInBattle() {
		if (IsAggressiveBehaviour()) {
			return true;
		} else {
			List <Beast> comrades = GetComrades();
			for(int i = 0; i < comrades.Count; i++) {
				// isAggressive calls IsAggressiveBehaviour, not IsActInBattle. For comrades
				// running this behaviour, joining does not spread through a beast that joined only
				// because of its own comrades.
				if (Utils.IsRangeLow(comrades[i].position, beast.position, aggroDistance) && comrades[i].controller.isAggressive) {
					return true;
				}
			}
		}
		return false;
	}

	public void OnAttackCompleted(Target target) {
		// The loop continues only while the target lives.
		if (target.alive) {
			Invoke("UpdateLogic", DELAY);
		}
	}
    
	public void OnTargetHit(AttackResult result, Target target, Hit hit) {
		if (result == AttackResult.Miss) {
			target.messanger.ShowMessage("Miss");
		} else if (target.alive) {
			// Damage is rounded to a whole number; a crit is flagged to the messenger.
			target.messanger.ShowMessage(Mathf.RoundToInt(hit.damage).ToString(), result == AttackResult.Crit);
		}
	}

	List <Beast> GetComrades() {
		List <Beast> comrades = new List<Beast>();
		// This needs zone to be set by OnInitInZone. Non-beast spawners, empty spawners and this
		// beast itself are skipped.
		for (int i = 0; i < zone.spawners.Count; i++) {
			BeastSpawner spawner = zone.spawners[i] as BeastSpawner;
			if (spawner != null && spawner.beast != null && spawner.beast != beast) {
				comrades.Add(spawner.beast);
			}
		}
		return comrades;
	}

	void FinishTurn() {
		// Undoes the settings made in StartTurn before handing the turn back.
		beast.movement.staticObstacle = true;
		beast.fogLogic.SetForcedVisible(false);
		controller.FinishTurn();
	}
}
