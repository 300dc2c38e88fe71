using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Behaviours spawned by their spawners in a game session, the hero at the origin moved by taps.
/// </summary>
public class BehaviourTests : SceneTest {
	Zone zone;
	ItemLibrary library;
	Player player;
	PlayerController controller;

	/// <summary>
	/// Looked up on each use, because the engine exists only once Play has built the game.
	/// </summary>
	static TimeEngine engine { get { return TimeEngine.Find(); } }

	/// <summary>
	/// The session is set before BuildGame, and the test's setup runs after the hero's fists are
	/// chosen, so it can replace them.
	/// </summary>
	void Play(Action<Scenario> setup = null, Player.Session session = Player.Session.Game) {
		Player.session = session;
		player = World.BuildGame(scenario => {
			scenario.player.heroPrefab.defaultWeapon = World.Fists();
			if (setup != null) {
				setup(scenario);
			}
			// Without car parts to place, an empty placement is saved already.
			if (scenario.car.components.Count == 0) {
				PlayerPrefsX.SetIntArray("player.0.scenario.items.map", new int[0]);
			}
		});
		// Two steps let the built game start before a test reads its spawners' units or the
		// controller.
		EngineLoop.Step(2);
		controller = player.controller;
	}

	public BehaviourTests() {
		zone = World.Make<Zone>("Zone");
		library = World.Make<ItemLibrary>("ItemLibrary");
		// Both kit fields share one array holding one empty kit, until a test replaces the trader
		// sets, as the trashmaster test does.
		library.startingKits = library.traderSets = new[] { new ItemLibrary.ItemsKit() };
		library.startingKits[0].items = new Item[0];
	}

	T Spawner<T>(float x, float z) where T : Spawner, new() {
		return World.Spawner<T>(zone, typeof(T).Name, x, z);
	}

	/// <summary>
	/// The returned behaviour belongs to the prefab, so it serves only for setup before Play; after
	/// Play the tests fetch the spawned unit's behaviour from its controller.
	/// </summary>
	TB Spawn<TS, TB>(float x, float z, out TS spawner) where TS : WastelanderSpawner, new() where TB : WastelanderBehaviour, new() {
		TB behaviour;
		spawner = Spawner<TS>(x, z);
		spawner.wastelanderPrefab = UnitPrefab(typeof(TB).Name, out behaviour);
		return behaviour;
	}

	static void Key<T>(List<T> points, float x, float z) where T : KeyPoint, new() {
		points.Add(World.Point<T>(typeof(T).Name, x, z));
	}

	static Transform At(float x, float z) {
		return World.Point<WanderPoint>("Point", x, z).transform;
	}

	/// <summary>
	/// A zero-width interval, used to fix timing and angle settings to a single value each.
	/// </summary>
	static Interval I(float value) {
		return new Interval(value, value);
	}

	static void Run(float seconds) {
		EngineLoop.Run(seconds);
	}

	void Tap(float x, float z) {
		controller.OnTap(new Vector3(x, 0, z));
	}

	/// <summary>
	/// Two taps on the unit open its dialog; the tests use a single tap to focus a unit or stop it.
	/// </summary>
	void Talk(Wastelander unit) {
		controller.OnElementTap(unit);
		controller.OnElementTap(unit);
	}

	/// <summary>
	/// True within one unit of (x, 0, z).
	/// </summary>
	static bool Near(Unit unit, float x, float z) {
		return Vector3.Distance(unit.position, new Vector3(x, 0, z)) < 1;
	}

	static Wastelander UnitPrefab<T>(string name, out T normal) where T : WastelanderBehaviour, new() {
		Wastelander prefab = World.WastelanderPrefab<T>(name);
		normal = prefab.GetComponent<T>();
		prefab.defaultWeapon = World.Fists();
		return prefab;
	}

	static void AssertBattleBy(TimeEngineListener initiator) {
		Assert.Equal(TimeEngine.Stage.Battle, engine.stage);
		Assert.Same(initiator, engine.battleInitiator);
	}

