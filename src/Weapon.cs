using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A weapon kept in the holder's inventory. The hit chance is 0 beyond range, falls with distance
/// and rises with the weapon skill; a target in cover or behind an obstacle is harder to hit.
/// </summary>
public class Weapon : Item {
	/// <summary>
	/// Share of the hit chance a cover takes away.
	/// </summary>
	private const float COVER_PROTECTION = 0.5f;

	public WeaponType weaponType;
	public float range;
	public int requiredPoints;
	public Interval damage;
	/// <summary>
	/// Hit chance at point blank with no skill.
	/// </summary>
	public float accuracy = 0.5f;
	/// <summary>
	/// Hit chance added per unit of weapon skill.
	/// </summary>
	public float skillBonus = 0.5f;
	/// <summary>
	/// Share of the chance lost at full range: with 0.5 a shot at full range has half the chance.
	/// </summary>
	public float rangePenalty = 0.5f;

	/// <summary>
	/// A weapon that is neither fired (RangeWeapon) nor thrown (Grenade).
	/// </summary>
	public bool melee { get { return !(this is RangeWeapon) && !(this is Grenade); } }
	public virtual bool isAvailable { get { return true; } }
	public float averageDamage { get { return damage.Lerp(0.5f); } }
	public virtual string ammoInfo { get { return string.Empty; } }

	public float GetHitChance(Vector3 point, Target target, float weaponSkill) {
		Unit unit = target as Unit;
		return GetHitChance(point, target.position, weaponSkill, unit != null && unit.inCover ? 1f - COVER_PROTECTION : 1f);
	}

	/// <summary>
	/// An obstacle covers as much as it blocks sight: fully at visibility 1, not at all at 0 or below.
	/// </summary>
	public float GetHitChance(Vector3 from, Vector3 to, Obstacle obstacle, float weaponSkill) {
		return GetHitChance(from, to, weaponSkill, obstacle != null ? 1f - COVER_PROTECTION * Mathf.Clamp01(obstacle.visibility) : 1f);
	}

	protected float GetHitChance(Vector3 from, Vector3 to, float weaponSkill, float exposure) {
		if (Utils.IsRangeHigh(from, to, range)) {
			return 0f;
		}
		float distance = Vector3.Distance(from, to);
		return Mathf.Clamp01((accuracy + skillBonus * weaponSkill) * (1f - rangePenalty * distance / range)) * exposure;
	}

	/// <summary>
	/// The AmmoController of the unit whose inventory holds this weapon.
	/// </summary>
	protected AmmoController holderAmmo { get { return GetComponentInParent<AmmoController>(); } }
}
