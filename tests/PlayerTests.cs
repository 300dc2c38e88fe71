/*
 * Drives a full game scene through World.Load or SceneManager. It checks hero spawning, weapon
 * skills, reputation, tap walking, trader dialogs, battle, quests, respawn, the saved pose and
 * mini-map exploration. BuildScene fixes the start point and the pistol skill defaults, so the
 * expected positions and values are known. Each test starts a game session, loads the scene, acts
 * through Player or its PlayerController, and advances time with EngineLoop. Persistence tests
 * call SaveData and load again to get a fresh Player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerTests : SceneTest {
	const string SCENE = "player";
	/// <summary>
	/// This is where the hero appears on a first load and after respawn.
	/// </summary>
	static readonly Vector3 START = new Vector3(1, 0, 2);

	/// <summary>
	/// The game scene with the start point at START facing +x and the skills' pistol defaults.
	/// </summary>
	static void BuildScene() {
		World.BuildGame(scenario => {
			scenario.defaultStartPoint.position = START;
			// A yaw of 90 degrees faces +x, which the spawn test checks as Vector3.right.
			scenario.defaultStartPoint.rotation = Quaternion.Euler(0, 90, 0);
			// One value per difficulty: with difficulty 2 the skills test expects 0.3.
			scenario.player.GetComponent<PlayerSkills>().pistolDefaultValues = new float[] { 0.1f, 0.2f, 0.3f };
		});
	}

	/// <summary>
	/// Each call builds the scene again and returns its Player. Tests call it after SaveData to get
	/// a new Player that reads the saved values.
	/// </summary>
	static Player LoadScene() {
		return World.Load(SCENE, BuildScene);
	}

	/// <summary>
	/// A trader standing at the point, registered with the time engine in the Normal stage.
	/// </summary>
	static Wastelander SpawnTrader(Vector3 point, Quest quest) {
		// Passing null for the quest gives the trader an empty quest list.
		Wastelander prefab = World.WastelanderPrefab<TraderBehaviour>("Trader", trader => {
			trader.defaultDialog = World.DialogPrefab("TraderDialog");
			trader.quests = quest != null ? new List<Quest> { quest } : new List<Quest>();
		});
		// The dialog test relies on this reach: from five units away taps do nothing, and after
		// the hero walks to one unit away they work.
		prefab.interactionRadius = 2;

		Wastelander wastelander = prefab.Instantiate<Wastelander>(point, Quaternion.identity, "trader");
		// Callers act on the trader right after this returns, so the step is taken here.
		EngineLoop.Step();
		return wastelander;
	}

	/// <summary>
	/// The 0.05 tolerance absorbs small errors in positions and directions reached by movement.
	/// </summary>
	static bool Near(Vector3 a, Vector3 b) {
		return Vector3.Distance(a, b) < 0.05f;
	}

	[Fact]
	public void HeroIsSpawnedAtTheStartLocationWhenTheScenarioIsInitialized() {
		World.StartGameSession();
		Hero spawned = null;
		// The scene is registered and loaded directly instead of through LoadScene, so the
		// onHeroSpawned handler can be attached before the first step.
		SceneManager.RegisterScene(SCENE, BuildScene);
		SceneManager.LoadScene(SCENE);
		Player player = Player.Find();
		player.onHeroSpawned += (p, hero) => spawned = hero;
		Assert.Null(player.hero);

		// The hero is null straight after loading and exists only after this step. The event
		// reports that same hero, at START facing +x, with the normal stage active.
		EngineLoop.Step();

		Assert.Same(player.hero, spawned);
		Assert.True(Near(START, spawned.position));
		Assert.True(Near(Vector3.right, spawned.forward));
		Assert.Same(player.controller.normalStage, player.controller.activeStage);
	}

	[Fact]
	public void SkillsStartFromTheDifficultyDefaultsImproveWithUseAndAreSaved() {
		World.StartGameSession();
		// Difficulty is set before loading, so the skill starts from defaults entry 2, which is
		// 0.3.
		PlayerPrefs.SetInt("player.0.difficulty", 2);
		Player player = LoadScene();
		float start = player.GetWeaponSkill(WeaponType.Pistol);
		Assert.Equal(0.3f, start, 4);

		// One use raises 0.3 to 0.305, and the value saved by SaveData is the one the next Player
		// reads.
		player.ImproveSkill(WeaponType.Pistol);
		float improved = player.GetWeaponSkill(WeaponType.Pistol);
		Assert.Equal(0.305f, improved, 4);
		player.SaveData();

		Player next = LoadScene();
		Assert.NotSame(player, next);
		Assert.Equal(improved, next.GetWeaponSkill(WeaponType.Pistol), 4);
	}

	[Fact]
	public void ReputationUpdateRaisesTheEventAndIsKeptForTheNextSession() {
		World.StartGameSession();
		Player player = LoadScene();
		int delta = 0;
		player.onReputationUpdated += (p, d) => delta = d;

		// The event passes each change, so after -3 and +5 the last delta is 5 while the
		// reputation totals 2.
		player.UpdateReputation(-3);
		player.UpdateReputation(5);

		Assert.Equal(5, delta);
		Assert.Equal(2, player.reputation);
		player.SaveData();
		Assert.Equal(2, LoadScene().reputation);
	}

	[Fact]
	public void TapWalksTheHero() {
		World.StartGameSession();
		Player player = LoadScene();
		Vector3 point = new Vector3(6, 0, 2);

		// A ground tap five units along x; running the loop for 3 gives the hero time to arrive.
		player.controller.OnTap(point);
		EngineLoop.Run(3);

		Assert.True(Near(point, player.hero.position));
	}

	[Fact]
	public void TapOnAWastelanderFocusesItAndASecondTapWithinItsRadiusOpensTheDialog() {
		World.StartGameSession();
		Player player = LoadScene();
		PlayerController controller = player.controller;
		Wastelander trader = SpawnTrader(START + new Vector3(5, 0, 0), null);

		// Out of the trader's interactionRadius two taps neither turn it nor open a dialog.
		controller.OnElementTap(trader);
		controller.OnElementTap(trader);
		Assert.Null(controller.dialog);
		Assert.True(Near(Vector3.forward, trader.forward));

		// The hero walks to one unit from the trader, inside its radius of 2.
		controller.OnTap(START + new Vector3(4, 0, 0));
		EngineLoop.Run(2);
		// The first tap within reach turns the trader from forward to face left, toward the hero.
		// The second tap opens the dialog with the trader's normal behaviour.
		controller.OnElementTap(trader);
		Assert.Null(controller.dialog);
		Assert.True(Near(Vector3.left, trader.forward));

		controller.OnElementTap(trader);
		Assert.NotNull(controller.dialog);
		Assert.Same(trader.controller.normalBehaviour, controller.dialog.behaviour);
	}

	[Fact]
	public void AttackStartsABattleWhoseStageTakesThePlayersTurnUntilItEnds() {
		World.StartGameSession();
		PlayerController controller = LoadScene().controller;
		Wastelander trader = SpawnTrader(START + new Vector3(3, 0, 0), null);
		TimeEngine timeEngine = TimeEngine.Find();

		// After three steps the time engine is in Battle, with the trader's controller recorded as
		// the initiator and the player's battle stage Ready.
		controller.Attack(trader);
		EngineLoop.Step(3);

		Assert.Equal(TimeEngine.Stage.Battle, timeEngine.stage);
		Assert.Same(trader.controller, timeEngine.battleInitiator);
		Assert.Same(controller.battleStage, controller.activeStage);
		Assert.Equal(PlayerBattleStage.State.Ready, controller.battleStage.state);

		// The action button ends the turn; the passive trader does not keep the battle going.
		controller.OnActionButtonClicked();
		EngineLoop.Step(5);

		Assert.Equal(TimeEngine.Stage.Normal, timeEngine.stage);
		Assert.Same(controller.normalStage, controller.activeStage);
		Assert.Equal("Victory!", UIController.Find<HUD>().messageView.message);
	}

	[Fact]
	public void QuestTakenThroughADialogIsInitiatedAndCompletingItAddsItsReputation() {
		World.StartGameSession();
		Player player = LoadScene();
		ReputationItemQuest quest = World.Make<ReputationItemQuest>("Quest");
		quest.id = "water";
		quest.reputation = 4;
		// CompleteQuest fails before the quest is taken. After TakeQuest, completing it adds its
		// reputation of 4, and no further quest is offered.
		Wastelander trader = SpawnTrader(START + Vector3.right, quest);
		player.controller.StartDialog(trader);
		Dialog dialog = player.controller.dialog;

		Assert.False(dialog.CompleteQuest());
		Assert.Same(quest, dialog.TakeQuest());
		Assert.True(quest.initiated);
		Assert.True(dialog.CompleteQuest());

		Assert.True(quest.completed);
		Assert.Equal(4, player.reputation);
		Assert.Null(dialog.TakeQuest());
		dialog.Close();
		// The dialog is gone one step after Close. The == comparison with null uses Unity's
		// destroyed-object check.
		EngineLoop.Step();
		Assert.True(player.controller.dialog == null);
	}

	[Fact]
	public void RespawnReloadsTheScene() {
		World.StartGameSession();
		Player player = LoadScene();
		Hero hero = player.hero;

		// After one step the old Player and Hero compare equal to null as destroyed objects, and
		// the new Player's hero stands at START.
		player.controller.Respawn();
		EngineLoop.Step();

		Assert.True(player == null && hero == null);
		Player next = Player.Find();
		Assert.NotNull(next.hero);
		Assert.True(Near(START, next.hero.position));
	}

	[Fact]
	public void SavedHeroPoseIsWhereTheHeroStartsTheNextSession() {
		World.StartGameSession();
		Player player = LoadScene();
		Vector3 point = new Vector3(-3, 0, 7);
		// The pose is set directly, facing 180 degrees (Vector3.back), and then saved. The next
		// load starts the hero there instead of at START.
		player.hero.position = point;
		player.hero.transform.rotation = Quaternion.Euler(0, 180, 0);
		player.SaveData();

		Hero hero = LoadScene().hero;

		Assert.True(Near(point, hero.position));
		Assert.True(Near(Vector3.back, hero.forward));
	}

	[Fact]
	public void ExploredPlacesAreVisibleOnTheMiniMapAndKept() {
		World.StartGameSession();
		Player player = LoadScene();
		MiniMapController miniMap = MiniMapController.Find();
		int updates = 0;
		miniMap.onVisibilityUpdated += m => updates++;
		// The far point is 30 units along x and starts hidden, while START is visible.
		Vector3 far = START + new Vector3(30, 0, 0);
		Assert.True(miniMap.GetVisibility(START));
		Assert.False(miniMap.GetVisibility(far));

		player.controller.OnTap(far);
		// After walking there, a point 5 units off is revealed but one 20 units off is not. The
		// saved visibility is read by the next scene's mini map.
		EngineLoop.Run(9);

		Assert.True(updates > 0);
		Assert.True(miniMap.GetVisibility(far + new Vector3(0, 0, 5)));
		Assert.False(miniMap.GetVisibility(far + new Vector3(0, 0, 20)));
		miniMap.SaveData();
		LoadScene();
		Assert.True(MiniMapController.Find().GetVisibility(far));
	}
}