	[Fact]
	public void BanditPatrolsFightsATheftAndRecovers() {
		BanditSpawner spawner;
		BanditBehaviour bandit = Spawn<BanditSpawner, BanditBehaviour>(6, 0, out spawner);
		bandit.banditReputation = 2;
		bandit.waitTime = I(3);
		bandit.ratateAngle = I(40);
		bandit.rotateTime = I(1);
		// The route runs from (6, 4) to (6, -4), and the bandit starts between them at (6, 0).
		spawner.patrolPoint = World.Make<PatrolPoint>("Patrol");
		spawner.patrolPoint.points = new[] { At(6, 4), At(6, -4) };
		Play();
		Wastelander unit = spawner.wastelander;
		bandit = (BanditBehaviour)unit.controller.activeBehaviour;
		MiniMapPoint mark = unit.view.miniMapPoint;
		Run(1.5f);
		// It is waiting 1.5 s in, and by 1.5 s later it has turned, so its facing differs.
		Assert.Equal(BanditBehaviour.Stage.Wait, bandit.stage);
		Vector3 facing = unit.forward;
		Run(1.5f);
		Assert.NotEqual(facing, unit.forward);
		Run(1.5f);
		// At reputation 0 the mark has its default colour. Raising reputation to 3, above the
		// banditReputation of 2, makes it aggressive, and -3 puts it back to 0 before the theft.
		Assert.Equal(mark.defaultColor, mark.color);
		player.UpdateReputation(3);
		Assert.Equal(mark.aggressiveColor, mark.color);
		player.UpdateReputation(-3);
		// A theft from an owned box in its sight.
		ItemBox box = World.Point<ItemBox>("Box", 3, -6);
		box.owner = true;
		box.PutItem(World.ItemPrefab<MedKit>("MedKit").Instantiate());
		// The hero walks up to the owned box at (3, -6) before taking the kit in the bandit's
		// sight.
		Tap(3, -5);
		Run(1.5f);
		controller.OnElementTap(box);
		box.TakeItem(box.items[0], player.hero);
		Run(0.5f);
		AssertBattleBy(unit.controller);
		// Hurt in the battle, it heals before it patrols again.
		unit.TakeHit(10, 0);
		// The bandit is hit for 10 and the player's turn is ended; five steps later the bandit is
		// in Recover, and six seconds bring its health rate back to 1 before it follows its route
		// again.
		controller.OnActionButtonClicked();
		EngineLoop.Step(5);
		Assert.Equal(BanditBehaviour.Stage.Recover, bandit.stage);
		Run(6);
		Assert.Equal(1, unit.healthRate);
		Assert.Equal(BanditBehaviour.Stage.Follow, bandit.stage);
	}

	[Fact]
	public void HermitPatrolsAndAttacksOnSight() {
		HermitSpawner spawner;
		HermitBehaviour hermit = Spawn<HermitSpawner, HermitBehaviour>(0, 12, out spawner);
		// One second each for waiting, turning and the turn angle.
		hermit.waitTime = hermit.ratateAngle = hermit.rotateTime = I(1);
		spawner.patrolPoint = World.Make<PatrolPoint>("Patrol");
		// The hermit at (0, 12) patrols between (0, 15) and (0, 4), away from the hero at the
		// origin and back toward him.
		spawner.patrolPoint.points = new[] { At(0, 15), At(0, 4) };
		Play();
		Wastelander unit = spawner.wastelander;
		Assert.Equal(Color.red, unit.view.miniMapPoint.color);
		Run(1);
		// At the far end of its route the hero behind it is unseen; coming back it sees him.
		Assert.True(Near(unit, 0, 15));
		Assert.Equal(TimeEngine.Stage.Normal, engine.stage);
		// Four more seconds take it back toward (0, 4), where it sees the hero and starts the
		// battle.
		Run(4);
		AssertBattleBy(unit.controller);
	}

