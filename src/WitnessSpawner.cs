/*
 * Spawns the witness in Init and gives any RunBehaviour the escapePoint's position, copied as a
 * Vector3, so later moves of escapePoint aren't followed.
 */
using UnityEngine;

public class WitnessSpawner : Spawner {
	public Wastelander witnessPrefab;
	public Transform escapePoint;
	public Wastelander witness;

	public override void Init(Zone zone)
	{
		witness = witnessPrefab.Instantiate<Wastelander>(position, rotation, id);
		RunBehaviour runBehaviour = witness.GetComponent<RunBehaviour>();
		if (runBehaviour != null)
		{
			runBehaviour.escapePoint = escapePoint.position;
		}
	}
}
