/*
 * Plays one-shot effects by cycling through a pool of AudioSources. A new clip then replaces only
 * the oldest one, once the pool wraps. Awake switches the background music to Game mode when a
 * BackgroundSoundManager exists. It then follows TimeEngine stage changes, choosing Game mode for
 * Normal and Battle mode for Battle.
 */
using UnityEngine;

public class PlayerSoundController : MonoBehaviour
{
	public AudioSource[] audioSources;

	public AudioClip dropItemSound;
	public AudioClip startTurnSound;
	public AudioClip endTurnSound;
	public AudioClip startBattleSound;
	public AudioClip endBattleSound;
	public AudioClip showAimDialogSound;
	public AudioClip failedSound;
	public AudioClip levelUpSound;

	private BackgroundSoundManager backgroundSoundManager;

	private int audioSourceIndex;

	public enum Sound { DropItem, StartTurn, EndTurn, StartBattle, EndBattle, ShowAimDialog, Failed, LevelUp }

	private void Awake()
	{
		backgroundSoundManager = BackgroundSoundManager.Find();
		if (backgroundSoundManager != null)
		{
			TimeEngine timeEngine = TimeEngine.Find();
			if (timeEngine != null)
				timeEngine.onStageChanged += OnTimeEngineStageChanged;

			backgroundSoundManager.SetMode(BackgroundSoundManager.Mode.Game, true);
		}
	}

	private void OnTimeEngineStageChanged(TimeEngine timeEngine, TimeEngine.Stage stage)
	{
		switch (stage)
		{
			case TimeEngine.Stage.Normal:
				backgroundSoundManager.SetMode(BackgroundSoundManager.Mode.Game, false);
				break;
			case TimeEngine.Stage.Battle:
				backgroundSoundManager.SetMode(BackgroundSoundManager.Mode.Battle, false);
				// Any other stage leaves the music mode unchanged.
				break;
		}
	}

	public void PlaySound(Sound sound)
	{
		switch (sound)
		{
			case Sound.DropItem:
				PlaySound(dropItemSound);
				break;
			case Sound.StartTurn:
				PlaySound(startTurnSound);
				break;
			case Sound.EndTurn:
				PlaySound(endTurnSound);
				break;
			case Sound.StartBattle:
				PlaySound(startBattleSound);
				break;
			case Sound.EndBattle:
				PlaySound(endBattleSound);
				break;
			case Sound.ShowAimDialog:
				PlaySound(showAimDialogSound);
				break;
			case Sound.Failed:
				PlaySound(failedSound);
				break;
			case Sound.LevelUp:
				PlaySound(levelUpSound);
				break;
		}
	}

	public void PlaySound(AudioClip clip)
	{
		// The index advances before use. With 3 sources the first clip plays on source 1, then 2,
		// then 0. An empty array makes the modulo divide by zero.
		audioSourceIndex = (audioSourceIndex + 1) % audioSources.Length;
		AudioSource source = audioSources[audioSourceIndex];
		source.Stop();
		source.clip = clip;
		source.Play();
	}

	public void FadeOutSound()
	{
		// Without a background manager this does nothing.
		if (backgroundSoundManager != null)
			backgroundSoundManager.FadeOut(5f);
	}
}
