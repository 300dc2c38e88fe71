/*
 * Checks combat, items, levelling, visibility, movement and floating messages on units made from
 * generated prefabs. Spawn sets maxHealth on the prefab before copying it, and Item gives weapons
 * a range of 10 and a fixed damage interval. An Observer records every hit result and completion,
 * so the tests can check both the order of events and whether each target was dead. Movement tests
 * switch the nav mesh agent off to follow a list of points, or on to walk to a single point.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UnitTests : SceneTest {
	/// <summary>
	/// Writes down what an attack tells its observer, and whether the target was alive then.
	/// </summary>
	class Observer : AttackObserver {
		public List<string> calls = new List<string>();
		public List<Hit> hits = new List<Hit>();

		public void OnTargetHit(AttackResult result, Target target, Hit hit) {
			calls.Add(result + (target.alive ? "" : " dead"));
			hits.Add(hit);
		}

		public void OnAttackCompleted(Target target) {
			calls.Add("completed");
		}
	}

	public UnitTests() {
		// Every test gets an InteractiveElementController before it spawns any units.
		World.Make<InteractiveElementController>("Elements");
	}

	/// <summary>
	/// Sets maxHealth on the shared prefab before instantiating, so the copy starts with that
	/// maximum.
	/// </summary>
	static T Spawn<T>(Vector3 position, float maxHealth = 100f) where T : Unit, new() {
		T prefab = World.UnitPrefab<T>(typeof(T).Name);
		prefab.maxHealth = maxHealth;
		return prefab.Instantiate<T>(position, Quaternion.identity, typeof(T).Name);
	}

	static T Item<T>(float damage = 0f) where T : Item, new() {
		T item = World.ItemPrefab<T>(typeof(T).Name);
		Weapon weapon = item as Weapon;
		if (weapon != null) {
			weapon.range = 10f;
			// An interval with equal bounds makes the damage fixed, so the tests can predict exact
			// health values.
			weapon.damage = new Interval(damage, damage);
		}
		return (T)item.Instantiate();
	}

	[Fact]
	public void WastelanderAttackSpendsARoundTakesArmourOffAndKillsAtZeroHealth() {
		Wastelander shooter = Spawn<Wastelander>(Vector3.zero);
		RangeWeapon rifle = Item<RangeWeapon>(30f);
		rifle.ammoType = AmmoType.Rifle;
		Ammo ammo = Item<Ammo>();
		ammo.ammoType = AmmoType.Rifle;
		ammo.count = 5;
		shooter.AddItem(rifle);
		shooter.AddItem(ammo);
		shooter.EquipWeapon(rifle);

		Wastelander target = Spawn<Wastelander>(new Vector3(3, 0, 0), 50f);
		Armor vest = Item<Armor>();
		vest.armor = 5f;
		target.AddItem(vest);
		target.EquipArmor(vest);
		EngineLoop.Step();

		var events = new List<string>();
		target.onHit += (t, hit) => events.Add("onHit " + hit.damage);
		target.onDestroyed += t => events.Add("onDestroyed");
		var observer = new Observer();

		// The third argument at 0 gives a miss, and a miss still uses one of the five rounds.
		shooter.Attack(target, observer, 0f, 0f, 0, 0);
		Assert.Equal(new[] { "Miss" }, observer.calls);
		Assert.Equal(50f, target.healthCondition);
		Assert.Equal(4, shooter.ammoController.GetAmmoCount(AmmoType.Rifle));
		EngineLoop.Run(1f);
		Assert.Equal(new[] { "Miss", "completed" }, observer.calls);

		// A hit deals 30 damage less 5 of armour, so 25, taking health from 50 to 25.
		shooter.Attack(target, observer, 1f, 0f, 0, 0);
		Assert.Equal(25f, target.healthCondition);
		Assert.Equal(25f, observer.hits[1].damage);
		Assert.Equal(3, shooter.ammoController.GetAmmoCount(AmmoType.Rifle));
		Assert.Equal(new[] { "onHit 25" }, events);
		EngineLoop.Run(1f);

		// A crit doubles the weapon's damage before the armour: 60 - 5.
		shooter.Attack(target, observer, 1f, 1f, 0, 0);
		EngineLoop.Run(1f);
		Assert.Equal(new[] { "Miss", "completed", "Hit", "completed", "Crit dead", "completed" }, observer.calls);
		// The crit does 55 damage to the remaining 25 health, so the target dies and is destroyed,
		// and it then compares equal to null.
		Assert.Equal(new[] { "onHit 25", "onHit 55", "onDestroyed" }, events);
		Assert.True(target == null);
	}

	[Fact]
	public void BeastBiteKillsTheHeroWhoRaisesOnDiedAndStays() {
		// A maximum health of 8 is less than the beast's fixed bite of 10, and a hit chance of 1
		// makes the single bite certain to kill.
		Hero hero = Spawn<Hero>(Vector3.zero, 8f);
		Beast beast = Spawn<Beast>(new Vector3(1, 0, 0));
		beast.damage = new Interval(10f, 10f);
		beast.hitChance = 1f;
		beast.critChance = 0f;
		EngineLoop.Step();
		Target died = null;
		hero.onDied += t => died = t;
		var observer = new Observer();

		beast.Attack(hero, observer);
		EngineLoop.Run(1f);

		Assert.Same(hero, died);
		Assert.False(hero.alive);
		// A dead hero raises onDied and stays in the scene instead of being destroyed.
		Assert.True(hero != null);
		Assert.Equal(new[] { "Hit dead", "completed" }, observer.calls);
	}

	[Fact]
	public void GrenadeHitsEveryTargetWithinExplosionRangeAndLeavesTheInventory() {
		Hero hero = Spawn<Hero>(Vector3.zero);
		Grenade grenade = Item<Grenade>(10f);
		grenade.explosionRange = 2f;
		hero.AddItem(grenade);
		// The grenade lands at x=5 with range 2, so near (distance 0) and edge (distance 1.5) are
		// hit and far (distance 3) and the hero (distance 5) are not.
		Wastelander near = Spawn<Wastelander>(new Vector3(5, 0, 0));
		Wastelander edge = Spawn<Wastelander>(new Vector3(6.5f, 0, 0));
		Wastelander far = Spawn<Wastelander>(new Vector3(8, 0, 0));
		EngineLoop.Step();
		var observer = new Observer();

		hero.SetGrenade(grenade);
		// Full skill: no scatter, it lands on the point.
		hero.Throw(grenade, new Vector3(5, 0, 0), observer, 1f);
		EngineLoop.Run(1f);

		Assert.Equal(90f, near.healthCondition);
		Assert.Equal(90f, edge.healthCondition);
		Assert.Equal(100f, far.healthCondition);
		Assert.Equal(100f, hero.healthCondition);
		Assert.Equal(new[] { "Hit", "Hit", "completed" }, observer.calls);
		// The thrown grenade is removed from the inventory and destroyed.
		Assert.Empty(hero.inventory.GetItems<Grenade>());
		Assert.True(grenade == null);
	}

	[Fact]
	public void MedKitHealsUpToFullHealthAndIsUsedUp() {
		Wastelander wastelander = Spawn<Wastelander>(Vector3.zero);
		// 40 damage leaves 60 health, the small kit raises it to 85, and the big kit's 50 is
		// capped at the maximum of 100.
		wastelander.TakeHit(40f, 0);
		MedKit small = Item<MedKit>();
		small.heal = 25f;
		MedKit big = Item<MedKit>();
		big.heal = 50f;
		wastelander.AddItem(small);
		wastelander.AddItem(big);

		wastelander.UseItem(small, 1);
		Assert.Equal(85f, wastelander.healthCondition);
		// The used kit is consumed, so the next MedKit found is the big one.
		Assert.Same(big, wastelander.FindItem<MedKit>());

		wastelander.UseItem(big, 1);
		Assert.Equal(100f, wastelander.healthCondition);
		Assert.Empty(wastelander.GetItems<MedKit>());
	}

	[Fact]
	public void LevelRaisesHealthAndSkillAndRestoresFullHealth() {
		Wastelander wastelander = Spawn<Wastelander>(Vector3.zero);
		wastelander.TakeHit(30f, 0);
		// At level 3 the maximum rises to 130, health is fully restored despite the earlier 30
		// damage, and weapon skill reaches 0.65.
		wastelander.SetLevel(3);
		Assert.Equal(130f, wastelander.healthCondition);
		Assert.Equal(1f, wastelander.healthRate);
		Assert.Equal(0.65f, wastelander.weaponSkill, 4);
	}

	[Fact]
	public void WastelanderIsVisibleWhenForcedOrWithinSightOfTheHero() {
		Spawn<Hero>(Vector3.zero);
		Wastelander near = Spawn<Wastelander>(new Vector3(5, 0, 0));
		Wastelander far = Spawn<Wastelander>(new Vector3(15, 0, 0));
		// A wastelander 5 units from the hero is visible and one at 15 is not; forcing visibility
		// overrides the distance.
		Assert.True(near.visible);
		Assert.False(far.visible);
		far.fogLogic.SetForcedVisible(true);
		Assert.True(far.visible);
	}

	[Fact]
	public void AimedHeadIsHarderToHitAndTakesDoubleDamage() {
		Wastelander shooter = Spawn<Wastelander>(Vector3.zero);
		Weapon knife = Item<Weapon>(10f);
		shooter.AddItem(knife);
		shooter.EquipWeapon(knife);
		Wastelander target = Spawn<Wastelander>(new Vector3(1, 0, 0));

		// Aiming at part 1 with a skill of 0.8 gives a hit chance of 0.4, half of it.
		Assert.Equal(0.4f, target.GetHitChance(1, 0.8f), 4);
		// The last argument aims at part 1, and a 10-damage knife then takes 20 health off.
		shooter.Attack(target, new Observer(), 1f, 0f, 0, 1);
		Assert.Equal(80f, target.healthCondition);
	}

	[Fact]
	public void MoveAlongPathEndsATurnPerStepAndCompletesAtTheEnd() {
		Hero hero = Spawn<Hero>(Vector3.zero);
		EngineLoop.Step();
		hero.movement.SetUseNavMeshAgent(false);
		var events = new List<string>();
		hero.onTurnEnded += h => events.Add("turn " + Mathf.RoundToInt(h.position.x));
		hero.onPathCompleted += h => events.Add("completed");

		// An empty path is refused and returns false.
		Assert.False(hero.movement.Move(new List<Vector3>()));
		Assert.True(hero.movement.Move(new List<Vector3> { new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0) }));
		EngineLoop.Run(3f);

		// One turn ends at each point reached, 1, 2 and 3, and then the path completes once.
		Assert.Equal(new[] { "turn 1", "turn 2", "turn 3", "completed" }, events);
	}

	[Fact]
	public void InterruptStopsThePathAfterTheCurrentStep() {
		Hero hero = Spawn<Hero>(Vector3.zero);
		EngineLoop.Step();
		hero.movement.SetUseNavMeshAgent(false);
		int turns = 0, completed = 0;
		hero.onTurnEnded += h => turns++;
		hero.onPathCompleted += h => completed++;

		hero.movement.Move(new List<Vector3> { new Vector3(1, 0, 0), new Vector3(2, 0, 0) });
		EngineLoop.Step(5);
		// After the interrupt the unit finishes the step it is on, so it ends at x=1 with one turn
		// and one completion.
		hero.movement.Interrupt();
		EngineLoop.Run(3f);

		Assert.Equal(1, turns);
		Assert.Equal(1, completed);
		Assert.Equal(new Vector3(1, 0, 0), hero.position);
	}

	[Fact]
	public void MoveToPointWalksWithTheAgentAndStopStopsIt() {
		Wastelander wastelander = Spawn<Wastelander>(Vector3.zero);
		EngineLoop.Step();
		wastelander.movement.SetUseNavMeshAgent(true);

		wastelander.movement.Move(new Vector3(10, 0, 0));
		EngineLoop.Run(1f);
		Assert.Equal(new Vector3(10, 0, 0), wastelander.movement.destinationPoint);
		// After one second the agent has covered about 4 of the 10 units towards the destination.
		Assert.InRange(wastelander.position.x, 3.5f, 4.5f);

		// After Stop the position stays fixed for the next second, though the destination point
		// was set.
		wastelander.movement.Stop();
		Vector3 stopped = wastelander.position;
		EngineLoop.Run(1f);
		Assert.Equal(stopped, wastelander.position);
	}

	[Fact]
	public void QueuedMessagesShowOneAfterAnotherAndAreDroppedAfterTheirTime() {
		Wastelander wastelander = Spawn<Wastelander>(Vector3.zero);
		Target.Messanger messanger = wastelander.messanger;
		// The second argument marks the queued message as a crit.
		messanger.ShowMessage("12", true);
		messanger.ShowMessage("Miss");
		// An immediate message is shown at once, ahead of the queue, while queued messages wait
		// for the next step.
		messanger.ShowImmediateMessage("XP +5", Target.Messanger.MessageType.Damage);
		Assert.Equal(new[] { "XP +5" }, messanger.messages.ConvertAll(m => m.text));

		EngineLoop.Step();
		Assert.Equal(new[] { "XP +5", "12" }, messanger.messages.ConvertAll(m => m.text));
		Assert.Equal(Target.Messanger.MessageType.Crit, messanger.messages[1].type);

		// A queued message waits one interval after the one before it; after showTime every
		// message is dropped.
		EngineLoop.Run(messanger.interval + 0.02f);
		Assert.Equal(new[] { "XP +5", "12", "Miss" }, messanger.messages.ConvertAll(m => m.text));
		EngineLoop.Run(messanger.showTime + 0.1f);
		Assert.Empty(messanger.messages);
	}
}
