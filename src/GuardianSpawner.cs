/*
 * After the base spawn handling, passes guardPoint to both the GuardianBehaviour and the
 * GuardianBattleBehaviour of the new wastelander, each only if present.
 */
using UnityEngine;

public class GuardianSpawner : WastelanderSpawner
{
	public GuardPoint guardPoint;

	protected override void OnWastalanderSpawned(Wastelander wastelander)
	{
		base.OnWastalanderSpawned(wastelander);

		GuardianBehaviour behaviour = wastelander.GetComponent<GuardianBehaviour>();
		if (behaviour != null)
		{
			behaviour.guardPoint = guardPoint;
		}

		GuardianBattleBehaviour battleBehaviour = wastelander.GetComponent<GuardianBattleBehaviour>();
		if (battleBehaviour != null)
		{
			battleBehaviour.guardPoint = guardPoint;
		}
	}
}
