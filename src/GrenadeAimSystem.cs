using UnityEngine;

/// <summary>
/// Shown around the hero while a grenade is chosen; the aimed point carries a mark and the
/// estimated hit chance.
/// </summary>
public class GrenadeAimSystem : MonoBehaviour {
	public bool visible { get; private set; }
	public bool aimed { get; private set; }
	public Vector3 aimedPoint { get; private set; }
	public float hitChance { get; private set; }

	Sprite markSprite;

	public Sprite mark {
		get {
			if (markSprite == null) {
				markSprite = Sprite.Create(transform);
				markSprite.name = "GrenadeMark";
				markSprite.visible = false;
			}
			return markSprite;
		}
	}

	public void Show(Vector3 point) {
		transform.position = point;
		visible = true;
		aimed = false;
		mark.visible = false;
	}

	public void Hide() {
		visible = false;
		aimed = false;
		mark.visible = false;
	}

	public void AimPoint(Vector3 point, float hitChance) {
		aimed = true;
		aimedPoint = point;
		this.hitChance = hitChance;
		mark.position = point;
		mark.visible = true;
	}
}
