/*
 * After the base spawn handling, hands this spawner's patrolPoint to the new wastelander's
 * BanditBehaviour when it has one.
 */
using UnityEngine;

public class BanditSpawner : WastelanderSpawner
{
	public PatrolPoint patrolPoint;

	protected override void OnWastalanderSpawned(Wastelander wastelander)
	{
		base.OnWastalanderSpawned(wastelander);

		BanditBehaviour behaviour = wastelander.GetComponent<BanditBehaviour>();
		if (behaviour != null)
		{
			behaviour.patrolPoint = patrolPoint;
		}
	}
}
