/*
 * Pools GameObjects in queues keyed by name, held on the scene's SceneResources component, which
 * the static methods find on first use and cache. Pop hands back a queued instance moved to the
 * given pose, or instantiates a new one. Neither Pop nor Push changes active state, so callers
 * activate after Pop and deactivate before Push.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneResources : MonoBehaviour {

	static SceneResources sceneResourcesReference = null;
	static SceneResources current {
		get {
			if (sceneResourcesReference == null) {
				sceneResourcesReference = FindObjectOfType<SceneResources>();
			}
			return sceneResourcesReference;
		}
	}

	Dictionary<string, Queue<GameObject>> resources = new Dictionary<string, Queue<GameObject>>();

	public static GameObject Pop( GameObject item, Vector3 position, Quaternion rotation ) {
		var name = item.name;
		var resources = current.resources;
		if ( resources.ContainsKey(name) ) {
			var queue = resources[name];
			if ( queue.Count > 0 ) {
				var gameObject = queue.Dequeue();
				var itemTransform = gameObject.transform;
				itemTransform.position = position;
				itemTransform.rotation = rotation;
				return gameObject;
			}
		}
		return InstantiateItem( item, position, rotation );
	}

	public static void Push( GameObject item ) {
		var name = item.name;
		var resources = current.resources;
		if ( resources.ContainsKey(name) ) {
			var queue = resources[name];
			queue.Enqueue(item);
		} else {
			var queue = new Queue<GameObject>();
			queue.Enqueue(item);
			resources.Add(name, queue);
		}
	}

	public static GameObject InstantiateItem( GameObject item, Vector3 position, Quaternion rotation ) {
		var gameObject = Instantiate( item, position, rotation );
		// Unity adds a clone suffix to instantiated names; restoring the prefab's name makes Push
		// file the instance under the key Pop looks up.
		gameObject.name = item.name;
		return gameObject;
	}
	
}