	[Fact]
	public void GuardianWarnsOnceTakesOneBribeAndGuardsItsArea() {
		GuardianSpawner spawner;
		GuardianBehaviour guardian = Spawn<GuardianSpawner, GuardianBehaviour>(0, 6, out spawner);
		guardian.secureTime = I(1);
		guardian.warningDialog = World.DialogPrefab("Warning");
		guardian.defaultDialog = World.DialogPrefab("Talk");
		// The guarded area is centred at (0, 10) with radius 3; the guardian walks between its
		// spawner and (0, 8).
		GuardPoint area = spawner.guardPoint = World.Point<GuardPoint>("Gate", 0, 10);
		area.radius = 3;
		area.securityLevel = 5;
		area.secureAreaId = "gate";
		area.points = new[] { spawner.transform, At(0, 8) };
		// A guardian with no area stands and talks.
		GuardianSpawner idle;
		// The second guardian has no guard point, only a default dialog.
		Spawn<GuardianSpawner, GuardianBehaviour>(-10, -6, out idle).defaultDialog = World.DialogPrefab("Idle");
		Play();
		Wastelander unit = spawner.wastelander;
		Item kit = World.ItemPrefab<MedKit>("MedKit").Instantiate();
		player.hero.AddItem(kit);
		Run(0.5f);
		// Within half a second the guardian at (0, 6) faces back (-z) toward the hero, and its
		// warning dialog is already open, marking the player as warned for "gate".
		Assert.True(Vector3.Dot(Vector3.back, unit.forward) > 0.9f);
		Dialog dialog = controller.dialog;
		Assert.StartsWith("Warning", dialog.name);
		Assert.True(player.IsWarned("gate"));
		// Failed without reputation, the bribe is not taken again even with enough of it.
		Assert.False(dialog.Bribe(kit));
		player.UpdateReputation(5);
		Assert.False(dialog.Bribe(kit));
		player.UpdateReputation(-5);
		dialog.Close();
		controller.StartDialog(idle.wastelander);
		Assert.StartsWith("Idle", controller.dialog.name);
		controller.dialog.Close();
		// (3, 5) lies about 5.8 from the area's centre (0, 10), outside radius 3, so no dialog
		// comes. (2, 10) lies 2 from it, inside, and the guardian starts the battle.
		Tap(3, 5);
		Run(4);
		Assert.True(controller.dialog == null);
		Tap(2, 10);
		Run(2);
		AssertBattleBy(unit.controller);
	}

	[Fact]
	public void HunterRestsAtCampsGearsUpAndHunts() {
		HunterSpawner spawner = Spawner<HunterSpawner>(0, 0);
		HunterBehavior hunter;
		spawner.wastelanderPrefab = UnitPrefab("Hunter", out hunter);
		spawner.spawnPoints = new[] { At(8, 4) };
		hunter.minReputation = -1;
		hunter.restTime = I(6);
		hunter.attackRange = 2;
		hunter.huntingRange = 20;
		Key(zone.campPoints, 8, 0);
		Key(zone.campPoints, -8, 0);
		Play();
		Wastelander unit = spawner.wastelander;
		hunter = (HunterBehavior)unit.controller.activeBehaviour;
		// The hit for 10 leaves it hurt. Five seconds in it rests at a camp, and after six more,
		// its restTime, its health rate is 1.
		unit.TakeHit(10, 0);
		Run(5);
		float x = unit.position.x;
		Assert.Equal(HunterBehavior.Stage.Rest, hunter.stage);
		Run(6);
		Assert.Equal(1, unit.healthRate);
		Run(4);
		// The camps at x 8 and -8 are 16 apart, so a move of more than 14 in x means it went to
		// the other camp.
		Assert.True(Mathf.Abs(unit.position.x - x) > 14);
		Armor vest = World.ItemPrefab<Armor>("Vest");
		vest.penetration = 0.5f;
		unit.AddItem(World.WeaponPrefab<Weapon>("Rifle", 10, 3, 30).Instantiate());
		unit.AddItem(vest.Instantiate());
		// Added items are equipped at once: the rifle as the weapon and the vest as the armour.
		Assert.Equal("Rifle", unit.weapon.title);
		Assert.Equal("Vest", unit.equippedArmor.title);
		// At -1, the value of minReputation, the mark turns red. Within four seconds the hunter
		// closes to within 2.5 of the hero and starts the battle.
		player.UpdateReputation(-1);
		Assert.Equal(Color.red, unit.view.miniMapPoint.color);
		Run(4);
		AssertBattleBy(unit.controller);
		Assert.True(Vector3.Distance(unit.position, player.hero.position) < 2.5f);
	}

