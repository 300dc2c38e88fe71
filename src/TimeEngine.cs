using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Hands the stage, pause and sleep to its listeners and runs battles as rounds of turns, the
/// player's controller first.
/// </summary>
public class TimeEngine : MonoBehaviour {
	public enum Stage {
		None, Normal, Battle, CutScene
	}

	/// <summary>
	/// One listener's turn; finishing it passes the battle on to the next listener.
	/// </summary>
	public class Turn {
		TimeEngine timeEngine;

		public Turn(TimeEngine timeEngine) {
			this.timeEngine = timeEngine;
		}

		public void Finish() {
			timeEngine.OnTurnFinished(this);
		}
	}

	static TimeEngine timeEngineReference;

	List<TimeEngineListener> listeners = new List<TimeEngineListener>();
	List<TimeEngineListener> round = new List<TimeEngineListener>();
	int roundIndex;
	Turn turn;
	bool turnFinished;

	public event Action<TimeEngine, TimeEngine.Stage> onStageChanged;
	public event Action<TimeEngine, TimeEngineListener> onTurnStarted;

	public TimeEngine.Stage stage { get; private set; }
	public TimeEngineListener battleInitiator { get; private set; }

	public static TimeEngine Find() {
		if (timeEngineReference == null) {
			timeEngineReference = FindObjectOfType<TimeEngine>();
		}
		return timeEngineReference;
	}

	void Update() {
		// The next turn starts a frame after the last one finished, so turns never nest.
		if (stage == Stage.Battle && turnFinished) {
			turnFinished = false;
			NextTurn();
		}
	}

	public void SetStage(TimeEngine.Stage stage) {
		this.stage = stage;
		foreach (TimeEngineListener listener in listeners.ToArray()) {
			listener.SetStage(stage);
		}
		if (onStageChanged != null) onStageChanged(this, stage);
	}

	public void Pause(bool value) {
		foreach (TimeEngineListener listener in listeners.ToArray()) {
			listener.SetPause(value);
		}
	}

	public void Sleep(bool value) {
		foreach (TimeEngineListener listener in listeners.ToArray()) {
			listener.SetSleep(value);
		}
	}

	public void AddListener(TimeEngineListener listener) {
		listeners.Add(listener);
		listener.SetStage(stage);
	}

	public void RemoveListener(TimeEngineListener listener) {
		listeners.Remove(listener);
	}

	/// <summary>
	/// Starts a battle against the initiator; the first round begins on the next frame.
	/// </summary>
	public void StartBattle(TimeEngineListener initiator) {
		if (stage == Stage.Battle) {
			return;
		}
		battleInitiator = initiator;
		SetStage(Stage.Battle);

		PlayerController playerController = GetPlayerController();
		BattleFormation battleFormation = BattleFormation.Find();
		if (battleFormation != null && playerController != null) {
			battleFormation.OnBattleInit(playerController.hero);
			battleFormation.UpdatedTarget(playerController.hero);
		}

		StartRound();
	}

	void StartRound() {
		round.Clear();
		round.AddRange(listeners);
		PlayerController playerController = GetPlayerController();
		if (playerController != null) {
			round.Remove(playerController);
			round.Insert(0, playerController);
		}
		roundIndex = 0;
		turnFinished = true;
	}

	void NextTurn() {
		// Listeners removed since the round began (destroyed units) are skipped.
		while (roundIndex < round.Count && !listeners.Contains(round[roundIndex])) {
			roundIndex++;
		}
		if (roundIndex < round.Count) {
			TimeEngineListener listener = round[roundIndex++];
			turn = new Turn(this);
			if (onTurnStarted != null) onTurnStarted(this, listener);
			listener.StartTurn(turn);
		} else if (IsBattleRequire()) {
			StartRound();
		} else {
			foreach (TimeEngineListener listener in listeners.ToArray()) {
				listener.OnBattleAborted();
			}
			SetStage(Stage.Normal);
		}
	}

	void OnTurnFinished(Turn turn) {
		if (this.turn == turn) {
			this.turn = null;
			turnFinished = true;
		}
	}

	bool IsBattleRequire() {
		PlayerController playerController = GetPlayerController();
		foreach (TimeEngineListener listener in listeners) {
			if (listener.IsBattleRequire(playerController)) {
				return true;
			}
		}
		return false;
	}

	PlayerController GetPlayerController() {
		foreach (TimeEngineListener listener in listeners) {
			PlayerController playerController = listener as PlayerController;
			if (playerController != null) {
				return playerController;
			}
		}
		return null;
	}
}
