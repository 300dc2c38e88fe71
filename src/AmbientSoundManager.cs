/*
 * Plays looping ambient tracks through a primary AudioSource and cross-fades between them by
 * moving a source from the audioSources pool into the primary role. Public calls such as
 * PlayTrack, SwitchTrack and FadeIn only set the sources, a stage and a timer; Update then sets
 * volumes each frame from fadeInCurve and fadeOutCurve until the timer runs out. When
 * autoSwitchTrack is on, Update also counts down how long the current track should play. Near the
 * end it starts a fade, and once the primary has stopped it picks another random track. Menu, game
 * and battle calls also switch mixer snapshots.
 */
using UnityEngine;
using System;
using UnityEngine.Audio;

public class AmbientSoundManager : MonoBehaviour 
{
	private const int MIN_REPEAT_COUNT = 2;
	private const int MAX_REPEAT_COUNT = 3;
	private const float TRANSITION_DELAT = 0.1F;
	private const float DEFAUL_FADE_TIME = 3.0F;
	private const float DEFAUL_BLEND_TIME = 0.5F;
	private const float DEFAUL_CROSS_FADE = 3.0F;

	[Serializable]
	public class Track
	{
		[HideInInspector]
		public string name;
		public float time;
		public int minCount;
		public int maxCount;
		public AudioClip ambientAudioClip;

		public float playingTime {
			// Multiplies the base clip time by a repeat count, and the int overload of
			// UnityEngine.Random.Range excludes maxCount, so time 30 with counts 2 and 4 gives 60
			// or 90.
			get { return time * (minCount == maxCount ? minCount : UnityEngine.Random.Range(minCount, maxCount)); }
		}
	}

	public enum Stage
	{
		None,
		Blend,
		FadeOut,
		FadeIn
	}

	public AudioSource[] audioSources;
	public AudioMixerSnapshot menuSnapshot;
	public AudioMixerSnapshot gameSnapshot;
	public AudioMixerSnapshot battleSnapshot;

	public Track[] tracks;
	public AudioSource secondryAudioSource;
	public AudioSource primaryAudioSource;
	public float autoFadeTime;
	public AnimationCurve fadeInCurve;
	public AnimationCurve fadeOutCurve;
	/// <summary>
	/// With None, Update runs the auto switch check; each other stage runs one timed volume ramp.
	/// </summary>
	public Stage stage;
	public bool autoSwitchTrack;
	
	//it's used for autoswitch;
	float previousClipTime;
	int trackIndex;
	float trackTime;
	float timer;
	/// <summary>
	/// Full length of the running ramp, while timer holds its remaining seconds; Update's progress
	/// is 1 - timer/time.
	/// </summary>
	float time;
		
	static AmbientSoundManager managerReference;

	public Track activeTrack
	{
		get { return tracks[trackIndex]; }
	}

	public bool isPlaying
	{
		get { return primaryAudioSource.isPlaying; }
	}

	public AudioClip audioClip
	{
		get { return primaryAudioSource.clip; }
	}

	/// <summary>
	/// Caches the first scene instance found, so later calls skip the scene search.
	/// </summary>
	public static AmbientSoundManager Find ()
	{
		if (managerReference == null) 
		{
			managerReference = FindObjectOfType<AmbientSoundManager> ();
		}
		
		return managerReference;
	}
	
	void Update ()
	{
		if (stage == Stage.Blend) 
		{
			if (timer <= 0.0F)
			{
				//blend complete
				secondryAudioSource.Stop ();
				stage = Stage.None;
			}
			else
			{
				timer -= Time.deltaTime;
				// Progress runs from 0 to 1, with the new primary following fadeOutCurve and the
				// old secondary following fadeInCurve.
				float t = (1.0F - timer/time);
				primaryAudioSource.volume =  fadeOutCurve.Evaluate(t);
				secondryAudioSource.volume = fadeInCurve.Evaluate(t);
			}
		} 
		else
			if (stage == Stage.FadeOut) 
			{
				if (timer <= 0.0F)
				{
					//fade complete
					stage = Stage.None;
				}
				else
				{
					timer -= Time.deltaTime;
					primaryAudioSource.volume = fadeOutCurve.Evaluate(1.0F - timer/time);
				}
			}
			else
				if (stage == Stage.FadeIn) 
				{
					if (timer <= 0.0F)
					{
						//fade complete
						stage = Stage.None;
						// Stopping the primary here lets the auto switch branch find it idle on a
						// later frame and start another track.
						primaryAudioSource.Stop();
					}
					else
					{
						timer -= Time.deltaTime;
						primaryAudioSource.volume = fadeInCurve.Evaluate(1.0F - timer/time);
					}
				}
				else 
					if (autoSwitchTrack && audioClip == activeTrack.ambientAudioClip) 
					{
						if (isPlaying) 
						{
							float playingTime = primaryAudioSource.time;
							//check srinking from replica
							if (playingTime > previousClipTime)
							{
								// Only forward progress is counted: when the looping clip wraps
								// and its time drops, that frame adds nothing and previousClipTime
								// restarts from the new position.
								trackTime -= (playingTime - previousClipTime);
							}
							previousClipTime = playingTime;

							// The fade starts while autoFadeTime remains, so it ends about when
							// the planned playing time does.
							if (trackTime <= autoFadeTime) 
							{
								FadeIn(autoFadeTime, autoSwitchTrack);
							}
						} 
						else 
						{
							PlayRandomTrack (true);							
						}
					}
	}
	
