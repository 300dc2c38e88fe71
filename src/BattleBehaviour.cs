/*
 * Runs one wastelander's turn-based combat. Init picks one of four strategy objects from bravery
 * and random rolls and subscribes to movement and hit events. StartTurn refills action points and
 * schedules InitLogics after a short delay. InitLogics tries a medkit, then a grenade, and
 * otherwise hands control to the active strategy through UpdateLogic. Each completed path or
 * attack re-enters UpdateLogic until the strategy returns false, and then FinishTurn sets cover
 * and passes the turn on. Action points are shared state spent by moves, attacks, heals and
 * throws, and Release must undo what Init subscribed.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleBehaviour : WastelanderBehaviour, AttackObserver
{
	/// <summary>
	/// Added to the grenade advisability on each turn the hero stays near its sampled spot; if the
	/// hero is inside a cover it is multiplied by the cover bonus, so 0.25 becomes 1.25 and is then
	/// clamped to 1.
	/// </summary>
	private const float GRENADE_ADVISABILITY_BONUS = 0.25f;
	private const float GRENADE_ADVISABILITY_COVER_BONUS = 5f;
	private const float INIT_DELAY = 0.5f;
	private const float HEAL_DELAY = 1f;
	private const float GRENADE_DELAY = 1f;
	private const float DELAY = 0.25f;

	public bool alwaysAggressive = false;
	public float aggroDistance = 0f;
	public int baseActionPoints = 5;
	public float bravery = 0f;
	public float kemperChance = 0f;

	public BattleBehaviourLogic proBattleLogic;
	public BattleBehaviourLogic ramboBattleLogic;
	public BattleBehaviourLogic kemperBattleLogic;
	public BattleBehaviourLogic survivalBattleLogic;

	/// <summary>
	/// Set in Init and possibly swapped for the survival logic in OnUnitHit; whichever logic is
	/// assigned gets its Init called before use.
	/// </summary>
	public BattleBehaviourLogic activeBattleLogic;

	private DynamicCamera dynamicCamera;

	private MedKit medKit;
	private Grenade grenade;
	private bool useGrenade;
	/// <summary>
	/// Carries over between turns, is kept in the range 0 to 1 by Clamp01, and is reset to zero in
	/// Init.
	/// </summary>
	private float useGrenadeAdvisability;
	/// <summary>
	/// Hero position sampled when the hero last left the grenade explosion range of the previous
	/// sample; used to detect a hero who stays put.
	/// </summary>
	private Vector3 heroPreviousLocation;


	private ObstacleCover[] coverArray;

	public int actionPoints { get; private set; }
	public Zone zone { get; private set; }

	public int totalActionPoints
	{
		get
		{
			return wastelander.agility + baseActionPoints;
		}
	}

	public int movementPoints
	{
		get
		{
			// Truncates toward zero, so 7 action points at a movement price of 2 give 3 steps.
			return (int)((float)actionPoints / wastelander.movementPrice);
		}
	}

	#region AggressiveBehaviour

	public override bool IsAggressiveBehaviour()
	{
		return alwaysAggressive || wastelander.loyalty < 0;
	}

	#endregion

	#region Unity

	private void Start()
	{
		dynamicCamera = DynamicCamera.Find();
	}

	#endregion

	#region Behaviour

	public override void OnInitInZone(Zone zone)
	{
		this.zone = zone;
	}

	public override void Init(WastelanderController controller)
	{
		base.Init(controller);

		wastelander.movement.SetUseNavMeshAgent(false);
		wastelander.movement.onPathCompleted += OnUnitPathCompleted;
		wastelander.movement.onTurnEnded += OnUnitTurnEnded;
		wastelander.onHit += OnUnitHit;

		controller.EquipOptimalWeapon();

		if (IsAggressiveBehaviour())
		{
			wastelander.view.miniMapPoint.SetAggressiveColor();

			if(Utils.IsDistanceLow(hero.position, wastelander.position, aggroDistance))
			{
				wastelander.Aim(hero.position);
				wastelander.SetEmotion(EmotionSystem.Emotion.Warning);
			}
		}
		else
		{
			wastelander.view.miniMapPoint.SetDefaultColor();
		}

		if(coverArray == null)
		{
			coverArray = map.covers;
		}

		// For bravery above 0.5, a wastelander without a melee weapon becomes kemper with
		// probability kemperChance, otherwise rambo when a fresh roll exceeds bravery (20% at
		// bravery 0.8), else pro; at or below 0.5, a roll under bravery gives survival.
		if(bravery > 0.5f)
		{
			if(wastelander.weapon.melee == false && UnityEngine.Random.value < kemperChance)
			{
				activeBattleLogic = kemperBattleLogic;
			}
			else if(UnityEngine.Random.value > bravery)
			{
				activeBattleLogic = ramboBattleLogic;
			}
			else
			{
				activeBattleLogic = proBattleLogic;
			}
		}
		else
		{
			if(UnityEngine.Random.value < bravery)
			{
				activeBattleLogic = survivalBattleLogic;
			}
			else
			{
				activeBattleLogic = proBattleLogic;
			}
		}

		useGrenadeAdvisability = 0f;
		heroPreviousLocation = hero.position;

		// The strategy is initialised before the OnBattleBegin hook runs.
		activeBattleLogic.Init(this, wastelander, hero);
		OnBattleBegin();
	}

	public override void Release(WastelanderController controller)
	{
		wastelander.RemoveBuffs();
		wastelander.SetCover(false);

		// Mirrors the subscriptions made in Init, so repeated Init and Release pairs do not stack
		// handlers.
		wastelander.movement.onPathCompleted -= OnUnitPathCompleted;
		wastelander.movement.onTurnEnded -= OnUnitTurnEnded;
		wastelander.onHit -= OnUnitHit;

		OnBattleEnded();

		base.Release(controller);
	}

	public override void OnBattleAborted()
	{
		// Cancels the pending InitLogics and UpdateLogic calls that were scheduled by Invoke.
		CancelInvoke();
	}

	private void OnUnitHit(Target target, Hit hit)
	{
		//Aggression
		if(IsActInBattle() == false)
		{
			wastelander.loyalty = -1;
			wastelander.Aim(hero.position);
			wastelander.SetEmotion(EmotionSystem.Emotion.Warning);
			wastelander.view.miniMapPoint.SetAggressiveColor();
		}
		else if(activeBattleLogic != survivalBattleLogic &&
				wastelander.healthRate < 0.5f &&
				UnityEngine.Random.value < 1f - bravery)
		{
			activeBattleLogic = survivalBattleLogic;
			activeBattleLogic.Init(this, wastelander, hero);
		}
	}

	public override bool IsBattleRequire()
	{
		return Utils.IsDistanceLow(hero.position, wastelander.position, aggroDistance) &&
			   IsAggressiveBehaviour();
	}

	private void OnUnitTurnEnded(Movement movement)
	{
		actionPoints -= wastelander.movementPrice;
	}

	private void OnUnitPathCompleted(Movement movement)
	{
		UpdateLogic();
	}

	#endregion

	#region Turn

	public override void StartTurn(WastelanderController controller)
	{
		wastelander.UpdateBuffs();

		// If the unit is not in battle, or the strategy declines the turn, the turn passes at
		// once.
		if(IsActInBattle() && activeBattleLogic.StartTurn(wastelander, hero, actionPoints))
		{
			wastelander.fogLogic.SetForcedVisible(true);
			dynamicCamera.Follow(wastelander, hero);

			wastelander.movement.staticObstacle = false;
			wastelander.view.miniMapPoint.SetAggressiveColor();
			wastelander.SetCover(false);

			// Same value as totalActionPoints.
			actionPoints = baseActionPoints + wastelander.agility;
			medKit = wastelander.FindItem<MedKit>();
			grenade = wastelander.FindItem<Grenade>();
			
			// Invoke finds the method by its string name, so renaming InitLogics would silently
			// stop the turn from running.
			Invoke("InitLogics", INIT_DELAY);
		}
		else
		{
			if(Utils.IsDistanceLow(hero.position, wastelander.position, aggroDistance))
			{
				wastelander.Aim(hero.position);
			}
			controller.FinishTurn();
		}
	}

	private void FinishTurn()
	{
		// The unit counts as covered if any cover blocks the line from it to the hero;
		// staticObstacle is set true again once it stops moving.
		bool		movementCover = false;

		for(int i = 0; i < coverArray.Length; i++)
		{
			ObstacleCover cover = coverArray[i];

			if(cover.CheckCover(wastelander.position, hero.position))
			{
				movementCover = true;
				break;
			}
		}

		wastelander.SetCover(movementCover);
		wastelander.movement.staticObstacle = true;
		wastelander.fogLogic.SetForcedVisible(false);
		controller.FinishTurn();
	}

	#endregion

	#region BattleBehaviour

	protected virtual bool IsActInBattle()
	{
		return Utils.IsDistanceLow(hero.position, wastelander.position, aggroDistance) &&
				   IsAggressiveBehaviour();
	}

	protected virtual void OnBattleBegin()
	{

	}

	protected virtual void OnBattleEnded()
	{

	}

	#endregion

	#region Actions

	public int GetMovementPoints(int points)
	{
		return points / wastelander.movementPrice;
	}

	public bool Move(List<Vector3> path)
	{
		// A path longer than the available steps is cut short, so 3 movement points on a
		// 5-waypoint path send only the first 3 waypoints.
		if(path.Count > 0 && movementPoints > 0)
		{
			if(movementPoints > path.Count)
			{
				return wastelander.movement.Move(path);
			}
			else
			{
				return wastelander.movement.Move(path.GetRange(0, movementPoints));
			}
		}
		return false;
	}

	public bool Attack(Target target)
	{
		// Points are deducted before the attack is issued; strength is passed as a bonus only for
		// melee weapons.
		if(actionPoints >= wastelander.weapon.requiredPoints)
		{
			float hitChance = wastelander.weapon.GetHitChance(wastelander.position, target, wastelander.weaponSkill);
			actionPoints -= wastelander.weapon.requiredPoints;
			wastelander.Attack(target, this, hitChance, wastelander.critChance, wastelander.weapon.melee ? wastelander.strength : 0, 0);
			return true;
		}
		return false;
	}

	#endregion

	#region Private

	private void InitLogics()
	{
		if (CheckHealLogic())
		{
			return;
		}

		if(CheckGrenadeLogic())
		{
			return;
		}

		UpdateLogic();
	}

	private bool CheckHealLogic()
	{
		// Heals only when the missing health rate exceeds medKit.heal divided by health, and then
		// with chance equal to that missing rate, so 70% at a health rate of 0.3.
		if(medKit != null && 
		   actionPoints >= medKit.usePoints && 
		   (1f - wastelander.healthRate) > medKit.heal / wastelander.health &&
		   UnityEngine.Random.value < 1f - wastelander.healthRate)
		{
			actionPoints -= medKit.usePoints;

			wastelander.UseItem(medKit, 1);
			Invoke("UpdateLogic", HEAL_DELAY);

			return true;
		}
		return false;
	}

	private bool CheckGrenadeLogic()
	{
		if(grenade != null && actionPoints >= grenade.usePoints)
		{
			// While the hero stays within explosion range of the sampled spot, advisability builds
			// up; moving farther lowers it by 0.25 and resamples the spot.
			if(Utils.IsRangeLow(hero.position, heroPreviousLocation, grenade.explosionRange))
			{
				float advisability = GRENADE_ADVISABILITY_BONUS;

				for(int i = 0; i < coverArray.Length; i++)
				{
					if(coverArray[i].Contains(hero.position))
					{
						advisability *= GRENADE_ADVISABILITY_COVER_BONUS;
						break;
					}
				}

				useGrenadeAdvisability = Mathf.Clamp01(useGrenadeAdvisability + advisability);
			}
			else
			{
				useGrenadeAdvisability = Mathf.Clamp01(useGrenadeAdvisability - GRENADE_ADVISABILITY_BONUS);
				heroPreviousLocation = hero.position;
			}

			// A throw needs a successful roll, the hero within throwing range, and the hero beyond
			// explosion range so that the thrower stays outside the blast.
			if(UnityEngine.Random.value < useGrenadeAdvisability &&
			   Utils.IsRangeLow(wastelander.position, hero.position, grenade.range) &&
			   Utils.IsRangeHigh(wastelander.position, hero.position, grenade.explosionRange))
			{
				// The throw is called off if any other wastelander in the zone is inside the blast
				// radius around the hero.
				List<Wastelander> wastlanders = GetWastlandersInZone();
				bool canInjureWastelander = false;

				for(int i = 0; i < wastlanders.Count; i++)
				{
					if(Utils.IsRangeLow(wastlanders[i].position, hero.position, grenade.explosionRange))
					{
						canInjureWastelander = true;
						break;
					}
				}

				if(canInjureWastelander == false)
				{
					Vector3 location = map.GetMapPoint(hero.position, 1f);
						
					wastelander.SetGrenade(grenade);
					actionPoints -= grenade.usePoints;
					wastelander.Throw(grenade, location, this, wastelander.weaponSkill);
					// Tells OnAttackCompleted to restore the default weapon and use the longer
					// grenade delay.
					useGrenade = true;
					return true;
				}
			}
		}
		return false;
	}

	private void UpdateLogic()
	{
		// The strategy's false return is the only way this loop ends the turn through FinishTurn.
		if(activeBattleLogic.UpdateLogic(wastelander, hero, actionPoints) == false)
		{
			FinishTurn();
		}
	}

	#endregion

	#region AttackObserver

	public void OnAttackCompleted(Target target)
	{
		// No UpdateLogic is scheduled once the hero is dead.
		if(hero.alive)
		{
			if(useGrenade)
			{
				wastelander.SetupDefaultWeapon();
				useGrenade = false;
				Invoke("UpdateLogic", GRENADE_DELAY);
			}
			else
			{
				Invoke("UpdateLogic", DELAY);
			}
		}
	}

	public void OnTargetHit(AttackResult result, Target target, Hit hit)
	{
		if(result == AttackResult.Miss)
		{
			target.messanger.ShowMessage("Miss", Target.Messanger.MessageType.Points);
		}
		else if(target.alive)
		{
			// Damage is rounded to the nearest integer, and critical hits use the Crit message
			// type.
			target.messanger.ShowMessage(Mathf.RoundToInt(hit.damage).ToString(), result == AttackResult.Crit ? Target.Messanger.MessageType.Crit : Target.Messanger.MessageType.Points);
		}
	}

	#endregion

	/// <summary>
	/// Skips this unit and any spawner that is not a WastelanderSpawner; returns an empty list when
	/// zone is null.
	/// </summary>
	public List<Wastelander> GetWastlandersInZone()
	{
		List<Wastelander> wastlanders = new List<Wastelander>();

		if(zone != null)
		{
			for(int i = 0; i < zone.spawners.Count; i++)
			{
				WastelanderSpawner spawner = zone.spawners[i] as WastelanderSpawner;

				if(spawner != null && spawner.wastelander != null && spawner.wastelander != wastelander)
				{
					wastlanders.Add(spawner.wastelander);
				}
			}
		}
		return wastlanders;
	}

	protected void Log(string log)
	{
	}

	/// <summary>
	/// Draws the aggro radius in the editor when the object is selected.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(position, aggroDistance);
	}
}
