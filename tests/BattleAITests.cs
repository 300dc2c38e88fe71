using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies' battle AI in a Game scene: units come from spawners of one zone, the bandit's normal
/// behaviour starts the battle on seeing the hero (at the origin), and the player's turns are ended
/// through the player's controller.
/// </summary>
public class BattleAITests : SceneTest {
	Player player;
	Zone zone;
	List<ItemLibrary.ItemsKit> kits = new List<ItemLibrary.ItemsKit>();

	Hero hero { get { return player.hero; } }

	/// <summary>A rifle of the given range that always hits, and its rounds.</summary>
	static Item[] Rifle(float range) {
		RangeWeapon rifle = (RangeWeapon)World.WeaponPrefab<RangeWeapon>("Rifle", range, 2, 10);
		rifle.ammoType = AmmoType.Pistol;
		rifle.accuracy = 1;
		rifle.rangePenalty = 0;
		Ammo ammo = World.ItemPrefab<Ammo>("Rounds");
		ammo.ammoType = AmmoType.Pistol;
		ammo.count = 20;
		return new Item[] { rifle, ammo };
	}

	/// <summary>
	/// A bandit spawner of the zone at point, facing the hero; its wastelander gets the items as
	/// the starting kit of its level (one level a spawner, with no gain of health).
	/// </summary>
	WastelanderSpawner Spawn<T>(Vector3 point, Item[] items, Action<T> setup = null, int loyalty = -1) where T : WastelanderBehaviour, new() {
		Wastelander prefab = World.UnitPrefab<Wastelander>("Bandit");
		prefab.loyalty = loyalty;
		prefab.critChance = 0;
		prefab.healthPerLevel = 0;
		BanditBehaviour normal = prefab.gameObject.AddComponent<BanditBehaviour>();
		T battle = prefab.gameObject.AddComponent<T>();
		World.WastelanderPrefab("Bandit", normal, battle);
		BattleBehaviour fighter = battle as BattleBehaviour;
		if (fighter != null) {
			fighter.aggroDistance = 10;
		}
		if (setup != null) {
			setup(battle);
		}
		BanditSpawner spawner = World.Spawner<BanditSpawner>(zone, "Spawner" + zone.spawners.Count, point.x, point.z);
		spawner.transform.rotation = Quaternion.LookRotation(-point);
		spawner.patrolPoint = World.Point<PatrolPoint>("Patrol", point.x, point.z);
		spawner.patrolPoint.points = new[] { spawner.patrolPoint.transform };
		spawner.wastelanderPrefab = prefab;
		spawner.level = kits.Count;
		kits.Add(World.Kit(items));
		return spawner;
	}

	/// <summary>
	/// Each logic slot holds its own logic; the behaviour picks one by bravery and kemperChance.
	/// </summary>
	static void Logics(BattleBehaviour battle, float bravery, float kemperChance) {
		battle.bravery = bravery;
		battle.kemperChance = kemperChance;
		battle.proBattleLogic = battle.gameObject.AddComponent<ProBattleLogic>();
		battle.ramboBattleLogic = battle.gameObject.AddComponent<RamboBattleLogic>();
		battle.kemperBattleLogic = battle.gameObject.AddComponent<KemperBattleBehaviour>();
		battle.survivalBattleLogic = battle.gameObject.AddComponent<SurvivalBattleLogic>();
	}

