using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's listener in the time engine. Activates the battle stage in Battle and the normal
/// stage otherwise, hands the player's turns and input to the active stage, and keeps what the
/// scenario shows to the player.
/// </summary>
public class PlayerController : TimeEngineListener {
	public PlayerNormalStage normalStage;
	public PlayerBattleStage battleStage;

	/// <summary>
	/// Missing car components shown at scenarioInfoPoint; null while hidden.
	/// </summary>
	public string[] scenarioInfo;
	public Vector3 scenarioInfoPoint;
	public string[] installedCarComponents;
	public string[] characterInformation;
	public bool gameOver;

	PlayerCursor cursorReference;

	public Player player { get; private set; }
	public PlayerControllerStage activeStage { get; private set; }
	public Dialog dialog { get; private set; }
	public PlayerSoundController soundController { get; private set; }

	public Hero hero { get { return player.hero; } }

	public PlayerCursor cursor {
		get {
			if (cursorReference == null) {
				cursorReference = FindObjectOfType<PlayerCursor>();
			}
			return cursorReference;
		}
	}

	public override Vector3 location { get { return hero.position; } }

	void Awake() {
		player = GetComponent<Player>();
		soundController = GetComponent<PlayerSoundController>();
		player.onHeroSpawned += OnHeroSpawned;
		HUD hud = UIController.Find<HUD>();
		hud.menuButton.onClicked += button => OnGameMenuOpen();
		hud.actionButton.onClicked += button => OnActionButtonClicked();
		hud.inventoryButton.onClicked += button => OnInventoryOpen();
	}

	/// <summary>
	/// The player takes part in the time engine once there is a hero to control.
	/// </summary>
	void OnHeroSpawned(Player player, Hero hero) {
		timeEngine.AddListener(this);
	}

	public override void SetStage(TimeEngine.Stage stage) {
		if (stage == TimeEngine.Stage.Battle) {
			SetActiveStage(battleStage);
		} else {
			SetActiveStage(normalStage);
		}
	}

	void SetActiveStage(PlayerControllerStage stage) {
		if (activeStage != stage) {
			if (activeStage != null) {
				activeStage.Release();
			}
			activeStage = stage;
			activeStage.Init(this);
		}
	}

	public override void StartTurn(TimeEngine.Turn turn) {
		activeStage.StartTurn(turn);
	}

	/// <summary>
	/// Starts a battle with the unit's controller as the initiator.
	/// </summary>
	public void Attack(Unit target) {
		Wastelander wastelander = target as Wastelander;
		if (wastelander != null) {
			timeEngine.StartBattle(wastelander.controller);
		} else {
			timeEngine.StartBattle(((Beast)target).controller);
		}
	}

	/// <summary>
	/// The time engine is paused while the dialog is open; closing the dialog resumes it.
	/// </summary>
	public void StartDialog(Wastelander wastelander) {
		hero.movement.Stop();
		timeEngine.Pause(true);
		dialog = wastelander.controller.GetDialog(player);
		wastelander.controller.OnDialogInit(hero);
	}

	public void OnTap(Vector3 point) {
		activeStage.OnTap(point);
	}

	public void OnElementTap(InteractiveElement element) {
		activeStage.OnElementTap(element);
	}

	public void OnElementTouch(InteractiveElement element) {
		activeStage.OnElementTouch(element);
	}

	public void OnActionButtonClicked() {
		activeStage.OnActionButtonClicked();
	}

	public void OnInventoryOpen() {
		activeStage.OnInventoryOpen();
	}

	public void OnCharacterMenuOpen() {
		activeStage.OnCharacterMenuOpen();
	}

	public void OnGameMenuOpen() {
		activeStage.OnGameMenuOpen();
	}

	public bool UseGrenade(Grenade grenade) {
		return activeStage.UseGrenade(grenade);
	}

	/// <summary>
	/// The hero uses the item once the active stage allows it.
	/// </summary>
	public bool UseInventoryItem(Item item) {
		if (activeStage.UseInventoryItem(item)) {
			hero.UseItem(item, 1);
			return true;
		}
		return false;
	}

	public void OnInventoryItemSelect(InventoryScreen inventoryScreen, Item item) {
		activeStage.OnInventoryItemSelect(inventoryScreen, item);
	}

	public bool OpenItemBox(ItemBox itemBox) {
		return activeStage.OpenItemBox(itemBox);
	}

	public void ShowCharacterInformation() {
		PlayerSkills skills = player.skills;
		characterInformation = new string[] {
			string.Format("Reputation {0}", player.reputation),
			string.Format("Melee {0:0.00}", skills.melee),
			string.Format("Pistol {0:0.00}", skills.pistol),
			string.Format("Rifle {0:0.00}", skills.rifle),
			string.Format("Shotgun {0:0.00}", skills.shotgun),
			string.Format("Grenade {0:0.00}", skills.grenade)
		};
	}

	public void ShowScenarioInfo(string[] info, Vector3 point) {
		scenarioInfo = info;
		scenarioInfoPoint = point;
	}

	public void HideScenarioInfo() {
		scenarioInfo = null;
	}

	public void ShowInstalledCarComponents(string[] components) {
		installedCarComponents = components;
	}

	/// <summary>
	/// Reloads the active scene; the Scenario has already set the next session.
	/// </summary>
	public void Respawn() {
		SceneManager.LoadScene(SceneManager.activeSceneName);
	}

	public void GameOver() {
		gameOver = true;
		soundController.FadeOutSound();
	}
}
