// Stand-in for the Unity engine: Random, the game's random numbers from one seeded generator.
namespace UnityEngine {
	public static class Random {
		static System.Random generator = new System.Random();

		public static void InitState(int seed) {
			generator = new System.Random(seed);
		}

		/// <summary>
		/// NextDouble never returns 1, so this value, and the float Range built on it, never reach
		/// the upper bound. Unity's value and float Range include it.
		/// </summary>
		public static float value => (float)generator.NextDouble();

		public static int Range(int min, int max) {
			return max <= min ? min : generator.Next(min, max);
		}

		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		public static Vector2 insideUnitCircle {
			get {
				double angle = generator.NextDouble() * 2.0 * System.Math.PI;
				double radius = System.Math.Sqrt(generator.NextDouble());
				return new Vector2((float)(System.Math.Cos(angle) * radius), (float)(System.Math.Sin(angle) * radius));
			}
		}
	}
}
