/*
 * Plays background music from one source whose clip and volume depend on a mode: a looping menu
 * clip, a random looping battle clip, or non-looping game tracks chained one after another. Update
 * times fades by the effect field and fadeCurve, and fades pass their curve value through
 * SetVolume, which scales it into the current mode's maximum. The object survives scene loads.
 */
using UnityEngine;
using System;

public class BackgroundSoundManager : MonoBehaviour 
{
	public enum Mode
	{
		None = 0,
		Menu = 1,
		Game = 2,
		Battle = 3
	}

	public enum AudioEffect
	{
		None 		= 0,
		FadeIn		= 1,
		FadeOut		= 1 << 1
	}

	const int SAMPLE_RATE = 44100;
	const float TRANSITION_DELAT = 0.1F;

	const float DEFAULT_FADE_TIME = 5.0F;
	const float MODE_FADE_OUT_TIME = 0.5F;

	public AudioSource audioSource;
	public AudioClip menuAudioClip;
	public AudioClip[] battleAudioClips;
	public AudioClip[] tracks;
	public Mode mode;
	public AudioEffect effect;
	public float menuVolume = 1.0F;
	public float battleVolume = 0.75F;
	public float gameVolume = 0.5F;
	public AnimationCurve fadeCurve;

	int trackIndex;
	float time;
	float timer;

	static BackgroundSoundManager managerReference;

	AudioClip audioClip
	{
		get { return audioSource.clip; }
	}

	/// <summary>
	/// Mode None falls back to a full volume of 1.
	/// </summary>
	float maxVolume {
		get { 
			switch (mode) {
			case Mode.Menu:
				return menuVolume;
			case Mode.Game:
				return gameVolume;
			case Mode.Battle:
				return battleVolume;
			}

			return 1.0F;
		}
	}

	public static BackgroundSoundManager Find ()
	{
		if (managerReference == null) 
		{
			managerReference = FindObjectOfType<BackgroundSoundManager> ();
		}
		
		return managerReference;
	}

	void Awake ()
	{
		DontDestroyOnLoad (gameObject);
	}

	void Update ()
	{
		if (effect == AudioEffect.None) 
		{
			// With no fade running, a stopped source in Game mode means the last track ended or a
			// fade out stopped it, so the next track starts.
			if (mode == Mode.Game && !audioSource.isPlaying) 
			{
				PlayTrack(GetNextTrackIndex());
			}
		}
		else
		{
			if (effect == AudioEffect.FadeIn)
			{
				timer -= Time.deltaTime;
				SetVolume (fadeCurve.Evaluate (1.0F - timer/time));
				
				if (timer <= 0.0F)
				{
					effect = AudioEffect.None;
				}
			}
			else
			if (effect == AudioEffect.FadeOut)
			{
				timer -= Time.deltaTime;
				// The fade out runs the curve from timer/time down toward 0, then stops the
				// source.
				SetVolume (fadeCurve.Evaluate (timer/time));
				
				if (timer <= 0.0F)
				{
					audioSource.Stop();
					effect = AudioEffect.None;
				}
			}
		}
	}

	public void SetMode (Mode value, bool forced = false)
	{
		if (mode != value || forced) 
		{
			mode = value;

			switch (mode) {
			case Mode.Menu:
				audioSource.Stop();
				audioSource.clip = menuAudioClip;
				audioSource.loop = true;
				audioSource.Play();
				FadeIn (DEFAULT_FADE_TIME);
				break;
			case Mode.Battle:
				audioSource.Stop();
				audioSource.clip = battleAudioClips[ UnityEngine.Random.Range(0, battleAudioClips.Length)];
				audioSource.loop = true;
				audioSource.volume = fadeCurve.Evaluate(1.0F);
				audioSource.Play();

				effect = AudioEffect.None;
				SetVolume (1.0F);
				break;
			case Mode.Game:
				// Game mode only fades out here, and Update begins a game track once the source
				// has stopped.
				FadeOut (MODE_FADE_OUT_TIME);
				break;
			}
		}
	}

	public void FadeOut (float fadeTime = DEFAULT_FADE_TIME)
	{
		effect = AudioEffect.FadeOut;

		audioSource.loop = false;

		time = fadeTime;
		// The timer is scaled by current volume and time is not, so with volume 0.5 and fadeTime
		// 0.5 the fade starts at t = 0.5 and lasts 0.25 seconds.
		timer = audioSource.volume * fadeTime;
	}

	public void FadeIn (float fadeTime = DEFAULT_FADE_TIME)
	{
		effect = AudioEffect.FadeIn;

		audioSource.volume = fadeCurve.Evaluate (0.0F);

		time = timer = fadeTime;
	}

	void PlayTrack (int index)
	{
		trackIndex = index;
		
		audioSource.Stop ();
		
		audioSource.clip = tracks [trackIndex];
		audioSource.loop = false;
		audioSource.Play ();
		
		FadeIn ();
	}

	int GetNextTrackIndex ()
	{
		// The random offset from 1 to Length-1 avoids replaying the current track when there are
		// at least two.
		return (trackIndex + UnityEngine.Random.Range(1, tracks.Length)) % tracks.Length;
	}

	void SetVolume (float value)
	{
		audioSource.volume = Mathf.Lerp (0.0F, maxVolume, value);
	}
}
