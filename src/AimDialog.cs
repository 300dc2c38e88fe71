using UnityEngine;
using System;

/// <summary>
/// Shows the hit chance on a target; picking a body part raises onPartSelected.
/// </summary>
public class AimDialog : UIElement {
	public event Action<AimDialog, int> onPartSelected;
	public Target target { get; private set; }
	public float hitChance { get; private set; }

	public void Show(Target target, float hitChance) {
		this.target = target;
		this.hitChance = hitChance;
		show = true;
	}

	public void Hide() {
		show = false;
	}

	public void SelectPart(int part) {
		if (onPartSelected != null) onPartSelected(this, part);
	}
}
