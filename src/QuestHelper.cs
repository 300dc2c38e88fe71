/*
 * Gives one configured item per entry to a wastelander, at most once per player. In Awake, each
 * entry without a stored "spawned" key picks one random WastelanderSpawner and listens to it. The
 * first wastelander that spawner produces gets a fresh copy of the item. The listener is then
 * removed and the key is written, so later sessions skip that entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestHelper : MonoBehaviour
{
	[System.Serializable]
	public class ItemSpawner
	{
		[HideInInspector]
		public string name;
		public WastelanderSpawner[] wastelanderSpawners;
		public Item item;

		/// <summary>
		/// Random.Range with ints excludes the upper bound, so each listed spawner is equally
		/// likely.
		/// </summary>
		public WastelanderSpawner randomSpawner { get { return wastelanderSpawners[Random.Range(0, wastelanderSpawners.Length)]; } }
	}

	private const string ITEM_SPAWNER_FORMAT = "player.{0}.helper.quest.item.{1}.spawned";

	public ItemSpawner[] itemSpawners;

	private Dictionary<WastelanderSpawner, ItemSpawner> spawnersMap = new Dictionary<WastelanderSpawner, ItemSpawner>();

	private void Awake()
	{
		for (int i = 0; i < itemSpawners.Length; i++)
		{
			ItemSpawner itemSpawner = itemSpawners[i];
			// The key uses the item's name, so two entries whose items share a name share one
			// flag.
			if (!PlayerPrefs.HasKey(string.Format(ITEM_SPAWNER_FORMAT, Player.id, itemSpawner.item.name)))
			{
				WastelanderSpawner spawner = itemSpawner.randomSpawner;
				spawner.onWastelanderSpawned += OnWastelanderSpawned;
				// Dictionary.Add throws if two entries randomly pick the same spawner.
				spawnersMap.Add(spawner, itemSpawner);
			}
		}
	}

	private void OnWastelanderSpawned(WastelanderSpawner spawner, Wastelander wastelander)
	{
		if (spawnersMap.ContainsKey(spawner))
		{
			Item item = spawnersMap[spawner].item;

			wastelander.AddItem(item.Instantiate());
			spawner.onWastelanderSpawned -= OnWastelanderSpawned;
			PlayerPrefs.SetInt(string.Format(ITEM_SPAWNER_FORMAT, Player.id, item.name), 1);
		}
	}

	private void OnDrawGizmosSelected()
	{
		if (itemSpawners != null)
		{
			for (int i = 0; i < itemSpawners.Length; i++)
			{
				ItemSpawner itemSpawner = itemSpawners[i];
				if (itemSpawner != null)
				{
					// Editor-only labelling, which copies the item name into the hidden name field
					// for the inspector.
					itemSpawner.name = itemSpawner.item != null ? itemSpawner.item.name : "Null";
				}
			}
		}
	}
}
