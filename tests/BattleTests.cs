using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class BattleTests : SceneTest {
	/// <summary>
	/// An enemy that takes its turns at once and requires the battle while `require` holds.
	/// </summary>
	class Enemy : TimeEngineListener {
		public List<string> log;
		public bool require = true;

		public override void StartTurn(TimeEngine.Turn turn) {
			log.Add(name);
			turn.Finish();
		}

		public override bool IsBattleRequire(TimeEngineListener mainListener) {
			return require;
		}

		public override void OnBattleAborted() {
			log.Add(name + " aborted");
		}
	}

	/// <summary>
	/// The player's controller without its stages; the test ends its turns.
	/// </summary>
	class PlayerSide : PlayerController {
		public List<string> log;
		public TimeEngine.Turn turn;

		void Awake() {}

		public override void SetStage(TimeEngine.Stage stage) {}

		public override void StartTurn(TimeEngine.Turn turn) {
			log.Add("player");
			this.turn = turn;
		}
	}

	TimeEngine timeEngine;
	List<string> log = new List<string>();

	T Listener<T>(string name) where T : TimeEngineListener, new() {
		T listener = Add<T>(new GameObject(name));
		timeEngine.AddListener(listener);
		return listener;
	}

	PlayerSide BuildScene(out Enemy first, out Enemy second) {
		timeEngine = Add<TimeEngine>(new GameObject("TimeEngine"));
		first = Listener<Enemy>("first");
		first.log = log;
		PlayerSide player = Listener<PlayerSide>("player");
		player.log = log;
		second = Listener<Enemy>("second");
		second.log = log;
		timeEngine.SetStage(TimeEngine.Stage.Normal);
		return player;
	}

	void EndPlayerTurn(PlayerSide player) {
		TimeEngine.Turn turn = player.turn;
		player.turn = null;
		turn.Finish();
		EngineLoop.Step(5);
	}

	[Fact]
	public void RoundsGiveEachListenerATurnPlayerFirst() {
		Enemy first, second;
		PlayerSide player = BuildScene(out first, out second);
		List<TimeEngineListener> started = new List<TimeEngineListener>();
		timeEngine.onTurnStarted += (engine, listener) => started.Add(listener);

		timeEngine.StartBattle(second);
		EngineLoop.Step(5);

		Assert.Equal(TimeEngine.Stage.Battle, timeEngine.stage);
		Assert.Same(second, timeEngine.battleInitiator);
		// The enemies wait while the player holds the turn.
		Assert.Equal(new[] { "player" }, log);
		EndPlayerTurn(player);
		EndPlayerTurn(player);
		Assert.Equal(new[] { "player", "first", "second", "player", "first", "second", "player" }, log);
		Assert.Equal(new TimeEngineListener[] { player, first, second, player, first, second, player }, started);
	}

	[Fact]
	public void DestroyedListenerIsSkipped() {
		Enemy first, second;
		PlayerSide player = BuildScene(out first, out second);
		timeEngine.StartBattle(first);
		EngineLoop.Step(5);

		timeEngine.RemoveListener(first);
		Object.Destroy(first.gameObject);
		EndPlayerTurn(player);

		Assert.Equal(new[] { "player", "second", "player" }, log);
	}

	[Fact]
	public void BattleEndsAfterARoundNobodyRequires() {
		Enemy first, second;
		PlayerSide player = BuildScene(out first, out second);
		List<TimeEngine.Stage> stages = new List<TimeEngine.Stage>();
		timeEngine.onStageChanged += (engine, stage) => stages.Add(stage);
		timeEngine.StartBattle(first);
		EngineLoop.Step(5);

		// second still requires the battle after this round, so another begins.
		first.require = false;
		EndPlayerTurn(player);
		Assert.Equal(TimeEngine.Stage.Battle, timeEngine.stage);

		second.require = false;
		EndPlayerTurn(player);

		Assert.Equal(new[] { "player", "first", "second", "player", "first", "second",
			"first aborted", "second aborted" }, log);
		Assert.Equal(TimeEngine.Stage.Normal, timeEngine.stage);
		Assert.Equal(new[] { TimeEngine.Stage.Battle, TimeEngine.Stage.Normal }, stages);
		Assert.Null(player.turn);
	}

	static T Make<T>(string name) where T : Component, new() {
		return Add<T>(new GameObject(name));
	}

	static T UnitPrefab<T>(string name) where T : Unit, new() {
		GameObject go = Prefab.Create(name);
		T unit = Add<T>(go);
		Add<Movement>(go);
		Add<NavMeshAgent>(go).speed = 4;
		Add<Inventory>(go);
		Add<AmmoController>(go);
		Add<UnitView>(go);
		Add<MiniMapPoint>(go);
		Add<UnitSoundSystem>(go);
		Add<EmotionSystem>(go);
		Add<FogLogic>(go);
		Add<Target.Messanger>(go);
		Add<ElementInformation>(go);
		Add<DialogView>(go);
		return unit;
	}

	/// <summary>
	/// A Game session scene with a map, the battle interface and the player, whose hero stands at
	/// the origin facing +x.
	/// </summary>
	static Player BuildBattleScene() {
		Player.session = Player.Session.Game;
		PlayerPrefsX.SetIntArray("player.0.scenario.items.map", new int[0]);
		TimeEngine timeEngine = Make<TimeEngine>("TimeEngine");
		Make<InteractiveElementController>("InteractiveElementController");
		Map map = Make<Map>("Map");
		map.transform.position = new Vector3(-10, 0, -10);
		map.width = map.height = 20;
		DynamicCamera dynamicCamera = Make<DynamicCamera>("Camera");
		Make<SceneResources>("Resources");
		Make<PlayerCursor>("Cursor");
		HUD hud = Make<HUD>("HUD");
		hud.aimDialog = Make<AimDialog>("Aim");
		hud.messageView = Make<MessageView>("Message");
		hud.actionPointsBar = Make<ActionPointsBar>("Points");
		hud.itemBar = Make<ItemBar>("Item");
		hud.menuButton = Make<UIButton>("Menu");
		hud.actionButton = Make<UIButton>("Action");
		hud.inventoryButton = Make<UIButton>("Inventory");

		GameObject carObject = new GameObject("Car");
		carObject.SetActive(false);
		Car car = Add<Car>(carObject);
		car.components = new List<CarComponent>();
		GameObject scenarioObject = new GameObject("Scenario");
		scenarioObject.SetActive(false);
		Scenario scenario = Add<Scenario>(scenarioObject);
		scenario.timeEngine = timeEngine;
		scenario.miniMapController = Make<MiniMapController>("MiniMap");
		scenario.car = car;
		scenario.itemsPoints = new List<ItemLocationInfo>();
		scenario.itemBoxes = new ItemBox[0];
		scenario.spawners = new Spawner[0];
		scenario.defaultStartPoint = new GameObject("Start").transform;

		GameObject playerObject = new GameObject("Player");
		playerObject.SetActive(false);
		Player player = Add<Player>(playerObject);
		PlayerController controller = Add<PlayerController>(playerObject);
		Add<PlayerSkills>(playerObject).abilityToSkillCurve = AnimationCurve.Linear(0, 0, 1, 1);
		Add<PlayerSoundController>(playerObject).audioSources = new[] { Add<AudioSource>(playerObject) };
		controller.normalStage = Add<PlayerNormalStage>(playerObject);
		PlayerBattleStage battleStage = Add<PlayerBattleStage>(playerObject);
		controller.battleStage = battleStage;
		battleStage.dynamicCamera = dynamicCamera;
		battleStage.coverMarkSystem = Make<CoverMarkSystem>("CoverMarks");
		battleStage.grenadeAimSystem = Make<GrenadeAimSystem>("GrenadeAim");
		battleStage.rallyPointPrefab = Add<RallyPoint>(Prefab.Create("RallyPoint"));
		battleStage.rallyPointPrefab.path = new List<Vector3>();
		player.heroPrefab = UnitPrefab<Hero>("Hero");
		scenario.player = player;
		scenarioObject.SetActive(true);
		playerObject.SetActive(true);
		EngineLoop.Step();
		return player;
	}

	/// <summary>
	/// A hostile wastelander (loyalty -1) holding a sure-hit club, whose battle behaviour always takes the logic.
	/// </summary>
	static Wastelander SpawnEnemy<T>(Vector3 point) where T : BattleBehaviourLogic, new() {
		Wastelander prefab = UnitPrefab<Wastelander>("Bandit");
		prefab.critChance = 0;
		prefab.loyalty = -1;
		WastelanderController controller = Add<WastelanderController>(prefab.gameObject);
		controller.viewpoint = prefab.transform;
		controller.normalBehaviour = controller.noneBehaviour = Add<ScoutBehaviour>(prefab.gameObject);
		BattleBehaviour battle = Add<BattleBehaviour>(prefab.gameObject);
		battle.aggroDistance = 15;
		T logic = Add<T>(prefab.gameObject);
		battle.proBattleLogic = battle.ramboBattleLogic = battle.kemperBattleLogic = battle.survivalBattleLogic = logic;
		controller.battleBehaviour = battle;
		Weapon club = Add<Weapon>(Prefab.Create("Club"));
		club.range = 1.5f;
		club.requiredPoints = 2;
		club.damage = new Interval(10, 10);
		club.accuracy = 1;
		club.rangePenalty = 0;
		Wastelander wastelander = prefab.Instantiate<Wastelander>(point, Quaternion.identity, "bandit");
		wastelander.AddItem(club.Instantiate());
		EngineLoop.Step();
		return wastelander;
	}

	[Fact]
	public void RamboClosesInAndFires() {
		Player player = BuildBattleScene();
		Hero hero = player.hero;
		Wastelander enemy = SpawnEnemy<RamboBattleLogic>(new Vector3(4, 0, 0));
		player.controller.Attack(enemy);
		EngineLoop.Step();
		Assert.Same(player.controller.battleStage, player.controller.activeStage);

		player.controller.OnActionButtonClicked();
		EngineLoop.Run(10);

		Assert.True(Utils.IsRangeLow(enemy.position, hero.position, 1.5f));
		// Three steps leave three of its six points: one blow of the club, 10 plus strength 1.
		Assert.Equal(hero.maxHealth - 11, hero.healthCondition);
		Assert.Equal(TimeEngine.Stage.Battle, TimeEngine.Find().stage);
		Assert.Equal(PlayerBattleStage.State.Ready, player.controller.battleStage.state);
	}

	[Fact]
	public void BattleEndsOnceTheEnemyNoLongerRequiresIt() {
		Player player = BuildBattleScene();
		Wastelander enemy = SpawnEnemy<RamboBattleLogic>(new Vector3(4, 0, 0));
		player.controller.Attack(enemy);
		EngineLoop.Step();

		enemy.loyalty = 0;
		player.controller.OnActionButtonClicked();
		EngineLoop.Run(2);

		Assert.Equal(TimeEngine.Stage.Normal, TimeEngine.Find().stage);
		Assert.Same(player.controller.normalStage, player.controller.activeStage);
		Assert.Same(enemy.controller.normalBehaviour, enemy.controller.activeBehaviour);
		Assert.Equal(new Vector3(4, 0, 0), enemy.position);
	}
}
