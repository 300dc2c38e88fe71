/*
 * Keeps one hunter wastelander for its id, placed at one of several spawn points picked at random.
 * On hero spawn it restores a saved hunter near the hero or tries a randomly picked point. After a
 * hunter's death, FixedUpdate counts respawnCooldown down and spawns at a freshly picked point
 * once the hero is alive and passes both range checks. Spawning switches the component off and a
 * death switches it back on. Saved position, rotation and items exist only while a hunter lives:
 * the hunter's death, or the hero's while a hunter lives, deletes them.
 */
using UnityEngine;

public class HunterSpawner : Spawner
{
	protected const int TICK = 20;
	public Wastelander wastelanderPrefab;
	public Transform[] spawnPoints;
	public Zone zone;
	public Wastelander wastelander;
	public int level;
	public float respawnCooldown;
	public float minActiveRadius = 12;
	public float maxActiveRadius = 20;
	protected Hero hero;
	protected float timer;
	/// <summary>
	/// Shared by OnHeroSpawned, FixedUpdate and OnWastalanderDestroyed; Random.Range with int
	/// bounds excludes the upper one, so the index stays below spawnPoints.Length, and an empty
	/// array makes every lookup fail.
	/// </summary>
	int spawnPointIndex;
	ItemLibrary libraryReference;

	string KILLED { get { return string.Format("player.{0}.wastelander.{1}.killed", Player.id, id); } }
	string TIMER { get { return string.Format("player.{0}.wastelander.{1}.timer", Player.id, id); } }
	string WASTLELANDER_POSITION { get { return string.Format("player.{0}.wastelander.{1}.position", Player.id, id); } }
	string WASTLELANDER_ROTATION { get { return string.Format("player.{0}.wastelander.{1}.rotation", Player.id, id); } }
	string WASTLELANDER_ITEMS { get { return string.Format("player.{0}.wastelander.{1}.items", Player.id, id); } }
	string WASTLELANDER_STATE { get { return string.Format("player.{0}.wastelander.{1}.state", Player.id, id); } }

	/// <summary>
	/// Looks the library up on first use and caches it; a null result is looked up again on the
	/// next read.
	/// </summary>
	private ItemLibrary itemLibrary
	{
		get
		{
			if (libraryReference == null)
			{
				libraryReference = ItemLibrary.Find();
			}
			return libraryReference;
		}
	}

	public override void Init(Zone zone)
	{
		this.zone = zone;

		Player player = Player.Find();
		if (player != null)
		{
			player.onHeroSpawned += OnHeroSpawned;
		}
	}

	public Wastelander SpawnWastelander(Vector3 position, Quaternion rotation, string id)
	{
		Wastelander wastelander = wastelanderPrefab.Instantiate<Wastelander>(position, rotation, id);

		// Saved items win over the starting kit; since a death deletes that key, each respawn
		// starts with the kit for level.
		if (PlayerPrefs.HasKey(WASTLELANDER_ITEMS))
		{
			var items = ItemLibrary.LoadItems(WASTLELANDER_ITEMS);
			for (int i = 0; i < items.Count; i++)
			{
				wastelander.AddItem(items[i]);
			}
		}
		else
		{
			var kit = itemLibrary.GetStartingKit(level);
			for (int i = 0; i < kit.Count; i++)
			{
				wastelander.AddItem(kit[i].Instantiate());
			}
		}

		wastelander.SetLevel(level);

		return wastelander;
	}

	void OnHeroSpawned(Player player, Hero hero)
	{
		this.hero = hero;
		// Subscribes on every hero spawn, so each new hero reports its death here.
		this.hero.onDied += OnHeroDied;

		// A living hunter stays alone.
		if (wastelander != null)
			return;

		if (PlayerPrefs.HasKey(WASTLELANDER_POSITION))
		{
			Vector3 position = PlayerPrefsX.GetVector3(WASTLELANDER_POSITION);

			if (Utils.IsRangeLow(hero.position, position, maxActiveRadius))
			{
				Quaternion rotation = PlayerPrefsX.GetQuaternion(WASTLELANDER_ROTATION);
				OnWastalanderSpawned(SpawnWastelander(position, rotation, id));
			}
		}
		else
		{
			spawnPointIndex = Random.Range(0, spawnPoints.Length);
			if (Utils.IsRangeLow(hero.position, spawnPoints[spawnPointIndex].position, maxActiveRadius))
			{
				OnWastalanderSpawned(SpawnWastelander(spawnPoints[spawnPointIndex].position, spawnPoints[spawnPointIndex].rotation, id));
			}
		}
	}

	/// <summary>
	/// Forgets the living hunter and erases its saved pose and items, so a later hero spawn picks a
	/// fresh spawn point.
	/// </summary>
	void OnHeroDied(Target target)
	{
		if (wastelander != null)
		{
			wastelander = null;

			PlayerPrefs.DeleteKey(WASTLELANDER_ITEMS);
			PlayerPrefs.DeleteKey(WASTLELANDER_POSITION);
			PlayerPrefs.DeleteKey(WASTLELANDER_ROTATION);
		}
	}

	void FixedUpdate()
	{
		if (wastelander == null && hero != null && hero.alive && GetTick(TICK))
		{
			if (timer > 0)
			{
				// The timer only counts down here and is never saved, so a new session starts with
				// it at zero.
				timer -= Time.deltaTime * TICK;
			}
			else
			{
				Transform point = spawnPoints[spawnPointIndex];

				if (Utils.IsRangeHigh(hero.position, point.position, minActiveRadius) && Utils.IsRangeLow(hero.position, point.position, maxActiveRadius))
				{
					OnWastalanderSpawned(SpawnWastelander(point.position, point.rotation, id));
				}
			}
		}
	}

	void OnDrawGizmosSelected()
	{
		if (spawnPoints != null)
		{
			for (int i = 0; i < spawnPoints.Length; i++)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(spawnPoints[i].position, minActiveRadius);

				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(spawnPoints[i].position, maxActiveRadius);
			}
		}
	}

	void OnTargetDestroyed(Target target)
	{
		OnWastalanderDestroyed((Wastelander)target);
	}

	protected virtual void OnWastalanderSpawned(Wastelander wastelander)
	{
		this.wastelander = wastelander;
		this.wastelander.onDestroyed += OnTargetDestroyed;

		if (zone != null)
		{
			wastelander.controller.InitInZone(zone);
		}

		enabled = false;
	}

	protected virtual void OnWastalanderDestroyed(Wastelander wastelander)
	{
		wastelander.onDestroyed -= OnTargetDestroyed;
		this.wastelander = null;

		PlayerPrefs.DeleteKey(WASTLELANDER_ITEMS);
		PlayerPrefs.DeleteKey(WASTLELANDER_POSITION);
		PlayerPrefs.DeleteKey(WASTLELANDER_ROTATION);
		timer = respawnCooldown;
		spawnPointIndex = Random.Range(0, spawnPoints.Length);
		enabled = true;
	}

	public override void SaveData()
	{
		if (wastelander != null)
		{
			PlayerPrefsX.SetVector3(WASTLELANDER_POSITION, wastelander.position);
			PlayerPrefsX.SetQuaternion(WASTLELANDER_ROTATION, wastelander.rotation);
			ItemLibrary.SaveItems(WASTLELANDER_ITEMS, wastelander.inventory.items);
		}
	}
}
