// Stand-in for the Unity engine: AudioSource, plays a clip on a clock that advances with game time (no sound is made).
namespace UnityEngine {
	public class AudioSource : Behaviour {
		[SerializeField] AudioClip clipValue;
		[SerializeField] bool loopValue;
		[SerializeField] float volumeValue = 1f;
		[SerializeField] float pitchValue = 1f;
		[SerializeField] bool playOnAwakeValue = true;
		[SerializeField] bool muteValue;
		bool playing;
		bool paused;
		float position;

		public AudioClip clip { get { return clipValue; } set { clipValue = value; } }
		public bool loop { get { return loopValue; } set { loopValue = value; } }
		public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
		public float pitch { get { return pitchValue; } set { pitchValue = value; } }
		public bool playOnAwake { get { return playOnAwakeValue; } set { playOnAwakeValue = value; } }
		public bool mute { get { return muteValue; } set { muteValue = value; } }
		public bool isPlaying => playing && !paused;
		public AudioClip lastOneShot { get; private set; }

		public float time {
			get { return position; }
			set { position = clipValue == null ? 0f : Mathf.Clamp(value, 0f, clipValue.length); }
		}

		public void Play() {
			if (clipValue == null) return;
			if (!(playing && paused)) position = 0f;
			playing = true;
			paused = false;
		}

		public void Stop() {
			playing = false;
			paused = false;
			position = 0f;
		}

		public void Pause() {
			if (playing) paused = true;
		}

		public void UnPause() {
			paused = false;
		}

		/// <summary>
		/// Both overloads only record the clip, and volumeScale is ignored; Unity plays the clip
		/// once alongside the source's current sound.
		/// </summary>
		public void PlayOneShot(AudioClip clip) {
			lastOneShot = clip;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale) {
			lastOneShot = clip;
		}

		internal void Tick(float deltaTime) {
			if (!playing || paused || clipValue == null) return;
			float length = clipValue.length;
			position += deltaTime * pitchValue;
			if (position < length) return;
			if (loopValue && length > 0f) position = Mathf.Repeat(position, length);
			else Stop();
		}

		internal override void EngineEnabled() {
			if (playOnAwakeValue && clipValue != null) Play();
		}

		internal override void EngineDisabled() {
			Stop();
		}
	}
}
