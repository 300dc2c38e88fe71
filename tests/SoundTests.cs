/*
 * Drives the sound managers through the simulated engine loop: background music that follows
 * TimeEngine stages and menu mode, a player's pool of sources with a music fade-out, ambient
 * tracks crossfaded between two sources with mixer snapshots, and interface sounds raised by
 * buttons, tabs and screens. Each helper builds its manager on a new GameObject with generated
 * clips. Clip lengths count because the tests move time forward in seconds with EngineLoop.Run and
 * then check which clip is playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

public class SoundTests : SceneTest {
	/// <summary>
	/// At 1000 samples a second in mono, the sample count is seconds × 1000, so Clip("track0", 10)
	/// makes 10 000 samples, which is 10 s.
	/// </summary>
	static AudioClip Clip(string name, float seconds) {
		return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
	}

	static AudioSource[] Sources(GameObject go, int count) {
		var sources = new AudioSource[count];
		for (int i = 0; i < count; i++) sources[i] = go.AddComponent<AudioSource>();
		return sources;
	}

	static BackgroundSoundManager MakeBackground() {
		var go = new GameObject("Music");
		var manager = go.AddComponent<BackgroundSoundManager>();
		manager.audioSource = go.AddComponent<AudioSource>();
		manager.menuAudioClip = Clip("menu", 4);
		manager.battleAudioClips = new[] { Clip("battle", 4) };
		manager.tracks = new[] { Clip("track0", 10), Clip("track1", 10) };
		// Linear from 0 to 1, so a fade-in's volume grows in step with time.
		manager.fadeCurve = AnimationCurve.Linear(0, 0, 1, 1);
		return manager;
	}

	static PlayerSoundController MakePlayer() {
		var go = new GameObject("Player");
		var player = go.AddComponent<PlayerSoundController>();
		player.audioSources = Sources(go, 3);
		player.startTurnSound = Clip("startTurn", 1);
		player.endTurnSound = Clip("endTurn", 1);
		player.failedSound = Clip("failed", 1);
		return player;
	}

	[Fact]
	public void BackgroundMusicFollowsTheGameStagesAndSurvivesASceneLoad() {
		var manager = MakeBackground();
		var source = manager.audioSource;
		var timeEngine = World.Make<TimeEngine>("TimeEngine");
		MakePlayer();
		// After one second track1 is playing and is still fading in; five more seconds bring it to
		// gameVolume, and once its 10 s are over track0 follows.
		EngineLoop.Run(1);
		Assert.Equal("track1", source.clip.name);
		Assert.InRange(source.volume, 0.01f, 0.25f);
		EngineLoop.Run(5);
		Assert.Equal(manager.gameVolume, source.volume, 2);
		EngineLoop.Run(5);
		Assert.Equal("track0", source.clip.name);

		// Battle switches at once to the looping battle clip at battleVolume; back in Normal, a
		// non-looping track plays again.
		timeEngine.SetStage(TimeEngine.Stage.Battle);
		Assert.True(source.loop && source.isPlaying && source.clip.name == "battle");
		Assert.Equal(manager.battleVolume, source.volume, 2);
		timeEngine.SetStage(TimeEngine.Stage.Normal);
		EngineLoop.Run(0.5f);
		Assert.True(source.isPlaying && !source.loop && source.clip.name.StartsWith("track"));

		manager.SetMode(BackgroundSoundManager.Mode.Menu);
		EngineLoop.Run(6);
		Assert.True(source.isPlaying && source.clip.name == "menu");
		Assert.Equal(manager.menuVolume, source.volume, 2);

		var sounds = World.Make<SoundManager>("Sounds");
		SceneManager.RegisterScene("Next", () => new GameObject("Ground"));
		SceneManager.LoadScene("Next");
		// The scene load must destroy the TimeEngine (Unity's bool conversion is false for a
		// destroyed object) while the music manager, the SoundManager and playback survive.
		Assert.False(timeEngine);
		Assert.True(manager && sounds && source.isPlaying);
		Assert.Same(manager, BackgroundSoundManager.Find());
	}

	[Fact]
	public void PlayerSoundsRotateThroughThePoolAndTheMusicFadesOut() {
		var manager = MakeBackground();
		var player = MakePlayer();
		EngineLoop.Run(6);
		player.PlaySound(PlayerSoundController.Sound.StartTurn);
		player.PlaySound(PlayerSoundController.Sound.EndTurn);
		player.PlaySound(PlayerSoundController.Sound.Failed);
		// Trace: startTurn went to source 1 and endTurn to source 2, then failed wrapped around to
		// source 0.
		Assert.Equal(new[] { "failed", "startTurn", "endTurn" }, System.Array.ConvertAll(player.audioSources, s => s.clip.name));
		Assert.All(player.audioSources, s => Assert.True(s.isPlaying));
		player.FadeOutSound();
		EngineLoop.Run(1);
		// One second into the fade the music is between 0.1 and 0.2; after 2.6 s in all it is
		// below 0.1, with the same track.
		Assert.InRange(manager.audioSource.volume, 0.1f, 0.2f);
		EngineLoop.Run(1.6f);
		Assert.Equal("track0", manager.audioSource.clip.name);
		Assert.InRange(manager.audioSource.volume, 0, 0.1f);
	}

	/// <summary>
	/// Two of the three pooled sources become primary and secondary; the snapshots exist so the
	/// test can see which one lastTransitioned points to.
	/// </summary>
	AmbientSoundManager MakeAmbient() {
		var go = new GameObject("Ambient");
		var ambient = go.AddComponent<AmbientSoundManager>();
		ambient.audioSources = Sources(go, 3);
		ambient.primaryAudioSource = ambient.audioSources[0];
		ambient.secondryAudioSource = ambient.audioSources[1];
		ambient.tracks = new AmbientSoundManager.Track[3];
		for (int i = 0; i < 3; i++) {
			// Each track is 20 s long with time 6, so the test expects an automatic switch after
			// about six seconds of play.
			ambient.tracks[i] = new AmbientSoundManager.Track { time = 6, minCount = 1, maxCount = 1, ambientAudioClip = Clip("ambient" + i, 20) };
		}
		ambient.autoFadeTime = 1;
		ambient.fadeInCurve = AnimationCurve.Linear(0, 1, 1, 0);
		ambient.fadeOutCurve = AnimationCurve.Linear(0, 0, 1, 1);
		ambient.menuSnapshot = new AudioMixerSnapshot();
		ambient.gameSnapshot = new AudioMixerSnapshot();
		ambient.battleSnapshot = new AudioMixerSnapshot();
		return ambient;
	}

	[Fact]
	public void AmbientMusicFadesBlendsAndSwitchesTracks() {
		var ambient = MakeAmbient();
		var first = ambient.primaryAudioSource;
		ambient.PlayMenuTrack(0);
		Assert.Same(ambient.menuSnapshot, AudioMixerSnapshot.lastTransitioned);
		// The menu track starts silent and is at full volume after about three seconds.
		Assert.Equal(0, first.volume);
		EngineLoop.Run(3.1f);
		Assert.Equal(1, first.volume, 2);

		ambient.PlayGameTrack();
		Assert.Same(ambient.gameSnapshot, AudioMixerSnapshot.lastTransitioned);
		var game = ambient.audioClip;
		// The game track swaps the primary source and picks a clip other than ambient0; halfway
		// through the crossfade the old source is near 0.5, and afterwards it has stopped.
		Assert.NotSame(first, ambient.primaryAudioSource);
		Assert.NotEqual("ambient0", game.name);
		EngineLoop.Run(1.5f);
		Assert.InRange(first.volume, 0.4f, 0.6f);
		EngineLoop.Run(1.6f);
		Assert.False(first.isPlaying);
		Assert.Equal(1, ambient.primaryAudioSource.volume, 2);

		// A further 3.5 s is expected to make the auto switch choose another clip.
		EngineLoop.Run(3.5f);
		Assert.NotSame(game, ambient.audioClip);
		Assert.True(ambient.isPlaying && ambient.autoSwitchTrack);

		ambient.SetTensionMode(true);
		Assert.Same(ambient.battleSnapshot, AudioMixerSnapshot.lastTransitioned);
	}

	[Fact]
	public void InterfaceSoundsFollowButtonsTabsAndScreens() {
		var go = new GameObject("UISounds");
		var sounds = go.AddComponent<UISoundManager>();
		sounds.audioSources = Sources(go, 2);
		var button = World.Make<UIButton>("Button");
		var tab = World.Make<UITabButton>("Tab");
		var screen = World.Make<UIScreen>("Screen");
		sounds.buttonsSounds = new[] { new UISoundManager.ButtonSound { focusSound = Clip("focus", 1), clickSound = Clip("click", 1), buttons = new[] { button } } };
		sounds.tabsSounds = new[] { new UISoundManager.TapSound { clickSound = Clip("tab", 1), tabs = new[] { tab } } };
		sounds.dialogsSounds = new[] { new UISoundManager.DialogSound { openSound = Clip("open", 1), closeSound = Clip("close", 1), screens = new[] { screen } } };
		EngineLoop.Step(1);
		var played = new List<string>();
		System.Action note = () => {
			// Picks the source that has just started (playing at time 0), then steps a frame so
			// the next sound starts fresh.
			played.Add(System.Array.Find(sounds.audioSources, s => s.isPlaying && s.time == 0).clip.name);
			EngineLoop.Step(1);
		};
		button.Focus(); note();
		button.Click(); note();
		tab.Click(); note();
		screen.Show(); note();
		screen.Close(); note();
		Assert.Equal(new[] { "focus", "click", "tab", "open", "close" }, played);
	}
}
