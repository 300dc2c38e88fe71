/*
 * Drives a wandering marauder that moves between wander points chosen by its Zone and idles at
 * each while glancing around. It heals first if damaged, and it tries to rob a wealthy hero it
 * thinks it can beat. greed and bravery are rolled once in Init and feed IsAggressiveBehaviour,
 * which weighs the hero's inventory value and the hits each side needs to win. UpdateBehaviour
 * steps the stage machine. A visible hero is then attacked at negative loyalty or, if aggression
 * holds, drawn into the robbery dialog that GetDialog selects.
 */
using UnityEngine;

public class MarauderBehaviour : WastelanderBehaviour
{
    public enum Stage
    {
        None = 0,
        Follow = 1,
        Wait = 2,
        Focus = 3,
        Recover = 4
    }

    public MarauderBehaviour.Stage stage;

    public Interval waitTime;
    public Interval rotateTime;
    public Interval ratateAngle;

    public Dialog defaultDialog;
    public Dialog robberyDialog;

    public Interval greedRange;
    public Interval braveryRange;

    public WanderPoint wanderPoint;

    private Zone zone;

    /// <summary>
    /// Drawn once in Init; it scales the hero's hits in the aggression test, so a larger value
    /// makes the marauder bolder.
    /// </summary>
    private float bravery;
    /// <summary>
    /// Inventory value the hero must reach before a robbery is considered; rounded from greedRange
    /// in Init.
    /// </summary>
    private int greed;

    private float waitTimer;
    private float rotateTimer;
    private Vector3 focusPoint;
    private MarauderBehaviour.Stage previousStage;

    public override bool IsAggressiveBehaviour()
    {
        // The fight test runs when loyalty is negative or the hero's inventory value reaches
        // greed. Example: marauder healthCondition 100 against hero damage 20 gives 5 hits for the
        // hero, and hero healthCondition 60 against marauder damage 15 gives 4 hits for the
        // marauder. With bravery 1, 4 < 5 is aggressive; with bravery 0.5, 4 < 2.5 is not.
        if (wastelander.loyalty < 0 || hero.inventory.GetPrice(true) >= greed)
        {
            float heroHitsToWin = wastelander.healthCondition / hero.weapon.averageDamage;
            float wastelanderHitsToWin = hero.healthCondition / wastelander.weapon.averageDamage;

            return wastelanderHitsToWin < heroHitsToWin * bravery;
        }

        return false;
    }

    public override int GetRequiredItemsPrice()
    {
        // The value above greed, never negative: inventory 150 and greed 100 give 50.
        return Mathf.Max(0, hero.inventory.GetPrice(true) - greed);
    }

    public override void Init(WastelanderController controller)
    {
        base.Init(controller);

        wastelander.movement.SetUseNavMeshAgent(true);
        wastelander.view.miniMapPoint.SetDefaultColor();
        controller.EquipOptimalWeapon();

        greed = Mathf.RoundToInt(greedRange.random);
        bravery = braveryRange.random;

        // A damaged marauder heals in Recover before wandering.
        if (wastelander.healthRate < 1.0f)
        {
            SetStage(Stage.Recover);
        }
        else
        {
            SetStage(Stage.None);
        }
    }

    public override void OnInitInZone(Zone zone)
    {
        this.zone = zone;
    }

    public override void OnDialogInit(Hero hero)
    {
        wastelander.movement.Stop();
        wastelander.Aim(hero.position);

        focusPoint = hero.position;

        SetStage(Stage.Focus, true);
    }

    public override void OnSleep(bool value)
    {
        if (value && stage == Stage.Follow)
        {
            wastelander.movement.Stop();
        }
    }

    public override void OnPause(bool value)
    {
        if (value && stage == Stage.Follow)
        {
            wastelander.movement.Stop();
        }
    }

