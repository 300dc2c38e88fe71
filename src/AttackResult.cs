/*
 * How a strike came out: missed, hit, or hit critically.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public enum AttackResult {
	Miss, Hit, Crit
}
