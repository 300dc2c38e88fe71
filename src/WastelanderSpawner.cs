/*
 * Keeps one wastelander for its id, spawned at the spawner's pose or restored from a saved pose,
 * with saved items or else the starting kit for level. With autoRespawn, a death erases the saved
 * pose and items and starts spawnDelay counting down in FixedUpdate. Without it, a death marks the
 * spawner killed, which blocks spawning now and, once saved, in every later session. Spawning
 * switches the component off. BanditSpawner, GuardianSpawner and HermitSpawner extend
 * OnWastalanderSpawned after calling the base.
 */
using System;
using UnityEngine;

public class WastelanderSpawner : Spawner
{
	protected const int TICK = 20;
	public Wastelander wastelanderPrefab;
	public Zone zone;
	public bool autoRespawn;
	public Wastelander wastelander;
	public int level;
	public float minActiveRadius = 12;
	public float maxActiveRadius = 20;
	public float spawnDelay = 120;
	protected Hero hero;
	protected float timer;
	ItemLibrary libraryReference;

	/// <summary>
	/// Raised inside SpawnWastelander, before OnWastalanderSpawned stores the reference, subscribes
	/// to destruction, runs InitInZone or lets a subclass wire its points.
	/// </summary>
	public event Action<WastelanderSpawner, Wastelander> onWastelanderSpawned;
	string KILLED { get { return string.Format("player.{0}.wastelander.{1}.killed", Player.id, id); } }
	string TIMER { get { return string.Format("player.{0}.wastelander.{1}.timer", Player.id, id); } }
	string WASTLELANDER_POSITION { get { return string.Format("player.{0}.wastelander.{1}.position", Player.id, id); } }
	string WASTLELANDER_ROTATION { get { return string.Format("player.{0}.wastelander.{1}.rotation", Player.id, id); } }
	string WASTLELANDER_ITEMS { get { return string.Format("player.{0}.wastelander.{1}.items", Player.id, id); } }
	string WASTLELANDER_STATE { get { return string.Format("player.{0}.wastelander.{1}.state", Player.id, id); } }
	/// <summary>
	/// Set from saved data in Init or by a death without autoRespawn; SaveData writes it only when
	/// no wastelander lives and autoRespawn is off.
	/// </summary>
	public bool killed { get; private set; }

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

		killed = PlayerPrefs.GetInt(KILLED, 0) > 0;
		if (killed)
		{
			// A recorded kill disables the component and skips the hero subscription, so this
			// spawner never spawns in this session.
			enabled = false;
		}
		else
		{
			if (autoRespawn)
			{
				// Without autoRespawn the timer stays at 0, so FixedUpdate spawns as soon as the
				// hero passes both range checks.
				timer = PlayerPrefs.GetFloat(TIMER, 0);
			}

			Player player = Player.Find();
			if (player != null)
			{
				player.onHeroSpawned += OnHeroSpawned;
			}
		}
	}

	public Wastelander SpawnWastelander(Vector3 position, Quaternion rotation, string id)
	{
		Wastelander wastelander = wastelanderPrefab.Instantiate<Wastelander>(position, rotation, id);

		// Saved items win over the starting kit; an autoRespawn death deletes that key, so the
		// next wastelander starts with the kit.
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

		if (onWastelanderSpawned != null)
		{
			onWastelanderSpawned(this, wastelander);
		}

		return wastelander;
	}

	void OnHeroSpawned(Player player, Hero hero)
	{
		this.hero = hero;

		// Without autoRespawn a saved timer is ignored. A kill in this session or a living
		// wastelander spawns nothing.
		if (!killed && wastelander == null && (autoRespawn == false || timer <= 0))
		{
			if (PlayerPrefs.HasKey(WASTLELANDER_POSITION))
			{
				Vector3 position = PlayerPrefsX.GetVector3(WASTLELANDER_POSITION);

				if (Utils.IsRangeLow(hero.position, position, maxActiveRadius))
				{
					Quaternion rotation = PlayerPrefsX.GetQuaternion(WASTLELANDER_ROTATION);
					OnWastalanderSpawned(SpawnWastelander(position, rotation, id));
				}
			}
			else if (Utils.IsRangeLow(hero.position, position, maxActiveRadius))
			{
				OnWastalanderSpawned(SpawnWastelander(position, rotation, id));
			}
		}
	}

	void FixedUpdate()
	{
		if (hero != null && wastelander == null && GetTick(TICK))
		{
			if (timer > 0)
			{
				timer -= Time.deltaTime * TICK;
			}
			else
			{
				if (Utils.IsRangeHigh(hero.position, position, minActiveRadius) && Utils.IsRangeLow(hero.position, position, maxActiveRadius))
				{
					OnWastalanderSpawned(SpawnWastelander(position, rotation, id));
				}
			}
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireSphere(position, minActiveRadius);

		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(position, maxActiveRadius);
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

		if (autoRespawn)
		{
			PlayerPrefs.DeleteKey(WASTLELANDER_ITEMS);
			PlayerPrefs.DeleteKey(WASTLELANDER_POSITION);
			PlayerPrefs.DeleteKey(WASTLELANDER_ROTATION);
			timer = spawnDelay;
			enabled = true;
		}
		else
		{
			// The component stays disabled from the spawn, so nothing respawns; SaveData later
			// stores the kill.
			killed = true;
		}
	}

	public override void SaveData()
	{
		if (wastelander != null)
		{
			PlayerPrefsX.SetVector3(WASTLELANDER_POSITION, wastelander.position);
			PlayerPrefsX.SetQuaternion(WASTLELANDER_ROTATION, wastelander.rotation);
			ItemLibrary.SaveItems(WASTLELANDER_ITEMS, wastelander.inventory.items);
			if (autoRespawn)
			{
				// A zero timer lets the next session restore the living wastelander at its saved
				// pose immediately.
				PlayerPrefs.SetFloat(TIMER, 0);
			}
		}
		else
		{
			if (autoRespawn)
			{
				PlayerPrefs.SetFloat(TIMER, timer);
			}
			else
			{
				PlayerPrefs.SetInt(KILLED, killed ? 1 : 0);
			}
		}
	}
}
