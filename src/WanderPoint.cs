/*
 * A KeyPoint with no members of its own, which Zone picks among for wandering.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WanderPoint : KeyPoint {
}
