/*
 * Drives a hunter that moves between camp points chosen by its Zone, rests and heals at each, and
 * chases the hero when hostile. IsAggressiveBehaviour decides hostility from loyalty and the
 * player's reputation. Init and OnReputationUpdated turn that into huntingMode and the minimap
 * colour, and a reputation change that ends hostility also drops an active Hunt back to None.
 * UpdateBehaviour steps None, Follow, Rest, Focus and Hunt. Warm(true) is switched on while
 * resting, and the paths in this class that leave Rest switch it off.
 */
using UnityEngine;

public class HunterBehavior : WastelanderBehaviour
{
    public enum Stage
    {
        None = 0,
        Follow = 1,
        Rest = 2,
        Focus = 3,
        Hunt = 4
    }

    private const float DIALOG_DELAY = 1.0f;

    public HunterBehavior.Stage stage;
    public Dialog defaultDialog;

    public int minReputation;
    public Interval restTime;

    public float attackRange;
    public float huntingRange;
    public bool huntingMode;

    private float timer;
    private Vector3 focusPoint;
    private HunterBehavior.Stage previousStage;
    private CampPoint campPoint;
    private Zone zone;

    public override bool IsAggressiveBehaviour()
    {
        // Hostile when loyalty is negative or reputation is not above minReputation. For example,
        // with minReputation 0, reputation 0 is hostile and reputation 1 is not.
        return wastelander.loyalty < 0 || !(player.reputation > minReputation);
    }

    public override void Init(WastelanderController controller)
    {
        base.Init(controller);

        wastelander.view.miniMapPoint.SetDefaultColor();
        wastelander.movement.SetUseNavMeshAgent(true);

        if (IsAggressiveBehaviour())
        {
            // Hunting needs a living hero; with no hero it stays off even when hostile.
            huntingMode = hero != null && hero.alive;

            wastelander.view.miniMapPoint.SetAggressiveColor();
        }
        else
        {
            huntingMode = false;

            wastelander.view.miniMapPoint.SetDefaultColor();
        }

        controller.EquipOptimalWeapon();

        // Paired with the unsubscribe in Release.
        player.onReputationUpdated += OnReputationUpdated;

        SetStage(Stage.None);
    }

    private void OnReputationUpdated(Player player, int delta)
    {
        if (IsAggressiveBehaviour())
        {
            huntingMode = hero != null && hero.alive;

            wastelander.view.miniMapPoint.SetAggressiveColor();
        }
        else
        {
            if (stage == Stage.Hunt)
            {
                SetStage(Stage.None);
            }

            huntingMode = false;

            wastelander.view.miniMapPoint.SetDefaultColor();
        }
    }

    public override void OnInitInZone(Zone zone)
    {
        this.zone = zone;
    }

    public override void Release(WastelanderController controller)
    {
        player.onReputationUpdated -= OnReputationUpdated;

        // Turns off the warming started by Rest so it does not outlast the behaviour.
        if (stage == Stage.Rest)
        {
            wastelander.Warm(false);
        }

        base.Release(controller);
    }

    private void InitDialog()
    {
        if (Utils.IsRangeLow(wastelander.position, player.location, wastelander.interactionRadius))
        {
            player.controller.StartDialog(wastelander);
        }
    }

    public override Dialog GetDialog(Player player)
    {
        return defaultDialog.Instantiate(player, this);
    }

    /// <summary>
    /// Stops in any stage, ends warming if resting, aims at the hero and enters Focus, saving the
    /// current stage.
    /// </summary>
    public override void OnDialogInit(Hero hero)
    {
        if (stage == Stage.Rest)
        {
            wastelander.Warm(false);
        }

        wastelander.movement.Stop();
        wastelander.Aim(hero.position);

        focusPoint = hero.position;

        SetStage(Stage.Focus, true);
    }

    /// <summary>
    /// Sleeping halts a walk or ends warming; waking restarts warming only if the hunter is still
    /// in Rest.
    /// </summary>
    public override void OnSleep(bool value)
    {
        if (value)
        {
            if (stage == Stage.Follow)
            {
                wastelander.movement.Stop();
            }
            else if (stage == Stage.Rest)
            {
                wastelander.Warm(false);
            }
        }
        else if (stage == Stage.Rest)
        {
            wastelander.Warm(true);
        }
    }

    public override void OnPause(bool value)
    {
        if (value && stage == Stage.Follow)
        {
            wastelander.movement.Stop();
        }
    }

    public override void OnFocusSet(Hero hero)
    {
        // Reacts only within interaction radius. It ends warming but keeps Rest as the saved
        // stage, so Focus can restore it.
        if (Utils.IsRangeLow(hero.position, wastelander.position, wastelander.interactionRadius))
        {
            if (stage == Stage.Follow)
            {
                wastelander.movement.Stop();
            }
            else if (stage == Stage.Rest)
            {
                wastelander.Warm(false);
            }

            wastelander.Look(hero.position);

            focusPoint = hero.position;

            SetStage(Stage.Focus, true);
        }
    }

