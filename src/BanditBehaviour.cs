/*
 * Drives a bandit outside battle as a small state machine. From None it takes the next patrol
 * point, follows it, and waits there while glancing in random directions before moving on. A
 * damaged bandit first runs Recover in place. Dialog and focus calls stop it and switch to Focus,
 * remembering the earlier stage, which resumes once the hero moves more than one unit away. After
 * each update it starts an attack through the player's controller if it is aggressive and sees the
 * hero, or if a visible zone warning covers the hero. Its minimap colour tracks aggression and is
 * refreshed on reputation changes through a handler bound in Init and unbound in Release.
 */
using UnityEngine;
using UnityEngine.AI;

public class BanditBehaviour : WastelanderBehaviour {
	public PatrolPoint patrolPoint;
	public Stage stage;
	public Interval waitTime;
	public Interval ratateAngle;
	public Interval rotateTime;
	public Dialog dialog;
	/// <summary>
	/// The bandit turns hostile once player reputation is above this value, so a threshold of 10
	/// triggers at reputation 11 but not at 10, or whenever its loyalty is negative.
	/// </summary>
	public int banditReputation;

	float waitTimer;
	float rotateTimer;
	Vector3 focusPoint;
	Vector3 destinationPoint;
	/// <summary>
	/// The stage to return to after Focus. It is written only when SetStage is called with
	/// savePreviuos true.
	/// </summary>
	Stage previousStage;

	Zone zone;

	public override bool IsAggressiveBehaviour() {
		return wastelander.loyalty < 0 || player.reputation > banditReputation;
	}

	public override void Init(WastelanderController controller) {
		base.Init(controller);
		wastelander.movement.SetUseNavMeshAgent(true);
		controller.EquipOptimalWeapon();
		if (IsAggressiveBehaviour()) {
			wastelander.view.miniMapPoint.SetAggressiveColor();
		} else {
			wastelander.view.miniMapPoint.SetDefaultColor();
		}
		// This must be matched by the removal in Release, or the player's event would keep calling
		// this handler after release.
		player.onReputationUpdated += OnReputationUpdated;
		// A bandit below full health (healthRate under 1) heals before it starts patrolling.
		if (wastelander.healthRate < 1) {
			SetStage(Stage.Recover);
		} else {
			SetStage(Stage.None);
		}
	}

	public override void OnInitInZone(Zone zone) {
		this.zone = zone;
	}

	public override void Release(WastelanderController controller) {
		player.onReputationUpdated -= OnReputationUpdated;
		base.Release(controller);
	}

	void OnReputationUpdated(Player player, int delta) {
		if (IsAggressiveBehaviour()) {
			wastelander.view.miniMapPoint.SetAggressiveColor();
		} else {
			wastelander.view.miniMapPoint.SetDefaultColor();
		}
	}

