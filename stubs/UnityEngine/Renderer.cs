// Stand-in for the Unity engine: Renderer, shows a GameObject with a material (material gives the renderer its own copy).
namespace UnityEngine {
	public class Renderer : Component {
		[SerializeField] bool isEnabled = true;
		[SerializeField] Material shared;
		bool ownCopy;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

		public Material sharedMaterial {
			get { return shared; }
			set {
				shared = value;
				ownCopy = false;
			}
		}

		public Material material {
			get {
				if (!ownCopy && shared != null) {
					shared = new Material(shared) { name = shared.name + " (Instance)" };
					ownCopy = true;
				}
				return shared;
			}
			set {
				shared = value;
				ownCopy = true;
			}
		}
	}
}
