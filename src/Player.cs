using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's profile and hero: spawns the hero once the Scenario is initialised, and keeps
/// reputation, access keys, warnings, experience and skills per player id.
/// </summary>
public class Player : MonoBehaviour {
	public enum Session {
		Intro, Recall, Game, Final, Finished
	}

	/// <summary>
	/// A skill improves by one use each time it is used (PlayerSkills scales it by its rate).
	/// </summary>
	const float SKILL_USE = 1f;

	public Hero heroPrefab;
	public int actionPoints = 8;
	public float critChance = 0.05f;
	public int strength = 2;
	/// <summary>
	/// Weight the hero carries before he is overweight.
	/// </summary>
	public float maxWeight = 30;

	public event Action<Player, Hero> onHeroSpawned;
	public event Action<Player, Hero> onHeroDied;
	public event Action<Player, int> onReputationUpdated;

	HashSet<string> accessKeys = new HashSet<string>();
	HashSet<string> warnings = new HashSet<string>();
	float experience;

	static Player playerReference;

	public static int id {
		get { return PlayerPrefs.GetInt("player.id", 0); }
	}

	public static int difficulty {
		get { return PlayerPrefs.GetInt(string.Format("player.{0}.difficulty", id), 1); }
	}

	public static Player.Session session {
		get { return (Session)PlayerPrefs.GetInt(string.Format("player.{0}.session", id), (int)Session.Intro); }
		set { PlayerPrefs.SetInt(string.Format("player.{0}.session", id), (int)value); }
	}

	static string HERO_POSITION { get { return string.Format("player.{0}.hero.position", id); } }
	static string HERO_ROTATION { get { return string.Format("player.{0}.hero.rotation", id); } }
	string HERO_ITEMS { get { return string.Format("player.{0}.hero.items", id); } }
	string REPUTATION { get { return string.Format("player.{0}.reputation", id); } }
	string EXPERIENCE { get { return string.Format("player.{0}.experience", id); } }
	string ACCESS_KEYS { get { return string.Format("player.{0}.access.keys", id); } }
	string WARNINGS { get { return string.Format("player.{0}.warnings", id); } }

	public static Player Find() {
		if (playerReference == null) {
			playerReference = FindObjectOfType<Player>();
		}
		return playerReference;
	}

	/// <summary>
	/// Replaces the location with the hero's saved pose, if one was saved.
	/// </summary>
	public static void LoadHeroLocation(ref Map.Location location) {
		if (PlayerPrefs.HasKey(HERO_POSITION)) {
			location = new Map.Location(PlayerPrefsX.GetVector3(HERO_POSITION), PlayerPrefsX.GetQuaternion(HERO_ROTATION));
		}
	}

	public Hero hero { get; private set; }
	public PlayerController controller { get; private set; }
	public PlayerSkills skills { get; private set; }
	public int reputation { get; private set; }

	public Vector3 location { get { return hero.position; } }

	/// <summary>
	/// The hero's inventory weighs more than maxWeight.
	/// </summary>
	public bool overweight {
		get { return hero.inventory.weight > maxWeight; }
	}

	void Awake() {
		controller = GetComponent<PlayerController>();
		skills = GetComponent<PlayerSkills>();

		reputation = PlayerPrefs.GetInt(REPUTATION, 0);
		experience = PlayerPrefs.GetFloat(EXPERIENCE, 0);
		LoadSet(ACCESS_KEYS, accessKeys);
		LoadSet(WARNINGS, warnings);

		Scenario.Find().onInitialized += OnScenarioInitialized;
	}

	void Start() {
		skills.Init();
	}

	void OnScenarioInitialized(Scenario scenario) {
		Map.Location location = scenario.GetStartLocation();
		hero = heroPrefab.Instantiate<Hero>(location.position, location.rotation, "hero");
		hero.onDied += OnHeroDied;
		// The saved items come back with the hero; a recall starts him empty-handed.
		if (PlayerPrefs.HasKey(HERO_ITEMS)) {
			foreach (Item item in ItemLibrary.LoadItems(HERO_ITEMS)) {
				hero.AddItem(item);
			}
		}

		if (onHeroSpawned != null) {
			onHeroSpawned(this, hero);
		}
	}

	void OnHeroDied(Target target) {
		if (onHeroDied != null) {
			onHeroDied(this, hero);
		}
	}

	public void UpdateReputation(int delta) {
		reputation += delta;

		if (onReputationUpdated != null) {
			onReputationUpdated(this, delta);
		}
	}

	public float GetWeaponSkill(WeaponType weaponType) {
		return skills.GetWeaponSkill(weaponType);
	}

	public float GetWeaponSkill(Weapon weapon) {
		return skills.GetWeaponSkill(weapon);
	}

	public void ImproveSkill(Weapon weapon) {
		skills.ImproveAbility(weapon.weaponType, SKILL_USE);
	}

	public void ImproveSkill(WeaponType weaponType) {
		skills.ImproveAbility(weaponType, SKILL_USE);
	}

	/// <summary>
	/// Adds to the player's experience and returns the amount added.
	/// </summary>
	public float AddExperience(float experience) {
		this.experience += experience;
		return experience;
	}

	/// <summary>
	/// Share of the car's components that are installed, 0..1.
	/// </summary>
	public float GetProgress() {
		List<CarComponent> components = Scenario.Find().car.components;
		int installed = 0;
		for (int i = 0; i < components.Count; i++) {
			if (components[i].installed) {
				installed++;
			}
		}
		return (float)installed / components.Count;
	}

	public void AddAccessKey(string areaId) {
		accessKeys.Add(areaId);
	}

	public void RemoveAccessKey(string areaId) {
		accessKeys.Remove(areaId);
	}

	public bool CheckAccessKey(string areaId) {
		return accessKeys.Contains(areaId);
	}

	public bool IsWarned(string areaId) {
		return warnings.Contains(areaId);
	}

	public void SetWarning(string areaId) {
		warnings.Add(areaId);
	}

	public void SaveData() {
		PlayerPrefsX.SetVector3(HERO_POSITION, hero.position);
		PlayerPrefsX.SetQuaternion(HERO_ROTATION, hero.rotation);
		PlayerPrefs.SetInt(REPUTATION, reputation);
		PlayerPrefs.SetFloat(EXPERIENCE, experience);
		PlayerPrefs.SetString(ACCESS_KEYS, string.Join("\n", accessKeys));
		PlayerPrefs.SetString(WARNINGS, string.Join("\n", warnings));
		ItemLibrary.SaveItems(HERO_ITEMS, hero.inventory.items);
		skills.SaveData();
	}

	/// <summary>
	/// The next session starts as a recall.
	/// </summary>
	public void Recall() {
		session = Session.Recall;
		PlayerPrefs.DeleteKey(HERO_ITEMS);
	}

	static void LoadSet(string key, HashSet<string> set) {
		string value = PlayerPrefs.GetString(key, "");
		if (value.Length > 0) {
			set.UnionWith(value.Split('\n'));
		}
	}
}
