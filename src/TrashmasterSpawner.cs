/*
 * Spawns the wastelander in Init and, when an ItemLibrary is found, stocks it with the trader set
 * for level; it is neither levelled nor saved.
 */
using UnityEngine;

public class TrashmasterSpawner : Spawner {
	public int level;
	public Wastelander wastelanderPrefab;

	public override void Init(Zone zone)
	{
		Wastelander wastelander = wastelanderPrefab.Instantiate<Wastelander>(position, rotation, id);

		ItemLibrary library = ItemLibrary.Find();
		if (library != null)
		{
			var set = library.GetTraderSet(level);
			for (int i = 0; i < set.Count; i++)
			{
				wastelander.AddItem(set[i].Instantiate());
			}
		}
	}
}
