/*
 * After the base spawn handling, gives the new wastelander's HermitBehaviour, if any, this
 * spawner's patrolPoint.
 */
using UnityEngine;

public class HermitSpawner : WastelanderSpawner
{
	public PatrolPoint patrolPoint;

	protected override void OnWastalanderSpawned(Wastelander wastelander)
	{
		base.OnWastalanderSpawned(wastelander);

		HermitBehaviour behaviour = wastelander.GetComponent<HermitBehaviour>();
		if (behaviour != null)
		{
			behaviour.patrolPoint = patrolPoint;
		}
	}
}
