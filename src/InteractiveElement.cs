using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Something the player can tap: a unit, a box, a rally point. Its pivot is height above its
/// position and its bound a circle of radius around it.
/// </summary>
public class InteractiveElement : AObject {
	public float radius = 0.5f;
	public float height = 1f;

	ElementInformation informationReference;

	public bool disable { get; set; }

	public ElementInformation information {
		get {
			if (informationReference == null) {
				informationReference = GetComponent<ElementInformation>();
			}
			return informationReference;
		}
	}

	public Vector3 pivot { get { return position + Vector3.up * height; } }
	public float bound { get { return radius; } }

	public void RegisterElement() {
		InteractiveElementController.Find().AddElement(this);
	}
}
