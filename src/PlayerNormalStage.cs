using UnityEngine;

/// <summary>
/// The player's input outside battle: a tap walks the hero, a tap on a wastelander focuses it and
/// a second one within its interactionRadius starts the dialog, a tap on a box opens it.
/// </summary>
public class PlayerNormalStage : PlayerControllerStage {
	public Wastelander focusedWastelander;

	public override void Init(PlayerController playerController) {
		base.Init(playerController);

		playerController.hero.movement.SetUseNavMeshAgent(true);
		focusedWastelander = null;
	}

	public override void OnTap(Vector3 point) {
		focusedWastelander = null;
		playerController.hero.movement.Move(point);
	}

	public override void OnElementTap(InteractiveElement element) {
		Hero hero = playerController.hero;

		Wastelander wastelander = element as Wastelander;
		if (wastelander != null) {
			// The first tap only focuses; the dialog needs a second tap on the same wastelander
			// while the hero stands within its interactionRadius.
			if (wastelander == focusedWastelander && Utils.IsRangeLow(hero.position, wastelander.position, wastelander.interactionRadius)) {
				focusedWastelander = null;
				playerController.StartDialog(wastelander);
			} else {
				focusedWastelander = wastelander;
				wastelander.controller.OnFocusSet(hero);
			}
			return;
		}

		ItemBox itemBox = element as ItemBox;
		if (itemBox != null) {
			OpenItemBox(itemBox);
		}
	}

	public override bool OpenItemBox(ItemBox itemBox) {
		itemBox.Open();
		return true;
	}

	/// <summary>
	/// Outside battle items cost no points, so every item can be used.
	/// </summary>
	public override bool UseInventoryItem(Item item) {
		return true;
	}

	public override void OnInventoryItemSelect(InventoryScreen inventoryScreen, Item item) {
		inventoryScreen.ShowItemInfo(item, true, 0);
	}
}