	static void Logic<T>(BattleBehaviour battle) where T : BattleBehaviourLogic, new() {
		battle.proBattleLogic = battle.ramboBattleLogic = battle.kemperBattleLogic = battle.survivalBattleLogic = battle.gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Builds the game; the hero spawns and the units with it, and the battle starts once one sees
	/// the hero.
	/// </summary>
	void Start(Action<Scenario> setup = null) {
		World.StartGameSession();
		World.Make<ItemLibrary>("ItemLibrary").startingKits = kits.ToArray();
		player = World.BuildGame(setup);
		EngineLoop.Run(0.5f);
		Assert.Equal(TimeEngine.Stage.Battle, TimeEngine.Find().stage);
	}

	void EndPlayerTurn(float seconds = 8) {
		player.controller.OnActionButtonClicked();
		EngineLoop.Run(seconds);
	}

	public BattleAITests() {
		zone = World.Make<Zone>("Zone");
	}

	[Fact]
	public void TurnRefillsPointsAndHealsWithMedKitWhenHurt() {
		MedKit medKit = World.ItemPrefab<MedKit>("MedKit");
		medKit.heal = 30;
		medKit.usePoints = 2;
		WastelanderSpawner spawner = Spawn<BattleBehaviour>(new Vector3(1, 0, 0), new Item[] { World.Club(), medKit }, b => Logic<RamboBattleLogic>(b));
		Start();
		Wastelander enemy = spawner.wastelander;
		enemy.TakeHit(80, 0);

		EndPlayerTurn();
		// The kit heals 30, and the four points left give two blows of 11 (10 plus strength 1).
		Assert.Equal(50, enemy.healthCondition);
		Assert.Null(enemy.FindItem<MedKit>());
		Assert.Equal(hero.maxHealth - 22, hero.healthCondition);
		EndPlayerTurn();
		// Refilled to six points: three blows.
		Assert.Equal(hero.maxHealth - 55, hero.healthCondition);
	}

	[Fact]
	public void GrenadeIsThrownOnceNoComradeStandsInBlastRange() {
		Grenade grenade = (Grenade)World.WeaponPrefab<Grenade>("Grenade", 8, 2, 30);
		grenade.explosionRange = 2;
		grenade.usePoints = 2;
		WastelanderSpawner thrower = Spawn<BattleBehaviour>(new Vector3(5, 0, 0), new Item[] { grenade }, b => Logic<UniversalBattleLogic>(b));
		WastelanderSpawner comrade = Spawn<PassiveBattleBehaviour>(new Vector3(-1, 0, 1), new Item[0], null, 0);
		Start();

		// Four rounds with the hero staying put make the throw sure, but the comrade is in the
		// blast. The universal logic has no queued commands: the thrower does nothing else.
		for (int i = 0; i < 4; i++) {
			EndPlayerTurn();
		}
		Assert.NotNull(thrower.wastelander.FindItem<Grenade>());
		Assert.Equal(hero.maxHealth, hero.healthCondition);
		Assert.Equal(new Vector3(5, 0, 0), thrower.wastelander.position);

		comrade.wastelander.Destroy();
		EndPlayerTurn();
		Assert.Null(thrower.wastelander.FindItem<Grenade>());
		Assert.Equal(hero.maxHealth - 30, hero.healthCondition);
		Assert.Equal(TimeEngine.Stage.Battle, TimeEngine.Find().stage);
	}

	[Fact]
	public void PassiveUnitPassesAndItsFirstHitCostsReputationOnce() {
		WastelanderSpawner enemy = Spawn<BattleBehaviour>(new Vector3(5, 0, 0), new Item[0], b => Logic<UniversalBattleLogic>(b));
		WastelanderSpawner passive = Spawn<PassiveBattleBehaviour>(new Vector3(1, 0, 1), new Item[0], b => b.reputationPenalty = -5, 0);
		Start(scenario => scenario.player.heroPrefab.defaultWeapon = World.Club());
		Wastelander unit = passive.wastelander;
		Assert.True(unit.inCover);

		for (int i = 0; i < 2; i++) {
			player.controller.OnElementTap(unit);
			player.controller.OnElementTap(unit);
			UIController.Find<HUD>().aimDialog.SelectPart(0);
			EngineLoop.Run(2);
		}
		EndPlayerTurn();

		Assert.True(unit.healthCondition < unit.maxHealth - 10);
		Assert.Equal(-5, player.reputation);
		Assert.Equal(new Vector3(1, 0, 1), unit.position);
	}

	/// <summary>A wall with a cover beside it at point, on the side away from the hero.</summary>
	static ObstacleCover Cover(Vector3 wall, Vector3 point) {
		Obstacle obstacle = World.Wall(wall, new Vector3(1, 2, 1));
		ObstacleCover cover = World.Point<ObstacleCover>("Cover", point.x, point.z);
		cover.obstacle = obstacle;
		return cover;
	}

	[Fact]
	public void ProTakesACoverWhoseAttackPointIsInRange() {
		ObstacleCover cover = Cover(new Vector3(4, 0, 0), new Vector3(5.5f, 0, 0));
		// Brave, with no kemper chance: the pro logic.
		WastelanderSpawner spawner = Spawn<BattleBehaviour>(new Vector3(7, 0, 3), Rifle(7), b => Logics(b, 1, 0));
		Start();
		Wastelander enemy = spawner.wastelander;
		Assert.IsType<ProBattleLogic>(((BattleBehaviour)enemy.controller.activeBehaviour).activeBattleLogic);

		EndPlayerTurn();
		// Four steps to the cover's attack point, then one shot; the cover is taken as the turn ends.
		Assert.True(cover.Contains(enemy.position));
		Assert.True(enemy.inCover);
		Assert.Equal(hero.maxHealth - 10, hero.healthCondition);
	}

	[Fact]
	public void KemperFiresAndBacksOffToItsPreferredDistance() {
		WastelanderSpawner spawner = Spawn<BattleBehaviour>(new Vector3(2, 0, 0), Rifle(8), b => Logics(b, 1, 1));
		Start();
		Wastelander enemy = spawner.wastelander;
		Assert.IsType<KemperBattleBehaviour>(((BattleBehaviour)enemy.controller.activeBehaviour).activeBattleLogic);

		EndPlayerTurn();
		// Too close: one shot, then it backs off past its preferred distance (from 4 to 6.4 for range 8).
		Assert.Equal(hero.maxHealth - 10, hero.healthCondition);
		Assert.InRange(Vector3.Distance(enemy.position, hero.position), 4.5f, 8);
	}

	[Fact]
	public void HurtTimidUnitSwitchesToSurvivalFiresAndRetreats() {
		WastelanderSpawner spawner = Spawn<BattleBehaviour>(new Vector3(5, 0, 0), Rifle(7), b => {
			Logics(b, 0, 0);
			((SurvivalBattleLogic)b.survivalBattleLogic).minHealthRange = new Interval(0.5f, 0.75f);
		});
		Start(scenario => World.Make<BattleHelper>("BattleHelper").banditsPoints = new[] { new Vector3(18, 0, 0) });
		Wastelander enemy = spawner.wastelander;
		BattleBehaviour battle = (BattleBehaviour)enemy.controller.activeBehaviour;
		Assert.IsType<ProBattleLogic>(battle.activeBattleLogic);

		enemy.TakeHit(70, 0);
		Assert.IsType<SurvivalBattleLogic>(battle.activeBattleLogic);
		EndPlayerTurn();
		// One shot, then the queued retreat toward the helper's point, away from the hero.
		Assert.Equal(hero.maxHealth - 10, hero.healthCondition);
		Assert.True(enemy.position.x > 8);
	}

	[Fact]
	public void AlarmsDrawInUnitsNearAndClearWhenTheBattleEnds() {
		Action<BattleBehaviour> idle = b => {
			Logic<UniversalBattleLogic>(b);
			b.aggroDistance = 6;
		};
		WastelanderSpawner bandit = Spawn<BanditBattleBehaviour>(new Vector3(5, 0, 0), new Item[0], idle);
		WastelanderSpawner guard = Spawn<GuardianBattleBehaviour>(new Vector3(-5, 0, 0), new Item[0], idle);
		// Beside one alarm each, out of the hero's reach, and far from both.
		WastelanderSpawner near = Spawn<GuardianBattleBehaviour>(new Vector3(10, 0, 3), new Item[0], idle, 0);
		WastelanderSpawner nearGuard = Spawn<BanditBattleBehaviour>(new Vector3(-10, 0, -3), new Item[0], idle, 0);
		WastelanderSpawner far = Spawn<BanditBattleBehaviour>(new Vector3(-12, 0, 5), new Item[0], idle, 0);
		Start();
		List<Vector3> alarmsAtEnd = null;
		TimeEngine.Find().onStageChanged += (engine, stage) => {
			if (stage == TimeEngine.Stage.Normal) {
				alarmsAtEnd = zone.GetAlarmsPoints();
			}
		};

		EndPlayerTurn();
		Assert.Equal(new[] { bandit.wastelander.position, guard.wastelander.position }, zone.GetAlarmsPoints());
		Assert.Equal(-1, near.wastelander.loyalty);
		Assert.Equal(-1, nearGuard.wastelander.loyalty);
		Assert.Equal(0, far.wastelander.loyalty);

		// The hero walks out of both alarm raisers' reach: the battle ends after this round.
		player.controller.OnTap(new Vector3(0, 0, -4));
		player.controller.OnElementTap(UnityEngine.Object.FindObjectOfType<RallyPoint>());
		EngineLoop.Run(3);
		EndPlayerTurn();
		Assert.Empty(alarmsAtEnd);
	}

	BeastSpawner SpawnBeast(Vector3 point) {
		BeastSpawner spawner = World.Spawner<BeastSpawner>(zone, "Beasts" + zone.spawners.Count, point.x, point.z);
		spawner.transform.rotation = Quaternion.LookRotation(-point);
		Beast prefab = spawner.beastPrefab = World.BeastPrefab("Dog");
		prefab.attackRange = 1;
		prefab.damage = new Interval(10, 10);
		prefab.hitChance = 1;
		prefab.critChance = 0;
		prefab.GetComponent<BattleBeastBehaviour>().aggroDistance = 6;
		return spawner;
	}

	[Fact]
	public void BeastClosesInAndBitesWhileItsPointsLastAndDrawsInItsPack() {
		// The pack's turns come in spawn order: the far one's first.
		BeastSpawner far = SpawnBeast(new Vector3(9, 0, 0));
		BeastSpawner near = SpawnBeast(new Vector3(4, 0, 0));
		Start();

		EndPlayerTurn();
		// The far one, out of aggro range, is drawn in by the near one and spends its six points on
		// steps round the near one's cell; the near one takes three steps and one bite.
		Assert.True(Utils.IsRangeLow(near.beast.position, hero.position, 1));
		Assert.Equal(hero.maxHealth - 10, hero.healthCondition);
		Assert.True(far.beast.position.x < 4.5f);
	}

	[Fact]
	public void FormationAnswersForEachComradeAndLetsTheDestroyedGo() {
		ObstacleCover cover = Cover(new Vector3(4, 0, 0), new Vector3(5.5f, 0, 0));
		Item[] rifle = Rifle(7);
		((Weapon)rifle[0]).accuracy = 0.3f;
		((Weapon)rifle[0]).rangePenalty = 0.5f;
		WastelanderSpawner first = Spawn<BattleBehaviour>(new Vector3(6, 0, 2), rifle, b => Logic<UniversalBattleLogic>(b));
		WastelanderSpawner second = Spawn<BattleBehaviour>(new Vector3(6.5f, 0, 1.4f), rifle, b => Logic<UniversalBattleLogic>(b));
		World.Make<BattleFormation>("BattleFormation");
		Start(scenario => scenario.player.heroPrefab.defaultWeapon = World.Club());
		BattleFormation formation = BattleFormation.Find();
		Wastelander one = first.wastelander, two = second.wastelander;
		List<Vector3> path = new List<Vector3>();

		// The one cover goes to the first comrade that asks, judged from its attack point (the
		// chance from where the unit stands is 0.30, from the point 0.33); it stays his when the
		// target is set again.
		Assert.True(formation.GetCoveredPosition(one, 0.32f, path));
		Assert.True(cover.Contains(path[path.Count - 1]));
		formation.UpdatedTarget(hero);
		Assert.False(formation.GetCoveredPosition(two, 0.1f, path));
		Assert.True(formation.GetAttackPosition(two, 0.5f, path));
		Assert.True(Utils.IsRangeLow(path[path.Count - 1], hero.position, 7));

		// Crowding the first, the second gets no advance, only steps still beside it; once the
		// first is destroyed, it gets its four steps toward the hero.
		formation.GetBetterPosition(two, 4, path);
		Assert.All(path, point => Assert.True(Utils.IsRangeLow(point, one.position, 1)));
		one.Destroy();
		formation.GetBetterPosition(two, 4, path);
		Assert.Equal(4, path.Count);
		Assert.True(Vector3.Distance(path[3], hero.position) < Vector3.Distance(two.position, hero.position) - 3);
	}
}
