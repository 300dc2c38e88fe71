using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One mode of the player's input, made active by the PlayerController for a time-engine stage.
/// The base bodies do nothing; a stage overrides the input it handles.
/// </summary>
public class PlayerControllerStage : MonoBehaviour {
	public PlayerController playerController;
	public TimeEngine timeEngine;
	public Player player;

	public virtual void Init(PlayerController playerController) {
		this.playerController = playerController;
		timeEngine = playerController.timeEngine;
		player = playerController.player;
	}

	public virtual void Release() {
	}

	public virtual void StartTurn(TimeEngine.Turn turn) {
	}

	public virtual bool OpenItemBox(ItemBox itemBox) {
		return false;
	}

	public virtual void OnInventoryItemSelect(InventoryScreen inventoryScreen, Item item) {
	}

	public virtual bool UseGrenade(Grenade grenade) {
		return false;
	}

	public virtual bool UseInventoryItem(Item item) {
		return false;
	}

	public virtual void OnActionButtonClicked() {
	}

	public virtual void OnInventoryOpen() {
	}

	public virtual void OnCharacterMenuOpen() {
	}

	public virtual void OnGameMenuOpen() {
	}

	public virtual void OnElementTouch(InteractiveElement element) {
	}

	public virtual void OnTap(Vector3 point) {
	}

	public virtual void OnElementTap(InteractiveElement element) {
	}
}