	public void PlayRandomTrack (bool autoSwitch = true)
	{
		// The random offset runs from 1 to Length-1, so with several tracks the current one is not
		// repeated: with 4 tracks at index 3 the result is 0, 1 or 2.
		PlayTrack ((trackIndex + UnityEngine.Random.Range (1, tracks.Length)) % tracks.Length, autoSwitch);
	}

	public void PlayMenuTrack (int index, bool crossFade = true)
	{
		PlayTrack (index, false, crossFade);
		menuSnapshot.TransitionTo (TRANSITION_DELAT);
	}

	public void PlayGameTrack ()
	{
		PlayRandomTrack ();
		gameSnapshot.TransitionTo (TRANSITION_DELAT);
	}

	public void PlayTrack (int index, bool autoSwitch = false, bool crossFade = true)
	{
		autoSwitchTrack = autoSwitch;
		
		// While a clip plays, asking for the same index changes only autoSwitchTrack, and a new
		// index either cross-fades or restarts the primary.
		if (isPlaying) 
		{
			if (index != trackIndex)
			{
				trackIndex = index;
				
				trackTime = activeTrack.playingTime;
				previousClipTime = 0.0F;

				if (crossFade)
				{
					Blend(activeTrack.ambientAudioClip, DEFAUL_CROSS_FADE);
				}
				else
				{
					Play(activeTrack.ambientAudioClip);
				}
			}
		}
		else 
		{
			trackIndex = index;
			trackTime = activeTrack.playingTime;
			previousClipTime = 0.0F;
			Play(activeTrack.ambientAudioClip);
		}
	}
	
	public void SwitchTrack (int index, bool blend = true, bool overwrite = false)
	{
		// The range check applies to the stored trackIndex before it is replaced, and overwrite
		// forces a replay of the same index.
		if (trackIndex >= 0 && trackIndex < tracks.Length) 
		{
			if (trackIndex != index || overwrite)
			{
				trackIndex = index;
				if (autoSwitchTrack) 
				{
					trackTime = activeTrack.playingTime;
					previousClipTime = 0.0F;
				}
				
				if (blend)
					Blend (activeTrack.ambientAudioClip, DEFAUL_BLEND_TIME);
				else
					Play (activeTrack.ambientAudioClip);
			} 
		} 
	}

	public void SetTensionMode (bool value)
	{
		// Only true switches the mixer, and false leaves the current snapshot in place.
		if (value) 
		{
			battleSnapshot.TransitionTo(TRANSITION_DELAT);
		}
	}
	
	public void FadeIn (float fadeTime = DEFAUL_FADE_TIME, bool autoSwitch = false)
	{
		if (primaryAudioSource.isPlaying) 
		{
			primaryAudioSource.loop = false;
			// The timer is scaled by current volume, so a source at 0.5 with fadeTime 3 finishes
			// in 1.5 seconds; clearing loop lets the clip end.
			time = timer = primaryAudioSource.volume * fadeTime;
			stage = Stage.FadeIn;
		}
		
		autoSwitchTrack = autoSwitch;
	}
	
	void Play (AudioClip clip, bool fade = true, float fadeTime = DEFAUL_FADE_TIME)
	{
		primaryAudioSource.Stop ();
		primaryAudioSource.clip = clip;
		primaryAudioSource.loop = true;
		primaryAudioSource.Play ();
		
		if (fade) 
		{
			primaryAudioSource.volume = fadeOutCurve.Evaluate(0.0F);
			time = timer = fadeTime;
			stage = Stage.FadeOut;
		}
		else
		{
			primaryAudioSource.volume = fadeOutCurve.Evaluate(1.0F);
			stage = Stage.None;
		}
	}
	
	void Blend (AudioClip clip, float blendTime = DEFAUL_BLEND_TIME)
	{		
		AudioSource audioSource = GetFreeAudioSource ();
		// With no source free, the fading secondary is taken for the new clip.
		if (audioSource == null)
			audioSource = secondryAudioSource;
		if (audioSource != null) 
		{
			// The old primary becomes the fading secondary, and the new one starts silent.
			secondryAudioSource = primaryAudioSource;
			primaryAudioSource = audioSource;
			
			primaryAudioSource.loop = true;
			primaryAudioSource.clip = clip;
			primaryAudioSource.volume = 0.0F;
			primaryAudioSource.Play ();
			
			stage = Stage.Blend;
			time = timer = blendTime;
		}
	}
	
	AudioSource GetFreeAudioSource ()
	{
		for (int i = 0; i < audioSources.Length; i++) 
		{
			// The first source that is idle or silent counts as free, even if it is still playing.
			if (!audioSources [i].isPlaying || audioSources[i].volume == 0.0F) 
			{
				return audioSources [i];
			}
		}
		
		return null;
	}

	void OnDrawGizmosSelected()
	{
		if (tracks != null) 
		{
			for (int i=0; i < tracks.Length; i++) 
			{
				// Editor callback that sets each Track's hidden name to its clip's name, or to
				// "Null" when there is no clip.
				tracks[i].name = tracks[i].ambientAudioClip != null ? tracks[i].ambientAudioClip.name : "Null";
			}
		}
	}
}
