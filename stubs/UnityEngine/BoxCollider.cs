// Stand-in for the Unity engine: BoxCollider, a box (center and size in local space) that rays can hit.
using System;

namespace UnityEngine {
	public class BoxCollider : Collider {
		[SerializeField] Vector3 centerValue = Vector3.zero;
		[SerializeField] Vector3 sizeValue = Vector3.one;

		public Vector3 center { get { return centerValue; } set { centerValue = value; } }
		public Vector3 size { get { return sizeValue; } set { sizeValue = value; } }

		/// <summary>
		/// Unity's public Collider.Raycast takes a Ray and fills a RaycastHit; this internal form
		/// returns only the distance.
		/// </summary>
		internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance) {
			distance = 0f;
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(origin);
			Vector3 d = t.InverseTransformPoint(origin + direction) - o;
			Vector3 min = centerValue - sizeValue * 0.5f, max = centerValue + sizeValue * 0.5f;
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			if (!Slab(o.x, d.x, min.x, max.x, ref enter, ref exit)) return false;
			if (!Slab(o.y, d.y, min.y, max.y, ref enter, ref exit)) return false;
			if (!Slab(o.z, d.z, min.z, max.z, ref enter, ref exit)) return false;
			if (enter < 0f || enter > maxDistance) return false;
			distance = enter;
			return true;
		}

		static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit) {
			if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
			float t1 = (min - o) / d, t2 = (max - o) / d;
			if (t1 > t2) (t1, t2) = (t2, t1);
			enter = Math.Max(enter, t1);
			exit = Math.Min(exit, t2);
			return enter <= exit;
		}
	}
}
