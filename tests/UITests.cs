/*
 * Exercises the UI layer together with the sprite, pool and cursor helpers: navigation push and
 * pop with the appearance callbacks, show passed down through containers and indicators, button
 * view states, sprite meshes and animation, pooled objects, spawn spots, the path cursor, the
 * action points bar and dialog lines. Most tests build their objects with World.Make and then read
 * show flags, mesh data or positions. The time-based tests move the clock forward with
 * EngineLoop.Run or Step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UITests : SceneTest {
	/// <summary>
	/// Records every appearance callback together with the show value it had at that moment, so the
	/// tests can check both the order of the calls and when show flips.
	/// </summary>
	class LoggedScreen : UIController {
		public List<string> log = new List<string>();
		public override void ViewWillAppear() { log.Add("willAppear " + show); }
		public override void ViewDidAppear() { log.Add("didAppear " + show); }
		public override void ViewWillDisappear() { log.Add("willDisappear " + show); }
		public override void ViewDidDisappear() { log.Add("didDisappear " + show); }
	}

	LoggedScreen MakeScreen(string name) {
		var screen = World.Make<LoggedScreen>(name);
		// The view starts hidden so that the first push has to reveal it.
		screen.view = World.Make<UIElement>(name + "View", screen);
		screen.view.show = false;
		return screen;
	}

	[Fact]
	public void NavigationPushHidesThePreviousAndPopRevealsIt() {
		var nav = World.Make<UINavigationController>("Nav");
		LoggedScreen a = MakeScreen("A"), b = MakeScreen("B");
		nav.Push(a);
		nav.Push(b);
		// The log has the screen hidden in willAppear and shown in didAppear, then shown in
		// willDisappear and hidden in didDisappear, so show flips between each will and did pair.
		Assert.Equal(new[] { "willAppear False", "didAppear True", "willDisappear True", "didDisappear False" }, a.log);
		Assert.False(a.show);
		Assert.True(b.show);
		Assert.Same(nav, b.rootControler);
		a.log.Clear();
		// Popping hides b and clears its root controller, and a gets only the appear pair of
		// callbacks.
		nav.Pop();
		Assert.False(b.show);
		Assert.Null(b.rootControler);
		Assert.Equal(new[] { "willAppear False", "didAppear True" }, a.log);
		Assert.Same(a, nav.activeController);
	}

	[Fact]
	public void ContainerPassesShowToItsChildren() {
		var container = World.Make<UIContainer>("Panel");
		var first = World.Make<UIElement>("First", container);
		// The indicator sits inside the container and has a state slot of its own, so this checks
		// that show goes down two levels.
		var second = World.Make<UIIndicator>("Second", container);
		second.states = new List<UIElement> { World.Make<UIElement>("Slot", second) };
		container.show = false;
		Assert.False(first.show || second.show || second.states[0].show);
		container.show = true;
		Assert.True(first.show && second.show && second.states[0].show);
	}

	[Fact]
	public void IndicatorShowsOnlyItsCurrentState() {
		var indicator = World.Make<UIIndicator>("Indicator");
		indicator.states = new List<UIElement>();
		for (int i = 0; i < 3; i++) indicator.states.Add(World.Make<UIElement>("State" + i, indicator));
		indicator.SetState(1);
		Assert.Equal(new[] { false, true, false }, indicator.states.ConvertAll(s => s.show));
		// A state set while the indicator is hidden stays hidden, and it is revealed only once the
		// indicator is shown again.
		indicator.show = false;
		indicator.SetState(2);
		Assert.DoesNotContain(true, indicator.states.ConvertAll(s => s.show));
		indicator.show = true;
		Assert.Equal(new[] { false, false, true }, indicator.states.ConvertAll(s => s.show));
	}

	[Fact]
	public void DefaultButtonViewShowsTheSlotOfTheButtonState() {
		var button = World.Make<UIButton>("Button");
		var view = button.gameObject.AddComponent<UIDefaultButtonView>();
		// Each slot of the view's four-entry states array gets its own element, and shown returns
		// the index of the first visible slot, or -1 if none is visible.
		for (int i = 0; i < 4; i++) view.states[i] = World.Make<UIElement>("Slot" + i, button);
		button.view = view;
		int clicks = 0, focuses = 0;
		bool pressedWhileClicked = false;
		// Records whether slot 1 is visible while onClicked is running.
		button.onClicked += b => { clicks++; pressedWhileClicked = view.states[1].show; };
		button.onFocused += b => focuses++;
		System.Func<int> shown = () => System.Array.FindIndex(view.states, s => s.show);

		button.disable = true;
		button.show = true;
		Assert.Equal((int)UIDefaultButtonView.State.Disabled, shown());
		// A click on a disabled button raises no onClicked, so clicks stays at 0.
		button.Click();
		Assert.Equal(0, clicks);
		button.disable = false;
		button.Focus();
		Assert.Equal((int)UIDefaultButtonView.State.Selected, shown());
		button.Click();
		Assert.True(pressedWhileClicked);
		Assert.Equal((int)UIDefaultButtonView.State.Normal, shown());
		// One focus and one click after enabling give exactly one event of each.
		Assert.Equal(new[] { 1, 1 }, new[] { clicks, focuses });
	}

	[Fact]
	public void SpriteIsAQuadChangedInPlace() {
		// Size 2 gives a flat quad in the XZ plane from -1 to 1 on both axes, that is half the
		// size either way from the centre.
		var sprite = Sprite.Create(null, 2);
		var mesh = sprite.GetComponent<MeshFilter>().mesh;
		Assert.True(mesh.vertices[0] == new Vector3(-1, 0, -1) && mesh.vertices[2] == new Vector3(1, 0, 1));
		sprite.SetFrame(3);
		sprite.SetSize(4);
		sprite.SetColor(Color.red);
		// Frame, size and colour all write into the same Mesh instance and never replace it.
		Assert.Same(mesh, sprite.GetComponent<MeshFilter>().mesh);
		// Frame 3 maps to the UV quarter from 0.5 to 1 on both axes, and size 4 moves the corner
		// out to 2.
		Assert.Equal(new[] { new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1), new Vector2(1, 1), new Vector2(1, 0.5f) }, mesh.uv);
		Assert.True(mesh.vertices[2] == new Vector3(2, 0, 2));
		Assert.All(mesh.colors, c => Assert.True(c == Color.red));
	}

	[Fact]
	public void SpriteAnimationPlaysScaleAndColourThenResets() {
		var sprite = Sprite.Create(null);
		var animation = World.Make<SpriteAnimation>("Animation");
		// The scale falls linearly from 2 to 1 and the alpha rises from 0 to 1 over one second, so
		// at half a second the scale should be 1.5 and the alpha 0.5.
		animation.scaleCurve = AnimationCurve.Linear(0, 2, 1, 1);
		animation.alphaCurve = AnimationCurve.Linear(0, 0, 1, 1);
		animation.animationTime = 1;
		var colors = sprite.GetComponent<MeshFilter>().mesh.colors;
		animation.Play(sprite);
		Assert.True(sprite.localScale == Vector3.one * 2);
		Assert.Equal(animation.firstColor, colors[0]);
		EngineLoop.Run(0.5f);
		Assert.Equal(1.5f, sprite.localScale.x, 2);
		Assert.Equal(0.5f, colors[0].a, 2);
		// Reset puts the scale back to one and the colour back to white, and it detaches the
		// sprite.
		animation.Reset();
		Assert.True(sprite.localScale == Vector3.one && colors[0] == Color.white);
		Assert.Null(animation.sprite);
	}

	[Fact]
	public void PoolReusesObjectsByNameAfterTheBufferPreCreatesThem() {
		World.Make<SceneResources>("Resources");
		var prefab = Prefab.Create("Mark");
		var buffer = World.Make<BufferingElements>("Buffer");
		buffer.elements = new[] { prefab };
		buffer.count = 3;
		// One step lets the buffer create three inactive copies of the prefab in the pool.
		EngineLoop.Step(1);
		var popped = new List<GameObject>();
		for (int i = 0; i < 4; i++) popped.Add(SceneResources.Pop(prefab, Vector3.one * i, Quaternion.identity));
		// The first three pops reuse the buffered copies and stay inactive, while the fourth has
		// to be newly made and comes out active.
		Assert.Equal(new[] { false, false, false, true }, popped.ConvertAll(p => p.activeSelf));
		Assert.All(popped, p => Assert.Equal("Mark", p.name));
		Assert.True(popped[2].transform.position == Vector3.one * 2);
		popped[3].SetActive(false);
		SceneResources.Push(popped[3]);
		// An object that is pushed back is the next one popped for the same prefab.
		Assert.Same(popped[3], SceneResources.Pop(prefab, Vector3.zero, Quaternion.identity));
	}

	[Fact]
	public void SpawnSpotPlacesACopyUnderItWithARandomYaw() {
		var spot = World.Make<SpawnSpot>("Spot");
		spot.transform.position = new Vector3(1, 0, 2);
		spot.randomRotate = true;
		spot.randomAngle = new Vector3(0, 180, 0);
		// Seeding twice with 7 makes the value read here equal to the first value the spot draws,
		// so the expected yaw is 180 times that value.
		UnityEngine.Random.InitState(7);
		float value = UnityEngine.Random.value;
		UnityEngine.Random.InitState(7);
		var item = spot.InstantiateObject(Prefab.Create("Car"));
		Assert.Same(spot.transform, item.transform.parent);
		Assert.True(item.transform.position == new Vector3(1, 0, 2));
		Assert.True(item.transform.rotation == Quaternion.Euler(0, 180 * value, 0));
	}

	PlayerCursor MakeCursor() {
		World.Make<SceneResources>("Resources");
		return World.Cursor();
	}

	[Fact]
	public void CursorMarksThePathAndTakesStepsAway() {
		var cursor = MakeCursor();
		var path = new List<Vector3> { Vector3.right, Vector3.right * 2, Vector3.right * 3, Vector3.right * 4 };
		// With 2 as the second argument, the first two marks get frame 0 and the rest get frame 1.
		cursor.ShowPath(path, 2);
		Assert.Equal(new[] { 0, 0, 1, 1 }, cursor.marks.ConvertAll(m => m.frame));
		Assert.True(cursor.marks[3].position == path[3]);
		var first = cursor.marks[0];
		// RemoveSprite deactivates the front mark and shifts the remaining marks forward, so mark
		// 0 now stands on path[1].
		cursor.RemoveSprite();
		Assert.False(first.gameObject.activeSelf);
		Assert.True(cursor.marks[0].position == path[1]);
		// The next ShowPath takes the deactivated mark back from the pool and reactivates it with
		// the new frame and position.
		cursor.ShowPath(new List<Vector3> { Vector3.forward }, 0);
		Assert.Same(first, cursor.marks[0]);
		Assert.True(first.gameObject.activeSelf && first.frame == 1 && first.position == Vector3.forward);
	}

	[Fact]
	public void CursorSelectsATargetShowsFailsAndReleasesAll() {
		var cursor = MakeCursor();
		World.Make<InteractiveElementController>("Elements");
		var target = World.Make<Target>("Bandit");
		target.transform.position = new Vector3(3, 0, 3);
		cursor.SelectTarget(target, Vector3.up, new Vector3(2, 1, 0), "Bandit", 7, 2, new List<Vector3> { Vector3.one }, 1);
		// The selection sits at the target's position plus the offset, so (3,0,3) plus up gives
		// (3,1,3).
		Assert.True(cursor.selection.visible && cursor.selection.position == new Vector3(3, 1, 3));
		Assert.Equal(new object[] { target, "Bandit", 7, 2, 1 }, new object[] { cursor.selectedElement, cursor.title, cursor.health, cursor.armor, cursor.marks.Count });
		cursor.ShowFail(Vector3.left, true);
		// Ten steps of the fail animation leave the fail mark at a scale of 0.4.
		EngineLoop.Step(10);
		Assert.True(cursor.failMark.visible && cursor.failMark.position == Vector3.left);
		Assert.Equal(0.4f, cursor.failMark.localScale.x, 2);
		// Release hides the selection and the fail mark, empties the path marks and clears the
		// selected element.
		cursor.Release();
		Assert.False(cursor.selection.visible || cursor.failMark.visible);
		Assert.Empty(cursor.marks);
		Assert.Null(cursor.selectedElement);
	}

	[Fact]
	public void ActionPointsBarShowsSpentAndPlannedPoints() {
		var bar = World.Make<ActionPointsBar>("Bar");
		bar.elements = new UIIndicator[6];
		for (int i = 0; i < 6; i++) {
			bar.elements[i] = World.Make<UIIndicator>("Point" + i, bar);
			bar.elements[i].states = new List<UIElement>();
			for (int s = 0; s < 4; s++) bar.elements[i].states.Add(World.Make<UIElement>("State" + s, bar.elements[i]));
		}
		// For each element, finds the index of its visible state, or -1 when none is shown.
		System.Func<int[]> states = () => System.Array.ConvertAll(bar.elements, e => e.states.FindIndex(s => s.show));
		bar.SetActiveElements(4);
		// With four active points, a start of -1 and an end of 4 mark all four as state 3, and the
		// two inactive points show state 0.
		bar.MarkElements(4 - 5, 4);
		Assert.Equal(new[] { 3, 3, 3, 3, 0, 0 }, states());
		// Disabling the range from 3 to 4 switches only point 3 to state 2.
		bar.DisableElements(3, 4);
		Assert.Equal(new[] { 3, 3, 3, 2, 0, 0 }, states());
		// Passing -1 for both clears the disabled and marked ranges, which leaves the active
		// points in state 1.
		bar.DisableElements(-1, -1);
		bar.MarkElements(-1, -1);
		Assert.Equal(new[] { 1, 1, 1, 1, 0, 0 }, states());
		bar.hidden = true;
		Assert.False(bar.show);
	}

	[Fact]
	public void DialogViewKeepsTheLineForItsTimeUnlessOutranked() {
		var view = World.Make<DialogView>("Hero");
		view.Show("first", 1, 1);
		// A line of lower priority is ignored while a higher one still has time left.
		view.Show("lower", 1, 0);
		Assert.Equal("first", view.text);
		EngineLoop.Run(0.5f);
		// A line of the same priority replaces the current one and restarts the timer: at 0.9 it
		// is still shown, 1.4 seconds after the first line, and 0.2 later, at 1.1 after the
		// replacement, the text is cleared.
		view.Show("same", 1, 1);
		EngineLoop.Run(0.9f);
		Assert.Equal("same", view.text);
		EngineLoop.Run(0.2f);
		Assert.Null(view.text);
	}
}
