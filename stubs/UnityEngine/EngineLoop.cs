// Stand-in for the Unity engine: EngineLoop, the player loop and host driver. This is NOT Unity API: the host, example and tests call it to step frames, send application messages and reset the engine between tests.
using System;
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class EngineLoop {
		internal sealed class PendingInvoke {
			internal MonoBehaviour target;
			internal string method;
			internal double due;
			internal long order;
		}

		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		internal static readonly List<Component> sceneComponents = new List<Component>();
		internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static readonly List<Object> deferredDestroys = new List<Object>();
		internal static bool inFrame;
		static long invokeOrder;

		/// <summary>When true, exceptions thrown by game messages propagate instead of being logged (Unity logs them).</summary>
		public static bool rethrowExceptions;

		public static void Step(int frames = 1) {
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void Run(float seconds) {
			double end = Time.now + seconds;
			while (Time.now < end - 1e-6) Frame();
		}

		static void Frame() {
			Time.Advance();
			inFrame = true;
			try {
				Component[] snapshot = sceneComponents.ToArray();
				foreach (Component c in snapshot) {
					if (c is MonoBehaviour mb && !mb.started && mb.awoken && Runs(mb)) {
						mb.started = true;
						Messages.Send(mb, "Start");
					}
				}
				// Unity calls FixedUpdate zero or more times a frame on a fixed timestep; here it
				// runs exactly once for each stepped frame, before Update.
				SendStarted(snapshot, "FixedUpdate");
				SendStarted(snapshot, "Update");
				RunInvokes();
				SendStarted(snapshot, "LateUpdate");
				foreach (Component c in snapshot) if (c is NavMeshAgent agent && Runs(agent)) agent.Tick(Time.deltaTime);
				foreach (Component c in snapshot) if (c is AudioSource source && Runs(source)) source.Tick(Time.deltaTime);
			} finally {
				inFrame = false;
			}
			Object[] doomed = deferredDestroys.ToArray();
			deferredDestroys.Clear();
			foreach (Object o in doomed) Object.DestroyImmediate(o);
			SceneManager.LoadPending();
		}

		static bool Runs(Component c) {
			return !c.destroyed && !c.pendingDestroy && !c.owner.pendingDestroy && c.IsEnabled && c.owner.activeInHierarchy && !c.owner.isPrefab;
		}

		static void SendStarted(Component[] snapshot, string message) {
			foreach (Component c in snapshot) {
				if (c is MonoBehaviour mb && mb.started && Runs(mb)) Messages.Send(mb, message);
			}
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay) {
			invokes.Add(new PendingInvoke { target = target, method = method, due = Time.now + Math.Max(0f, delay), order = invokeOrder++ });
		}

		static void RunInvokes() {
			var due = new List<PendingInvoke>();
			foreach (PendingInvoke i in invokes) if (i.due <= Time.now + 1e-6) due.Add(i);
			if (due.Count == 0) return;
			due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
			foreach (PendingInvoke i in due) invokes.Remove(i);
			foreach (PendingInvoke i in due) {
				if (!Object.IsAlive(i.target) || i.target.pendingDestroy) continue;
				var m = Messages.Find(i.target.GetType(), i.method);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
				else Messages.Call(i.target, m, null);
			}
		}

		public static void SendApplicationPause(bool paused) {
			foreach (Component c in sceneComponents.ToArray()) if (Object.IsAlive(c)) Messages.Send(c, "OnApplicationPause", paused);
		}

		public static void SendApplicationQuit() {
			foreach (Component c in sceneComponents.ToArray()) if (Object.IsAlive(c)) Messages.Send(c, "OnApplicationQuit");
		}

		public static void Reset() {
			inFrame = false;
			foreach (GameObject go in sceneObjects.ToArray()) {
				if (Object.IsAlive(go) && go.transform.parentTransform == null) DestroyGameObject(go);
			}
			sceneObjects.Clear();
			sceneComponents.Clear();
			invokes.Clear();
			deferredDestroys.Clear();
			SceneManager.Clear();
			AudioMixerSnapshot.lastTransitioned = null;
			Time.Reset();
		}

		internal static void Register(GameObject go) {
			sceneObjects.Add(go);
		}

		internal static void Register(Component c) {
			sceneComponents.Add(c);
		}

		internal static IEnumerable<Object> FindAll(Type type) {
			if (type.IsAssignableFrom(typeof(GameObject))) {
				foreach (GameObject go in sceneObjects.ToArray()) if (Object.IsAlive(go) && go.activeInHierarchy) yield return go;
				if (type == typeof(GameObject)) yield break;
			}
			foreach (Component c in sceneComponents.ToArray()) {
				if (Object.IsAlive(c) && type.IsInstanceOfType(c) && c.owner.activeInHierarchy) yield return c;
			}
		}

		// Components of go and its active descendants (go itself is included whatever its own state).
		internal static List<Component> Collect(GameObject go) {
			var list = new List<Component>();
			CollectInto(go, list);
			return list;
		}

		static void CollectInto(GameObject go, List<Component> list) {
			list.AddRange(go.components);
			foreach (Transform child in go.transform.children) {
				if (child.gameObject.activeSelfValue) CollectInto(child.gameObject, list);
			}
		}

		internal static void Activate(GameObject go) {
			List<Component> list = Collect(go);
			foreach (Component c in list) {
				if (c.awoken || !Object.IsAlive(c)) continue;
				c.awoken = true;
				Messages.Send(c, "Awake");
			}
			foreach (Component c in list) {
				if (Object.IsAlive(c) && c.IsEnabled && c.owner.activeInHierarchy) EnableComponent(c);
			}
		}

		internal static void EnableComponent(Component c) {
			if (c.enableSent) return;
			c.enableSent = true;
			Messages.Send(c, "OnEnable");
			c.EngineEnabled();
		}

		internal static void DisableComponent(Component c) {
			if (!c.enableSent) return;
			c.enableSent = false;
			Messages.Send(c, "OnDisable");
			c.EngineDisabled();
		}

		static void AllObjects(GameObject go, List<GameObject> list) {
			list.Add(go);
			foreach (Transform child in go.transform.children) AllObjects(child.gameObject, list);
		}

		internal static void DestroyGameObject(GameObject go) {
			if (go.destroyed) return;
			var all = new List<GameObject>();
			AllObjects(go, all);
			foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) DisableComponent(c);
			foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) if (c.awoken) Messages.Send(c, "OnDestroy");
			go.transform.parentTransform?.children.Remove(go.transform);
			foreach (GameObject g in all) {
				g.destroyed = true;
				sceneObjects.Remove(g);
				foreach (Component c in g.components) {
					c.destroyed = true;
					sceneComponents.Remove(c);
				}
			}
			invokes.RemoveAll(i => i.target.destroyed);
		}

		internal static void DestroyComponent(Component c) {
			if (c is Transform) {
				Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
				return;
			}
			DisableComponent(c);
			if (c.awoken) Messages.Send(c, "OnDestroy");
			c.destroyed = true;
			c.owner.components.Remove(c);
			sceneComponents.Remove(c);
			invokes.RemoveAll(i => ReferenceEquals(i.target, c));
		}

		internal static void MakePrefab(GameObject go) {
			var all = new List<GameObject>();
			AllObjects(go, all);
			foreach (GameObject g in all) {
				g.isPrefab = true;
				sceneObjects.Remove(g);
				foreach (Component c in g.components) sceneComponents.Remove(c);
			}
		}

		internal static void DestroySceneObjects(bool keepDontDestroy) {
			foreach (GameObject go in sceneObjects.ToArray()) {
				if (!Object.IsAlive(go) || go.transform.parentTransform != null) continue;
				if (keepDontDestroy && go.dontDestroy) continue;
				DestroyGameObject(go);
			}
		}
	}
}
