using UnityEngine;

/// <summary>
/// Base of whatever takes part in the time engine: it is handed the stage, turns, pause and sleep.
/// </summary>
public class TimeEngineListener : AObject {
	TimeEngine timeEngineReference;

	public bool sleeping;

	public TimeEngine timeEngine {
		get {
			if (timeEngineReference == null) {
				timeEngineReference = TimeEngine.Find();
			}
			return timeEngineReference;
		}
	}

	/// <summary>
	/// Where the listener stands; a listener whose body is elsewhere overrides it.
	/// </summary>
	public virtual Vector3 location { get { return position; } }

	public virtual void SetStage(TimeEngine.Stage stage) {}

	public virtual void StartTurn(TimeEngine.Turn turn) {}

	public virtual void SetPause(bool value) {}

	public virtual void SetSleep(bool value) {}

	public virtual void OnBattleAborted() {}

	public virtual bool IsBattleRequire(TimeEngineListener mainListener) {
		return false;
	}
}
