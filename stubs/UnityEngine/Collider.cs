// Stand-in for the Unity engine: Collider, the base of shapes that rays can hit.
namespace UnityEngine {
	public abstract class Collider : Component {
		[SerializeField] bool isEnabled = true;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

		// Ray test in world space; direction is normalised. distance is along the ray.
		internal abstract bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance);
	}
}
