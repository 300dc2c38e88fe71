// Stand-in for the Unity engine: finds and calls the Unity messages (Awake, Update, ...) of scripts by reflection, cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class Messages {
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type type, string name, Type argType = null) {
			if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(Flags)) {
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (argType == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == argType) {
						found = m;
						break;
					}
				}
				if (found != null) break;
			}
			cache[(type, name)] = found;
			return found;
		}

		internal static void Send(Component c, string name) {
			if (!(c is MonoBehaviour)) return;
			MethodInfo m = Find(c.GetType(), name);
			if (m != null) Call(c, m, null);
		}

		internal static void Send(Component c, string name, bool arg) {
			if (!(c is MonoBehaviour)) return;
			MethodInfo m = Find(c.GetType(), name, typeof(bool));
			if (m != null) Call(c, m, new object[] { arg });
		}

		internal static void Call(object target, MethodInfo m, object[] args) {
			try {
				// The return value is dropped, so a message method that returns IEnumerator, such
				// as a coroutine Start, runs none of its body, because an iterator body only runs
				// when it is enumerated. Unity starts such a Start as a coroutine.
				m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			} catch (Exception e) {
				if (EngineLoop.rethrowExceptions) throw;
				Debug.LogError(e);
			}
		}
	}
}
