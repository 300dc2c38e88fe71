using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class TimeEngineTests : SceneTest {
	TimeEngine timeEngine;

	static GameObject UnitObject<T>(string name) where T : Unit, new() {
		GameObject go = Prefab.Create(name);
		Add<T>(go);
		Add<Movement>(go);
		Add<NavMeshAgent>(go).speed = 4;
		Add<Inventory>(go);
		Add<AmmoController>(go);
		Add<UnitView>(go);
		Add<MiniMapPoint>(go);
		Add<UnitSoundSystem>(go);
		Add<EmotionSystem>(go);
		Add<FogLogic>(go);
		Add<Target.Messanger>(go);
		Add<ElementInformation>(go);
		return go;
	}

	/// <summary>
	/// A wastelander prefab whose controller holds the given normal behaviour, a passive battle
	/// behaviour and a none behaviour.
	/// </summary>
	static Wastelander WastelanderPrefab<T>(string name) where T : WastelanderBehaviour, new() {
		GameObject go = UnitObject<Wastelander>(name);
		WastelanderController controller = Add<WastelanderController>(go);
		controller.viewpoint = go.transform;
		controller.normalBehaviour = Add<T>(go);
		controller.battleBehaviour = Add<PassiveBattleBehaviour>(go);
		controller.noneBehaviour = Add<NoneBehaviour>(go);
		return go.GetComponent<Wastelander>();
	}

	Wastelander Spawn(Wastelander prefab, Vector3 point) {
		Wastelander wastelander = prefab.Instantiate<Wastelander>(point, Quaternion.identity, prefab.name);
		EngineLoop.Step();
		return wastelander;
	}

	void BuildScene() {
		timeEngine = Add<TimeEngine>(new GameObject("TimeEngine"));
		Add<InteractiveElementController>(new GameObject("InteractiveElementController"));
	}

	static void Walk(Unit unit, Vector3 point) {
		unit.movement.SetUseNavMeshAgent(true);
		unit.movement.Move(point);
		EngineLoop.Step(5);
	}

	static bool IsWalking(Unit unit) {
		Vector3 start = unit.position;
		EngineLoop.Step(5);
		return unit.position != start;
	}

	[Fact]
	public void StageGivesItsBehaviourAndReleasesTheOld() {
		BuildScene();
		Wastelander wastelander = Spawn(WastelanderPrefab<ScoutBehaviour>("scout"), Vector3.zero);
		GameObject beastObject = UnitObject<Beast>("beast");
		BeastController beastController = Add<BeastController>(beastObject);
		beastController.beast = beastObject.GetComponent<Beast>();
		beastController.viewpoint = beastObject.transform;
		beastController.normalBehaviour = Add<BeastBehaviour>(beastObject);
		beastController.battleBehaviour = Add<BeastBehaviour>(beastObject);
		beastController.noneBehaviour = Add<BeastNoneBehaviour>(beastObject);
		Beast beast = beastController.beast.Instantiate<Beast>(Vector3.right, Quaternion.identity, "beast");
		EngineLoop.Step();
		WastelanderController controller = wastelander.controller;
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
		Wastelander scout = Spawn(WastelanderPrefab<ScoutBehaviour>("scout"), Vector3.zero);
		Wastelander runnerPrefab = WastelanderPrefab<RunBehaviour>("runner");
		((RunBehaviour)runnerPrefab.GetComponent<WastelanderController>().normalBehaviour).escapePoint = new Vector3(20, 0, 0);
		Wastelander runner = Spawn(runnerPrefab, Vector3.back);
		Walk(scout, new Vector3(0, 0, 30));
		Assert.True(IsWalking(runner));

		timeEngine.Pause(true);
		Assert.False(IsWalking(scout));
		Assert.False(IsWalking(runner));

		timeEngine.Pause(false);
		EngineLoop.Step(20);
		Assert.True(IsWalking(runner));

		// A runner is removed on sleep; the scout stays.
		timeEngine.Sleep(true);
		EngineLoop.Step();
		Assert.True(runner == null);
		Assert.False(scout == null);
	}

	[Fact]
	public void ControllerRegisteredLaterStartsInTheCurrentStage() {
		BuildScene();
		timeEngine.SetStage(TimeEngine.Stage.Battle);
		Wastelander fighter = Spawn(WastelanderPrefab<ScoutBehaviour>("fighter"), Vector3.zero);
		Assert.Same(fighter.controller.battleBehaviour, fighter.controller.activeBehaviour);
		Assert.True(fighter.inCover);

		timeEngine.SetStage(TimeEngine.Stage.CutScene);
		Wastelander watcher = Spawn(WastelanderPrefab<ScoutBehaviour>("watcher"), Vector3.right);
		Assert.Same(watcher.controller.noneBehaviour, watcher.controller.activeBehaviour);
	}
}
