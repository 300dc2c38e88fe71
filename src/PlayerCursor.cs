using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Marks the planned path, the selected element and failed taps. Path marks are pooled by
/// SceneResources under the name of their template; the fail mark is played by the
/// SpriteAnimation on the cursor's GameObject. The art is blank: sprites carry no texture.
/// </summary>
public class PlayerCursor : MonoBehaviour {
	public const string MARK_NAME = "PathMark";

	public float markSize = 0.5f;
	public float failSize = 1.0f;
	/// <summary>
	/// Frames of the path marks: points the hero reaches this turn, and points beyond them.
	/// </summary>
	public int reachableFrame = 0;
	public int unreachableFrame = 1;

	public List<Sprite> marks { get; private set; } = new List<Sprite>();
	public InteractiveElement selectedElement { get; private set; }
	public string title { get; private set; }
	public bool owner { get; private set; }
	public int health { get; private set; }
	public int armor { get; private set; }

	Sprite markTemplate;
	Sprite selectionSprite;
	Sprite failSprite;
	SpriteAnimation failAnimationReference;

	Sprite markPrefab {
		get {
			if (markTemplate == null) {
				markTemplate = Sprite.Create(transform, markSize);
				markTemplate.name = MARK_NAME;
				markTemplate.gameObject.SetActive(false);
			}
			return markTemplate;
		}
	}

	public Sprite selection {
		get {
			if (selectionSprite == null) {
				selectionSprite = Sprite.Create(transform);
				selectionSprite.name = "Selection";
				selectionSprite.visible = false;
			}
			return selectionSprite;
		}
	}

	public Sprite failMark {
		get {
			if (failSprite == null) {
				failSprite = Sprite.Create(transform, failSize);
				failSprite.name = "FailMark";
				failSprite.visible = false;
			}
			return failSprite;
		}
	}

	SpriteAnimation failAnimation {
		get {
			if (failAnimationReference == null) {
				failAnimationReference = GetComponent<SpriteAnimation>();
			}
			return failAnimationReference;
		}
	}

	/// <summary>
	/// Replaces the marks with one per path point; the first count are the reachable ones.
	/// </summary>
	public void ShowPath(List<Vector3> path, int count) {
		RemoveMarks();
		for (int i = 0; i < path.Count; i++) {
			var mark = SceneResources.Pop(markPrefab.gameObject, path[i], Quaternion.identity).GetComponent<Sprite>();
			mark.gameObject.SetActive(true);
			mark.SetFrame(i < count ? reachableFrame : unreachableFrame);
			marks.Add(mark);
		}
	}

	/// <summary>
	/// Takes away the mark of the step just walked.
	/// </summary>
	public void RemoveSprite() {
		if (marks.Count > 0) {
			PushMark(marks[0]);
			marks.RemoveAt(0);
		}
	}

	public void ShowFail(Vector3 point, bool value) {
		failMark.position = point;
		failMark.visible = value;
		if (value) {
			failAnimation.Play(failMark);
		}
	}

	public void SelectElement(InteractiveElement element, Vector3 centerOffset, Vector3 size, string title, bool owner) {
		selectedElement = element;
		this.title = title;
		this.owner = owner;
		health = 0;
		armor = 0;
		selection.position = element.position + centerOffset;
		selection.SetSize(size.x);
		selection.visible = true;
	}

	/// <summary>
	/// With a path, the path to the target is marked as ShowPath does; without, the old marks go.
	/// </summary>
	public void SelectTarget(Target target, Vector3 centerOffset, Vector3 size, string title, int health, int armor, List<Vector3> path = null, int count = 0) {
		SelectElement(target, centerOffset, size, title, false);
		this.health = health;
		this.armor = armor;
		if (path != null) {
			ShowPath(path, count);
		} else {
			RemoveMarks();
		}
	}

	public void Release() {
		RemoveMarks();
		selectedElement = null;
		if (selectionSprite != null) {
			selectionSprite.visible = false;
		}
		if (failSprite != null) {
			failAnimation.Reset();
			failSprite.visible = false;
		}
	}

	void RemoveMarks() {
		foreach (var mark in marks) {
			PushMark(mark);
		}
		marks.Clear();
	}

	void PushMark(Sprite mark) {
		mark.gameObject.SetActive(false);
		SceneResources.Push(mark.gameObject);
	}
}
