/*
 * Each test builds a battle with Battle, then acts through taps, element taps, HUD buttons and the
 * aim dialog, advancing time with EngineLoop. It then checks the stage state, the hero's position
 * and the action-point bar string. Bar reads one digit per segment: planning a move of n path
 * points turns the last n segments to 3, and carrying it out turns them to 2. The fields hold the
 * current battle's objects, which Battle sets and the calling test then uses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's battle turn, driven through the player's controller and the HUD as a user would.
/// </summary>
public class PlayerTurnTests : SceneTest {
	Player player;
	PlayerController controller;
	PlayerBattleStage stage;
	HUD hud;
	Hero hero;
	Wastelander foe;

	/// <summary>
	/// Instantiates the prefab, adds the copy to the unit, and returns that copy cast to T.
	/// </summary>
	static T Give<T>(Unit unit, T prefab) where T : Item {
		T item = (T)prefab.Instantiate();
		unit.AddItem(item);
		return item;
	}

	/// <summary>
	/// With 0 rounds no ammo stack is given at all, which the no-ammo test relies on. The ammo is
	/// given before the pistol.
	/// </summary>
	static RangeWeapon Pistol(Unit unit, int rounds) {
		RangeWeapon pistol = (RangeWeapon)World.WeaponPrefab<RangeWeapon>("Pistol", 6, 3, 30);
		pistol.weaponType = WeaponType.Pistol;
		Ammo ammo = World.ItemPrefab<Ammo>("Rounds");
		ammo.count = rounds;
		if (rounds > 0) Give(unit, ammo);
		return Give(unit, pistol);
	}

	/// <summary>
	/// A game scene whose hero holds a pistol, a hostile bandit with a pistol at foeAt, and the
	/// battle started by the hero's attack; the player's first turn has begun.
	/// </summary>
	void Battle(Vector3 foeAt, int points = 8, int rounds = 10, System.Action scene = null) {
		World.StartGameSession();
		// Action points and the optional scene builder are applied inside BuildGame, so walls and
		// covers exist before the first step.
		player = World.BuildGame(scenario => {
			scenario.player.actionPoints = points;
			if (scene != null) scene();
		});
		EngineLoop.Step();
		controller = player.controller;
		stage = controller.battleStage;
		hero = player.hero;
		hud = UIController.Find<HUD>();
		// Eight plain indicators with empty state lists replace the bar's segments, so Bar always
		// yields eight digits.
		hud.actionPointsBar.elements = Enumerable.Range(0, 8).Select(i => World.Make<UIIndicator>("Point")).ToArray();
		foreach (UIIndicator element in hud.actionPointsBar.elements) element.states = new List<UIElement>();
		hero.EquipWeapon(Pistol(hero, rounds));

		// The bandit prefab gets loyalty -1, fists as its default weapon, and a battle behaviour
		// with aggro distance 15. One ProBattleLogic fills both logic slots.
		Wastelander prefab = World.UnitPrefab<Wastelander>("Bandit");
		prefab.loyalty = -1;
		prefab.defaultWeapon = World.WeaponPrefab<Weapon>("Fists", 1, 2, 5);
		BattleBehaviour battle = prefab.gameObject.AddComponent<BattleBehaviour>();
		battle.aggroDistance = 15;
		battle.proBattleLogic = battle.survivalBattleLogic = prefab.gameObject.AddComponent<ProBattleLogic>();
		World.WastelanderPrefab("Bandit", prefab.gameObject.AddComponent<ScoutBehaviour>(), battle);
		foe = prefab.Instantiate<Wastelander>(foeAt, Quaternion.identity, "bandit");
		// The foe also carries a pistol with 10 rounds.
		Pistol(foe, 10);
		EngineLoop.Step();
		controller.Attack(foe);
		EngineLoop.Step();
	}

	/// <summary>
	/// The bar's segments: 0 hidden, 1 active, 2 spent, 3 marked as the cost of the planned action.
	/// </summary>
	string Bar() {
		// Segment states are joined in bar order, e.g. "11111333".
		return string.Concat(hud.actionPointsBar.elements.Select(element => element.state));
	}

	static bool At(Vector3 point, Vector3 position) {
		return Vector3.Distance(point, position) < 0.01f;
	}

	RallyPoint rallyPoint {
		// This is the first RallyPoint registered with the InteractiveElementController. Tapping
		// it carries out the planned move.
		get { return InteractiveElementController.Find().GetElements<RallyPoint>()[0]; }
	}

	[Fact]
	public void TapOnTheGroundShowsThePathAndTheRallyPointWalksItOnePointAStep() {
		Battle(new Vector3(0, 0, 8));
		Assert.Equal("11111111", Bar());

		List<Vector3> path = Map.Find().GetPath(hero.position, new Vector3(3, 0, 0));
		controller.OnTap(new Vector3(3, 0, 0));
		// The cursor marks match the map's path exactly. With a three-point path, for example, the
		// bar reads "11111333".
		Assert.Equal(path, controller.cursor.marks.Select(mark => mark.position));
		Assert.Equal(new string('1', 8 - path.Count) + new string('3', path.Count), Bar());

		controller.OnElementTap(rallyPoint);
		// Partway through the walk one point has been spent: the state is Move and the last
		// segment is 2, once planned 3s are read as 1.
		EngineLoop.Run(0.6f);
		Assert.Equal(PlayerBattleStage.State.Move, stage.state);
		Assert.Equal("11111112", Bar().Replace('3', '1'));
		EngineLoop.Run(3);

		Assert.True(At(path.Last(), hero.position));
		Assert.Equal(PlayerBattleStage.State.Ready, stage.state);
		// At the path's end the turn is Ready again, the planned segments are all spent, and no
		// marks remain.
		Assert.Equal(new string('1', 8 - path.Count) + new string('2', path.Count), Bar());
		Assert.Empty(controller.cursor.marks);
	}

	[Fact]
	public void RallyPointSaysWhenTheHeroIsTooHeavyOrHasNoPointsLeft() {
		// Two action points, and a load one unit over maxWeight.
		Battle(new Vector3(0, 0, 8), 2);
		Item load = World.ItemPrefab<Item>("Load");
		load.weight = player.maxWeight + 1;
		load = Give(hero, load);
		List<Vector3> path = Map.Find().GetPath(hero.position, new Vector3(3, 0, 0));
		controller.OnTap(new Vector3(3, 0, 0));

		controller.OnElementTap(rallyPoint);
		// The hero only says "too heavy" and stays at the origin.
		EngineLoop.Run(1);
		Assert.Equal("I'm too heavy.", hero.dialogView.text);
		Assert.Equal(Vector3.zero, hero.position);

		hero.RemoveItem(load);
		controller.OnElementTap(rallyPoint);
		EngineLoop.Run(3);
		// With the load gone the hero gets as far as path[1] before both points are used. The bar
		// shows 22, and the six segments beyond the two points are hidden as 0.
		Assert.True(At(path[1], hero.position));
		Assert.Equal("22000000", Bar());

		// With no points left, a new plan only gets the "not enough points" line and the hero does
		// not move.
		controller.OnTap(new Vector3(3, 0, 0));
		controller.OnElementTap(rallyPoint);
		Assert.Equal("I don't have enough points.", hero.dialogView.text);
		Assert.True(At(path[1], hero.position));
	}

	[Fact]
	public void TapOnAFarEnemySelectsItAndASecondTapWalksIntoRangeAndOpensTheAimDialog() {
		Battle(new Vector3(10, 0, 0));
		List<Vector3> path = Map.Find().GetPathToTarget(hero.position, foe.position, hero.weapon.range);

		controller.OnElementTap(foe);
		Assert.Same(foe, controller.cursor.selectedElement);
		Assert.Equal(path.Count, controller.cursor.marks.Count);
		// With eight points the bar is 5 - n active segments, three 3s for the shot and n 3s for
		// the path. For n = 2 that gives "11133333", so the shot costs 3.
		Assert.Equal(new string('1', 5 - path.Count) + "333" + new string('3', path.Count), Bar());

		// A second tap on the selected foe walks the path and opens the aim dialog, whose first
		// hit chance uses skill 0.
		controller.OnElementTap(foe);
		EngineLoop.Run(4);

		Assert.True(At(path.Last(), hero.position));
		Assert.True(hud.aimDialog.show);
		Assert.Same(foe, hud.aimDialog.target);
		Assert.Equal(hero.weapon.GetHitChance(hero.position, foe, 0), hud.aimDialog.hitChance);
		Assert.Equal(PlayerBattleStage.State.Aim, stage.state);
	}

	[Fact]
	public void AimedShotSpendsPointsAndAmmoImprovesTheSkillAndRaisesTheBonusForTheNextShot() {
		Battle(new Vector3(4, 0, 0), 8, 2);
		controller.OnElementTap(foe);
		// The foe is already in range, so only the shot's three points are marked.
		Assert.Equal("11111333", Bar());
		controller.OnElementTap(foe);
		float first = hud.aimDialog.hitChance;
		Assert.Equal(hero.weapon.GetHitChance(hero.position, foe, 0), first);

		// Choosing a part fires at once: the dialog closes, three points are spent, the ammo shown
		// drops from 2 to 1, and the pistol skill rises above zero.
		hud.aimDialog.SelectPart(0);
		Assert.False(hud.aimDialog.show);
		Assert.Equal(PlayerBattleStage.State.Attack, stage.state);
		Assert.Equal("11111222", Bar());
		Assert.Equal("1", hud.weaponInfo);
		float skill = player.GetWeaponSkill(WeaponType.Pistol);
		Assert.True(skill > 0);
		EngineLoop.Run(1);
		Assert.Equal(PlayerBattleStage.State.Ready, stage.state);

		controller.OnElementTap(foe);
		controller.OnElementTap(foe);
		// The next aim uses the improved skill plus a 0.15 bonus.
		Assert.Equal(hero.weapon.GetHitChance(hero.position, foe, skill) + 0.15f, hud.aimDialog.hitChance, 4);
		hud.aimDialog.SelectPart(1);
		EngineLoop.Run(1);

		// The two points left are fewer than the shot's three, so the third aim is refused and the
		// dialog stays closed.
		controller.OnElementTap(foe);
		controller.OnElementTap(foe);
		Assert.Equal("I don't have enough points.", hero.dialogView.text);
		Assert.False(hud.aimDialog.show);
	}

	[Fact]
	public void ShotWithoutAmmoSaysSo() {
		// With 0 rounds the aim dialog gets no target and the bar keeps the planned 3s.
		Battle(new Vector3(4, 0, 0), 8, 0);
		controller.OnElementTap(foe);
		controller.OnElementTap(foe);

		Assert.Equal("I don't have enough ammo.", hero.dialogView.text);
		Assert.Null(hud.aimDialog.target);
		Assert.Equal("11111333", Bar());
	}

	[Fact]
	public void KillShowsTheExperienceGainedAndTheBattleEndsInVictory() {
		Battle(new Vector3(2, 0, 0));
		// Accuracy 1, no range penalty and damage equal to the foe's max health make the first
		// shot a kill.
		hero.weapon.accuracy = 1;
		hero.weapon.rangePenalty = 0;
		hero.weapon.damage = new Interval(foe.maxHealth, foe.maxHealth);
		// The messanger is taken before the shot, so its messages can still be read once the foe
		// is dead.
		Target.Messanger messanger = foe.messanger;
		controller.OnElementTap(foe);
		controller.OnElementTap(foe);

		hud.aimDialog.SelectPart(0);

		Assert.False(foe.alive);
		Assert.Equal("XP +10", messanger.messages.Single().text);
		EngineLoop.Run(1);
		// The action button ends the turn. Three steps later the time engine is back in Normal and
		// the HUD shows "Victory!".
		hud.actionButton.Click();
		EngineLoop.Step(3);
		Assert.Equal(TimeEngine.Stage.Normal, TimeEngine.Find().stage);
		Assert.Equal("Victory!", hud.messageView.message);
	}

	[Fact]
	public void GrenadeIsAimedWithOneTapThrownWithASecondAndCancelledWithTheActionButton() {
		Battle(new Vector3(4, 0, 0));
		Grenade prefab = (Grenade)World.WeaponPrefab<Grenade>("Grenade", 8, 0, 40);
		prefab.weaponType = WeaponType.Grenade;
		// The grenade costs 4 points and has an explosion range of 2.
		prefab.usePoints = 4;
		prefab.explosionRange = 2;
		Grenade grenade = Give(hero, prefab);
		Weapon pistol = hero.weapon;

		// Selecting the grenade switches the action button to Cancel and marks its 4 points. A
		// ground tap then aims it, with the estimate at skill 0.
		Assert.True(controller.UseGrenade(grenade));
		Assert.Equal(HUD.ActionType.Cancel, hud.actionType);
		Assert.Equal("11113333", Bar());
		controller.OnTap(new Vector3(3, 0, 3));
		Assert.True(stage.grenadeAimSystem.aimed);
		Assert.Equal(grenade.GetEstimateHitChance(hero.position, new Vector3(3, 0, 3), 0), stage.grenadeAimSystem.hitChance);

		// Cancel returns to Ready with FinishTurn, hides the aim, keeps the pistol equipped and
		// spends nothing.
		hud.actionButton.Click();
		Assert.Equal(PlayerBattleStage.State.Ready, stage.state);
		Assert.Equal(HUD.ActionType.FinishTurn, hud.actionType);
		Assert.False(stage.grenadeAimSystem.visible);
		Assert.Same(pistol, hero.weapon);
		Assert.Equal("11111111", Bar());

		// Reselecting the grenade and tapping the foe twice throws it. This spends 4 points,
		// damages the foe, removes the grenade from the inventory and raises the grenade skill,
		// and afterwards the pistol is equipped again.
		controller.UseGrenade(grenade);
		controller.OnElementTap(foe);
		controller.OnElementTap(foe);

		Assert.Equal("11112222", Bar());
		Assert.True(foe.healthCondition < foe.maxHealth);
		Assert.DoesNotContain(grenade, hero.inventory.items);
		Assert.True(player.GetWeaponSkill(WeaponType.Grenade) > 0);
		EngineLoop.Run(1);
		Assert.Equal(PlayerBattleStage.State.Ready, stage.state);
		Assert.Same(pistol, hero.weapon);
	}

	[Fact]
	public void UsingAnItemSpendsItsPointsWhileTheyLast() {
		Battle(new Vector3(4, 0, 0), 4);
		Item prefab = World.ItemPrefab<MedKit>("MedKit");
		// Four points and a cost of 3 per kit mean only one use fits.
		prefab.usePoints = 3;
		Item medKit = Give(hero, prefab), second = Give(hero, prefab);
		InventoryScreen screen = World.Make<InventoryScreen>("Inventory");

		controller.OnInventoryItemSelect(screen, medKit);
		Assert.True(screen.usable);
		Assert.True(controller.UseInventoryItem(medKit));
		// The first use spends 3 of the 4 points, and the used kit leaves the inventory.
		Assert.Equal("12220000", Bar());
		Assert.Equal(new[] { second }, hero.inventory.GetItems<MedKit>());

		// The single point left is below 3, so the screen marks the second kit unusable and it
		// stays in the inventory.
		controller.OnInventoryItemSelect(screen, second);
		Assert.False(screen.usable);
		Assert.False(controller.UseInventoryItem(second));
		Assert.Contains(second, hero.inventory.items);
	}

	[Fact]
	public void CoverAtTheTappedPointIsMarkedAndTheHeroIsInCoverAfterWalkingThere() {
		ObstacleCover cover = null;
		Battle(new Vector3(0, 0, 8), 8, 10, () => {
			// A wall across x just above the cover point at z 2.5, with the cover bound to it.
			Obstacle wall = World.Wall(new Vector3(0, 0, 3.6f), new Vector3(2, 1, 0.5f));
			cover = World.Point<ObstacleCover>("Cover", 0, 2.5f);
			cover.obstacle = wall;
		});
		Assert.False(hero.inCover);

		// Tapping the cover's own point marks that cover, and after walking there the hero is in
		// cover.
		controller.OnTap(cover.position);
		Assert.Equal(new[] { cover }, stage.coverMarkSystem.marked);
		controller.OnElementTap(rallyPoint);
		EngineLoop.Run(3);
		Assert.True(hero.inCover);

		// A move to (2, 0, 0) clears the mark, and the walk takes the hero out of cover.
		controller.OnTap(new Vector3(2, 0, 0));
		Assert.Empty(stage.coverMarkSystem.marked);
		controller.OnElementTap(rallyPoint);
		EngineLoop.Run(3);
		Assert.False(hero.inCover);
	}

	[Fact]
	public void HudButtonsReachTheStageAndTheActionButtonEndsTheTurn() {
		Battle(new Vector3(0, 0, 8));
		// A default view with four state slots is attached, so the disabled state can be checked.
		UIDefaultButtonView view = hud.actionButton.gameObject.AddComponent<UIDefaultButtonView>();
		for (int i = 0; i < 4; i++) view.states[i] = World.Make<UIElement>("Slot" + i, view);
		hud.actionButton.view = view;
		hud.actionButton.show = true;
		controller.OnElementTap(foe);
		Assert.Same(foe, controller.cursor.selectedElement);
		// The menu button clears the selection along with its planned 3s.
		hud.menuButton.Click();
		Assert.Null(controller.cursor.selectedElement);
		Assert.Equal("11111111", Bar());
		controller.OnTap(new Vector3(2, 0, 0));
		controller.OnElementTap(rallyPoint);
		EngineLoop.Run(2);

		// Ending the turn sets the state to None, hides the bar and disables the button, and the
		// disabled view shows a second later.
		hud.actionButton.Click();
		Assert.Equal(PlayerBattleStage.State.None, stage.state);
		Assert.True(hud.actionPointsBar.hidden && hud.actionButton.disable);
		EngineLoop.Run(1);
		Assert.True(view.states[(int)UIDefaultButtonView.State.Disabled].show);

		// Ten seconds later the battle is still on and the player's turn is Ready with a full bar.
		EngineLoop.Run(10);
		Assert.Equal(TimeEngine.Stage.Battle, TimeEngine.Find().stage);
		Assert.Equal(PlayerBattleStage.State.Ready, stage.state);
		Assert.Equal("11111111", Bar());
	}

	[Fact]
	public void TapOnAWallShowsTheFailMarkAndTheTurnStillEnds() {
		// A 2 by 2 wall is centred on the point that is tapped next.
		Battle(new Vector3(0, 0, 8), scene: () => World.Wall(new Vector3(3, 0, 0), Vector3.one * 2));
		controller.OnTap(new Vector3(3, 0, 0));
		Assert.True(controller.cursor.failMark.visible);

		// The turn can still be ended, and when it comes back the fail mark is hidden.
		hud.actionButton.Click();
		EngineLoop.Run(10);
		Assert.Equal(PlayerBattleStage.State.Ready, stage.state);
		Assert.False(controller.cursor.failMark.visible);
	}

	[Fact]
	public void PathInTheFirstRoundGoesRoundTheEnemysCell() {
		Battle(new Vector3(3.5f, 0, 0));
		controller.OnTap(new Vector3(6, 0, 0));
		Assert.NotEmpty(controller.cursor.marks);
		// No planned mark lies within 0.5 of the foe, so the path avoids its cell.
		Assert.DoesNotContain(controller.cursor.marks, mark => Vector3.Distance(foe.position, mark.position) < 0.5f);
	}
}
