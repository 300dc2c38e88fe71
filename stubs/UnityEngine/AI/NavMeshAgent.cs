// Stand-in for the Unity engine: NavMeshAgent, walks its transform straight toward its destination each frame (no nav mesh).
namespace UnityEngine.AI {
	public class NavMeshAgent : Behaviour {
		[SerializeField] float speedValue = 3.5f;
		[SerializeField] float angularSpeedValue = 120f;
		[SerializeField] float stoppingDistanceValue;
		Vector3 target;
		bool pathSet;

		public float speed { get { return speedValue; } set { speedValue = value; } }
		public float angularSpeed { get { return angularSpeedValue; } set { angularSpeedValue = value; } }
		public float stoppingDistance { get { return stoppingDistanceValue; } set { stoppingDistanceValue = value; } }
		public bool isStopped { get; set; }
		public bool hasPath => pathSet;
		public Vector3 velocity { get; private set; }

		public Vector3 destination {
			get { return pathSet ? target : transform.position; }
			set { SetDestination(value); }
		}

		/// <summary>
		/// This stub gives the flat straight-line distance; Unity measures along the planned path.
		/// </summary>
		public float remainingDistance => pathSet ? Flat(target - transform.position).magnitude : 0f;

		/// <summary>
		/// This stub always returns true and heads straight for position; Unity plans a path over
		/// the nav mesh and can return false.
		/// </summary>
		public bool SetDestination(Vector3 position) {
			target = position;
			pathSet = true;
			return true;
		}

		public void ResetPath() {
			pathSet = false;
			velocity = Vector3.zero;
		}

		public bool Warp(Vector3 position) {
			transform.position = position;
			ResetPath();
			return true;
		}

		static Vector3 Flat(Vector3 v) {
			return new Vector3(v.x, 0f, v.z);
		}

		internal void Tick(float deltaTime) {
			if (!pathSet || isStopped) {
				velocity = Vector3.zero;
				return;
			}
			Vector3 position = transform.position;
			Vector3 offset = Flat(target - position);
			float distance = offset.magnitude;
			if (distance <= stoppingDistanceValue || distance < 1e-4f) {
				ResetPath();
				return;
			}
			Vector3 direction = offset / distance;
			float step = Mathf.Min(speedValue * deltaTime, distance);
			transform.position = position + direction * step;
			transform.rotation = Quaternion.LookRotation(direction);
			velocity = deltaTime > 0f ? direction * (step / deltaTime) : Vector3.zero;
			if (distance - step <= stoppingDistanceValue || distance - step < 1e-4f) pathSet = false;
		}
	}
}
