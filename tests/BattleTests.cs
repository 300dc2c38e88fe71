/*
 * Tests the TimeEngine's battle rounds and a spawned enemy's battle behaviour. The first three
 * tests build a bare engine with three listeners added as first, player, second. The enemies log
 * their names and finish each turn at once, while PlayerSide keeps its turn until EndPlayerTurn
 * finishes it, so one shared log records the order of turns. The last two tests build a full game
 * and attack a hostile wastelander whose every battle-logic slot holds the same logic.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleTests : SceneTest {
	/// <summary>
	/// An enemy that takes its turns at once and requires the battle while `require` holds.
	/// </summary>
	class Enemy : TimeEngineListener {
		/// <summary>
		/// One list shared by the test and every listener, so the turns of all sides land in it in
		/// the order they run.
		/// </summary>
		public List<string> log;
		/// <summary>
		/// Returned by IsBattleRequire; after a round the battle goes on while any listener still
		/// returns true.
		/// </summary>
		public bool require = true;

		public override void StartTurn(TimeEngine.Turn turn) {
			log.Add(name);
			// Finishing inside StartTurn means the test never has to end an enemy's turn.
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

		/// <summary>
		/// Ignores the stages the engine sends, so the tests check only the engine's own stage.
		/// </summary>
		public override void SetStage(TimeEngine.Stage stage) {}

		public override void StartTurn(TimeEngine.Turn turn) {
			log.Add("player");
			// Holding the turn makes the round wait: after StartBattle the log stops at "player"
			// until EndPlayerTurn.
			this.turn = turn;
		}
	}

	TimeEngine timeEngine;
	List<string> log = new List<string>();

	T Listener<T>(string name) where T : TimeEngineListener, new() {
		T listener = World.Make<T>(name);
		timeEngine.AddListener(listener);
		return listener;
	}

	/// <summary>
	/// The player is added between the enemies, yet each round starts with it, so the order of
	/// AddListener does not decide who goes first. Normal is set before any battle starts.
	/// </summary>
	PlayerSide BuildScene(out Enemy first, out Enemy second) {
		timeEngine = World.Make<TimeEngine>("TimeEngine");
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
		// The field is cleared before Finish, since finishing can run the enemies and hand the
		// player its next turn, which clearing afterwards would wipe; once the battle has ended it
		// stays null. Five steps let the rest of the round run.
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

		// second starts the battle and is kept as its initiator, yet the player still takes the
		// first turn.
		timeEngine.StartBattle(second);
		EngineLoop.Step(5);

		Assert.Equal(TimeEngine.Stage.Battle, timeEngine.stage);
		Assert.Same(second, timeEngine.battleInitiator);
		// The enemies wait while the player holds the turn.
		Assert.Equal(new[] { "player" }, log);
		EndPlayerTurn(player);
		EndPlayerTurn(player);
		// Two ended player turns give two full rounds and the start of a third: seven entries.
		Assert.Equal(new[] { "player", "first", "second", "player", "first", "second", "player" }, log);
		Assert.Equal(new TimeEngineListener[] { player, first, second, player, first, second, player }, started);
	}

	[Fact]
	public void DestroyedListenerIsSkipped() {
		Enemy first, second;
		PlayerSide player = BuildScene(out first, out second);
		timeEngine.StartBattle(first);
		EngineLoop.Step(5);

		// Removed while the player holds the turn, so first is gone before its place in the round
		// comes.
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
		// No turn goes to the player once the battle is over.
		Assert.Null(player.turn);
	}

	/// <summary>
	/// A Game session scene with the battle interface and the player, whose hero stands at the
	/// origin facing +x.
	/// </summary>
	static Player BuildBattleScene() {
		// One step after building lets the scene's objects start before a test spawns into it.
		World.StartGameSession();
		Player player = World.BuildGame();
		EngineLoop.Step();
		return player;
	}

	/// <summary>
	/// A hostile wastelander (loyalty -1) holding a sure-hit club, whose battle behaviour always takes the logic.
	/// </summary>
	static Wastelander SpawnEnemy<T>(Vector3 point) where T : BattleBehaviourLogic, new() {
		// The prefab is set up before Instantiate so that the bandit instance takes these
		// settings.
		Wastelander prefab = World.UnitPrefab<Wastelander>("Bandit");
		prefab.critChance = 0;
		prefab.loyalty = -1;
		WastelanderController controller = Add<WastelanderController>(prefab.gameObject);
		controller.viewpoint = prefab.transform;
		controller.normalBehaviour = controller.noneBehaviour = Add<ScoutBehaviour>(prefab.gameObject);
		BattleBehaviour battle = Add<BattleBehaviour>(prefab.gameObject);
		battle.aggroDistance = 15;
		T logic = Add<T>(prefab.gameObject);
		// With one logic in all four slots, the logic under test runs whichever slot the battle
		// behaviour picks.
		battle.proBattleLogic = battle.ramboBattleLogic = battle.kemperBattleLogic = battle.survivalBattleLogic = logic;
		controller.battleBehaviour = battle;
		Wastelander wastelander = prefab.Instantiate<Wastelander>(point, Quaternion.identity, "bandit");
		// The club goes to the instance, not the prefab, and one step lets the new unit start.
		wastelander.AddItem(World.Club().Instantiate());
		EngineLoop.Step();
		return wastelander;
	}

	[Fact]
	public void RamboClosesInAndFires() {
		Player player = BuildBattleScene();
		Hero hero = player.hero;
		Wastelander enemy = SpawnEnemy<RamboBattleLogic>(new Vector3(4, 0, 0));
		// Attacking starts the battle; after one step the player's battle stage is the active one.
		player.controller.Attack(enemy);
		EngineLoop.Step();
		Assert.Same(player.controller.battleStage, player.controller.activeStage);

		player.controller.OnActionButtonClicked();
		EngineLoop.Run(10);

		Assert.True(Utils.IsRangeLow(enemy.position, hero.position, 1.5f));
		// Three steps leave three of its six points: one blow of the club, 10 plus strength 1.
		Assert.Equal(hero.maxHealth - 11, hero.healthCondition);
		Assert.Equal(TimeEngine.Stage.Battle, TimeEngine.Find().stage);
		// Ready shows that the player's turn has come back after the enemy's.
		Assert.Equal(PlayerBattleStage.State.Ready, player.controller.battleStage.state);
	}

	[Fact]
	public void BattleEndsOnceTheEnemyNoLongerRequiresIt() {
		Player player = BuildBattleScene();
		Wastelander enemy = SpawnEnemy<RamboBattleLogic>(new Vector3(4, 0, 0));
		player.controller.Attack(enemy);
		EngineLoop.Step();

		// With loyalty 0 it is no longer hostile. After the player's turn the engine returns to
		// Normal, and the enemy gets back its normal behaviour without moving from (4, 0, 0).
		enemy.loyalty = 0;
		player.controller.OnActionButtonClicked();
		EngineLoop.Run(2);

		Assert.Equal(TimeEngine.Stage.Normal, TimeEngine.Find().stage);
		Assert.Same(player.controller.normalStage, player.controller.activeStage);
		Assert.Same(enemy.controller.normalBehaviour, enemy.controller.activeBehaviour);
		Assert.Equal(new Vector3(4, 0, 0), enemy.position);
	}
}
