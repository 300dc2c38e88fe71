using UnityEngine;

/// <summary>
/// One indicator per action point, element i standing for point i. Points from the disabled range
/// are spent, points in the marked range are the cost of the planned action; a range of -1, -1
/// clears it.
/// </summary>
public class ActionPointsBar : UIElement {
	public const int HIDDEN = 0;
	public const int ACTIVE = 1;
	public const int DISABLED = 2;
	public const int MARKED = 3;

	public UIIndicator[] elements = new UIIndicator[0];

	int activeCount;
	int disabledFrom = -1, disabledTo = -1;
	int markedFrom = -1, markedTo = -1;

	public bool hidden {
		get { return !show; }
		set { show = !value; }
	}

	public void SetActiveElements(int count) {
		activeCount = count;
		UpdateElements();
	}

	public void DisableElements(int from, int to) {
		disabledFrom = from;
		disabledTo = to;
		UpdateElements();
	}

	public void MarkElements(int from, int to) {
		markedFrom = from;
		markedTo = to;
		UpdateElements();
	}

	void UpdateElements() {
		for (int i = 0; i < elements.Length; i++) {
			if (i >= activeCount) {
				elements[i].SetState(HIDDEN);
			} else if (i >= disabledFrom && i < disabledTo) {
				elements[i].SetState(DISABLED);
			} else if (i >= markedFrom && i < markedTo) {
				elements[i].SetState(MARKED);
			} else {
				elements[i].SetState(ACTIVE);
			}
		}
	}
}
