using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class UnitSoundSystem : MonoBehaviour {
	public enum Sound {
		Alarm, Focus
	}

	/// <summary>
	/// One clip per Sound, in the order of the enum.
	/// </summary>
	public AudioClip[] clips = new AudioClip[2];

	AudioSource source;

	public Sound? lastSound { get; private set; }

	void Awake() {
		source = GetComponent<AudioSource>();
	}

	public void Play(UnitSoundSystem.Sound sound) {
		lastSound = sound;
		source.PlayOneShot(clips[(int)sound]);
	}
}
