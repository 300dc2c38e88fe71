// Stand-in for the Unity engine: AudioMixer, remembers which snapshot is active (no mixing is done).
namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		public AudioMixerSnapshot activeSnapshot { get; internal set; }
	}
}
