/*
 * Checks that each kind of spawner creates its unit where and when it should, and that the unit's
 * position, inventory and death survive a reload. Each test passes an action that adds its
 * spawners to a zone; BuildScene builds the rest of the scene around them, and Load and
 * NextProcess load it once and then again after quitting. Live finds spawned units by id, Walk
 * moves the hero and lets 12 s pass, and Titles sorts inventories so that comparisons do not
 * depend on order. The item prefab fields are static and are assigned again on each build, so
 * after a reload they refer to the new prefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SpawnTests : SceneTest {
	static Item knife, medKit, rope, map;

	/// <summary>
	/// The scene file: the item library (starting kits and trader sets by level), one car part at
	/// its intro point, the recall storage and saviour, and a zone with the spawners `spawners`
	/// places, listed in Scenario.spawners so they are saved. The hero starts at the origin.
	/// </summary>
	static void BuildScene(Action<Scenario, Zone> spawners) {
		knife = World.WeaponPrefab<Weapon>("Knife", 1.5f, 2, 10);
		medKit = World.ItemPrefab<MedKit>("MedKit");
		rope = World.ItemPrefab<Item>("Rope");
		map = World.ItemPrefab<Item>("Map");
		CarComponent wheel = World.ItemPrefab<CarComponent>("Wheel");
		wheel.quest = map.quest = true;
		ItemLibrary library = World.Make<ItemLibrary>("ItemLibrary");
		library.items = new List<Item> { knife, medKit, rope, map, wheel };
		// Kits are chosen by level: level 2 is expected to get Knife and MedKit, as the
		// wastelander and the boss do below; the level-1 trashmaster's MedKit and Rope match
		// traderSets[1].
		library.startingKits = new[] { World.Kit(), World.Kit(knife), World.Kit(knife, medKit) };
		library.traderSets = new[] { World.Kit(rope), World.Kit(rope, medKit) };
		World.BuildGame(s => {
			s.car.id = "car";
			s.car.components = new List<CarComponent> { wheel };
			// The single car part waits at the intro point, far from where the tests go.
			ItemLocationInfo point = World.Point<ItemLocationInfo>("Point", -15, -15);
			point.box = point.gameObject.AddComponent<ItemBox>();
			s.introInfo.itemLocationInfo = point;
			s.itemsPoints.Add(point);
			s.recallStorage = World.Make<RecallStorageBox>("RecallStorage");
			s.recallStorage.id = "recall";
			s.recallStartPoint = s.defaultStartPoint;
			s.saviorSpawner = World.Point<SaviorSpawner>("savior", -5, 5);
			s.saviorSpawner.id = "savior";
			s.saviorSpawner.saviorPrefab = World.WastelanderPrefab<SaviorBehaviour>("Savior");
			s.saviorSpawner.campPoint = World.Point<CampPoint>("Camp", -10, 10);
			s.saviorSpawner.recallPoint = s.recallStartPoint;
			Zone zone = World.Make<Zone>("Zone");
			spawners(s, zone);
			// Copying the zone's spawners into Scenario.spawners is what lets their state be
			// saved.
			s.spawners = zone.spawners.ToArray();
		});
	}

	static Transform Spot(string name, float x, float z) {
		Transform spot = new GameObject(name).transform;
		spot.position = new Vector3(x, 0, z);
		return spot;
	}

	static T Route<T>(string name, float x, float z) where T : PatrolPoint, new() {
		T route = World.Make<T>(name);
		route.points = new[] { Spot(name + "0", x, z) };
		return route;
	}

	/// <summary>
	/// The host loads the scene and runs its first frame; a new player's intro ends at once.
	/// </summary>
	static Player Load(Action<Scenario, Zone> spawners) {
		Player player = World.Load("spawn", () => BuildScene(spawners));
		// A recall session set before loading skips this branch, so its intro is not completed.
		if (Player.session == Player.Session.Intro) {
			Scenario.Find().IntroCompleted();
		}
		return player;
	}

	/// <summary>
	/// The game quits, and the next process loads the same scene with the prefs read from the file.
	/// </summary>
	static Player NextProcess(Action<Scenario, Zone> spawners) {
		Scenario.Find().Quit();
		World.Restart();
		return Load(spawners);
	}

	static void Walk(Player player, float x, float z) {
		player.controller.OnTap(new Vector3(x, 0, z));
		// Twelve seconds are enough for the hero to reach the tap point in these tests.
		EngineLoop.Run(12);
	}

	static T[] Live<T>() where T : Unit {
		return UnityEngine.Object.FindObjectsOfType<T>();
	}

	static Wastelander Live(string id) {
		return Live<Wastelander>().FirstOrDefault(w => w.id == id);
	}

	static string[] Titles(Unit unit) {
		return unit.inventory.items.Select(item => item.title).OrderBy(t => t).ToArray();
	}

	[Fact]
	public void WastelanderSpawnsInTheRingIsSavedAndAKillIsPermanent() {
		Action<Scenario, Zone> scene = (s, zone) => {
			WastelanderSpawner spawner = World.Spawner<WastelanderSpawner>(zone, "w", 30, 0);
			spawner.wastelanderPrefab = World.WastelanderPrefab<NoneBehaviour>("Wastelander");
			spawner.level = 2;
		};
		Player player = Load(scene);
		// The spawner is 30 units away, so nothing spawns until the hero walks to x = 14.
		EngineLoop.Run(2);
		Assert.Null(Live("w"));
		Walk(player, 14, 0);
		Wastelander w = Live("w");
		Assert.Equal(new Vector3(30, 0, 0), w.position);
		Assert.Equal(2, w.level);
		Assert.Equal(new[] { "Knife", "MedKit" }, Titles(w));
		// Inventory item 1 is the MedKit here, so only the Knife is left to be restored.
		w.RemoveItem(w.inventory.items[1]);
		w.position = new Vector3(24, 0, 3);

		NextProcess(scene);
		Assert.Equal(new Vector3(24, 0, 3), Live("w").position);
		Assert.Equal(new[] { "Knife" }, Titles(Live("w")));
		Live("w").TakeHit(1000, 0);
		// After the kill, two reloads and a walk away and back must not bring the wastelander
		// back.
		player = NextProcess(scene);
		Walk(player, 0, 0);
		Walk(player, 14, 0);
		Assert.Null(Live("w"));
	}

	/// <summary>
	/// QuestHelper gives the map to the first wastelander of the guardian or the hermit spawner.
	/// </summary>
	[Fact]
	public void BanditGuardianHermitWalkTheirPointsTheMapIsGivenOnceAndAnAutoRespawnComesBackAfterItsDelay() {
		Action<Scenario, Zone> scene = (s, zone) => {
			BanditSpawner bandit = World.Spawner<BanditSpawner>(zone, "bandit", 15, 0);
			bandit.wastelanderPrefab = World.WastelanderPrefab<BanditBehaviour>("Bandit", b => b.waitTime = b.ratateAngle = b.rotateTime = new Interval(1, 2));
			bandit.patrolPoint = Route<PatrolPoint>("Patrol", 16, 4);
			bandit.autoRespawn = true;
			bandit.spawnDelay = 4;
			bandit.level = 1;
			GuardianSpawner guardian = World.Spawner<GuardianSpawner>(zone, "guardian", 0, 16);
			guardian.wastelanderPrefab = World.WastelanderPrefab<GuardianBehaviour>("Guardian", b => b.secureTime = new Interval(1, 2));
			guardian.guardPoint = Route<GuardPoint>("Guard", 3, 17);
			HermitSpawner hermit = World.Spawner<HermitSpawner>(zone, "hermit", -15, 0);
			hermit.wastelanderPrefab = World.WastelanderPrefab<HermitBehaviour>("Hermit", b => b.waitTime = b.ratateAngle = b.rotateTime = new Interval(1, 2));
			hermit.patrolPoint = Route<PatrolPoint>("Path", -16, -4);
			GameObject helper = new GameObject("QuestHelper");
			helper.SetActive(false);
			helper.AddComponent<QuestHelper>().itemSpawners = new[] { new QuestHelper.ItemSpawner { item = map, wastelanderSpawners = new WastelanderSpawner[] { guardian, hermit } } };
			helper.SetActive(true);
		};
		// Counts the live wastelanders carrying the map; exactly one must hold it, before and
		// after a reload.
		Func<int> maps = () => Live<Wastelander>().Count(w => Titles(w).Contains("Map"));
		Load(scene);
		EngineLoop.Run(10);
		Assert.Equal(new Vector3(16, 0, 4), Live("bandit").position, new Near());
		Assert.Equal(new Vector3(3, 0, 17), Live("guardian").position, new Near());
		Assert.Equal(new Vector3(-16, 0, -4), Live("hermit").position, new Near());
		Assert.Equal(1, maps());

		Live("bandit").AddItem(rope.Instantiate());
		NextProcess(scene);
		Assert.Equal(1, maps());
		Assert.Equal(new[] { "Knife", "Rope" }, Titles(Live("bandit")));
		Live("bandit").TakeHit(1000, 0);
		EngineLoop.Run(1);
		// The autorespawn bandit, with a delay of 4, is dead after the reload and back 4 s later
		// with its level-1 kit only, without the rope.
		NextProcess(scene);
		EngineLoop.Run(2);
		Assert.Null(Live("bandit"));
		EngineLoop.Run(2);
		Assert.Equal(new[] { "Knife" }, Titles(Live("bandit")));
	}

	[Fact]
	public void HunterSpawnsAtARandomPointComesBackAfterItsCooldownAndIsForgottenWhenTheHeroDies() {
		Vector3[] points = { new Vector3(15, 0, 0), new Vector3(-15, 0, 0), new Vector3(0, 0, -15) };
		Action<Scenario, Zone> scene = (s, zone) => {
			HunterSpawner hunter = World.Spawner<HunterSpawner>(zone, "hunter", 0, 0);
			hunter.wastelanderPrefab = World.WastelanderPrefab<NoneBehaviour>("Hunter");
			hunter.spawnPoints = points.Select(p => Spot("Spot", p.x, p.z)).ToArray();
			hunter.respawnCooldown = 4;
		};
		Player player = Load(scene);
		Assert.Contains(Live("hunter").position, points);
		// With a cooldown of 4, the hunter is still gone after 3 s and back at one of the spawn
		// points after 5 s.
		Live("hunter").TakeHit(1000, 0);
		EngineLoop.Run(3);
		Assert.Null(Live("hunter"));
		EngineLoop.Run(2);
		Assert.Contains(Live("hunter").position, points);

		Live("hunter").position = new Vector3(10, 0, 5);
		Live("hunter").AddItem(rope.Instantiate());
		player = NextProcess(scene);
		Assert.Equal(new Vector3(10, 0, 5), Live("hunter").position);
		Assert.Equal(new[] { "Rope" }, Titles(Live("hunter")));
		// The hero dies inside a frame; the session stays Game, and the hunter is back at a spawn
		// point with an empty inventory, so its saved state is not used.
		player.hero.gameObject.AddComponent<Blow>();
		EngineLoop.Step(2);
		Assert.Equal(Player.Session.Game, Player.session);
		Assert.Contains(Live("hunter").position, points);
		Assert.Empty(Titles(Live("hunter")));
	}

	[Fact]
	public void BeastSpawnsInTheRingKeepsItsPoseAndComesBackAfterItsDelay() {
		Action<Scenario, Zone> scene = (s, zone) => {
			BeastSpawner spawner = World.Spawner<BeastSpawner>(zone, "beast", 30, 0);
			spawner.respawnDelay = 4;
			Beast prefab = spawner.beastPrefab = World.UnitPrefab<Beast>("Dog");
			BeastController controller = prefab.gameObject.AddComponent<BeastController>();
			controller.beast = prefab;
			controller.viewpoint = prefab.transform;
			controller.normalBehaviour = controller.battleBehaviour = controller.noneBehaviour = prefab.gameObject.AddComponent<BeastNoneBehaviour>();
		};
		Player player = Load(scene);
		EngineLoop.Run(2);
		Assert.Empty(Live<Beast>());
		Walk(player, 14, 0);
		Beast beast = Assert.Single(Live<Beast>());
		Assert.Equal(new Vector3(30, 0, 0), beast.position);

		beast.position = new Vector3(25, 0, 2);
		NextProcess(scene);
		beast = Assert.Single(Live<Beast>());
		Assert.Equal(new Vector3(25, 0, 2), beast.position);
		beast.TakeHit(1000, 0);
		// With a respawn delay of 4, the beast is gone after 3 s and back at the spawner's
		// position after 5 s.
		EngineLoop.Run(3);
		Assert.Empty(Live<Beast>());
		EngineLoop.Run(2);
		Assert.Equal(new Vector3(30, 0, 0), Assert.Single(Live<Beast>()).position);
	}

	/// <summary>
	/// A recall session (the saviour goes to its camp) with a trader, a trashmaster and a witness,
	/// then the final zone's boss.
	/// </summary>
	[Fact]
	public void SaviorTraderTrashmasterWitnessAndBossSpawnWithTheirPointsAndGoods() {
		Action<Scenario, Zone> scene = (s, zone) => {
			TradeSpawner trade = World.Spawner<TradeSpawner>(zone, "trader", 5, -5);
			trade.wastelanderPrefab = World.WastelanderPrefab<TraderBehaviour>("Trader");
			trade.tradePoint = World.Point<TradePoint>("Trade", 5, -5);
			TrashmasterSpawner trash = World.Spawner<TrashmasterSpawner>(zone, "trash", -5, -5);
			trash.wastelanderPrefab = World.WastelanderPrefab<TrashmasterBehaviour>("Trashmaster");
			trash.level = 1;
			WitnessSpawner witness = World.Spawner<WitnessSpawner>(zone, "witness", 3, 3);
			witness.witnessPrefab = World.WastelanderPrefab<RunBehaviour>("Witness");
			witness.escapePoint = Spot("Escape", 8, 8);
			s.finalZone = World.Make<Zone>("FinalZone");
			s.finalZone.show = false;
			s.bossSpawner = World.Spawner<BossSpawner>(s.finalZone, "boss", 0, -10);
			s.bossSpawner.bossPrefab = World.WastelanderPrefab<BossBehaviour>("Boss", b => b.ratateAngle = b.rotateTime = new Interval(1, 2));
			s.bossSpawner.securePoint = World.Point<WanderPoint>("Secure", 0, -14);
			s.bossSpawner.level = 2;
		};
		// A recall session sends the saviour to its camp at (-10, 10), which is checked after 8 s.
		Player.session = Player.Session.Recall;
		Player player = Load(scene);
		Assert.Equal(new[] { "MedKit", "Rope" }, Titles(Live("trash")));
		TradePoint trade = UnityEngine.Object.FindObjectOfType<TradePoint>();
		Assert.Same(Live("trader"), trade.trader);
		EngineLoop.Run(8);
		Assert.Equal(new Vector3(-10, 0, 10), Live("savior").position, new Near());
		Assert.Null(Live("witness"));
		Assert.Null(Live("boss"));
		Wastelander boss = Scenario.Find().SpawnBoss();
		Assert.Equal(new[] { "Knife", "MedKit" }, Titles(boss));
		Assert.Equal(2, boss.level);
		EngineLoop.Run(4);
		Assert.Equal(new Vector3(0, 0, -14), boss.position, new Near());

		// The rope sold to the trader must still be in its inventory after the reload, and a dead
		// trader must not come back.
		trade.Sell(Vector3.zero, new List<Item> { rope.Instantiate() });
		NextProcess(scene);
		Assert.Equal(new[] { "Rope" }, Titles(Live("trader")));
		Live("trader").TakeHit(1000, 0);
		NextProcess(scene);
		Assert.Null(Live("trader"));
	}

	/// <summary>
	/// Positions within a unit of each other.
	/// </summary>
	class Near : IEqualityComparer<Vector3> {
		public bool Equals(Vector3 a, Vector3 b) {
			return Utils.IsRangeLow(a, b, 1);
		}

		public int GetHashCode(Vector3 v) {
			// A constant hash makes the comparer's Equals, and so the tolerance, decide every
			// comparison.
			return 0;
		}
	}

	/// <summary>
	/// A deadly blow dealt inside a frame, where the game's own blows land (a scene load asked for
	/// there waits for the frame's end, as in Unity).
	/// </summary>
	public class Blow : MonoBehaviour {
		void Update() {
			GetComponent<Target>().TakeHit(1000, 0);
			// Destroying itself after the first Update makes the blow land only once.
			Destroy(this);
		}
	}
}
