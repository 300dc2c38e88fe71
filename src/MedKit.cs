using UnityEngine;
using System;
using System.Collections.Generic;

public class MedKit : Item {
	/// <summary>
	/// Health restored by one use.
	/// </summary>
	public float heal;
}