    /// <summary>
    /// Only reacts within interaction radius. It stops a walk, plays the focus sound and saves the
    /// current stage before entering Focus.
    /// </summary>
    public override void OnFocusSet(Hero hero)
    {
        if (Utils.IsRangeLow(hero.position, wastelander.position, wastelander.interactionRadius))
        {
            if (stage == Stage.Follow)
            {
                wastelander.movement.Stop();
            }

            wastelander.Look(hero.position);

            wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Focus);

            focusPoint = hero.position;

            SetStage(Stage.Focus, true);
        }
    }

    public override void UpdateBehaviour(float deltaTime)
    {
        switch (stage)
        {
            case Stage.None:
                // zone must be set by OnInitInZone first. With no wander point the marauder stays
                // in None and asks again next update.
                wanderPoint = zone.GetWanderPoint(wastelander.position);

                if (wanderPoint != null)
                {
                    wanderPoint.ResetProgress();

                    if (Utils.IsRangeLow(wanderPoint.position, wastelander.position, wanderPoint.radius))
                    {
                        SetStage(Stage.Wait);

                        waitTimer = waitTime.random;
                    }
                    else
                    {
                        SetStage(Stage.Follow);

                        wastelander.movement.Move(wanderPoint.position);
                    }
                }
                break;
            case Stage.Follow:
                // Arrival starts a wait and clears wanderPoint, so the next None picks a fresh
                // point. Before arrival, Move is re-sent only when the agent's target has left the
                // point's radius.
                if (Utils.IsRangeLow(wanderPoint.position, wastelander.position, wanderPoint.radius))
                {
                    wastelander.movement.Stop();

                    SetStage(Stage.Wait);

                    waitTimer = waitTime.random;
                    wanderPoint = null;
                }
                else if (Utils.IsRangeHigh(wanderPoint.position, wastelander.movement.destinationPoint, wanderPoint.radius))
                {
                    wastelander.movement.Move(wanderPoint.position);
                }
                break;
            case Stage.Wait:
                // When the wait ends, None chooses the next wander point; until then the glance
                // timer runs independently of the wait.
                if (waitTimer <= 0.0f)
                {
                    SetStage(Stage.None);
                }
                else
                {
                    if (rotateTimer <= 0.0f)
                    {
                        rotateTimer = rotateTime.random;

                        wastelander.Look(wastelander.position + Quaternion.Euler(0, Mathf.Sign(UnityEngine.Random.value - 0.5f) * ratateAngle.random, 0) * wastelander.forward);
                    }
                    else
                    {
                        rotateTimer -= deltaTime;
                    }

                    waitTimer -= deltaTime;
                }
                break;
            case Stage.Focus:
                // Focus ends once the hero moves more than 1 unit from where it stood when Focus
                // began.
                if (Utils.IsRangeHigh(hero.position, focusPoint, 1.0f))
                {
                    RestoreStage();
                }
                break;
            case Stage.Recover:
                // Heals 2 * deltaTime per update and returns to None only at exactly full health.
                wastelander.RestoreHealth(2.0f * deltaTime);

                if (wastelander.healthRate == 1.0f)
                {
                    SetStage(Stage.None);
                }
                else
                {
                    if (rotateTimer <= 0.0f)
                    {
                        rotateTimer = rotateTime.random;

                        wastelander.Look(wastelander.position + Quaternion.Euler(0, Mathf.Sign(UnityEngine.Random.value - 0.5f) * ratateAngle.random, 0) * wastelander.forward);
                    }
                    else
                    {
                        rotateTimer -= deltaTime;
                    }
                }
                break;
        }

        // Negative loyalty means an immediate attack. Otherwise a hero worth robbing, when the
        // fight looks winnable, is stopped with a dialog instead.
        if (controller.CheckVisibility(hero.pivot))
        {
            if (wastelander.loyalty < 0)
            {
                wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);

                player.controller.Attack(wastelander);
            }
            else if (IsAggressiveBehaviour())
            {
                wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);

                player.controller.StartDialog(wastelander);
            }
        }
    }

    private void SetStage(MarauderBehaviour.Stage value, bool savePreviuos = false)
    {
        if (value != stage)
        {
            if (savePreviuos)
            {
                previousStage = stage;
            }

            stage = value;
        }
    }

    private void RestoreStage()
    {
        // Falls back to None when the saved stage equals the current one.
        if (stage == previousStage)
        {
            SetStage(Stage.None);
        }
        else
        {
            SetStage(previousStage);
        }
    }

    public override Dialog GetDialog(Player player)
    {
        // Evaluated when the dialog is built, so the choice reflects the hero's current inventory
        // and health.
        return IsAggressiveBehaviour() ? robberyDialog.Instantiate(player, this) : defaultDialog.Instantiate(player, this);
    }
}
