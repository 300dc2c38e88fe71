// Stand-in for the Unity engine: GameObject, a named holder of components with an active state.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isPrefab;
		internal bool dontDestroy;
		readonly Transform tr;

		public GameObject() : this("New Game Object") {
		}

		/// <summary>
		/// Unity also has a constructor that takes component types to add; this stub takes only a
		/// name.
		/// </summary>
		public GameObject(string name) {
			this.name = name;
			EngineLoop.Register(this);
			tr = new Transform();
			Attach(tr);
		}

		public Transform transform => tr;
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfValue;

		public bool activeInHierarchy {
			get {
				Transform p = tr.parentTransform;
				return activeSelfValue && ((object)p == null || p.gameObject.activeInHierarchy);
			}
		}

		internal void Attach(Component c) {
			c.owner = this;
			components.Add(c);
			if (!isPrefab) EngineLoop.Register(c);
		}

		public void SetActive(bool value) {
			if (destroyed || activeSelfValue == value) return;
			bool was = activeInHierarchy;
			if (!value) {
				List<Component> list = was && !isPrefab ? EngineLoop.Collect(this) : null;
				activeSelfValue = false;
				if (list != null) foreach (Component c in list) EngineLoop.DisableComponent(c);
			} else {
				activeSelfValue = true;
				if (!was && activeInHierarchy && !isPrefab) EngineLoop.Activate(this);
			}
		}

		/// <summary>
		/// Unity's generic AddComponent needs only T : Component; the extra new() constraint here
		/// rejects component types without a public parameterless constructor.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			if (type == typeof(Transform)) return tr;
			foreach (RequireComponentAttribute req in type.GetCustomAttributes(typeof(RequireComponentAttribute), true)) {
				foreach (Type needed in req.types) {
					if (needed != null && GetComponent(needed) == null) AddComponent(needed);
				}
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (!isPrefab && activeInHierarchy) {
				c.awoken = true;
				Messages.Send(c, "Awake");
				if (IsAlive(c) && c.IsEnabled && activeInHierarchy) EngineLoop.EnableComponent(c);
			}
			return c;
		}

		public T GetComponent<T>() {
			foreach (Component c in components) if (c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() {
			var list = new List<T>();
			foreach (Component c in components) if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			if (!includeInactive && !activeInHierarchy) return default(T);
			T own = GetComponent<T>();
			if (own != null) return own;
			foreach (Transform child in tr.children) {
				T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive) {
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) if (c is T t) list.Add(t);
			foreach (Transform child in tr.children) child.gameObject.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>(bool includeInactive = false) {
			for (Transform t = tr; (object)t != null; t = t.parentTransform) {
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}
	}
}
