/*
 * Base for beast behaviours. It holds the controller between Init and Release and reaches the
 * beast through it. Scene lookups for map, player, hero and scenario are cached lazily on first
 * use. Virtual hooks do nothing by default and report no battle need and no aggression.
 */
using UnityEngine;

public class BeastBehaviour : AObject {
	protected const float RECOVER_SPEED = 2;
	protected const float STOPPING_DISTANCE = 0.2f;
	protected BeastController controller;

	Map mapReference;
	Player playerReference;
	Hero heroReference;
	Scenario scenarioReference;

	/// <summary>
	/// Valid only between Init and Release, since Release sets controller to null.
	/// </summary>
	protected Beast beast { get { return controller.beast; } }
	
	protected Map map {
		get {
			if (mapReference == null) {
				mapReference = Map.Find();
			}
			return mapReference;
		}
	}
	
	protected Player player {
		get {
			if (playerReference == null) {
				playerReference = Player.Find();
			}
			return playerReference;
		}
	}
	
	protected Hero hero {
		get {
			// The hero is taken from the player only after the player is found, and the lookup is
			// retried on each access while it is null.
			if (heroReference == null && player != null) {
				heroReference = player.hero;
			}
			return heroReference;
		}
	}

	protected Scenario scenario {
		get {
			if (scenarioReference == null) {
				scenarioReference = Scenario.Find();
			}
			return scenarioReference;
		}
	}
	
	public virtual void Init(BeastController controller) {
		this.controller = controller;
	}
	
	public virtual void Release(BeastController controller) {
		this.controller = null;
	}

	public virtual void StartTurn(BeastController controller) {}

	public virtual void UpdateBehaviour(float deltaTime) {}

	public virtual void OnPause(bool value) {}

	public virtual void OnSleep(bool value) {}

	public virtual void OnInitInZone(Zone zone) {}

	public virtual void OnBattleAborted() {}

	public virtual bool IsBattleRequire() {
		return false;
	}

	public virtual bool IsAggressiveBehaviour() {
		return false;
	}
}
