using UnityEngine;
using System;
using System.Collections.Generic;

public class UnitView : MonoBehaviour {
	public MiniMapPoint miniMapPoint { get; private set; }
	public UnitSoundSystem soundSystem { get; private set; }

	EmotionSystem emotionSystem;

	void Awake() {
		miniMapPoint = GetComponent<MiniMapPoint>();
		soundSystem = GetComponent<UnitSoundSystem>();
		emotionSystem = GetComponent<EmotionSystem>();
	}

	/// <summary>
	/// The unit has noticed the hero: it sounds the alarm and shows the warning sign.
	/// </summary>
	public void Alert() {
		soundSystem.Play(UnitSoundSystem.Sound.Alarm);
		emotionSystem.Show(EmotionSystem.Emotion.Warning);
	}
}
