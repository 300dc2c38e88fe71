using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base behaviour for battle units
/// </summary>
public class BattleBehaviourLogic : AObject
{
    public struct BattleCommand
    {
        public enum Type
        {
            Move,
            Attack
        }

        public Type type;

        public List<Vector3> path;

        public Target target;

        public string log;
    }

    // Default hit chance
    private const float MIN_HIT_CHANCE = 0.25f;
    private const float OPTIMAL_HIT_CHANCE = 0.75f;

    // Map helper for path finding
    private Map mapReference;

    // Helper with hidden points for enemies
    private BattleHelper helperReference;

    // Main battle behaviour component
    protected BattleBehaviour battleBehaviour;

    // Queue of commands wich is executing every turn action
    protected Queue<BattleCommand> commands = new Queue<BattleCommand>();

    /// <summary>
    /// Get link to the map
    /// </summary>
    protected Map map
    {
        get
        {
            if (mapReference == null)
            {
                mapReference = Map.Find();
            }
            return mapReference;
        }
    }

    /// <summary>
    /// Get link to the battle helper
    /// </summary>
    protected BattleHelper helper
    {
        get
        {
            if (helperReference == null)
            {
                helperReference = BattleHelper.Find();
            }
            return helperReference;
        }
    }

    /// <summary>
    /// Called before behaviour begin
    /// </summary>
    public virtual void Init(BattleBehaviour battleBehaviour, Wastelander wastelander, Unit target)
    {
        this.battleBehaviour = battleBehaviour;
    }

    /// <summary>
    /// Called when wastelander start turn on battle
    /// </summary>
    public virtual bool StartTurn(Wastelander wastelander, Unit target, int actionPoints)
    {
        return true;
    }

    /// <summary>
    /// Update battle logic
    /// </summary>
    public virtual bool UpdateLogic(Wastelander wastelander, Unit target, int actionPoints)
    {
        // Each call runs at most one queued command. Returning false means the queue was empty, so
        // subclasses go on to their own decision logic.
        if (commands.Count > 0)
        {
            BattleCommand command = commands.Dequeue();
            if (command.type == BattleCommand.Type.Move)
            {
                return battleBehaviour.Move(command.path);
            }
            else if (command.type == BattleCommand.Type.Attack)
            {
                return battleBehaviour.Attack(command.target);
            }

            // A command of any other type is dropped but still reported as handled.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Add command move
    /// </summary>
    protected void AddCommand(List<Vector3> path)
    {
        var command = new BattleCommand();
        command.type = BattleCommand.Type.Move;
        command.path = path;

        commands.Enqueue(command);
    }

    /// <summary>
    /// Add command attack
    /// </summary>
    protected void AddCommand(Target target)
    {
        var command = new BattleCommand();
        command.type = BattleCommand.Type.Attack;
        command.target = target;

        commands.Enqueue(command);
    }

    /// <summary>
    /// Get minimum hit chance
    /// </summary>
    protected float GetMinHitChance(Wastelander wastelander, Target target)
    {
        if (wastelander.weapon.melee)
        {
            return MIN_HIT_CHANCE;
        }

        var weapon = wastelander.weapon as RangeWeapon;
        var ammo = wastelander.ammoController.GetAmmoCount(weapon.ammoType);
        var damage = weapon.averageDamage;
        var health = target.healthCondition;
        // Shots needed to finish the target. For example, health 25 and average damage 10 give 25
        // / 10 truncated to 2, plus 1, so 3 shots.
        var shootsCount = (int)(health / damage) + 1;

        // Lerp clamps its factor to 0..1. With no ammo the bar is 0.75, and with ammo at or above
        // the shots needed it is 0.25. One round against 3 needed shots gives about 0.58, so
        // scarce ammo demands a better shot.
        return Mathf.Lerp(OPTIMAL_HIT_CHANCE, MIN_HIT_CHANCE, (float)ammo / shootsCount);
    }

    /// <summary>
    /// Get point with max hit chance
    /// </summary>
    protected List<Vector3> GetPointWithMaxHitChance(Wastelander wastelander, Target target, float minHitChance, int movementPoints, float minRange = -1f)
    {
        // A path index is used as its movement cost, and index movementPoints itself is still
        // allowed.
        var path = map.GetPath(wastelander.position, target.position, target.bound);
        var result = new List<Vector3>();
        var lastPoint = -1;

        for (int i = 0; i < path.Count; i++)
        {
            var point = path[i];
            // The walk stops at the first point that comes closer to the target than minRange.
            if (i > movementPoints || Utils.IsRangeLow(point, target.position, minRange))
            {
                break;
            }

            var chance = wastelander.weapon.GetHitChance(point, target, wastelander.weaponSkill);
            // The bar is raised to each new best, so lastPoint ends on the first point that
            // reaches the highest chance. Later equal chances do not extend the path.
            if (chance > minHitChance)
            {
                minHitChance = chance;
                lastPoint = i;
            }
        }

        // The result is empty when no reachable point beats the starting chance.
        if (lastPoint >= 0)
        {
            for (int i = 0; i <= lastPoint; i++)
            {
                result.Add(path[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Get best path with minimal hit chance
    /// </summary>
    protected List<Vector3> GetPointWithMinHitChance(Wastelander wastelander, Target target, float minHitChance, int movementPoints)
    {
        var path = map.GetPath(wastelander.position, target.position, target.bound);
        var result = new List<Vector3>();

        // The path is kept up to and including the first point that beats the bar. If none does,
        // the whole reachable prefix is returned, so the unit still closes in.
        for (int i = 0; i < path.Count; i++)
        {
            if (i > movementPoints)
            {
                break;
            }

            var point = path[i];
            var chance = wastelander.weapon.GetHitChance(point, target, wastelander.weaponSkill);

            result.Add(point);

            if (chance > minHitChance)
            {
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Get optimal attack count
    /// </summary>
    protected int GetAttackCount(Weapon weapon, int actionPoint)
    {
        // This is integer division. For example, 7 points with a 3-point weapon give 2 attacks,
        // and callers spend the remainder on movement.
        return actionPoint / weapon.requiredPoints;
    }

    /// <summary>
    /// Helper method for log
    /// </summary>
    protected void Log(string log)
    {
    }
}
