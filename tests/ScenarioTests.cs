/*
 * Exercises the whole scenario flow in a scene built in code: the intro's placement of the three
 * car parts, saving and restoring across simulated processes, death and the recall reload,
 * installing parts in the car, the final boss battle, item location hints and side quests. Each
 * test calls Load, which hands BuildScene to World.Load. NextProcess restarts the world and loads
 * again, so only what was written to PlayerPrefs carries over. Player.session, Scenario.days and
 * the prefs are static, and the tests rely on SceneTest clearing them before each one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScenarioTests : SceneTest {
	const string SCENE = "scenario";
	/// <summary>
	/// CAR is both where the car stands and where the hero is sent to reach it; RECALL is where the
	/// hero is expected to stand after dying.
	/// </summary>
	static readonly Vector3 CAR = new Vector3(12, 0, 0), RECALL = new Vector3(-4, 0, -4);

	/// <summary>
	/// The scene file: three car parts (quest items) in the library, the car, an intro point and
	/// four more item points each with its box, the recall storage and point, a saviour spawner,
	/// the hidden final zone with the boss spawner, and the start kit of difficulty 1.
	/// </summary>
	static void BuildScene() {
		// The order matters: items[0] is the Knife and items[2] the Rope, and after the parts are
		// appended ItemLibrary.Find().items[2] is still the Rope.
		List<Item> items = new List<Item> { World.WeaponPrefab<Weapon>("Knife", 1.5f, 2, 10), World.ItemPrefab<MedKit>("MedKit"), World.ItemPrefab<Item>("Rope") };
		List<CarComponent> parts = new[] { "Wheel", "Battery", "Engine" }.Select(World.ItemPrefab<CarComponent>).ToList();
		parts.ForEach(part => part.quest = true);
		ItemLibrary library = World.Make<ItemLibrary>("ItemLibrary");
		library.items = items.Concat(parts).ToList();
		library.startingKits = new[] { new ItemLibrary.ItemsKit { items = new Item[0] } };

		// Index 0 is left null and filled with the intro point after BuildGame; this same list
		// object becomes s.itemsPoints, so that later assignment shows up in the scenario.
		List<ItemLocationInfo> points = new List<ItemLocationInfo> { null, World.ItemPoint("P1", -8, 6), World.ItemPoint("P2", 6, -8), World.ItemPoint("P3", 8, 8), World.ItemPoint("P4", -8, -8) };
		// Captured from the callback so the intro point and the save lists can be set up after
		// BuildGame returns.
		Scenario scenario = null;
		World.BuildGame(s => {
			scenario = s;
			s.car.id = "car";
			s.car.position = CAR;
			s.car.activeRadius = 2;
			s.car.components = parts;
			s.car.audioSource = s.car.gameObject.AddComponent<AudioSource>();
			// The clip is named "close" so the final-scene test can check that it is the car's
			// current clip.
			s.car.closeSound = AudioClip.Create("close", 100, 1, 100, false);
			s.itemsPoints = points;
			s.recallStorage = World.Make<RecallStorageBox>("RecallStorage");
			s.recallStorage.id = "recall";
			s.recallKit = new[] { items[2] };
			s.recallStartPoint = new GameObject("Recall").transform;
			s.recallStartPoint.position = RECALL;
			// Knife and MedKit, in that order, make up the difficulty-1 kit the intro test expects
			// the hero to carry.
			s.startKits[1].items = new[] { items[0], items[1] };
			s.saviorSpawner = World.Make<SaviorSpawner>("SaviorSpawner");
			s.saviorSpawner.id = "savior";
			s.saviorSpawner.saviorPrefab = World.WastelanderPrefab<SaviorBehaviour>("Savior");

			s.finalZone = World.Make<Zone>("FinalZone");
			s.finalZone.show = false;
			s.bossSpawner = World.Make<BossSpawner>("BossSpawner");
			s.bossSpawner.id = "boss";
			s.bossSpawner.position = new Vector3(0, 0, -10);
			s.bossSpawner.securePoint = World.Make<WanderPoint>("Secure");
			s.bossSpawner.securePoint.position = new Vector3(0, 0, -12);
			s.bossSpawner.bossPrefab = World.WastelanderPrefab<BossBehaviour>("Boss", boss => boss.rotateTime = boss.ratateAngle = new Interval(1, 2));
			s.finalZone.spawners.Add(s.bossSpawner);
		});
		// The intro point is built after the Scenario, the others before it, and the save lists are
		// filled by the Scenario's editor helper.
		scenario.itemsPoints[0] = scenario.introInfo.itemLocationInfo = World.ItemPoint("P0", 0, 3);
		scenario.GetDataStoreElements();
	}

	static Player Load() {
		return World.Load(SCENE, BuildScene);
	}

	/// <summary>
	/// The restarted world keeps nothing in memory, so whatever Load finds again must come from the
	/// saved prefs.
	/// </summary>
	static Player NextProcess() {
		World.Restart();
		return Load();
	}

	/// <summary>
	/// Keeps inventory order; unlike the SpawnTests helper, it does not sort.
	/// </summary>
	static string[] Titles(List<Item> items) {
		return items.Select(item => item.title).ToArray();
	}

	[Fact]
	public void IntroPlacesThePartsGivesTheStartKitAndTurnsIntoGame() {
		Player player = Load();
		Scenario scenario = Scenario.Find();

		Assert.Equal(Player.Session.Intro, Player.session);
		Assert.Equal(Vector3.zero, player.hero.position);
		Assert.Single(scenario.introInfo.itemLocationInfo.box.items);
		List<Item> placed = scenario.itemsPoints.SelectMany(point => point.box.items).ToList();
		// Placement is random, so the titles are sorted before the comparison; with three parts
		// and five points, 84 also checks that no point holds two.
		Assert.Equal(new[] { "Battery", "Engine", "Wheel" }, Titles(placed).OrderBy(t => t));
		Assert.All(scenario.itemsPoints, point => Assert.True(point.box.items.Count <= 1));
		Assert.Equal(new[] { "Knife", "MedKit" }, Titles(player.hero.inventory.items));

		scenario.IntroCompleted();
		Assert.Equal(Player.Session.Game, Player.session);
		Assert.Equal(TimeEngine.Stage.Normal, scenario.timeEngine.stage);
	}

	[Fact]
	public void GameRestoresThePlacementAndTheHeroAndSavesOnlyInNormalOrAtABattleStart() {
		Player player = Load();
		Scenario scenario = Scenario.Find();
		ItemLocationInfo taken = scenario.introInfo.itemLocationInfo;
		taken.box.TakeItem(taken.box.items[0], player.hero);
		ItemLocationInfo[] others = scenario.itemsPoints.Where(point => point.box.items.Count > 0).ToArray();
		((CarComponent)others[0].box.items[0]).Install();
		string kept = others[1].name + " " + others[1].box.items[0].title;
		// A pause during the intro must not save the hero's position.
		EngineLoop.SendApplicationPause(true);
		Assert.False(PlayerPrefs.HasKey("player.0.hero.position"));

		scenario.IntroCompleted();
		player.controller.OnTap(new Vector3(3, 0, -2));
		EngineLoop.Run(3);
		EngineLoop.SendApplicationPause(true);
		string[] carried = player.hero.inventory.items.Select(item => item.title).ToArray();
		player = NextProcess();
		scenario = Scenario.Find();

		Assert.Equal(Player.Session.Game, Player.session);
		Assert.True(Vector3.Distance(new Vector3(3, 0, -2), player.hero.position) < 0.1f);
		Assert.Equal(carried, player.hero.inventory.items.Select(item => item.title));
		// The carried part and the installed part must not be placed again; only the part in the
		// untouched box reappears at its point.
		Assert.Equal(new[] { kept }, scenario.itemsPoints.SelectMany(point => point.box.items.Select(item => point.name + " " + item.title)));

		// The hero walks on to z = 2, but the stage is CutScene, so Quit must keep z = -2;
		// StartBattle then saves, and z becomes 2 (compared to one decimal).
		player.controller.OnTap(new Vector3(3, 0, 2));
		EngineLoop.Run(3);
		scenario.timeEngine.SetStage(TimeEngine.Stage.CutScene);
		scenario.Quit();
		Assert.Equal(-2, PlayerPrefsX.GetVector3("player.0.hero.position").z, 1);
		scenario.timeEngine.StartBattle(player.controller);
		Assert.Equal(2, PlayerPrefsX.GetVector3("player.0.hero.position").z, 1);
	}

	[Fact]
	public void DeathKeepsItemsByProgressAndReloadsInRecallThenAllAreKeptAtDifficultyZero() {
		Player player = Load();
		Scenario scenario = Scenario.Find();
		scenario.IntroCompleted();
		Hero hero = player.hero;
		ItemBox box = scenario.introInfo.itemLocationInfo.box;
		Item part = box.items[0];
		box.TakeItem(part, hero);
		// Installing a different part than the one carried makes one of three parts installed,
		// which gives maxProgress 1/3.
		scenario.car.components.First(component => !component.SameAs(part)).Install();
		hero.EquipWeapon((Weapon)hero.inventory.items[0]);
		Item rope = ItemLibrary.Find().items[2];
		for (int i = 0; i < 9; i++) {
			hero.AddItem(rope.Instantiate());
		}

		hero.TakeHit(1000, 0);
		// A single step processes the death and reloads the scene, so Player and Scenario are
		// looked up again.
		EngineLoop.Step();
		player = Player.Find();
		scenario = Scenario.Find();

		Assert.Equal(1, Scenario.days);
		Assert.Equal(1 / 3f, Scenario.maxProgress, 3);
		Assert.Equal(Player.Session.Game, Player.session);
		Assert.True(Vector3.Distance(RECALL, player.hero.position) < 0.1f);
		Assert.True(scenario.saviorSpawner.savior != null);
		// Knife equipped and the part kept; of MedKit and 9 ropes 0.6 (progress 1/3) kept; the recall kit's rope.
		string[] stored = Titles(scenario.recallStorage.items);
		// Worked count: Knife and part make 2, 0.6 of MedKit plus 9 ropes makes 6, and the recall
		// kit's rope makes 1, so 9.
		Assert.Equal(9, stored.Length);
		Assert.Contains("Knife", stored);
		Assert.Contains(part.title, stored);

		// At difficulty 0 every item is expected to be kept, and the day counter moves on to 2.
		PlayerPrefs.SetInt("player.0.difficulty", 0);
		for (int i = 0; i < 4; i++) {
			player.hero.AddItem(rope.Instantiate());
		}
		player.hero.TakeHit(1000, 0);
		EngineLoop.Step();
		Assert.Equal(2, Scenario.days);
		Assert.Equal(14, Scenario.Find().recallStorage.items.Count);
	}

	[Fact]
	public void CarInstallsCarriedPartsShowsTheMissingOnesAndStartsTheFinalWhenNoneMiss() {
		Player player = Load();
		Scenario scenario = Scenario.Find();
		scenario.IntroCompleted();
		List<ItemBox> boxes = scenario.itemsPoints.Select(point => point.box).Where(box => box.items.Count > 0).ToList();
		string last = boxes[2].items[0].title;
		// The first part is needed twice.
		CarComponent twice = scenario.car.components.First(part => part.SameAs(boxes[0].items[0]));
		// Adding the same part again makes the car need two of it, so one copy is still missing
		// after the carried ones are installed.
		scenario.car.requiredComponents.Add(twice);
		boxes[0].TakeItem(boxes[0].items[0], player.hero);
		boxes[1].TakeItem(boxes[1].items[0], player.hero);
		string[] carried = Titles(player.hero.inventory.GetItems<CarComponent>().Cast<Item>().ToList());

		player.controller.OnTap(CAR);
		EngineLoop.Run(4);
		Assert.Equal(carried, player.controller.installedCarComponents);
		// The missing list should hold the part still in the third box and the second copy of the
		// doubled part.
		Assert.Equal(new[] { last, twice.title }, player.controller.scenarioInfo);
		Assert.Empty(player.hero.inventory.GetItems<CarComponent>());
		Assert.True(player.GetProgress() > 0.6f);
		// Walking away from the car clears the info and walking back shows it again; starting a
		// battle clears it as well.
		player.controller.OnTap(Vector3.zero);
		EngineLoop.Run(1);
		Assert.Null(player.controller.scenarioInfo);
		player.controller.OnTap(CAR);
		EngineLoop.Run(1);
		Assert.NotNull(player.controller.scenarioInfo);
		scenario.timeEngine.StartBattle(player.controller);
		Assert.Null(player.controller.scenarioInfo);

		scenario.timeEngine.SetStage(TimeEngine.Stage.Normal);
		boxes[2].TakeItem(boxes[2].items[0], player.hero);
		// With the last box part and the second copy carried, a single step is expected to install
		// them, enter the Final session and play the car's close sound.
		player.hero.AddItem(twice.Instantiate());
		EngineLoop.Step();
		Assert.Equal(Player.Session.Final, Player.session);
		Assert.Equal(TimeEngine.Stage.CutScene, scenario.timeEngine.stage);
		Assert.Equal("close", scenario.car.audioSource.clip.name);
	}

	[Fact]
	public void FinalBossTurnsHostileAndTheBattlesEndIsTheGameOver() {
		Player player = Load();
		Scenario scenario = Scenario.Find();
		scenario.IntroCompleted();
		scenario.FinalScene();
		Assert.Equal(Player.Session.Final, Player.session);
		// Before SpawnBoss the boss does not count as defeated.
		Assert.False(scenario.IsBossDefeated());

		Wastelander boss = scenario.SpawnBoss();
		EngineLoop.Step();
		Assert.True(scenario.finalZone.show && boss != null);
		Assert.False(scenario.IsBossDefeated());
		// InitFinalBattle makes the boss hostile, which shows as loyalty -1.
		scenario.InitFinalBattle();
		Assert.Equal(-1, boss.loyalty);
		player.controller.Attack(boss);
		boss.TakeHit(1000, 0);
		EngineLoop.Step();
		Assert.True(scenario.IsBossDefeated());
		Assert.Equal(TimeEngine.Stage.Battle, scenario.timeEngine.stage);

		// The battle stage lasts after the boss dies until the action button is clicked; then the
		// game is over.
		UIController.Find<HUD>().actionButton.Click();
		EngineLoop.Run(2);
		Assert.Equal(TimeEngine.Stage.Normal, scenario.timeEngine.stage);
		Assert.Equal(Player.Session.Finished, Player.session);
		Assert.True(player.controller.gameOver);
		// Once the game is over, a lethal hit must not reload the scene: the old player object
		// stays alive and days resets to 0.
		player.hero.TakeHit(1000, 0);
		Assert.True(player != null);
		Assert.Equal(0, Scenario.days);
	}

	[Fact]
	public void ItemLocationIsTheNearestUndiscoveredPartAndATakenPartReleasesItsPoint() {
		Player player = Load();
		Scenario scenario = Scenario.Find();
		// Points holding a part, sorted by distance from the origin, which is where the hints are
		// asked from below.
		List<ItemLocationInfo> active = scenario.itemsPoints.Where(point => point.box.items.Count > 0).OrderBy(point => point.position.sqrMagnitude).ToList();

		Assert.Same(active[0], scenario.GetItemLocationInfo(Vector3.zero));
		active[0].Discover();
		Assert.Same(active[1], scenario.GetItemLocationInfo(Vector3.zero));
		Item part = active[1].box.items[0];
		active[1].box.TakeItem(part, player.hero);
		// Taking the part releases only that point.
		Assert.True(active[1].released && !active[2].released);

		scenario.reservedStorages = new[] { World.Make<ItemBox>("Reserve") };
		player.hero.RemoveItem(part);
		// A quest item removed from the hero is expected to go into the reserved storage.
		scenario.OnQuestItemRemoved(part);
		Assert.Same(part, scenario.reservedStorages[0].items[0]);
	}

	[Fact]
	public void LaterRunsHoldEachPartOnceAtItsSavedPointAndTakingItReleasesThePoint() {
		Load();
		Scenario.Find().IntroCompleted();
		// Renders each point as its name followed by its box titles, so the whole placement
		// compares as one string.
		System.Func<string> placement = () => string.Join(" ", Scenario.Find().itemsPoints.Select(point => point.name + string.Concat(Titles(point.box.items))));
		string placed = placement();
		// Two quit-and-reload rounds must keep the placement unchanged.
		for (int run = 0; run < 2; run++) {
			Scenario.Find().Quit();
			NextProcess();
			Assert.Equal(placed, placement());
		}
		ItemLocationInfo intro = Scenario.Find().introInfo.itemLocationInfo;
		intro.box.TakeItem(intro.box.items[0], Player.Find().hero);
		Assert.True(intro.released);

		// With two points for the three parts, the part left out (here the last one, after the
		// intro's) stays out of later runs.
		World.Restart();
		PlayerPrefs.DeleteAll();
		// RemoveRange(2, 3) leaves only P0 (the intro point) and P1.
		System.Action twoPoints = () => { BuildScene(); Scenario.Find().itemsPoints.RemoveRange(2, 3); };
		UnityEngine.Random.InitState(1);
		World.Load(SCENE, twoPoints);
		Scenario.Find().IntroCompleted();
		placed = placement();
		Scenario.Find().Quit();
		World.Restart();
		World.Load(SCENE, twoPoints);
		Assert.Equal(placed, placement());
	}

	[Fact]
	public void SideQuestsAreHandedOnceAndCompletedThroughTheirDialogPerPlayer() {
		Player player = Load();
		Scenario scenario = Scenario.Find();
		scenario.IntroCompleted();
		ReputationItemQuest guns = SideQuest<ReputationItemQuest>("guns");
		guns.reputation = 3;
		scenario.sideQuests = new List<Quest> { SideQuest<ItemQuest>("water"), guns };
		bool completedFirst = true;
		// Records guns.completed at the moment reputation changes, to check that the reputation is
		// paid before the quest is marked complete.
		player.onReputationUpdated += (p, delta) => completedFirst = guns.completed;
		Wastelander prefab = World.WastelanderPrefab<StrangerBehaviour>("Stranger");
		prefab.GetComponent<StrangerBehaviour>().defaultDialog = World.DialogPrefab("Talk");
		Zone zone = World.Make<Zone>("Zone");
		List<Quest> handed = new List<Quest>();
		// Three strangers but only two quests, so one stranger hands nothing; each quest must
		// finish through its dialog and not be offered again.
		for (int i = 0; i < 3; i++) {
			Wastelander stranger = prefab.Instantiate<Wastelander>(Vector3.right, Quaternion.identity, "s" + i);
			stranger.controller.InitInZone(zone);
			EngineLoop.Step();
			player.controller.StartDialog(stranger);
			Quest quest = player.controller.dialog.TakeQuest();
			if (quest != null) {
				Assert.True(quest.initiated && player.controller.dialog.CompleteQuest());
				player.controller.StartDialog(stranger);
				Assert.Null(player.controller.dialog.quest);
				handed.Add(quest);
			}
		}

		Assert.Equal(2, handed.Distinct().Count());
		Assert.Empty(scenario.sideQuests);
		Assert.True(guns.completed && !completedFirst);
		Assert.Equal(3, player.reputation);
		// Switching the player id must make the quest count as not completed, so completion is
		// stored per player.
		PlayerPrefs.SetInt("player.id", 1);
		Assert.False(guns.completed);
	}

	/// <summary>
	/// Links the quest and its dialog both ways, so the dialog can take and complete this quest.
	/// </summary>
	static T SideQuest<T>(string id) where T : Quest, new() {
		T quest = World.Make<T>(id);
		quest.id = id;
		quest.dialog = World.DialogPrefab(id + "Talk");
		quest.dialog.quest = quest;
		return quest;
	}
}
