// Stand-in for the Unity engine: AudioMixerSnapshot, a mixer state that can be transitioned to.
namespace UnityEngine.Audio {
	public class AudioMixerSnapshot : Object {
		/// <summary>Host-side, not Unity API: the last snapshot without a mixer that was transitioned to.</summary>
		public static AudioMixerSnapshot lastTransitioned;

		public AudioMixer audioMixer { get; set; }
		public float transitionTime { get; private set; }

		public void TransitionTo(float timeToReach) {
			transitionTime = timeToReach;
			if (audioMixer != null) audioMixer.activeSnapshot = this;
			else lastTransitioned = this;
		}
	}
}
