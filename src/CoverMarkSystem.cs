/*
 * Collects marked obstacle covers in the order marked; duplicates stay, and Clean empties the
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoverMarkSystem : MonoBehaviour {
	public List<ObstacleCover> marked { get; private set; } = new List<ObstacleCover>();

	public void Clean() {
		marked.Clear();
	}

	public void MarkCover(ObstacleCover cover) {
		marked.Add(cover);
	}
}
