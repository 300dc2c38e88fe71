using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The sign over a unit's head: one emotion shown at a time, or none.
/// </summary>
public class EmotionSystem : MonoBehaviour {
	public enum Emotion {
		Warning
	}

	public bool shown { get; private set; }
	public Emotion emotion { get; private set; }

	public void Show(Emotion emotion) {
		this.emotion = emotion;
		shown = true;
	}

	public void Hide() {
		shown = false;
	}
}
