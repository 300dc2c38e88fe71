/*
 * Connects a beast to the time engine. It registers as a listener when the beast initialises and
 * unregisters when the beast is destroyed. It swaps the active behaviour by engine stage and
 * forwards turns, pause, sleep and aborts to it. On fixed updates that pass GetTick, it runs the
 * active behaviour, and it provides the cone-and-ray visibility test that behaviours use.
 */
using UnityEngine;

public class BeastController : TimeEngineListener {
	private const int DELAY = 10;
	public Beast beast;
	public Transform viewpoint;
	public float visionRange = 8;
	public float visionAngle = 60;

	public BeastBehaviour normalBehaviour;
	public BeastBehaviour battleBehaviour;
	public BeastBehaviour noneBehaviour;
	public BeastBehaviour activeBehaviour;

	float visionRatio;

	bool pause;

	public TimeEngine.Turn turn { get; private set; }

	public bool isAggressive { get { return activeBehaviour.IsAggressiveBehaviour(); } }

	void Awake() {
		// The dot product in CheckVisibility is compared to this cosine. With visionAngle 60 the
		// ratio is 0.5, so targets up to 60 degrees off forward pass, a 120 degree cone in all.
		visionRatio = Mathf.Cos(visionAngle * Mathf.Deg2Rad);
		beast.onInit += OnBeastInit;
		beast.onDestroyed += OnBeastDestroyed;
	}

	void FixedUpdate() {
		if (!pause && !sleeping && GetTick(DELAY)) {
			// In FixedUpdate, Time.deltaTime is the fixed step, so a step of 0.02 hands the
			// behaviour 0.2.
			activeBehaviour.UpdateBehaviour(Time.deltaTime * DELAY);
		}
	}

	void OnBeastInit(Target target) {
		timeEngine.AddListener(this);
		beast.HideEmotion();
	}

	void OnBeastDestroyed(Target target) {
		timeEngine.RemoveListener(this);
	}

	public override void SetStage(TimeEngine.Stage stage) {
		if (stage == TimeEngine.Stage.Battle) {
			SetActiveBehaviour(battleBehaviour);
		} else if (stage == TimeEngine.Stage.Normal) {
			SetActiveBehaviour(normalBehaviour);
		} else if (stage == TimeEngine.Stage.None) {
			SetActiveBehaviour(noneBehaviour);
		}
	}

	void SetActiveBehaviour(BeastBehaviour behaviour) {
		// The old behaviour is released before the new one is initialised, and reselecting the
		// current behaviour does nothing. The chosen behaviour must not be null.
		if (activeBehaviour != behaviour) {
			if (activeBehaviour != null) {
				activeBehaviour.Release(this);
			}
			this.activeBehaviour = behaviour;
			this.activeBehaviour.Init(this);
		}
	}

	/// <summary>
	/// noneBehaviour is not given the zone.
	/// </summary>
	public void InitInZone(Zone zone) {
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
		// The abort is forwarded only while a turn is held.
		if (turn != null) {
			activeBehaviour.OnBattleAborted();
		}
	}

	public override bool IsBattleRequire(TimeEngineListener mainListener) {
		return activeBehaviour.IsBattleRequire();
	}

	public void FinishTurn() {
		turn.Finish();
		// Clearing the turn marks that none is held, which OnBattleAborted checks.
		turn = null;
	}

	public bool CheckVisibility(Vector3 target) {
		Vector3 pivot = beast.pivot;
		if (Utils.IsRangeLow(pivot, target, visionRange)) {
			Vector3 direction = (target - pivot).normalized;
			if (Vector3.Dot(viewpoint.forward, direction) > visionRatio) {
				float visibility = 1.0f;
				// The ray runs the full visionRange, so obstacles past the target but within that
				// range also count. For example, obstacles of 0.6 and 0.5 leave -0.1 (hidden),
				// while a single 0.6 leaves 0.4 (visible).
				RaycastHit[] hits = Physics.RaycastAll(pivot, target - pivot, visionRange);
				foreach(RaycastHit hit in hits) {
					Obstacle obstacle = hit.collider.GetComponent<Obstacle>();
					if (obstacle != null) {
						// Each obstacle hit takes its visibility off what is left.
						visibility -= obstacle.visibility;
					}
				}
				return visibility > 0;
			}
		}
		return false;
	}
}
