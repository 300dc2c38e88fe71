using UnityEngine;
using System.Collections.Generic;

public class FogOfWar : MonoBehaviour {
	/// <summary>
	/// True when every point of the path lies in an explored place of the mini map.
	/// </summary>
	public bool CheckPathVisibility(List<Vector3> path) {
		var miniMap = MiniMapController.Find();
		for (int i = 0; i < path.Count; i++) {
			if (!miniMap.GetVisibility(path[i])) {
				return false;
			}
		}
		return true;
	}
}
