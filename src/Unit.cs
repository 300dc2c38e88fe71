using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A target that walks, carries an inventory and fights with its weapon: the equipped one, the
/// grenade set for a throw, or its defaultWeapon (bare hands) when none is equipped.
/// </summary>
public class Unit : Target {
	private const float CRIT_RATE = 2f;

	public Weapon defaultWeapon;
	/// <summary>
	/// Seconds an attack takes to play out before the observer hears OnAttackCompleted.
	/// </summary>
	public float attackTime = 0.5f;

	Grenade grenade;
	EmotionSystem emotionSystem;
	Target attackTarget;
	AttackObserver attackObserver;

	public event Action<Target> onInit;
	public string id { get; private set; }
	public Movement movement { get; private set; }
	public UnitView view { get; private set; }
	public FogLogic fogLogic { get; private set; }
	public Inventory inventory { get; private set; }
	public AmmoController ammoController { get; private set; }
	public Weapon equippedWeapon { get; private set; }
	public bool inCover { get; private set; }

	public Weapon weapon {
		get {
			if (grenade != null) {
				return grenade;
			}
			return equippedWeapon != null ? equippedWeapon : defaultWeapon;
		}
	}

	protected override void Awake() {
		base.Awake();
		movement = GetComponent<Movement>();
		view = GetComponent<UnitView>();
		fogLogic = GetComponent<FogLogic>();
		inventory = GetComponent<Inventory>();
		ammoController = GetComponent<AmmoController>();
		emotionSystem = GetComponent<EmotionSystem>();
	}

	protected override void Start() {
		base.Start();
		if (onInit != null) onInit(this);
	}

	/// <summary>
	/// A live copy of this prefab at position and rotation, known by id.
	/// </summary>
	public T Instantiate<T>(Vector3 position, Quaternion rotation, string id) where T : Unit {
		T unit = UnityEngine.Object.Instantiate(gameObject, position, rotation).GetComponent<T>();
		unit.id = id;
		return unit;
	}

	/// <summary>
	/// Turns to face point (on the ground plane).
	/// </summary>
	public void Look(Vector3 point) {
		Vector3 direction = point - position;
		direction.y = 0f;
		if (direction != Vector3.zero) {
			transform.rotation = Quaternion.LookRotation(direction);
		}
	}

	public void Aim(Vector3 point) {
		Look(point);
	}

	public void SetEmotion(EmotionSystem.Emotion emotion) {
		emotionSystem.Show(emotion);
	}

	public void HideEmotion() {
		emotionSystem.Hide();
	}

	public void SetCover(bool value) {
		inCover = value;
	}

	public void RestoreHealth(float value) {
		healthCondition = Mathf.Min(maxHealth, healthCondition + value);
	}

	/// <summary>
	/// Fires the weapon at target: a ranged weapon spends a round, then the strike is rolled.
	/// </summary>
	public void Attack(Target target, AttackObserver observer, float hitChance, float critChance, int bonusDamage, int targetPart) {
		RangeWeapon rangeWeapon = weapon as RangeWeapon;
		if (rangeWeapon != null) {
			ammoController.SpendAmmo(rangeWeapon.ammoType);
		}
		Strike(target, observer, weapon.damage.random + bonusDamage, hitChance, critChance, targetPart);
		if (rangeWeapon != null && !rangeWeapon.isAvailable) {
			OnWeaponDisabled();
		}
	}

	/// <summary>
	/// Called when the last round for the weapon is spent.
	/// </summary>
	protected virtual void OnWeaponDisabled() {
	}

	/// <summary>
	/// Rolls the hit (Random.value under hitChance) and the crit (damage times CRIT_RATE), deals
	/// the damage, tells the observer, and after attackTime completes the attack.
	/// </summary>
	protected void Strike(Target target, AttackObserver observer, float damage, float hitChance, float critChance, int targetPart) {
		Aim(target.position);
		if (UnityEngine.Random.value < hitChance) {
			bool crit = UnityEngine.Random.value < critChance;
			Hit hit = target.TakeHit(crit ? damage * CRIT_RATE : damage, targetPart);
			observer.OnTargetHit(crit ? AttackResult.Crit : AttackResult.Hit, target, hit);
		} else {
			observer.OnTargetHit(AttackResult.Miss, target, null);
		}
		CompleteAttackLater(target, observer);
	}

	public void SetGrenade(Grenade grenade) {
		this.grenade = grenade;
	}

	/// <summary>
	/// Throws grenade toward point. It lands off the point by up to (1 - weaponSkill) times its
	/// explosionRange, hits every live target within explosionRange of where it lands, and
	/// leaves the inventory.
	/// </summary>
	public void Throw(Grenade grenade, Vector3 point, AttackObserver observer, float weaponSkill) {
		Aim(point);
		Vector2 scatter = UnityEngine.Random.insideUnitCircle * (1f - Mathf.Clamp01(weaponSkill)) * grenade.explosionRange;
		Vector3 landing = point + new Vector3(scatter.x, 0f, scatter.y);
		RemoveItem(grenade);

		List<Target> targets = InteractiveElementController.Find().GetElements<Target>();
		for (int i = 0; i < targets.Count; i++) {
			Target target = targets[i];
			if (target.alive && Vector3.Distance(landing, target.position) <= grenade.explosionRange) {
				Hit hit = target.TakeHit(grenade.damage.random, 0);
				observer.OnTargetHit(AttackResult.Hit, target, hit);
			}
		}
		grenade.Remove();
		CompleteAttackLater(null, observer);
	}

	void CompleteAttackLater(Target target, AttackObserver observer) {
		attackTarget = target;
		attackObserver = observer;
		Invoke("CompleteAttack", attackTime);
	}

	void CompleteAttack() {
		attackObserver.OnAttackCompleted(attackTarget);
	}

	/// <summary>
	/// Drops the grenade set for a throw: the unit holds its weapon again.
	/// </summary>
	public void SetupDefaultWeapon() {
		grenade = null;
	}

	public void EquipWeapon(Weapon weapon) {
		equippedWeapon = weapon;
	}

	public void UnequipWeapon() {
		equippedWeapon = null;
	}

	public void EquipArmor(Armor armor) {
		equippedArmor = armor;
	}

	/// <summary>
	/// Nothing in the game gives a unit buffs, so a turn start and a battle end have none to
	/// update or remove.
	/// </summary>
	public void UpdateBuffs() {
	}

	public void RemoveBuffs() {
	}

	public virtual void AddItem(Item item) {
		inventory.Add(item);
	}

	/// <summary>
	/// Takes item out of the inventory; an equipped weapon or armour is unequipped.
	/// </summary>
	public void RemoveItem(Item item) {
		inventory.Remove(item);
		if (item == equippedWeapon) {
			equippedWeapon = null;
		}
		if (item == equippedArmor) {
			equippedArmor = null;
		}
	}

	/// <summary>
	/// Uses count of item: a weapon or armour is equipped, a MedKit heals its heal per count and is
	/// used up.
	/// </summary>
	public void UseItem(Item item, int count) {
		MedKit medKit = item as MedKit;
		if (item is Weapon) {
			EquipWeapon((Weapon)item);
		} else if (item is Armor) {
			EquipArmor((Armor)item);
		} else if (medKit != null) {
			RestoreHealth(medKit.heal * count);
			RemoveItem(medKit);
			medKit.Remove();
		}
	}
}
