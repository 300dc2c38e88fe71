/*
 * Spawns its boss in Init at the spawner's pose, fills it with the starting kit for level and sets
 * that level. It then gives any BossBehaviour the securePoint and starts the boss moving there.
 * Nothing is saved or respawned.
 */
using UnityEngine;

public class BossSpawner : Spawner {
	public Wastelander bossPrefab;
	public int level;
	public KeyPoint securePoint;
	public Wastelander wastelander;

	public override void Init(Zone zone)
	{
		wastelander = bossPrefab.Instantiate<Wastelander>(position, rotation, id);

		ItemLibrary library = ItemLibrary.Find();
		var kit = library.GetStartingKit(level);
		for (int i = 0; i < kit.Count; i++)
		{
			wastelander.AddItem(kit[i].Instantiate());
		}

		wastelander.SetLevel(level);

		BossBehaviour bossBehaviour = wastelander.GetComponent<BossBehaviour>();
		if (bossBehaviour != null)
		{
			bossBehaviour.securePoint = securePoint;
		}

		wastelander.movement.Move(securePoint.position);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(position, 0.5f);

		if (securePoint != null)
		{
			Gizmos.DrawLine(position, securePoint.position);
		}
	}
}
