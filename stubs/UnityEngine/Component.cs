// Stand-in for the Unity engine: Component, a part attached to a GameObject.
using System;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject owner;
		internal bool awoken;
		internal bool enableSent;

		public GameObject gameObject => owner;
		public Transform transform => owner?.transform;

		public override string name {
			get { return owner != null ? owner.name : base.name; }
			set { if (owner != null) owner.name = value; else base.name = value; }
		}

		internal virtual bool IsEnabled => true;

		internal virtual void EngineEnabled() {
		}

		internal virtual void EngineDisabled() {
		}

		/// <summary>
		/// Unity's Component also offers TryGetComponent, CompareTag and SendMessage, which this
		/// stub does not.
		/// </summary>
		public T GetComponent<T>() => owner.GetComponent<T>();
		public Component GetComponent(Type type) => owner.GetComponent(type);
		public T[] GetComponents<T>() => owner.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
	}
}
