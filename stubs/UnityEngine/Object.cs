// Stand-in for the Unity engine: Object, the base of everything the engine tracks (names, lifetime, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		static int nextId;
		int id = ++nextId;
		string objectName = "";
		internal bool destroyed;
		internal bool pendingDestroy;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID() {
			return id;
		}

		/// <summary>
		/// Returns only the name. Unity's Object.ToString adds the type in parentheses after the
		/// name.
		/// </summary>
		public override string ToString() {
			return name;
		}

		/// <summary>
		/// Equals compares references only, so a destroyed object does not equal null here. Unity's
		/// Equals treats destroyed objects as null, the same way its == does.
		/// </summary>
		public override bool Equals(object other) {
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		internal static bool IsAlive(Object o) {
			return (object)o != null && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = !IsAlive(a), bNull = !IsAlive(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public static implicit operator bool(Object o) {
			return IsAlive(o);
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Copy(original, false, Vector3.zero, Quaternion.identity, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Copy(original, true, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
			return (T)Copy(original, true, position, rotation, parent);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			return (T)Copy(original, false, Vector3.zero, Quaternion.identity, parent);
		}

		static Object Copy(Object original, bool placed, Vector3 position, Quaternion rotation, Transform parent) {
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			if (source == null && original is Component c) source = c.gameObject;
			if (source == null) {
				// An object that is neither a GameObject nor a Component gets a shallow
				// MemberwiseClone, so reference fields such as arrays stay shared with the
				// original. Unity's Instantiate copies such objects through serialization.
				Object shallow = (Object)original.MemberwiseClone();
				shallow.id = ++nextId;
				shallow.name = original.name + "(Clone)";
				return shallow;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = Cloner.CloneHierarchy(source, map);
			root.name = source.name + "(Clone)";
			Transform rt = root.transform, st = source.transform;
			if (parent != null) {
				rt.SetLocal(st.localPosition, st.localRotation, st.localScale);
				rt.SetParent(parent, false);
			} else {
				rt.SetLocal(st.position, st.rotation, st.localScale);
			}
			if (placed) {
				rt.position = position;
				rt.rotation = rotation;
			}
			root.SetActive(source.activeSelf);
			return original is Component ? (Object)map[original] : root;
		}

		public static void Destroy(Object obj) {
			if (!IsAlive(obj)) return;
			// Outside a frame the object is destroyed at once. Unity's Destroy always waits until
			// after the current Update loop.
			if (EngineLoop.inFrame) {
				if (!obj.pendingDestroy) {
					obj.pendingDestroy = true;
					EngineLoop.deferredDestroys.Add(obj);
				}
			} else {
				DestroyImmediate(obj);
			}
		}

		public static void DestroyImmediate(Object obj) {
			if (!IsAlive(obj)) return;
			if (obj is GameObject go) EngineLoop.DestroyGameObject(go);
			else if (obj is Component c) EngineLoop.DestroyComponent(c);
			else obj.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject;
			if (go == null && target is Component c) go = c.gameObject;
			if (!IsAlive(go)) return;
			go.transform.root.gameObject.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() {
			foreach (Object o in EngineLoop.FindAll(typeof(T))) return (T)(object)o;
			return default(T);
		}

		public static T[] FindObjectsOfType<T>() {
			var found = new List<T>();
			foreach (Object o in EngineLoop.FindAll(typeof(T))) found.Add((T)(object)o);
			return found.ToArray();
		}
	}
}