	public override void UpdateBehaviour(float deltaTime) {
		switch (stage) {
		case Stage.None:
			destinationPoint = this.patrolPoint.GetNextPoint();
			wastelander.movement.Move(destinationPoint);
			SetStage(Stage.Follow);
			break;
		case Stage.Follow:
			if (Utils.IsRangeLow(destinationPoint, wastelander.position, STOPPING_DISTANCE)) {
				wastelander.movement.Stop();
				waitTimer = waitTime.random;
				SetStage(Stage.Wait);
			} else if (Utils.IsRangeHigh(wastelander.movement.destinationPoint, destinationPoint, STOPPING_DISTANCE)) {
				wastelander.movement.Move(destinationPoint);
			}
			break;
		case Stage.Wait:
			if (waitTimer <= 0) {
				destinationPoint = patrolPoint.GetNextPoint();
				wastelander.movement.Move(destinationPoint);
				SetStage(Stage.Follow);
			} else {
				waitTimer -= deltaTime;
				if (rotateTimer <= 0) {
					rotateTimer = rotateTime.random;
					// The sign of Random.value - 0.5 picks left or right. The look target is the
					// current forward turned about the vertical axis, so a roll of 30 faces 30
					// degrees to one side.
					wastelander.Look(wastelander.position + Quaternion.Euler(0, Mathf.Sign(Random.value - 0.5f) * ratateAngle.random, 0) * wastelander.forward);
				} else {
					rotateTimer -= deltaTime;
				}
			}
			break;
		case Stage.Focus:
			// Focus ends once the hero is more than 1 unit from where focus began.
			if (Utils.IsRangeHigh(hero.position, focusPoint, 1)) {
				RestoreStage();
			}
			break;
		case Stage.Recover:
			wastelander.RestoreHealth(2f * deltaTime);
			if (wastelander.healthRate == 1) {
				SetStage(Stage.None);
			} else if (rotateTimer <= 0) {
				rotateTimer = rotateTime.random;
				wastelander.Look(wastelander.position + Quaternion.Euler(0, Mathf.Sign(Random.value - 0.5f) * ratateAngle.random, 0) * wastelander.forward);
			} else {
				rotateTimer -= deltaTime;
			}
			break;
		}
		// This runs after the stage switch on every update. The || short-circuits, so
		// CheckWarnings, which removes warnings, is skipped when the hero is already seen.
		if ((IsAggressiveBehaviour() && controller.CheckVisibility(hero.pivot)) || CheckWarnings()) {
			wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);
			player.controller.Attack(wastelander);
		}
	}

	void SetStage(Stage value, bool savePreviuos = false) {
		// Nothing changes when the stage is already set. Calling OnFocusSet again during Focus
		// keeps the stage from before focus, so RestoreStage never returns to Focus itself.
		if (value != stage) {
			if (savePreviuos) {
				previousStage = stage;
			}
			stage = value;
		}
	}

	public override void OnDialogInit(Hero hero) {
		wastelander.movement.Stop();
		wastelander.Aim(hero.position);
		focusPoint = hero.position;
		SetStage(Stage.Focus, true);
	}

	public override void OnFocusSet(Hero hero) {
		// Focus only reacts when the hero is within the bandit's interaction radius.
		if(Utils.IsRangeLow(hero.position, wastelander.position, wastelander.interactionRadius)) {
			// Only Follow has the bandit walking, so that is the only stage that needs a stop.
			if (stage == Stage.Follow) {
				wastelander.movement.Stop();
			}
			wastelander.Look(hero.position);
			wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Focus);
			focusPoint = hero.position;
			SetStage(Stage.Focus, true);
		}
	}

	public override Dialog GetDialog(Player player) {
		return dialog.Instantiate(player, this);
	}

	private bool CheckWarnings() {
		if (zone != null) {
			// The index advances only past warnings the bandit cannot see. Each visible warning is
			// removed whether or not it covers the hero, and scanning stops at the first one that
			// does.
			for (int i = 0; i < zone.warnings.Count; ) {
				Zone.Warning warning = zone.warnings[i];
				if (controller.CheckVisibility(warning.point)) {
					zone.warnings.RemoveAt(i);
					if (Utils.IsRangeLow(hero.position, warning.point, warning.range)) {
						return true;
					}
				} else {
					i++;
				}
			}
		}
		return false;
	}

	void RestoreStage() {
		SetStage(previousStage);
	}

	public override void OnSleep(bool value) {
		// Waking or unpausing does nothing here.
		if (value) {
			if (stage == Stage.Follow) {
				wastelander.movement.Stop();
			}
		}
	}

	public override void OnPause(bool value) {
		if (value) {
			if (stage == Stage.Follow) {
				wastelander.movement.Stop();
			}
		}
	}

	/// <summary>
	/// In the editor, draws a line to the current patrol target.
	/// </summary>
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(position, destinationPoint);
	}

	public enum Stage {
		None,
		Follow,
		Wait,
		Focus,
		Recover
	}
}
