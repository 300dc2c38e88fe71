/*
 * Keeps five weapon abilities and maps each through abilityToSkillCurve to the skill value the
 * game reads. Init must run first: it loads each ability from PlayerPrefs under a key built from
 * Player.id. If no key is stored, it uses the default array entry for Player.difficulty, so
 * difficulty must index within the three-element arrays. ImproveAbility changes only the in-memory
 * values, and SaveData writes them back.
 */
using UnityEngine;

public class PlayerSkills : MonoBehaviour
{
	public AnimationCurve abilityToSkillCurve;

	private string MELEE { get { return string.Format("player.{0}.skills.melee", Player.id); } }
	private string PISTOL { get { return string.Format("player.{0}.skills.pistol", Player.id); } }
	private string RIFLE { get { return string.Format("player.{0}.skills.rifle", Player.id); } }
	private string SHOTGUN { get { return string.Format("player.{0}.skills.shotgun", Player.id); } }
	private string GRENADE { get { return string.Format("player.{0}.skills.grenade", Player.id); } }

	private float meleeAbility;
	private float pistolAbility;
	private float rifleAbility;
	private float shotgunAbility;
	private float grenadeAbility;

	/// <summary>
	/// Skills are derived on every read, so editing the curve changes results without touching
	/// stored abilities.
	/// </summary>
	public float melee { get { return abilityToSkillCurve.Evaluate(meleeAbility); } }
	public float pistol { get { return abilityToSkillCurve.Evaluate(pistolAbility); } }
	public float rifle { get { return abilityToSkillCurve.Evaluate(rifleAbility); } }
	public float shotgun { get { return abilityToSkillCurve.Evaluate(shotgunAbility); } }
	public float grenade { get { return abilityToSkillCurve.Evaluate(grenadeAbility); } }

	public float baseImprovement = 0.005f;
	public float grenadeBaseImprovement = 0.04f;
	public float[] meleeDefaultValues = new float[3];
	public float[] pistolDefaultValues = new float[3];
	public float[] rifleDefaultValues = new float[3];
	public float[] shotgunDefaultValues = new float[3];
	public float[] grenadeDefaultValues = new float[3];

	public float GetWeaponSkill(WeaponType weaponType)
	{
		switch (weaponType)
		{
			case WeaponType.Melee:
				return melee;
			case WeaponType.Pistol:
				return pistol;
			case WeaponType.Rifle:
				return rifle;
			case WeaponType.Shotgun:
				return shotgun;
			case WeaponType.Grenade:
				return grenade;
		}

		// Any WeaponType not listed above gets a skill of 0.
		return 0f;
	}

	public float GetWeaponSkill(Weapon weapon)
	{
		return GetWeaponSkill(weapon.weaponType);
	}

	public void Init()
	{
		int diff = Player.difficulty;
		meleeAbility = PlayerPrefs.GetFloat(MELEE, meleeDefaultValues[diff]);
		pistolAbility = PlayerPrefs.GetFloat(PISTOL, pistolDefaultValues[diff]);
		rifleAbility = PlayerPrefs.GetFloat(RIFLE, rifleDefaultValues[diff]);
		shotgunAbility = PlayerPrefs.GetFloat(SHOTGUN, shotgunDefaultValues[diff]);
		grenadeAbility = PlayerPrefs.GetFloat(GRENADE, grenadeDefaultValues[diff]);
	}

	public void ImproveAbility(WeaponType weaponType, float value)
	{
		switch (weaponType)
		{
			case WeaponType.Melee:
				// The gain is a scaled step, clamped to 0..1. With baseImprovement 0.005 and value
				// 10, ability rises by 0.05; grenades use 0.04, so the same value gives 0.4.
				meleeAbility = Mathf.Clamp01(meleeAbility + baseImprovement * value);
				break;
			case WeaponType.Pistol:
				pistolAbility = Mathf.Clamp01(pistolAbility + baseImprovement * value);
				break;
			case WeaponType.Rifle:
				rifleAbility = Mathf.Clamp01(rifleAbility + baseImprovement * value);
				break;
			case WeaponType.Shotgun:
				shotgunAbility = Mathf.Clamp01(shotgunAbility + baseImprovement * value);
				break;
			case WeaponType.Grenade:
				grenadeAbility = Mathf.Clamp01(grenadeAbility + grenadeBaseImprovement * value);
				break;
		}
	}

	public void SaveData()
	{
		// These are plain PlayerPrefs writes, so the values become durable only when PlayerPrefs
		// is saved.
		PlayerPrefs.SetFloat(MELEE, meleeAbility);
		PlayerPrefs.SetFloat(PISTOL, pistolAbility);
		PlayerPrefs.SetFloat(RIFLE, rifleAbility);
		PlayerPrefs.SetFloat(SHOTGUN, shotgunAbility);
		PlayerPrefs.SetFloat(GRENADE, grenadeAbility);
	}
}
