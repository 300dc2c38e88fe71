using UnityEngine;

/// <summary>
/// The battle interface: its parts are child components set as fields by the scene.
/// </summary>
public class HUD : UIController {
	public enum ActionType {
		FinishTurn, Cancel
	}

	public AimDialog aimDialog;
	public MessageView messageView;
	public ActionPointsBar actionPointsBar;
	public ItemBar itemBar;
	public UIButton menuButton;
	public UIButton actionButton;
	public UIButton inventoryButton;

	public ActionType actionType { get; private set; }
	public string weaponInfo { get; private set; }

	public void Show() {
		show = true;
	}

	public void SetActionButtonView(HUD.ActionType type) {
		actionType = type;
	}

	public void SetWeaponInfo(string ammoInfo) {
		weaponInfo = ammoInfo;
	}
}
