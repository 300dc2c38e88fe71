using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// What the cursor shows of an element: its title and the box around it.
/// </summary>
public class ElementInformation : MonoBehaviour {
	public string title;
	public Vector3 centerOffset = new Vector3(0f, 1f, 0f);
	public Vector2 size = new Vector2(1f, 2f);

	public Vector3 GetCenterOffset() {
		return centerOffset;
	}

	public Vector2 GetSize() {
		return size;
	}
}
