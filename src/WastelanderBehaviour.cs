/*
 * A WastelanderController holds three of these behaviours, for the normal, battle and idle stages,
 * and swaps the active one. On a swap it calls Release on the old behaviour and Init on the new
 * one, then passes turns, updates, pause, sleep, dialog and item events to the active one. Every
 * default answer here is neutral: no battle needed, not aggressive, no dialog, quest, exchange or
 * bribe.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for wastelander behaviours; scene references are looked up on first use and cached. The
/// hooks do nothing here, so each behaviour overrides only what it reacts to.
/// </summary>
public class WastelanderBehaviour : AObject {
	public const float STOPPING_DISTANCE = 0.2f;
	public WastelanderController controller;

	Map mapReference;
	Player playerReference;
	Hero heroReference;
	Scenario scenarioReference;

	/// <summary>
	/// Reads through controller, so it needs Init (or a controller set in the inspector) first, and
	/// it throws after Release.
	/// </summary>
	public Wastelander wastelander { get { return controller.wastelander; } }

	public Map map {
		get {
			// A null result is not kept, so Find is tried again on the next read.
			if (mapReference == null) {
				mapReference = Map.Find();
			}
			return mapReference;
		}
	}

	public Player player {
		get {
			if (playerReference == null) {
				playerReference = Player.Find();
			}
			return playerReference;
		}
	}

	public Hero hero {
		get {
			// With no player found, hero stays null and the lookup is retried on the next read.
			if (heroReference == null && player != null) {
				heroReference = player.hero;
			}
			return heroReference;
		}
	}

	public Scenario scenario {
		get {
			if (scenarioReference == null) {
				scenarioReference = Scenario.Find();
			}
			return scenarioReference;
		}
	}

	public virtual void Init(WastelanderController controller) {
		this.controller = controller;
	}

	/// <summary>
	/// Clears the controller, so wastelander cannot be used after release.
	/// </summary>
	public virtual void Release(WastelanderController controller) {
		this.controller = null;
	}

	/// <summary>
	/// The base leaves the turn open; the turn is finished only when something calls
	/// controller.FinishTurn.
	/// </summary>
	public virtual void StartTurn(WastelanderController controller) {}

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

	public virtual Dialog GetDialog(Player player) {
		return null;
	}

	public virtual void OnDialogInit(Hero hero) {}

	public virtual void OnFocusSet(Hero hero) {}

	public virtual Quest GetAvailableQuest() {
		return null;
	}

	public virtual Item.ExchangeInfo GetItemExchangeInfo() {
		return null;
	}

	public virtual Item ExchangeItems(List<Item> list) {
		return null;
	}

	public virtual ItemLocationInfo GetItemLocationInfo() {
		return null;
	}

	public virtual int GetRequiredItemsPrice() {
		return 0;
	}

	public virtual bool OnBribe(Item item) {
		return false;
	}

	public virtual bool IsBribePossible() {
		return false;
	}

	public virtual void OnArmorAvailable(Armor armor) {}

	public virtual void OnWeaponAvailable(Weapon weapon) {}

	public virtual void OnWeaponDisable() {}
}
