/*
 * Checks how TimeEngine stages, pause and sleep reach unit controllers: each test builds a scene
 * holding a TimeEngine and an InteractiveElementController, spawns units, switches the engine
 * state and then checks which behaviour each controller has active and whether the units still
 * move. The helpers step the engine loop so that movement can be measured between frames.
 */
using UnityEngine;
using Xunit;

public class TimeEngineTests : SceneTest {
	TimeEngine timeEngine;

	/// <summary>
	/// Instantiates the prefab at the point and runs one engine step before returning the new
	/// wastelander.
	/// </summary>
	Wastelander Spawn(Wastelander prefab, Vector3 point) {
		Wastelander wastelander = prefab.Instantiate<Wastelander>(point, Quaternion.identity, prefab.name);
		EngineLoop.Step();
		return wastelander;
	}

	void BuildScene() {
		timeEngine = World.Make<TimeEngine>("TimeEngine");
		World.Make<InteractiveElementController>("InteractiveElementController");
	}

	/// <summary>
	/// Turns on the nav mesh agent before ordering the move, then runs five steps so the unit is
	/// already under way when the caller checks it.
	/// </summary>
	static void Walk(Unit unit, Vector3 point) {
		unit.movement.SetUseNavMeshAgent(true);
		unit.movement.Move(point);
		EngineLoop.Step(5);
	}

	/// <summary>
	/// Treats any change of position across five engine steps as walking, so a unit that is pushed
	/// or slides also counts.
	/// </summary>
	static bool IsWalking(Unit unit) {
		Vector3 start = unit.position;
		EngineLoop.Step(5);
		return unit.position != start;
	}

	[Fact]
	public void StageGivesItsBehaviourAndReleasesTheOld() {
		BuildScene();
		Wastelander wastelander = Spawn(World.WastelanderPrefab<ScoutBehaviour>("scout"), Vector3.zero);
		// Gives the beast prefab its controller and all three behaviours before instantiating it,
		// so the copy at Vector3.right comes with the whole set.
		GameObject beastObject = World.UnitPrefab<Beast>("beast").gameObject;
		BeastController beastController = Add<BeastController>(beastObject);
		beastController.beast = beastObject.GetComponent<Beast>();
		beastController.viewpoint = beastObject.transform;
		beastController.normalBehaviour = Add<BeastBehaviour>(beastObject);
		beastController.battleBehaviour = Add<BeastBehaviour>(beastObject);
		beastController.noneBehaviour = Add<BeastNoneBehaviour>(beastObject);
		Beast beast = beastController.beast.Instantiate<Beast>(Vector3.right, Quaternion.identity, "beast");
		EngineLoop.Step();
		WastelanderController controller = wastelander.controller;
		// Before any stage is set, the controller starts on its none behaviour.
		Assert.Same(controller.noneBehaviour, controller.activeBehaviour);

		timeEngine.SetStage(TimeEngine.Stage.Normal);
		Assert.Same(controller.normalBehaviour, controller.activeBehaviour);
		Assert.Same(beast.controller.normalBehaviour, beast.controller.activeBehaviour);
		Walk(wastelander, new Vector3(0, 0, 30));
		Walk(beast, new Vector3(1, 0, 30));
		Assert.True(IsWalking(wastelander) && IsWalking(beast));

		// NoneBehaviour and BeastNoneBehaviour stop the units.
		timeEngine.SetStage(TimeEngine.Stage.None);
		Assert.Same(controller.noneBehaviour, controller.activeBehaviour);
		Assert.Same(beast.controller.noneBehaviour, beast.controller.activeBehaviour);
		Assert.False(IsWalking(wastelander));
		Assert.False(IsWalking(beast));

		// The passive battle behaviour takes cover; released for Normal, it leaves it.
		timeEngine.SetStage(TimeEngine.Stage.Battle);
		// The passive battle behaviour puts the wastelander in cover as soon as the Battle stage
		// is set.
		Assert.Same(controller.battleBehaviour, controller.activeBehaviour);
		Assert.True(wastelander.inCover);
		timeEngine.SetStage(TimeEngine.Stage.Normal);
		Assert.Same(controller.normalBehaviour, controller.activeBehaviour);
		Assert.False(wastelander.inCover);
	}

	[Fact]
	public void PauseAndSleepReachTheBehaviours() {
		BuildScene();
		timeEngine.SetStage(TimeEngine.Stage.Normal);
		Wastelander scout = Spawn(World.WastelanderPrefab<ScoutBehaviour>("scout"), Vector3.zero);
		Wastelander runnerPrefab = World.WastelanderPrefab<RunBehaviour>("runner");
		((RunBehaviour)runnerPrefab.GetComponent<WastelanderController>().normalBehaviour).escapePoint = new Vector3(20, 0, 0);
		Wastelander runner = Spawn(runnerPrefab, Vector3.back);
		Walk(scout, new Vector3(0, 0, 30));
		Assert.True(IsWalking(runner));

		timeEngine.Pause(true);
		Assert.False(IsWalking(scout));
		Assert.False(IsWalking(runner));

		timeEngine.Pause(false);
		// Twenty steps after unpausing give the runner time to resume heading for its escape point
		// before movement is measured again.
		EngineLoop.Step(20);
		Assert.True(IsWalking(runner));

		// A runner is removed on sleep; the scout stays.
		timeEngine.Sleep(true);
		// The runner is only gone after the next step, which is when Unity's overloaded == reports
		// the destroyed object as null.
		EngineLoop.Step();
		Assert.True(runner == null);
		Assert.False(scout == null);
	}

	[Fact]
	public void ControllerRegisteredLaterStartsInTheCurrentStage() {
		BuildScene();
		// The stage is set before the fighter spawns, so the test only passes if a controller that
		// registers later picks up the current stage.
		timeEngine.SetStage(TimeEngine.Stage.Battle);
		Wastelander fighter = Spawn(World.WastelanderPrefab<ScoutBehaviour>("fighter"), Vector3.zero);
		Assert.Same(fighter.controller.battleBehaviour, fighter.controller.activeBehaviour);
		Assert.True(fighter.inCover);

		// The CutScene stage gives a newly spawned controller its none behaviour.
		timeEngine.SetStage(TimeEngine.Stage.CutScene);
		Wastelander watcher = Spawn(World.WastelanderPrefab<ScoutBehaviour>("watcher"), Vector3.right);
		Assert.Same(watcher.controller.noneBehaviour, watcher.controller.activeBehaviour);
	}
}
