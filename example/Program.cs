/*
 * Runs a scripted play session of the game and prints what happens. Main loads the scene through
 * World.Load, with BuildScene standing in for the scene's content. It then steps EngineLoop while
 * sending taps and button clicks through the PlayerController and HUD. The PlayerPrefs file and
 * the scene objects returned by the Find calls are shared state. A death reloads the scene, so
 * after the battle the Player and Scenario must be looked up again. BuildScene makes the prefabs
 * and spawners first, then passes a callback that World.BuildGame runs before it activates the
 * Scenario and Player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start: registers the demo scene as the host would load a scene file, runs the player loop
/// for a bounded time and prints what the scene does. Scene wiring that Unity keeps in scene data
/// (the intro cut-scene's end, the taps of a player) is done here, as the host's part.
/// </summary>
public static class Program {
	const string SCENE = "Wasteland";

	public static void Main() {
		// Saved progress lives in this file, and the car parts' installed flags are among it.
		// DeleteAll makes every run start with nothing saved.
		PlayerPrefs.path = "example-prefs.txt";
		PlayerPrefs.DeleteAll();
		// With a fixed seed, the UnityEngine.Random draws repeat across runs.
		UnityEngine.Random.InitState(7);
		// World.Load registers BuildScene under the scene name, loads the scene, runs one frame
		// and returns Player.Find().
		Player player = World.Load(SCENE, BuildScene);
		Scenario scenario = Scenario.Find();
		TimeEngine timeEngine = TimeEngine.Find();
		Log("session " + Player.session + ", hero at " + player.hero.position + " carrying " + Names(player.hero.inventory.items));
		foreach (ItemLocationInfo point in scenario.itemsPoints) {
			Log("car part point " + point.name + " holds " + Names(point.box.items));
		}

		// The player takes the pistol from the inventory; the intro cut-scene ends with the
		// Scenario's story call.
		player.controller.UseInventoryItem(player.hero.inventory.GetItems<RangeWeapon>()[0]);
		Log("hero holds " + player.hero.weapon.title);
		scenario.IntroCompleted();

		// The player taps a point in the badlands; the hero walks there.
		player.controller.OnTap(new Vector3(9, 0, 0));
		// Stepping stops once the TimeEngine reaches the Battle stage, or after 1500 frames if it
		// never does.
		for (int i = 0; i < 1500 && timeEngine.stage != TimeEngine.Stage.Battle; i++) {
			EngineLoop.Step();
		}
		Log("hero at " + player.hero.position);

		// In battle the player aims at the nearest enemy and fires, then ends the turn.
		for (int round = 0; round < 12 && InBattle(player); round++) {
			// The engine is stepped before each round, and each round first checks that the battle
			// is still going.
			EngineLoop.Step(5);
			Wastelander enemy = FindEnemy(player.hero);
			PlayerBattleStage battle = player.controller.battleStage;
			// Aiming happens only when a living enemy exists and the battle stage is Ready.
			// Otherwise the round only ends the turn.
			if (enemy != null && battle.state == PlayerBattleStage.State.Ready) {
				// The same enemy is tapped twice, with three frames in between. The aim branch
				// below runs only if the stage has reached Aim after the second tap.
				player.controller.OnElementTap(enemy);
				EngineLoop.Run(3);
				player.controller.OnElementTap(enemy);
				EngineLoop.Step();
				if (battle.state == PlayerBattleStage.State.Aim) {
					// F2 prints the chance with two decimals, so 0.75 prints as "0.75".
					Log("aim at " + enemy.name + ", hit chance " + UIController.Find<HUD>().aimDialog.hitChance.ToString("F2"));
					// Part 0 goes to the dialog's onPartSelected listeners.
					UIController.Find<HUD>().aimDialog.SelectPart(0);
					EngineLoop.Run(2);
				}
			}
			// This is checked again because the shot may have ended the battle or reloaded the
			// scene, and then no turn is ended.
			if (InBattle(player)) {
				UIController.Find<HUD>().actionButton.Click();
				EngineLoop.Run(10);
			}
		}

		// A death reloads the scene in the Recall session.
		player = Player.Find();
		// The objects held before the battle may belong to the unloaded scene.
		scenario = Scenario.Find();
		Log("session " + Player.session + ", stage " + TimeEngine.Find().stage + ", hero at " + player.hero.position + ", health " + player.hero.healthToInt);
		Log("recall storage holds " + Names(scenario.recallStorage.items));
		// The saviour is logged only when its spawner holds one.
		if (scenario.saviorSpawner.savior != null) {
			Log("saviour " + scenario.saviorSpawner.savior.name + " at " + scenario.saviorSpawner.savior.position);
		}
		// The hero fetches the car part at the intro point and brings it to the car.
		ItemBox box = scenario.introInfo.itemLocationInfo.box;
		player.controller.OnTap(box.position);
		EngineLoop.Run(4);
		player.controller.OnElementTap(box);
		Log("box opened: " + box.opened + ", holds " + Names(box.items));
		// The box's first item goes straight to the hero.
		box.TakeItem(box.items[0], player.hero);
		// The target is (-2, 0, -3), one unit from the car at (-3, 0, -3), which is inside the
		// activeRadius of 2.
		player.controller.OnTap(scenario.car.position + Vector3.right);
		EngineLoop.Run(4);
		Log("at the car, hero at " + player.hero.position + ", installed " + string.Join(", ", player.controller.installedCarComponents) + ", missing " + string.Join(", ", player.controller.scenarioInfo));

		scenario.Quit();
		Log("saved: " + Player.session + " session, day " + Scenario.days);
	}

	/// <summary>
	/// The battle goes on while its scene was not reloaded by the hero's death.
	/// </summary>
	static bool InBattle(Player player) {
		// A reload makes Player.Find() return a different object, so the reference comparison
		// detects the hero's death.
		return Player.Find() == player && TimeEngine.Find().stage == TimeEngine.Stage.Battle;
	}

	static Wastelander FindEnemy(Hero hero) {
		Wastelander closest = null;
		foreach (Wastelander wastelander in UnityEngine.Object.FindObjectsOfType<Wastelander>()) {
			// Dead wastelanders are skipped. Because the comparison is a strict less-than, the
			// first one found wins a tie. With none alive the result is null.
			if (wastelander.alive && (closest == null || Vector3.Distance(hero.position, wastelander.position) < Vector3.Distance(hero.position, closest.position))) {
				closest = wastelander;
			}
		}
		return closest;
	}

	static void Log(string text) {
		// Time.time is printed right-aligned in six characters with two decimals, so 3.5 becomes
		// "[  3.50s]".
		Console.WriteLine(string.Format("[{0,6:F2}s] {1}", Time.time, text));
	}

	static string Names(List<Item> items) {
		List<string> names = new List<string>();
		foreach (Item item in items) {
			names.Add(item.title);
		}
		// An empty list prints as "[]".
		return "[" + string.Join(", ", names) + "]";
	}

	/// <summary>
	/// What the scene file holds: the scene's singletons, the Player with its hero prefab, the car
	/// and its parts hidden at item points, a recall storage, and one zone with a bandit's and a
	/// beast's spawners and their key points.
	/// </summary>
	static void BuildScene() {
		// Range is 8 and the cost is 3 points. Both ends of the damage interval are 25, so the
		// rolled damage is always 25.
		Weapon pistol = World.WeaponPrefab<RangeWeapon>("Pistol", 8, 3, 25);
		((RangeWeapon)pistol).ammoType = AmmoType.Pistol;
		pistol.weaponType = WeaponType.Pistol;
		Ammo bullets = World.ItemPrefab<Ammo>("Bullets");
		bullets.ammoType = AmmoType.Pistol;
		// SpendAmmo takes one round per call and removes the item from the inventory once its
		// count reaches 0.
		bullets.count = 12;
		MedKit medKit = World.ItemPrefab<MedKit>("MedKit");
		medKit.heal = 40;
		Weapon knife = World.WeaponPrefab<Weapon>("Knife", 1.5f, 2, 12);
		CarComponent wheel = World.ItemPrefab<CarComponent>("Wheel");
		CarComponent battery = World.ItemPrefab<CarComponent>("Battery");

		ItemLibrary library = World.Make<ItemLibrary>("ItemLibrary");
		library.items = new List<Item> { pistol, bullets, medKit, knife, wheel, battery };
		library.startingKits = new[] { World.Kit(knife), World.Kit(knife, medKit), World.Kit(pistol, bullets) };
		library.traderSets = new[] { World.Kit(medKit) };

		BattleHelper helper = World.Make<BattleHelper>("BattleHelper");
		helper.securePoints = new[] { new Vector3(16, 0, 4), new Vector3(16, 0, -4) };
		helper.banditsPoints = new[] { new Vector3(13, 0, 2) };

		Zone zone = World.Make<Zone>("Badlands");
		zone.wanderPoints.Add(World.Point<WanderPoint>("Dunes", -12, 6));
		zone.wanderPoints.Add(World.Point<WanderPoint>("Bones", -14, -6));
		zone.campPoints.Add(World.Point<CampPoint>("Camp", 14, 6));

		PatrolPoint patrol = World.Make<PatrolPoint>("Patrol");
		patrol.points = new[] { World.Point<WanderPoint>("Gate", 12, -2).transform, World.Point<WanderPoint>("Tower", 12, 4).transform };
		BanditSpawner banditSpawner = World.Make<BanditSpawner>("BanditSpawner");
		banditSpawner.id = "bandit";
		banditSpawner.position = new Vector3(12, 0, 0);
		banditSpawner.level = 2;
		banditSpawner.patrolPoint = patrol;
		banditSpawner.wastelanderPrefab = BanditPrefab();
		// This handler is added before the one inside BuildGame's callback, so each spawn is
		// logged first and then watched.
		banditSpawner.onWastelanderSpawned += (spawner, wastelander) => Log("spawned " + wastelander.name + " at " + wastelander.position + " with " + Names(wastelander.inventory.items));
		zone.spawners.Add(banditSpawner);

		BeastSpawner beastSpawner = World.Make<BeastSpawner>("BeastSpawner");
		beastSpawner.id = "beast";
		beastSpawner.position = new Vector3(-12, 0, 0);
		beastSpawner.beastPrefab = BeastPrefab();
		zone.spawners.Add(beastSpawner);

		// BuildGame runs this callback while the Scenario, Player and Car objects are still
		// inactive.
		World.BuildGame(scenario => {
			// These values replace BuildGame's side of 40 at (-20, 0, -20). In both cases the
			// corner sits at minus half the side.
			scenario.map.width = scenario.map.height = 48;
			scenario.map.transform.position = new Vector3(-24, 0, -24);
			// The box is 1 by 2 by 3 around (6, 0, 3), so it spans x from 5.5 to 6.5 and z from
			// 1.5 to 4.5.
			World.Wall(new Vector3(6, 0, 3), new Vector3(1, 2, 3));

			// Fists have range 1.5, cost 2 points and deal 5 damage.
			scenario.player.heroPrefab.defaultWeapon = World.Fists();
			scenario.car.position = new Vector3(-3, 0, -3);
			scenario.car.id = "car";
			scenario.car.activeRadius = 2;
			scenario.car.components = new List<CarComponent> { wheel, battery };
			// BuildGame made the default, intro, recall and final start points one shared
			// transform. Moving it here moves all of them except the recall point, which is
			// replaced below.
			scenario.introStartPoint.position = Vector3.zero;
			scenario.introInfo.itemLocationInfo = World.ItemPoint("IntroPoint", 2, 2);
			scenario.itemsPoints = new List<ItemLocationInfo> { scenario.introInfo.itemLocationInfo, World.ItemPoint("OldWell", -8, 5), World.ItemPoint("Wreck", 6, -8) };
			scenario.recallStorage = World.Make<RecallStorageBox>("RecallStorage");
			scenario.recallStorage.id = "recall";
			// Only the recall storage is listed, not the boxes of the item points.
			scenario.itemBoxes = new ItemBox[] { scenario.recallStorage };
			// Player.difficulty indexes the three kits that BuildGame creates, so it must be 0, 1
			// or 2.
			scenario.startKits[Player.difficulty].items = new Item[] { pistol, bullets, medKit };
			scenario.spawners = new Spawner[] { banditSpawner, beastSpawner };
			scenario.recallStartPoint = new GameObject("RecallPoint").transform;
			scenario.recallStartPoint.position = new Vector3(-2, 0, -4);
			scenario.recallKit = new Item[] { knife, medKit };
			scenario.saviorSpawner = World.Make<SaviorSpawner>("SaviorSpawner");
			scenario.saviorSpawner.id = "savior";
			scenario.saviorSpawner.position = new Vector3(-6, 0, -6);
			scenario.saviorSpawner.campPoint = World.Point<CampPoint>("SaviorCamp", -5, -3);
			// The saviour's recall point is the same transform as the scene's recall start.
			scenario.saviorSpawner.recallPoint = scenario.recallStartPoint;
			scenario.saviorSpawner.saviorPrefab = SaviorPrefab();

			TimeEngine timeEngine = scenario.timeEngine;
			timeEngine.onStageChanged += (engine, stage) => Log("stage " + stage);
			timeEngine.onTurnStarted += (engine, listener) => Log("turn of " + listener.name);
			// This handler is attached to every hero the player spawns, including the one that
			// appears after a reload.
			scenario.player.onHeroSpawned += (player, hero) => Watch(hero);
			banditSpawner.onWastelanderSpawned += (spawner, wastelander) => Watch(wastelander);
		});
	}

	static void Watch(Unit unit) {
		// Damage is rounded for printing, so 24.6 shows as 25.
		unit.onHit += (target, hit) => Log(target.name + " hit for " + Mathf.RoundToInt(hit.damage) + ", health " + target.healthToInt);
		unit.onDestroyed += target => Log(target.name + " is dead");
	}

	static Wastelander BanditPrefab() {
		Wastelander prefab = World.UnitPrefab<Wastelander>("Bandit");
		prefab.loyalty = -1;
		BanditBehaviour normal = prefab.gameObject.AddComponent<BanditBehaviour>();
		normal.waitTime = new Interval(1, 3);
		normal.ratateAngle = new Interval(20, 60);
		normal.rotateTime = new Interval(1, 2);
		BanditBattleBehaviour battle = prefab.gameObject.AddComponent<BanditBattleBehaviour>();
		battle.aggroDistance = 14;
		battle.bravery = 0.8f;
		battle.proBattleLogic = prefab.gameObject.AddComponent<ProBattleLogic>();
		battle.ramboBattleLogic = prefab.gameObject.AddComponent<RamboBattleLogic>();
		battle.kemperBattleLogic = prefab.gameObject.AddComponent<KemperBattleBehaviour>();
		battle.survivalBattleLogic = prefab.gameObject.AddComponent<SurvivalBattleLogic>();
		// This call finds the Wastelander made above through normal, adds its controller and,
		// since no none behaviour is passed, a NoneBehaviour.
		return World.WastelanderPrefab("Bandit", normal, battle);
	}

	static Wastelander SaviorPrefab() {
		// This overload adds a SaviorBehaviour, sets its dialog through the lambda and gives it a
		// PassiveBattleBehaviour for battle.
		return World.WastelanderPrefab<SaviorBehaviour>("Savior", normal => normal.defaultDialog = World.DialogPrefab("SaviorDialog"));
	}

	static Beast BeastPrefab() {
		Beast prefab = World.BeastPrefab("Dog");
		// The component exists because World.BeastPrefab adds a NormalBeastBehaviour to every
		// beast.
		prefab.GetComponent<NormalBeastBehaviour>().waitTime = new Interval(1, 2);
		return prefab;
	}
}