	[Fact]
	public void MarauderRobsAHeroWorthMoreThanItsGreed() {
		WastelanderSpawner spawner;
		MarauderBehaviour marauder = Spawn<WastelanderSpawner, MarauderBehaviour>(0, 6, out spawner);
		marauder.waitTime = marauder.rotateTime = marauder.ratateAngle = I(1);
		marauder.greedRange = I(10);
		marauder.braveryRange = I(1.5f);
		marauder.robberyDialog = World.DialogPrefab("Robbery");
		Key(zone.wanderPoints, 0, 12);
		Key(zone.wanderPoints, 0, 2);
		MedKit kit = World.ItemPrefab<MedKit>("MedKit");
		kit.price = 8;
		Play();
		Wastelander unit = spawner.wastelander;
		Inventory goods = player.hero.inventory;
		player.hero.AddItem(kit.Instantiate());
		// One kit of price 8 is below greed 10, so after six seconds no dialog has opened and the
		// marauder stands at one of its wander points.
		Run(6);
		Assert.True(controller.dialog == null);
		Assert.True(Near(unit, 0, 12) || Near(unit, 0, 2));
		player.hero.AddItem(kit.Instantiate());
		player.hero.AddItem(kit.Instantiate());
		// With three kits worth 24 in all, the marauder comes to the hero and opens the robbery
		// dialog, the only dialog in the scene.
		Run(6);
		Run(1);
		Assert.StartsWith("Robbery", Assert.Single(UnityEngine.Object.FindObjectsOfType<Dialog>()).name);
		Assert.Equal(14, controller.dialog.behaviour.GetRequiredItemsPrice());
		// Handing over passes two kits: one stays with the hero and two go to the marauder.
		Assert.Equal(2, controller.dialog.HandOver().Count);
		Assert.Single(goods.items);
		Assert.Equal(2, unit.inventory.itemsCount);
		Vector3 at = unit.position;
		controller.dialog.Close();
		// Once the dialog is closed and the hero walks off, the marauder moves on and opens no new
		// dialog.
		Tap(3, 0);
		Run(6);
		Assert.True(controller.dialog == null);
		Assert.NotEqual(at, unit.position);
	}

