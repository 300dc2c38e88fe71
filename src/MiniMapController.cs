using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the places the hero has explored: a grid of cells within revealRadius of every point of
/// the hero's path, saved per player.
/// </summary>
public class MiniMapController : MonoBehaviour {
	public float cellSize = 2;
	public float revealRadius = 8;

	public event Action<MiniMapController> onVisibilityUpdated;

	HashSet<long> explored = new HashSet<long>();

	static MiniMapController miniMapReference;

	string CELLS { get { return string.Format("player.{0}.minimap.cells", Player.id); } }

	public static MiniMapController Find() {
		if (miniMapReference == null) {
			miniMapReference = FindObjectOfType<MiniMapController>();
		}
		return miniMapReference;
	}

	void Awake() {
		if (PlayerPrefs.HasKey(CELLS)) {
			int[] cells = PlayerPrefsX.GetIntArray(CELLS);
			for (int i = 0; i + 1 < cells.Length; i += 2) {
				explored.Add(GetKey(cells[i], cells[i + 1]));
			}
		}
	}

	void FixedUpdate() {
		Player player = Player.Find();
		if (player.hero != null) {
			Reveal(player.hero.position);
		}
	}

	/// <summary>
	/// Marks the cells whose centres lie within revealRadius of the point, and tells the listeners
	/// when any of them was new.
	/// </summary>
	void Reveal(Vector3 point) {
		int cellX = Mathf.FloorToInt(point.x / cellSize);
		int cellZ = Mathf.FloorToInt(point.z / cellSize);
		int range = Mathf.CeilToInt(revealRadius / cellSize);
		bool updated = false;

		for (int x = cellX - range; x <= cellX + range; x++) {
			for (int z = cellZ - range; z <= cellZ + range; z++) {
				Vector3 center = new Vector3((x + 0.5f) * cellSize, point.y, (z + 0.5f) * cellSize);
				if (Utils.IsRangeLow(point, center, revealRadius) && explored.Add(GetKey(x, z))) {
					updated = true;
				}
			}
		}

		if (updated && onVisibilityUpdated != null) {
			onVisibilityUpdated(this);
		}
	}

	public bool GetVisibility(Vector3 point) {
		return explored.Contains(GetKey(Mathf.FloorToInt(point.x / cellSize), Mathf.FloorToInt(point.z / cellSize)));
	}

	/// <summary>
	/// Saves the explored cells as x, z pairs.
	/// </summary>
	public void SaveData() {
		int[] cells = new int[explored.Count * 2];
		int i = 0;
		foreach (long key in explored) {
			cells[i++] = (int)(key >> 32);
			cells[i++] = (int)key;
		}
		PlayerPrefsX.SetIntArray(CELLS, cells);
	}

	static long GetKey(int x, int z) {
		return ((long)x << 32) | (uint)z;
	}
}
