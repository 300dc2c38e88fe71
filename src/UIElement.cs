using UnityEngine;

/// <summary>
/// Base of the interface views: show is the GameObject's own active state.
/// </summary>
public class UIElement : MonoBehaviour {
	public virtual bool show {
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	public Transform uiTransform {
		get { return transform; }
	}
}
