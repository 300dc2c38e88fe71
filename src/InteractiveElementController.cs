using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The scene's list of interactive elements; each element registers itself when it starts.
/// </summary>
public class InteractiveElementController : MonoBehaviour {
	static InteractiveElementController controllerReference;

	readonly List<InteractiveElement> elements = new List<InteractiveElement>();

	public static InteractiveElementController Find() {
		if (controllerReference == null) {
			controllerReference = FindObjectOfType<InteractiveElementController>();
		}
		return controllerReference;
	}

	public void AddElement(InteractiveElement element) {
		elements.Add(element);
	}

	/// <summary>
	/// The live registered elements of type T; destroyed ones are dropped from the list.
	/// </summary>
	public List<T> GetElements<T>() {
		elements.RemoveAll(element => element == null);
		List<T> result = new List<T>();
		for (int i = 0; i < elements.Count; i++) {
			if (elements[i] is T) {
				result.Add((T)(object)elements[i]);
			}
		}
		return result;
	}
}
