// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
namespace UnityEngine {
	public class Behaviour : Component {
		[SerializeField] bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				if (!IsAlive(this) || owner == null || owner.isPrefab) return;
				if (value) {
					if (awoken && owner.activeInHierarchy) EngineLoop.EnableComponent(this);
				} else {
					EngineLoop.DisableComponent(this);
				}
			}
		}

		public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;

		internal override bool IsEnabled => isEnabled;
	}
}
