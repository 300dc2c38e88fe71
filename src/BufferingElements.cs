/*
 * Pre-fills the SceneResources pool at Start: for each prefab it pops count instances at this
 * object's position and rotation. Only after all the pops are done does it deactivate and push
 * them back, so count distinct instances get pooled.
 */
using UnityEngine;
using System.Collections.Generic;

public class BufferingElements : AObject
{
	public GameObject[] elements;
	public int count = 1;

	void Start () {
		foreach (var element in elements) {
			var gameObjects = new List<GameObject>();
			for (int i = 0; i < count; i++) {
				gameObjects.Add( SceneResources.Pop( element, position, rotation ) );
			}
			foreach (var gameObject in gameObjects) {
				gameObject.SetActive(false);
				SceneResources.Push(gameObject);
			}
		}
	}
	
}
