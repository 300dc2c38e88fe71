// Stand-in for the Unity engine: Transform, position, rotation and scale in a parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal Transform() {
		}

		internal void SetLocal(Vector3 position, Quaternion rotation, Vector3 scale) {
			localPos = position;
			localRot = rotation;
			localScl = scale;
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value.Normalized(); } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }

		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRot : (parentTransform.rotation * localRot).Normalized(); }
			set { localRot = (parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value).Normalized(); }
		}

		public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles {
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentTransform != null) t = t.parentTransform;
				return t;
			}
		}

		public int childCount => children.Count;

		public Transform GetChild(int index) {
			// An out-of-range index throws ArgumentOutOfRangeException from the list. Unity throws
			// a UnityException, "Transform child out of bounds".
			return children[index];
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			if ((object)newParent == (object)parentTransform) return;
			for (Transform t = newParent; (object)t != null; t = t.parentTransform) {
				if (ReferenceEquals(t, this)) throw new System.InvalidOperationException("A transform cannot be parented to itself or its children.");
			}
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy && !go.isPrefab;
			List<Component> before = wasActive ? EngineLoop.Collect(go) : null;
			Vector3 worldPos = position, worldScale = lossyScale;
			Quaternion worldRot = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) {
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
			if (newParent != null && newParent.gameObject.isPrefab && !go.isPrefab) EngineLoop.MakePrefab(go);
			bool nowActive = go.activeInHierarchy && !go.isPrefab;
			if (wasActive && !nowActive) foreach (Component c in before) EngineLoop.DisableComponent(c);
			else if (!wasActive && nowActive) EngineLoop.Activate(go);
		}

		static float Div(float a, float b) {
			return b == 0f ? a : a / b;
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 p = localPos + localRot * Vector3.Scale(localScl, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRot) * (p - localPos);
			return new Vector3(Div(p.x, localScl.x), Div(p.y, localScl.y), Div(p.z, localScl.z));
		}

		public Vector3 TransformDirection(Vector3 direction) {
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction) {
			return Quaternion.Inverse(rotation) * direction;
		}

		public void LookAt(Vector3 worldPosition) {
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude < 1e-12f) return;
			rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		public void LookAt(Transform target) {
			LookAt(target.position);
		}

		public void Translate(Vector3 translation) {
			position += rotation * translation;
		}

		public Transform Find(string path) {
			Transform current = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform child in current.children) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		public IEnumerator GetEnumerator() {
			// Enumerates a copy of the child list taken at the call, so children added, removed or
			// reparented during a foreach do not change what is visited. Unity's enumerator reads
			// the live children by index.
			return new List<Transform>(children).GetEnumerator();
		}
	}
}