	[Fact]
	public void ScavengerTellsOfAPartScavengesSellsAndRests() {
		WastelanderSpawner spawner;
		ScavengerBehaviour scavenger = Spawn<WastelanderSpawner, ScavengerBehaviour>(0, 6, out spawner);
		scavenger.scavengeTime = I(3);
		// Trading and resting take one second each, and it keeps exactly two unnecessary items.
		scavenger.tradeTime = scavenger.restTime = I(1);
		scavenger.minUnnecessaryItems = scavenger.maxUnnecessaryItems = 2;
		scavenger.defaultDialog = World.DialogPrefab("Talk");
		ScavengePoint dump = World.Point<ScavengePoint>("Dump", 0, 8);
		dump.items = new Item[] { World.ItemPrefab<Item>("Scrap") };
		dump.items[0].price = 5;
		zone.scavengePoints.Add(dump);
		Key(zone.campPoints, -4, 8);
		TradePoint market = World.Point<TradePoint>("Market", 6, 8);
		zone.tradePoints.Add(market);
		TradeSpawner traders = Spawner<TradeSpawner>(6, 9);
		TraderBehaviour trader;
		traders.wastelanderPrefab = UnitPrefab("Trader", out trader);
		traders.tradePoint = market;
		Play(scenario => {
			// With a car part to place, Play saves no empty placement. The intro's item location
			// is the well at (10, -10), which gets a box.
			scenario.car.components.Add(World.ItemPrefab<CarComponent>("Wheel"));
			ItemLocationInfo well = scenario.introInfo.itemLocationInfo = World.Point<ItemLocationInfo>("Well", 10, -10);
			well.box = well.gameObject.AddComponent<ItemBox>();
			scenario.itemsPoints.Add(well);
		});
		Wastelander unit = spawner.wastelander;
		scavenger = (ScavengerBehaviour)unit.controller.activeBehaviour;
		// The hero walks next to the dump at (0, 8), so it can talk to the scavenger while it
		// scavenges there.
		Tap(1, 8);
		Run(2.5f);
		Assert.Equal(ScavengerBehaviour.Stage.Scavenge, scavenger.stage);
		Talk(unit);
		// The scavenger names the intro's item location, which is then marked discovered.
		ItemLocationInfo info = controller.dialog.AskItemLocation();
		Assert.True(info.discovered && info == Scenario.Find().introInfo.itemLocationInfo);
		controller.dialog.Close();
		// The hero goes back to the origin. The loop runs at most 200 steps of 0.2 s, 40 s in all,
		// until the scavenger has rested and holds credits.
		Tap(0, 0);
		bool rested = false;
		for (int i = 0; i < 200 && !(rested && scavenger.credits > 0); i++) {
			Run(0.2f);
			// warming marks a resting unit; the hit is given only once, on the first rest seen.
			if (unit.warming && !rested) {
				// A hurt scavenger heals while it rests.
				unit.TakeHit(10, 0);
				float hurt = unit.healthCondition;
				Run(0.2f);
				Assert.True(unit.healthCondition > hurt);
			}
			rested |= unit.warming;
		}
		Assert.True(rested);
		// 10 credits match the two scraps of price 5 sold at the market, whose trader ends with
		// two items.
		Assert.Equal(10, scavenger.credits);
		Assert.Equal(2, market.trader.inventory.itemsCount);
	}

	[Fact]
	public void StrangerStopsWhenFocusedAndWandersUntilTiredThenRests() {
		WastelanderSpawner spawner;
		StrangerBehaviour stranger = Spawn<WastelanderSpawner, StrangerBehaviour>(0, 5, out spawner);
		// All four timings are one second.
		stranger.waitTime = stranger.restTime = stranger.rotateTime = stranger.ratateAngle = I(1);
		Key(zone.wanderPoints, 2, 1);
		Key(zone.wanderPoints, -2, 1);
		Key(zone.campPoints, 0, 8);
		Play();
		Wastelander unit = spawner.wastelander;
		stranger = (StrangerBehaviour)unit.controller.activeBehaviour;
		Tap(0, 2);
		Run(0.5f);
		// A single tap focuses the stranger, and for the next four seconds it does not move.
		controller.OnElementTap(unit);
		Assert.Equal(StrangerBehaviour.Stage.Focus, stranger.stage);
		Vector3 stopped = unit.position;
		Run(4);
		Assert.Equal(stopped, unit.position);
		Tap(0, 0);
		// At most 100 steps of 0.2 s, 20 s in all, until it rests, which it does by the camp at
		// (0, 8).
		for (int i = 0; i < 100 && !unit.warming; i++) {
			Run(0.2f);
		}
		Assert.Equal(StrangerBehaviour.Stage.Rest, stranger.stage);
		Assert.True(Near(unit, 0, 8));
		// A hurt stranger heals while it rests.
		unit.TakeHit(10, 0);
		float hurt = unit.healthCondition;
		Run(0.5f);
		Assert.True(unit.healthCondition > hurt);
	}

