/*
 * Marks a spawn position, drawn as a cyan cube and sphere when selected.
 */
using UnityEngine;

public class SpawnPoint : AObject
{
	void OnDrawGizmosSelected ()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawCube (position, Vector3.one * 0.25F);
		Gizmos.DrawWireSphere (position, 1.0F);
	}
}
