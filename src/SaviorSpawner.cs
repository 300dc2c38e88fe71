/*
 * Spawns the savior in Init at the spawner's pose and, when it has a SaviorBehaviour, gives it
 * campPoint and recallPoint; nothing is saved.
 */
using UnityEngine;

public class SaviorSpawner : Spawner {
	public Wastelander saviorPrefab;
	public CampPoint campPoint;
	public Transform recallPoint;
	public Wastelander savior;

	public override void Init(Zone zone)
	{
		savior = saviorPrefab.Instantiate<Wastelander>(position, rotation, id);
		SaviorBehaviour saviorBehaviour = savior.GetComponent<SaviorBehaviour>();
		if (saviorBehaviour != null)
		{
			saviorBehaviour.campPoint = campPoint;
			saviorBehaviour.recallPoint = recallPoint;
		}
	}
}