	[Fact]
	public void TrashmasterHiddenUntilExploredExchangesItsGoods() {
		TrashmasterSpawner trashmasters = Spawner<TrashmasterSpawner>(16, 0);
		TrashmasterBehaviour trashmaster;
		trashmasters.wastelanderPrefab = UnitPrefab("Trashmaster", out trashmaster);
		trashmaster.defaultDialog = World.DialogPrefab("Trash");
		trashmaster.requireItem = World.ItemPrefab<Item>("Scrap");
		trashmaster.requireCount = 2;
		library.traderSets = new[] { new ItemLibrary.ItemsKit() };
		library.traderSets[0].items = new Item[] { World.ItemPrefab<MedKit>("MedKit") };
		Play();
		List<Item> items = player.hero.inventory.items;
		Wastelander master = UnityEngine.Object.FindObjectOfType<TrashmasterBehaviour>().wastelander;
		// The mark stays hidden until the hero explores nearby: walking to (14.5, 0), 1.5 from the
		// spawner at (16, 0), shows it.
		Assert.False(master.view.miniMapPoint.show);
		player.hero.AddItem(trashmaster.requireItem.Instantiate());
		player.hero.AddItem(trashmaster.requireItem.Instantiate());
		Tap(14.5f, 0);
		Run(4.5f);
		Assert.True(master.view.miniMapPoint.show);
		Talk(master);
		// Exchange takes the two required scraps and gives the MedKit from the trader set, leaving
		// one item with the hero and none with the trashmaster.
		Assert.Equal("MedKit", controller.dialog.Exchange(new List<Item>(items)).title);
		Assert.Single(items);
		Assert.Empty(master.inventory.items);
	}

	[Fact]
	public void SaviorRestsAtItsCampAndCallsTheHeroOnDayOne() {
		// The savior spawner is a plain point outside the zone; the scenario gets it in setup.
		SaviorSpawner spawner = World.Point<SaviorSpawner>("SaviorSpawner", 4, 6);
		SaviorBehaviour savior;
		spawner.saviorPrefab = UnitPrefab("Savior", out savior);
		savior.defaultDialog = World.DialogPrefab("SaviorTalk");
		spawner.campPoint = World.Point<CampPoint>("Camp", 0, 3);
		// A first death has left day one and a recall session.
		Scenario.days = 1;
		Play(scenario => {
			scenario.recallStorage = World.Make<RecallStorageBox>("RecallStorage");
			scenario.saviorSpawner = spawner;
			spawner.recallPoint = scenario.recallStartPoint;
		}, Player.Session.Recall);
		Run(2);
		// Two seconds in, the savior rests at its camp (0, 3) without calling the hero. Its dialog
		// opens once the hero walks to (0, 2.5), half a unit from the camp.
		Assert.True(spawner.savior.warming);
		Assert.True(controller.dialog == null);
		Tap(0, 2.5f);
		Run(1);
		Assert.StartsWith("SaviorTalk", controller.dialog.name);
	}

	[Fact]
	public void RunnerEscapesButStopsWhileFocused() {
		WitnessSpawner spawner = Spawner<WitnessSpawner>(0, 3);
		RunBehaviour run;
		spawner.witnessPrefab = UnitPrefab("Witness", out run);
		// The witness at (0, 3) runs for (0, 12).
		spawner.escapePoint = At(0, 12);
		Play();
		Wastelander witness = spawner.witness;
		Run(0.5f);
		// A single tap stops the runner, facing -z toward the hero. Once the hero walks off to
		// (-3, 0), it escapes and is gone after four seconds.
		controller.OnElementTap(witness);
		Vector3 stopped = witness.position;
		Run(1);
		Assert.Equal(stopped, witness.position);
		Assert.True(Vector3.Dot(Vector3.back, witness.forward) > 0.9f);
		Tap(-3, 0);
		Run(4);
		Assert.True(witness == null);
	}

