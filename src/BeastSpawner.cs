/*
 * Keeps at most one beast alive for its id. It spawns the beast when a hero appears or, after a
 * death, once the respawn timer has run out and the hero passes both range checks. Init reads the
 * saved timer and subscribes to hero spawns. OnHeroSpawned may restore a beast from its saved
 * pose, and FixedUpdate counts down and spawns. OnBeastSpawned and OnBeastDestroyed switch the
 * component off and on, so FixedUpdate only runs while no beast exists.
 */
using UnityEngine;

public class BeastSpawner : Spawner
{
	protected const int TICK = 20;
	public Beast beastPrefab;
	public Zone zone;
	public Beast beast;
	public float minActiveRadius = 12;
	public float maxActiveRadius = 20;
	public float respawnDelay = 120;
	protected Hero hero;
	protected float timer;

	/// <summary>
	/// Keys combine Player.id and this spawner's id, so spawners with the same id read and write
	/// the same saved values.
	/// </summary>
	string TIMER { get { return string.Format("player.{0}.beast.{1}.timer", Player.id, id); } }
	string BEAST_POSITION { get { return string.Format("player.{0}.beast.{1}.position", Player.id, id); } }
	string BEAST_ROTATION { get { return string.Format("player.{0}.beast.{1}.rotation", Player.id, id); } }

	public override void Init(Zone zone)
	{
		this.zone = zone;

		// With no saved timer this is 0, so the first hero spawn may place the beast at once.
		timer = PlayerPrefs.GetFloat(TIMER, 0);

		Player player = Player.Find();
		if (player != null)
		{
			player.onHeroSpawned += OnHeroSpawned;
		}
	}

	public Beast SpawnBeast(Vector3 position, Quaternion rotation, string id)
	{
		return beastPrefab.Instantiate<Beast>(position, rotation, id);
	}

	void OnHeroSpawned(Player player, Hero hero)
	{
		this.hero = hero;

		// A saved beast position replaces the spawner's own; if it is out of range nothing spawns
		// now, and FixedUpdate later spawns at the spawner's position. A living beast stays alone.
		if (beast == null && timer <= 0)
		{
			if (PlayerPrefs.HasKey(BEAST_POSITION))
			{
				Vector3 position = PlayerPrefsX.GetVector3(BEAST_POSITION);

				if (Utils.IsRangeLow(hero.position, position, maxActiveRadius))
				{
					Quaternion rotation = PlayerPrefsX.GetQuaternion(BEAST_ROTATION);
					OnBeastSpawned(SpawnBeast(position, rotation, id));
				}
			}
			else if (Utils.IsRangeLow(hero.position, position, maxActiveRadius))
			{
				OnBeastSpawned(SpawnBeast(position, rotation, id));
			}
		}
	}

	void FixedUpdate()
	{
		if (hero != null && beast == null && GetTick(TICK))
		{
			if (timer > 0)
			{
				// Each call that gets this far takes deltaTime times TICK off the timer; with a
				// 0.02 s step that is 0.4, so a respawnDelay of 120 needs 300 such calls.
				timer -= Time.deltaTime * TICK;
			}
			else
			{
				if (Utils.IsRangeHigh(hero.position, position, minActiveRadius) && Utils.IsRangeLow(hero.position, position, maxActiveRadius))
				{
					OnBeastSpawned(SpawnBeast(position, rotation, id));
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
		OnBeastDestroyed((Beast)target);
	}

	protected virtual void OnBeastSpawned(Beast beast)
	{
		this.beast = beast;
		this.beast.onDestroyed += OnTargetDestroyed;

		if (zone != null)
		{
			beast.controller.InitInZone(zone);
		}

		enabled = false;
	}

	protected virtual void OnBeastDestroyed(Beast beast)
	{
		beast.onDestroyed -= OnTargetDestroyed;
		this.beast = null;

		timer = respawnDelay;

		enabled = true;
	}

	public override void SaveData()
	{
		if (beast != null)
		{
			PlayerPrefsX.SetVector3(BEAST_POSITION, beast.position);
			PlayerPrefsX.SetQuaternion(BEAST_ROTATION, beast.rotation);

			// A zero timer lets the next session's OnHeroSpawned restore the beast at its saved
			// pose straight away.
			PlayerPrefs.SetFloat(TIMER, 0);
		}
		else
		{
			PlayerPrefs.SetFloat(TIMER, timer);
		}
	}
}
