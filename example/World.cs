using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: builds in code what a Unity scene file and its prefabs hold. The example and
/// the tests build their scenes with it.
/// </summary>
public static class World {
	/// <summary>
	/// A scene object with the component, under parent if one is given.
	/// </summary>
	public static T Make<T>(string name, Component parent = null) where T : Component, new() {
		GameObject go = new GameObject(name);
		if (parent != null) {
			go.transform.parent = parent.transform;
		}
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A scene object with the component, standing at (x, 0, z).
	/// </summary>
	public static T Point<T>(string name, float x, float z) where T : Component, new() {
		T point = Make<T>(name);
		point.transform.position = new Vector3(x, 0, z);
		return point;
	}

	/// <summary>
	/// An item point at (x, 0, z) with its box, the box's id the point's name.
	/// </summary>
	public static ItemLocationInfo ItemPoint(string name, float x, float z) {
		ItemLocationInfo point = Point<ItemLocationInfo>(name, x, z);
		point.box = point.gameObject.AddComponent<ItemBox>();
		point.box.id = name;
		return point;
	}

	/// <summary>
	/// A wall: an obstacle whose box of the given size stands at centre.
	/// </summary>
	public static Obstacle Wall(Vector3 centre, Vector3 size) {
		GameObject wall = new GameObject("Wall");
		wall.transform.position = centre;
		wall.AddComponent<BoxCollider>().size = size;
		return wall.AddComponent<Obstacle>();
	}

	/// <summary>
	/// A spawner of the zone at (x, 0, z) with the id.
	/// </summary>
	public static T Spawner<T>(Zone zone, string id, float x, float z) where T : Spawner, new() {
		T spawner = Point<T>(id, x, z);
		spawner.id = id;
		zone.spawners.Add(spawner);
		return spawner;
	}

	/// <summary>
	/// A kit of the items, for the library's starting kits and trader sets.
	/// </summary>
	public static ItemLibrary.ItemsKit Kit(params Item[] items) {
		return new ItemLibrary.ItemsKit { items = items };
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

	/// <summary>
	/// A wastelander prefab with the normal behaviour T (set up by setup), passive in battle.
	/// </summary>
	public static Wastelander WastelanderPrefab<T>(string name, System.Action<T> setup = null) where T : WastelanderBehaviour, new() {
		Wastelander prefab = UnitPrefab<Wastelander>(name);
		T normal = prefab.gameObject.AddComponent<T>();
		if (setup != null) {
			setup(normal);
		}
		return WastelanderPrefab(name, normal, prefab.gameObject.AddComponent<PassiveBattleBehaviour>());
	}

	/// <summary>
	/// A beast prefab whose controller holds the normal, battle and none beast behaviours.
	/// </summary>
	public static Beast BeastPrefab(string name) {
		Beast prefab = UnitPrefab<Beast>(name);
		BeastController controller = prefab.gameObject.AddComponent<BeastController>();
		controller.beast = prefab;
		controller.viewpoint = prefab.transform;
		controller.normalBehaviour = prefab.gameObject.AddComponent<NormalBeastBehaviour>();
		controller.battleBehaviour = prefab.gameObject.AddComponent<BattleBeastBehaviour>();
		controller.noneBehaviour = prefab.gameObject.AddComponent<BeastNoneBehaviour>();
		return prefab;
	}

	/// <summary>
	/// A dialog prefab of the name.
	/// </summary>
	public static Dialog DialogPrefab(string name) {
		return Prefab.Create(name).AddComponent<Dialog>();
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
	/// Bare hands, a unit's default weapon.
	/// </summary>
	public static Weapon Fists() {
		return WeaponPrefab<Weapon>("Fists", 1.5f, 2, 5);
	}

	/// <summary>
	/// A club that always hits for 10.
	/// </summary>
	public static Weapon Club() {
		Weapon club = WeaponPrefab<Weapon>("Club", 1.5f, 2, 10);
		club.accuracy = 1;
		club.rangePenalty = 0;
		return club;
	}

	/// <summary>
	/// A Game session whose car parts placement was saved empty.
	/// </summary>
	public static void StartGameSession() {
		Player.session = Player.Session.Game;
		PlayerPrefsX.SetIntArray("player.0.scenario.items.map", new int[0]);
	}

	/// <summary>
	/// The host registers the scene, loads it and runs its first frame.
	/// </summary>
	public static Player Load(string scene, System.Action build) {
		SceneManager.RegisterScene(scene, build);
		SceneManager.LoadScene(scene);
		EngineLoop.Step();
		return Player.Find();
	}

	/// <summary>
	/// The next run of the game: the engine starts empty and the prefs are read from the file.
	/// </summary>
	public static void Restart() {
		EngineLoop.Reset();
		PlayerPrefs.path = PlayerPrefs.path;
	}

	/// <summary>
	/// The cursor with the animation of its fail mark: it grows to full size while it fades.
	/// </summary>
	public static PlayerCursor Cursor() {
		PlayerCursor cursor = Make<PlayerCursor>("Cursor");
		SpriteAnimation animation = cursor.gameObject.AddComponent<SpriteAnimation>();
		animation.scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
		animation.alphaCurve = AnimationCurve.Linear(0, 1, 1, 0);
		animation.animationTime = 0.5f;
		return cursor;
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
		Cursor();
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
