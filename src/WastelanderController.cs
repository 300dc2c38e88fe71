/*
 * Awake hooks the wastelander's init and destroy events, so the controller joins the time engine
 * when the unit starts and leaves it when the unit is destroyed. The engine then sets the stage,
 * which picks the active behaviour, and the hooks below pass its calls on to that one behaviour.
 * Between those calls, FixedUpdate drives the active behaviour unless it is paused or sleeping.
 * CheckVisibility gives behaviours a sight test by cone and obstacles.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Switches a wastelander between normal, battle and idle behaviours by time-engine stage and
/// forwards turn, pause, sleep, focus, dialog and item events to the active behaviour.
/// </summary>
public class WastelanderController : TimeEngineListener {
	/// <summary>
	/// FixedUpdate hands the behaviour deltaTime times DELAY, so with a 0.02 s fixed step each
	/// update covers 0.2 s.
	/// </summary>
	private const int DELAY = 10;
	public Wastelander wastelander;
	public Transform viewpoint;
	public float visionRange = 8;
	public float visionAngle = 60;

	public WastelanderBehaviour normalBehaviour;
	public WastelanderBehaviour battleBehaviour;
	public WastelanderBehaviour noneBehaviour;
	public WastelanderBehaviour activeBehaviour;

	float visionRatio;

	bool pause;

	public TimeEngine.Turn turn { get; private set; }

	public bool isAggressive { get { return activeBehaviour.IsAggressiveBehaviour(); } }

	void Awake() {
		wastelander = GetComponent<Wastelander>();
		// Cosine of the half-angle: 60 gives 0.5, so a target within 60 degrees either side of
		// viewpoint.forward passes the cone test.
		visionRatio = Mathf.Cos(visionAngle * Mathf.Deg2Rad);
		wastelander.onInit += OnWastelanderInit;
		wastelander.onDestroyed += OnWastelanderDestroyed;
	}

	void FixedUpdate() {
		if (!pause && !sleeping && GetTick(DELAY)) {
			activeBehaviour.UpdateBehaviour(Time.deltaTime * DELAY);
		}
	}

	void OnWastelanderInit(Target target) {
		timeEngine.AddListener(this);
	}

	void OnWastelanderDestroyed(Target target) {
		timeEngine.RemoveListener(this);
	}

	public override void SetStage(TimeEngine.Stage stage) {
		if (stage == TimeEngine.Stage.Battle) {
			SetActiveBehaviour(battleBehaviour);
		} else if (stage == TimeEngine.Stage.Normal) {
			SetActiveBehaviour(normalBehaviour);
		} else {
			SetActiveBehaviour(noneBehaviour);
		}
	}

	void SetActiveBehaviour(WastelanderBehaviour behaviour) {
		// Setting the behaviour that is already active does nothing; otherwise the old one is
		// released before the new one is initialised.
		if (activeBehaviour != behaviour) {
			if (activeBehaviour != null) {
				activeBehaviour.Release(this);
			}
			activeBehaviour = behaviour;
			activeBehaviour.Init(this);
		}
	}

	public void InitInZone(Zone zone) {
		// The normal and battle behaviours both learn the zone whichever one is active; the idle
		// one is not told.
		normalBehaviour.OnInitInZone(zone);
		battleBehaviour.OnInitInZone(zone);
	}

	public override void StartTurn(TimeEngine.Turn turn) {
		this.turn = turn;
		activeBehaviour.StartTurn(this);
	}

	public override void SetPause(bool value) {
		pause = value;
		activeBehaviour.OnPause(value);
	}

	public override void SetSleep(bool value) {
		sleeping = value;
		activeBehaviour.OnSleep(value);
	}

	public override void OnBattleAborted() {
		// turn is set only from StartTurn until FinishTurn, so only a wastelander with an open
		// turn passes the abort on.
		if (turn != null) {
			activeBehaviour.OnBattleAborted();
		}
	}

	public override bool IsBattleRequire(TimeEngineListener mainListener) {
		return activeBehaviour.IsBattleRequire();
	}

	public void FinishTurn() {
		turn.Finish();
		turn = null;
	}

	public void OnFocusSet(Hero hero) {
		activeBehaviour.OnFocusSet(hero);
	}

	public void OnDialogInit(Hero hero) {
		activeBehaviour.OnDialogInit(hero);
	}

	public Dialog GetDialog(Player player) {
		return activeBehaviour.GetDialog(player);
	}

	public void OnWeaponAvailable(Weapon weapon) {
		activeBehaviour.OnWeaponAvailable(weapon);
	}

	public void OnArmorAvailable(Armor armor) {
		activeBehaviour.OnArmorAvailable(armor);
	}

	public void OnWeaponDisable() {
		activeBehaviour.OnWeaponDisable();
	}

	public void EquipOptimalWeapon() {
		Weapon weapon = GetOptimalWeapon(wastelander.GetItems<Weapon>());
		if (weapon != null) {
			wastelander.EquipWeapon(weapon);
		}
	}

	/// <summary>
	/// The usable weapon with the highest average damage; grenades are thrown, not held.
	/// </summary>
	public Weapon GetOptimalWeapon(List<Weapon> weapons) {
		Weapon optimalWeapon = null;
		for (int i = 0; i < weapons.Count; i++) {
			Weapon weapon = weapons[i];
			// The strict comparison keeps the first of several equal weapons. With no usable
			// weapon the result is null, and EquipOptimalWeapon then leaves the current weapon.
			if (weapon.isAvailable && !(weapon is Grenade) && (optimalWeapon == null || weapon.averageDamage > optimalWeapon.averageDamage)) {
				optimalWeapon = weapon;
			}
		}
		return optimalWeapon;
	}

	public bool CheckVisibility(Vector3 target) {
		Vector3 pivot = wastelander.pivot;
		if (Utils.IsRangeLow(pivot, target, visionRange)) {
			Vector3 direction = (target - pivot).normalized;
			if (Vector3.Dot(viewpoint.forward, direction) > visionRatio) {
				// Each obstacle the ray crosses takes its visibility off 1: two obstacles of 0.5
				// leave 0, which counts as unseen.
				float visibility = 1.0f;
				RaycastHit[] hits = Physics.RaycastAll(pivot, target - pivot, visionRange);
				foreach (RaycastHit hit in hits) {
					Obstacle obstacle = hit.collider.GetComponent<Obstacle>();
					if (obstacle != null) {
						visibility -= obstacle.visibility;
					}
				}
				return visibility > 0;
			}
		}
		return false;
	}
}
