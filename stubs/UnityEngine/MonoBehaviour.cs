// Stand-in for the Unity engine: MonoBehaviour, the base of game scripts (messages are found by reflection; Invoke runs in the frame loop).
namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		internal bool started;

		public void Invoke(string methodName, float time) {
			EngineLoop.AddInvoke(this, methodName, time);
		}

		public void CancelInvoke() {
			EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.target, this));
		}

		public void CancelInvoke(string methodName) {
			EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.target, this) && i.method == methodName);
		}

		public bool IsInvoking(string methodName) {
			return EngineLoop.invokes.Exists(i => ReferenceEquals(i.target, this) && i.method == methodName);
		}

		public bool IsInvoking() {
			return EngineLoop.invokes.Exists(i => ReferenceEquals(i.target, this));
		}
	}
}
