// Stand-in for the Unity engine: Physics, ray casts against the enabled colliders of active scene objects.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity) {
			var hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir.sqrMagnitude == 0f) return hits.ToArray();
			foreach (Object o in EngineLoop.FindAll(typeof(Collider))) {
				var c = (Collider)o;
				if (!c.enabled) continue;
				if (c.Raycast(origin, dir, maxDistance, out float distance)) {
					hits.Add(new RaycastHit { collider = c, point = origin + dir * distance, distance = distance });
				}
			}
			// Hits come back nearest first. Unity's RaycastAll gives them in no guaranteed order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity) {
			RaycastHit[] hits = RaycastAll(origin, direction, maxDistance);
			hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity) {
			return RaycastAll(origin, direction, maxDistance).Length > 0;
		}
	}
}
