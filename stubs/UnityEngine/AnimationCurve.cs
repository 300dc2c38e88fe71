// Stand-in for the Unity engine: AnimationCurve, keys evaluated with Hermite interpolation between them.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	[Serializable]
	public class AnimationCurve {
		[SerializeField] Keyframe[] keyList;

		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys;
		}

		public Keyframe[] keys {
			get { return (Keyframe[])keyList.Clone(); }
			set {
				keyList = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(keyList, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length => keyList.Length;

		/// <summary>
		/// Unity returns -1 and adds nothing when a key already sits at that time; this stub
		/// inserts another key after the existing one and returns its index.
		/// </summary>
		public int AddKey(float time, float value) {
			var list = new List<Keyframe>(keyList);
			int index = list.FindIndex(k => k.time > time);
			if (index < 0) index = list.Count;
			list.Insert(index, new Keyframe(time, value));
			keyList = list.ToArray();
			return index;
		}

		public float Evaluate(float time) {
			if (keyList.Length == 0) return 0f;
			Keyframe first = keyList[0], last = keyList[keyList.Length - 1];
			if (time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			int i = 0;
			while (keyList[i + 1].time < time) i++;
			Keyframe k0 = keyList[i], k1 = keyList[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
	}
}
