// Stand-in for the Unity engine: copies a GameObject hierarchy for Instantiate (serialized fields copied, references into the copy remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	internal static class Cloner {
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		const int MaxDepth = 10;

		// Builds an inactive copy of source with its children and components, then copies the fields.
		internal static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map) {
			var pairs = new List<(Component, Component)>();
			GameObject root = Build(source, map, pairs);
			root.activeSelfValue = false;
			foreach ((Component from, Component to) in pairs) CopyFields(from, to, map, 0);
			return root;
		}

		static GameObject Build(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs) {
			var copy = new GameObject(source.name);
			copy.activeSelfValue = false;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components) {
				if (c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform child in source.transform.children) {
				GameObject cc = Build(child.gameObject, map, pairs);
				cc.transform.parentTransform = copy.transform;
				copy.transform.children.Add(cc.transform);
				cc.transform.SetLocal(child.localPosition, child.localRotation, child.localScale);
				cc.activeSelfValue = child.gameObject.activeSelfValue;
			}
			return copy;
		}

		static FieldInfo[] Fields(Type type) {
			if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
			var list = new List<FieldInfo>();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(flags)) {
#pragma warning disable SYSLIB0050
					bool notSerialized = (f.Attributes & FieldAttributes.NotSerialized) != 0;
#pragma warning restore SYSLIB0050
					if (f.IsInitOnly || f.IsLiteral || notSerialized) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool marked = f.IsDefined(typeof(SerializeField), true);
					if (f.Name.Contains('<') && !marked) continue;
					if (!f.IsPublic && !marked) continue;
					list.Add(f);
				}
			}
			cached = list.ToArray();
			fieldCache[type] = cached;
			return cached;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth) {
			foreach (FieldInfo f in Fields(from.GetType())) {
				if (TryCopy(f.GetValue(from), map, depth, out object value)) f.SetValue(to, value);
			}
		}

		static bool TryCopy(object value, Dictionary<object, object> map, int depth, out object result) {
			result = value;
			// A null field stays null here, whereas Unity's serializer gives a null field of a
			// [Serializable] class type a new default instance.
			if (value == null) return true;
			if (value is Object o) {
				if (map.TryGetValue(o, out object mapped)) result = mapped;
				return true;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || value is string) return true;
			if (value is Delegate) return false;
			if (value is Array array) {
				if (array.Rank != 1) return false;
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) {
					if (TryCopy(array.GetValue(i), map, depth, out object e)) copy.SetValue(e, i);
				}
				result = copy;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(TryCopy(item, map, depth, out object e) ? e : null);
				result = copy;
				return true;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && depth < MaxDepth) {
				// One copy serves every field that held the same plain object, so shared
				// references survive; Unity's serializer instead gives each field its own copy.
				if (map.TryGetValue(value, out object seen)) {
					result = seen;
					return true;
				}
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true)
					: RuntimeHelpers.GetUninitializedObject(t);
				map[value] = copy;
				CopyFields(value, copy, map, depth + 1);
				result = copy;
				return true;
			}
			return false;
		}
	}
}