	[Fact]
	public void BossHoldsItsPointTalksByReputationAndAttacks() {
		Zone final = World.Make<Zone>("Final");
		// The final zone is hidden, and the boss spawner is listed in it rather than in the test
		// zone.
		final.show = false;
		BossSpawner spawner = World.Point<BossSpawner>("BossSpawner", 0, 14);
		final.spawners.Add(spawner);
		BossBehaviour boss;
		spawner.bossPrefab = UnitPrefab("Boss", out boss);
		boss.ratateAngle = boss.rotateTime = I(1);
		BossCutSceneBehaviour cutScene = spawner.bossPrefab.gameObject.AddComponent<BossCutSceneBehaviour>();
		// The cut-scene behaviour fills the none slot, and the boss is spawned while the engine is
		// in the CutScene stage.
		spawner.bossPrefab.GetComponent<WastelanderController>().noneBehaviour = cutScene;
		cutScene.positiveDialog = World.DialogPrefab("Thanks");
		cutScene.negativeDialog = World.DialogPrefab("Threat");
		spawner.securePoint = World.Point<KeyPoint>("Secure", 0, 10);
		Play(scenario => {
			scenario.finalZone = final;
			scenario.bossSpawner = spawner;
		});
		engine.SetStage(TimeEngine.Stage.CutScene);
		Wastelander unit = Scenario.Find().SpawnBoss();
		Run(2);
		Assert.True(Near(unit, 0, 10));
		controller.StartDialog(unit);
		// At reputation 0 the boss gives the Threat dialog; at 1 it gives the Thanks one.
		Assert.StartsWith("Threat", controller.dialog.name);
		controller.dialog.Close();
		player.UpdateReputation(1);
		controller.StartDialog(unit);
		Assert.StartsWith("Thanks", controller.dialog.name);
		controller.dialog.Close();
		// Back in Normal, the boss is in the Secure stage at its point and turns while holding it.
		engine.SetStage(TimeEngine.Stage.Normal);
		Run(1.5f);
		Assert.Equal(BossBehaviour.Stage.Secure, ((BossBehaviour)unit.controller.activeBehaviour).stage);
		Vector3 facing = unit.forward;
		Run(1.5f);
		Assert.NotEqual(facing, unit.forward);
		// After InitFinalBattle, the hero's walk to (0, 6), 4 from the secure point at (0, 10),
		// brings on the battle.
		Scenario.Find().InitFinalBattle();
		Tap(0, 6);
		Run(3);
		AssertBattleBy(unit.controller);
	}

	[Fact]
	public void BeastWandersAndAlertsOnSight() {
		BeastSpawner spawner = Spawner<BeastSpawner>(0, 14);
		spawner.beastPrefab = World.BeastPrefab("Dog");
		spawner.beastPrefab.GetComponent<NormalBeastBehaviour>().waitTime = I(1);
		// The beast at (0, 14) wanders between (5, 16) and (-5, 16).
		Key(zone.wanderPoints, 5, 16);
		Key(zone.wanderPoints, -5, 16);
		Play();
		Beast beast = spawner.beast;
		Run(2);
		float x = beast.position.x;
		Assert.True(Mathf.Abs(x) > 4);
		Run(4);
		// Six seconds later it is on the other side: the product of the two x values is below -16,
		// as 4.5 times -4.5 gives about -20.
		Assert.True(beast.position.x * x < -16);
		Assert.Equal(TimeEngine.Stage.Normal, engine.stage);
		// Once the hero walks to (0, 16), on the beast's route, the beast starts the battle and
		// its last sound is the alarm.
		Tap(0, 16);
		Run(8);
		AssertBattleBy(beast.controller);
		Assert.Equal(UnitSoundSystem.Sound.Alarm, beast.view.soundSystem.lastSound);
		// A wall that takes half the sight leaves the hero in view.
		World.Wall((beast.pivot + player.hero.pivot) / 2, Vector3.one * 0.2f).visibility = 0.5f;
		Assert.True(beast.controller.CheckVisibility(player.hero.pivot));
	}
}
