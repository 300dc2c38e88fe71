using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// The host's part: builds in code what a Unity scene file and its prefabs hold. The example and
/// the tests build their scenes with it.
/// </summary>
public static class World {
	public static T Make<T>(string name) where T : Component, new() {
		return new GameObject(name).AddComponent<T>();
	}

	/// <summary>
	/// A unit prefab with the parts every unit carries.
	/// </summary>
	public static T UnitPrefab<T>(string name) where T : Unit, new() {
		GameObject go = Prefab.Create(name);
		T unit = go.AddComponent<T>();
		go.AddComponent<Movement>();
		go.AddComponent<NavMeshAgent>().speed = 4;
		go.AddComponent<Inventory>();
		go.AddComponent<AmmoController>();
		go.AddComponent<UnitView>();
		go.AddComponent<MiniMapPoint>();
		go.AddComponent<UnitSoundSystem>();
		go.AddComponent<EmotionSystem>();
		go.AddComponent<FogLogic>();
		go.AddComponent<Target.Messanger>();
		go.AddComponent<ElementInformation>();
		go.AddComponent<DialogView>();
		return unit;
	}

	/// <summary>
	/// A wastelander prefab whose controller holds the given behaviours; a missing none behaviour
	/// is a NoneBehaviour.
	/// </summary>
	public static Wastelander WastelanderPrefab(string name, WastelanderBehaviour normal, WastelanderBehaviour battle, WastelanderBehaviour none = null) {
		Wastelander prefab = normal.GetComponent<Wastelander>();
		WastelanderController controller = prefab.gameObject.AddComponent<WastelanderController>();
		controller.viewpoint = prefab.transform;
		controller.normalBehaviour = normal;
		controller.battleBehaviour = battle;
		controller.noneBehaviour = none != null ? none : prefab.gameObject.AddComponent<NoneBehaviour>();
		return prefab;
	}

	public static T ItemPrefab<T>(string name) where T : Item, new() {
		T item = Prefab.Create(name).AddComponent<T>();
		item.title = name;
		return item;
	}

	public static Weapon WeaponPrefab<T>(string name, float range, int requiredPoints, float damage) where T : Weapon, new() {
		T weapon = ItemPrefab<T>(name);
		weapon.range = range;
		weapon.requiredPoints = requiredPoints;
		weapon.damage = new Interval(damage, damage);
		return weapon;
	}

	/// <summary>
	/// The scene's singletons, the Scenario (empty placement lists, its start points at the
	/// origin) and the Player with its hero prefab. The Scenario and the Player wake once setup has
	/// filled what the scene needs.
	/// </summary>
	public static Player BuildGame(System.Action<Scenario> setup = null) {
		TimeEngine timeEngine = Make<TimeEngine>("TimeEngine");
		Make<InteractiveElementController>("InteractiveElementController");
		Make<SceneResources>("SceneResources");
		Map map = Make<Map>("Map");
		map.transform.position = new Vector3(-20, 0, -20);
		map.width = map.height = 40;
		DynamicCamera dynamicCamera = Make<DynamicCamera>("Camera");
		Make<PlayerCursor>("Cursor");
		HUD hud = Make<HUD>("HUD");
		hud.aimDialog = Make<AimDialog>("AimDialog");
		hud.messageView = Make<MessageView>("MessageView");
		hud.actionPointsBar = Make<ActionPointsBar>("ActionPointsBar");
		hud.itemBar = Make<ItemBar>("ItemBar");
		hud.menuButton = Make<UIButton>("MenuButton");
		hud.actionButton = Make<UIButton>("ActionButton");
		hud.inventoryButton = Make<UIButton>("InventoryButton");

		GameObject carObject = new GameObject("Car");
		carObject.SetActive(false);
		Car car = carObject.AddComponent<Car>();
		car.components = new List<CarComponent>();
		car.requiredComponents = new List<Item>();
		car.model = car.transform;
		car.animatedComponents = new Transform[0];
		car.audioSource = carObject.AddComponent<AudioSource>();

		GameObject scenarioObject = new GameObject("Scenario");
		scenarioObject.SetActive(false);
		Scenario scenario = scenarioObject.AddComponent<Scenario>();
		scenario.timeEngine = timeEngine;
		scenario.map = map;
		scenario.miniMapController = Make<MiniMapController>("MiniMap");
		scenario.car = car;
		scenario.recallKit = new Item[0];
		scenario.itemsPoints = new List<ItemLocationInfo>();
		scenario.sideQuests = new List<Quest>();
		scenario.itemBoxes = new ItemBox[0];
		scenario.spawners = new Spawner[0];
		scenario.reservedStorages = new ItemBox[0];
		scenario.tradePoints = new TradePoint[0];
		scenario.startKits = new[] { new Scenario.ItemsKit(), new Scenario.ItemsKit(), new Scenario.ItemsKit() };
		foreach (Scenario.ItemsKit kit in scenario.startKits) {
			kit.items = new Item[0];
		}
		scenario.introInfo = new Scenario.IntroInfo();
		scenario.defaultStartPoint = scenario.introStartPoint = scenario.recallStartPoint = scenario.finalStartPoint = new GameObject("Start").transform;

		GameObject playerObject = new GameObject("Player");
		playerObject.SetActive(false);
		Player player = playerObject.AddComponent<Player>();
		PlayerController controller = playerObject.AddComponent<PlayerController>();
		PlayerSkills skills = playerObject.AddComponent<PlayerSkills>();
		skills.abilityToSkillCurve = AnimationCurve.Linear(0, 0, 1, 1);
		playerObject.AddComponent<PlayerSoundController>().audioSources = new[] { playerObject.AddComponent<AudioSource>() };
		controller.normalStage = playerObject.AddComponent<PlayerNormalStage>();
		PlayerBattleStage battleStage = controller.battleStage = playerObject.AddComponent<PlayerBattleStage>();
		battleStage.dynamicCamera = dynamicCamera;
		battleStage.fogOfWar = Make<FogOfWar>("FogOfWar");
		battleStage.coverMarkSystem = Make<CoverMarkSystem>("CoverMarks");
		battleStage.grenadeAimSystem = Make<GrenadeAimSystem>("GrenadeAim");
		battleStage.rallyPointPrefab = Prefab.Create("RallyPoint").AddComponent<RallyPoint>();
		battleStage.rallyPointPrefab.path = new List<Vector3>();
		player.heroPrefab = UnitPrefab<Hero>("Hero");
		scenario.player = player;

		if (setup != null) {
			setup(scenario);
		}
		scenarioObject.SetActive(true);
		playerObject.SetActive(true);
		carObject.SetActive(true);
		return player;
	}
}