    public override void OnWeaponAvailable(Weapon weapon)
    {
        // Only a stronger weapon by averageDamage triggers a re-equip, and EquipOptimalWeapon
        // makes the final choice.
        if (wastelander.weapon.averageDamage < weapon.averageDamage)
        {
            controller.EquipOptimalWeapon();
        }
    }

    public override void OnWeaponDisable()
    {
        controller.EquipOptimalWeapon();
    }

    public override void OnArmorAvailable(Armor armor)
    {
        // Takes the offered armor when none is worn or it has higher penetration.
        if (wastelander.equippedArmor == null || wastelander.equippedArmor.penetration < armor.penetration)
        {
            wastelander.EquipArmor(armor);
        }
    }

    private void SetStage(HunterBehavior.Stage value, bool savePreviuos = false)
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

    public override void UpdateBehaviour(float deltaTime)
    {
        switch (stage)
        {
            case Stage.None:
                // zone must be set by OnInitInZone before this runs. With no camp point the hunter
                // stays in None and asks again next update.
                campPoint = zone.GetCampPoint(wastelander.position);

                if (campPoint != null)
                {
                    campPoint.ResetProgress();

                    if (Utils.IsRangeLow(campPoint.position, wastelander.position, campPoint.radius))
                    {
                        Rest(campPoint);
                    }
                    else
                    {
                        SetStage(Stage.Follow);

                        wastelander.movement.Move(campPoint.position);
                    }
                }
                break;
            case Stage.Follow:
                // Hunting takes priority over reaching the camp. Otherwise, arrival inside the
                // radius starts a rest, and Move is re-sent only when the agent's target has
                // drifted outside the camp radius.
                if (huntingMode && Utils.IsRangeLow(hero.position, wastelander.position, huntingRange))
                {
                    Hunt();
                }
                else if (Utils.IsRangeLow(campPoint.position, wastelander.position, campPoint.radius))
                {
                    Rest(campPoint);
                }
                else if (Utils.IsRangeHigh(campPoint.position, wastelander.movement.destinationPoint, campPoint.radius))
                {
                    wastelander.movement.Move(campPoint.position);
                }
                break;
            case Stage.Rest:
                // A hero within huntingRange interrupts the rest. Otherwise the timer counts down
                // while the hunter heals below full health, and when it expires warming stops and
                // None looks for a camp again. A timer that starts at zero or below never passes
                // the > 0 test, so the hunter stays resting until a hunt starts.
                if (huntingMode && Utils.IsRangeLow(hero.position, wastelander.position, huntingRange))
                {
                    wastelander.Warm(false);

                    Hunt();
                }
                else if (timer > 0.0f)
                {
                    timer -= deltaTime;

                    if (wastelander.healthRate < 1.0f)
                    {
                        wastelander.RestoreHealth(2.0f * deltaTime);
                    }

                    if (timer <= 0.0f)
                    {
                        wastelander.Warm(false);

                        SetStage(Stage.None);
                    }
                }
                break;
            case Stage.Focus:
                if (Utils.IsRangeHigh(hero.position, focusPoint, 1.0f))
                {
                    RestoreStage();

                    // Focus ended warming, so a restored rest re-aims at the camp and warms again;
                    // without a camp point it starts over from None.
                    if (stage == Stage.Rest)
                    {
                        if (campPoint != null)
                        {
                            wastelander.Look(campPoint.position);
                            wastelander.Warm(true);
                        }
                        else
                        {
                            SetStage(Stage.None);
                        }
                    }
                }
                break;
            case Stage.Hunt:
                // Attacks only within attackRange; otherwise it chases, re-sending Move only when
                // the agent's target is more than attackRange from the hero. This stage has no
                // exit of its own; OnReputationUpdated, OnFocusSet or OnDialogInit move it
                // elsewhere.
                if (Utils.IsRangeLow(wastelander.position, hero.position, attackRange))
                {
                    player.controller.Attack(wastelander);
                }
                else if (Utils.IsRangeHigh(wastelander.movement.destinationPoint, hero.position, attackRange))
                {
                    wastelander.movement.Move(hero.position);
                }
                break;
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

    /// <summary>
    /// Sets a random rest length, halts, faces the camp and starts warming before entering Rest.
    /// </summary>
    private void Rest(CampPoint point)
    {
        timer = restTime.random;

        wastelander.movement.Stop();
        wastelander.Aim(point.position);
        wastelander.Warm(true);

        SetStage(Stage.Rest);
    }

    private void Hunt()
    {
        SetStage(HunterBehavior.Stage.Hunt);
    }
}
