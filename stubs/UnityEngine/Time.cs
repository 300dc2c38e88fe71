// Stand-in for the Unity engine: Time, the game clock advanced by a fixed step of 0.02 s per frame.
namespace UnityEngine {
	public static class Time {
		internal static double now;

		public static float deltaTime { get; private set; } = 0.02f;
		public static float fixedDeltaTime { get; private set; } = 0.02f;
		public static float time => (float)now;
		public static int frameCount { get; private set; }

		internal static void Advance() {
			deltaTime = fixedDeltaTime;
			now += 0.02;
			frameCount++;
		}

		internal static void Reset() {
			now = 0;
			frameCount = 0;
			deltaTime = fixedDeltaTime = 0.02f;
		}
	}
}
