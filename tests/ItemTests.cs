/*
 * Checks item behaviour in a scene: weapon hit chances, warnings when items are taken from owned
 * boxes, ammo counting and spending, trade prices, and how item lists, box contents and car parts
 * are kept in PlayerPrefs. Small static builders make prefabs, boxes, a library and units, and
 * each test sets them up before asserting. The persistence tests save, call Restart, rebuild the
 * library from the same prefab objects, and then load. Loaded items are compared to those prefabs
 * with SameAs.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ItemTests : SceneTest {
	/// <summary>
	/// Builds a RangeWeapon prefab with range 10 and damage from 4 to 8. Tests call GetHitChance on
	/// the prefab itself, or Instantiate it to put a copy in an inventory.
	/// </summary>
	static Weapon MakePistol() {
		RangeWeapon pistol = World.ItemPrefab<RangeWeapon>("Pistol");
		pistol.weaponType = WeaponType.Pistol;
		pistol.ammoType = AmmoType.Pistol;
		// Range 10 is the cut-off the hit-chance test probes: targets at x 2 and 9 are inside it,
		// and a target at 11 is outside.
		pistol.range = 10f;
		pistol.damage = new Interval(4f, 8f);
		return pistol;
	}

	/// <summary>
	/// The count is the stack size each copy starts with. In the ammo test, stacks of 2 and 3 of
	/// one type add up to a count of 5.
	/// </summary>
	static Ammo MakeAmmo(string name, AmmoType type, int count) {
		Ammo ammo = World.ItemPrefab<Ammo>(name);
		ammo.ammoType = type;
		ammo.count = count;
		return ammo;
	}

	/// <summary>
	/// Prefabs keep the given order. The persistence tests call this again after Restart, with the
	/// same prefab objects, before anything is loaded.
	/// </summary>
	static ItemLibrary MakeLibrary(params Item[] prefabs) {
		World.Make<InteractiveElementController>("Elements");
		ItemLibrary library = World.Make<ItemLibrary>("ItemLibrary");
		library.items = new List<Item>(prefabs);
		return library;
	}

	/// <summary>
	/// With owner set, taking an item from the box leaves a warning in the zone near it, as the
	/// theft test checks.
	/// </summary>
	static ItemBox MakeBox(string id, Vector3 position, bool owner = false) {
		ItemBox box = World.Make<ItemBox>("Box " + id);
		box.transform.position = position;
		box.id = id;
		box.owner = owner;
		return box;
	}

	/// <summary>
	/// Inventory and AmmoController are added before Wastelander, so both are already on the object
	/// when the Wastelander component is added.
	/// </summary>
	static Wastelander MakeUnit(Vector3 position) {
		GameObject go = new GameObject("Unit");
		go.transform.position = position;
		go.AddComponent<Inventory>();
		go.AddComponent<AmmoController>();
		return go.AddComponent<Wastelander>();
	}

	/// <summary>
	/// A new process: the saved PlayerPrefs file is read again and the scene is empty.
	/// </summary>
	static void Restart() {
		// Save comes first, so values written during this run are in the file that the restarted
		// process reads.
		PlayerPrefs.Save();
		World.Restart();
	}

	[Fact]
	public void HitChanceFallsWithRangeRisesWithSkillAndIsZeroOutOfRange() {
		// The shooter is at the origin and the targets lie on the x axis against range 10. The
		// test expects 2 to beat 9, 9 to stay above zero, skill 0.8 to beat 0.2 at 9, and 11 to
		// give exactly 0 even at skill 1.
		Weapon pistol = MakePistol();
		float near = pistol.GetHitChance(Vector3.zero, new Vector3(2, 0, 0), null, 0.2f);
		float far = pistol.GetHitChance(Vector3.zero, new Vector3(9, 0, 0), null, 0.2f);
		float skilled = pistol.GetHitChance(Vector3.zero, new Vector3(9, 0, 0), null, 0.8f);

		Assert.True(near > far && far > 0f);
		Assert.True(skilled > far);
		Assert.Equal(0f, pistol.GetHitChance(Vector3.zero, new Vector3(11, 0, 0), null, 1f));
		// An Obstacle passed in place of null lowers the chance at the same distance and skill.
		Obstacle wall = World.Make<Obstacle>("Wall");
		Assert.True(pistol.GetHitChance(Vector3.zero, new Vector3(9, 0, 0), wall, 0.2f) < far);
	}

	[Fact]
	public void HitChanceIsLowerAgainstAUnitInCover() {
		Weapon pistol = MakePistol();
		Wastelander target = MakeUnit(new Vector3(5, 0, 0));
		// This overload takes the target unit. SetCover(true) on the same target, with skill still
		// 0.5, must lower the result.
		float open = pistol.GetHitChance(Vector3.zero, target, 0.5f);
		target.SetCover(true);

		Assert.True(pistol.GetHitChance(Vector3.zero, target, 0.5f) < open);
	}

	[Fact]
	public void TakingFromAnOwnedBoxLeavesAWarningInItsZone() {
		// The near zone stays at the origin and the far one is moved to x 100, while both boxes
		// lie within three units of the origin.
		Zone near = World.Make<Zone>("Near");
		Zone far = World.Make<Zone>("Far");
		far.transform.position = new Vector3(100, 0, 0);
		Item can = World.ItemPrefab<Item>("Can");
		ItemBox open = MakeBox("open", new Vector3(2, 0, 0));
		ItemBox owned = MakeBox("owned", new Vector3(3, 0, 0), true);
		Wastelander taker = MakeUnit(Vector3.zero);
		Item first = can.Instantiate();
		Item second = can.Instantiate();
		open.PutItem(first);
		owned.PutItem(second);

		// Taking from the box without an owner leaves no warning, so the single warning checked
		// next can only come from the owned box.
		open.TakeItem(first, taker);
		Assert.Empty(near.warnings);
		owned.TakeItem(second, taker);

		Assert.Single(near.warnings);
		// The warning point is the box's position, not the taker's position at the origin.
		Assert.Equal(owned.position, near.warnings[0].point);
		Assert.Empty(far.warnings);
		Assert.Empty(owned.items);
		// Taken items reach the taker's inventory in the order they were taken.
		Assert.Equal(new List<Item> { first, second }, taker.inventory.items);
	}

	[Fact]
	public void AmmoIsCountedSpentAndAnEmptiedStackLeavesTheInventory() {
		GameObject unit = new GameObject("Unit");
		Inventory inventory = unit.AddComponent<Inventory>();
		AmmoController ammoController = unit.AddComponent<AmmoController>();
		// Two pistol stacks of 2 and 3 and one rifle stack of 4 are added. The pistol counts 5
		// rounds and shows "5" as ammoInfo.
		Ammo small = MakeAmmo("Rounds", AmmoType.Pistol, 2).Instantiate() as Ammo;
		inventory.Add(small);
		inventory.Add(MakeAmmo("Box", AmmoType.Pistol, 3).Instantiate());
		inventory.Add(MakeAmmo("Shells", AmmoType.Rifle, 4).Instantiate());
		Weapon pistol = MakePistol().Instantiate() as Weapon;
		inventory.Add(pistol);
		int updates = 0;
		ammoController.onAmmoUpdated += (controller, ammo) => updates++;

		Assert.Equal(5, ammoController.GetAmmoCount(AmmoType.Pistol));
		Assert.True(pistol.isAvailable);
		Assert.Equal("5", pistol.ammoInfo);

		// After two spends the stack of 2 is no longer in the inventory, so a stack spent down to
		// nothing is removed.
		Assert.True(ammoController.SpendAmmo(AmmoType.Pistol));
		Assert.True(ammoController.SpendAmmo(AmmoType.Pistol));
		Assert.DoesNotContain(small, inventory.items);
		// These three spends use up the remaining 3 rounds. The sixth spend then returns false,
		// and the update count of 5 shows it raised no onAmmoUpdated.
		for (int i = 0; i < 3; i++) {
			ammoController.SpendAmmo(AmmoType.Pistol);
		}

		Assert.False(ammoController.SpendAmmo(AmmoType.Pistol));
		Assert.Equal(5, updates);
		Assert.Equal(0, ammoController.GetAmmoCount(AmmoType.Pistol));
		Assert.False(pistol.isAvailable);
		// Spending pistol ammo leaves the rifle stack of 4 untouched.
		Assert.Equal(4, ammoController.GetAmmoCount(AmmoType.Rifle));
	}

	[Fact]
	public void PriceForTradeLeavesOutQuestItems() {
		Inventory inventory = World.Make<Inventory>("Unit");
		Item map = World.ItemPrefab<Item>("Map");
		map.price = 50;
		map.quest = true;
		Item can = World.ItemPrefab<Item>("Can");
		can.price = 5;
		inventory.Add(map.Instantiate());
		inventory.Add(can.Instantiate());

		// GetPrice(false) sums both items, 50 + 5 = 55. GetPrice(true) leaves out the quest map,
		// giving 5.
		Assert.Equal(55, inventory.GetPrice(false));
		Assert.Equal(5, inventory.GetPrice(true));
	}

	[Fact]
	public void LibraryKeepsItemsByPrefabAndAmmoCountAcrossProcesses() {
		Weapon pistol = MakePistol();
		Ammo rounds = MakeAmmo("Rounds", AmmoType.Pistol, 10);
		MakeLibrary(pistol, rounds);
		Ammo spent = rounds.Instantiate() as Ammo;
		// The count is lowered from the prefab's 10 to 7, so the load must restore the saved count
		// rather than the prefab default.
		spent.count = 7;
		ItemLibrary.SaveItems("kept", new List<Item> { pistol.Instantiate(), spent });

		Restart();
		MakeLibrary(pistol, rounds);
		List<Item> items = ItemLibrary.LoadItems("kept");

		Assert.Equal(2, items.Count);
		// Items load in saved order, and each one matches its own prefab and not the other.
		Assert.True(items[0].SameAs(pistol) && !items[0].SameAs(rounds));
		Assert.True(items[1].SameAs(rounds));
		Assert.Equal(7, ((Ammo)items[1]).count);
	}

	[Fact]
	public void BoxItemsAreKeptPerBoxAndReplaceTheSceneContent() {
		Weapon pistol = MakePistol();
		Ammo rounds = MakeAmmo("Rounds", AmmoType.Pistol, 10);
		Item can = World.ItemPrefab<Item>("Can");
		MakeLibrary(pistol, rounds, can);
		ItemBox a = MakeBox("a", Vector3.zero);
		ItemBox b = MakeBox("b", Vector3.one);
		EngineLoop.Step();
		a.PutItem(pistol.Instantiate());
		b.PutItem(rounds.Instantiate());
		b.PutItem(can.Instantiate());
		a.SaveData();
		b.SaveData();

		Restart();
		MakeLibrary(pistol, rounds, can);
		a = MakeBox("a", Vector3.zero);
		b = MakeBox("b", Vector3.one);
		// After the restart a can goes into box a before any step. Two steps later, a holds only
		// the saved pistol and the placed can compares false as a destroyed Unity object, so saved
		// content replaces what the scene put in.
		Item placed = can.Instantiate();
		a.PutItem(placed);
		EngineLoop.Step(2);

		Assert.Single(a.items);
		Assert.True(a.items[0].SameAs(pistol));
		Assert.False(placed);
		Assert.Equal(2, b.items.Count);
		Assert.True(b.items[0].SameAs(rounds) && b.items[1].SameAs(can));
		// Loaded items are parented to their box's transform.
		Assert.Equal(b.transform, b.items[1].transform.parent);
	}

	[Fact]
	public void RecallStorageKeepsWhatWasPutInBeforeItsStartBesideTheSavedItems() {
		Item can = World.ItemPrefab<Item>("Can");
		Item kit = World.ItemPrefab<Item>("Kit");
		MakeLibrary(can, kit);
		// Unlike the ItemBox in the previous test, this box keeps an item put in before its first
		// step. After loading it holds the kit first, then the saved can.
		ItemBox storage = World.Make<RecallStorageBox>("Storage");
		storage.id = "recall";
		storage.PutItem(can.Instantiate());
		storage.SaveData();

		Restart();
		MakeLibrary(can, kit);
		storage = World.Make<RecallStorageBox>("Storage");
		storage.id = "recall";
		storage.PutItem(kit.Instantiate());
		EngineLoop.Step();

		Assert.Equal(2, storage.items.Count);
		Assert.True(storage.items[0].SameAs(kit) && storage.items[1].SameAs(can));
	}

	[Fact]
	public void CarComponentInstalledIsKeptPerPlayer() {
		CarComponent engine = World.ItemPrefab<CarComponent>("Engine");
		CarComponent wheel = World.ItemPrefab<CarComponent>("Wheel");
		// Installing one instance marks the engine prefab installed, and not the wheel. Changing
		// player.id in PlayerPrefs changes the reported state and switching back restores it, so
		// the installed state is read per player id.
		engine.Instantiate().GetComponent<CarComponent>().Install();

		Assert.True(engine.installed);
		Assert.False(wheel.installed);
		PlayerPrefs.SetInt("player.id", 1);
		Assert.False(engine.installed);
		PlayerPrefs.SetInt("player.id", 0);
		Assert.True(engine.installed);
	}
}
