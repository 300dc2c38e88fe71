/*
 * Runs a guard that walks between points handed out by its GuardPoint, pauses at each, keeps the
 * hero in view and reacts to trespass. UpdateBehaviour first steps a stage machine: None picks
 * walk or wait, Follow walks to destinationPoint, Secure waits and turns toward a nearby hero, and
 * Focus holds while the hero stays put. It then applies reactions in priority order: a witnessed
 * zone warning, general aggression, then the secure-area check. Focus is entered from OnFocusSet
 * or OnDialogInit and saves the prior stage for RestoreStage. Bribes and dialog choice share the
 * reputation-against-securityLevel rule.
 */
using UnityEngine;

public class GuardianBehaviour : WastelanderBehaviour
{
    public enum Stage
    {
        None = 0,
        Follow = 1,
        Secure = 2,
        Focus = 3
    }

    public GuardPoint guardPoint;
    public GuardianBehaviour.Stage stage;

    public Interval secureTime;

    public float secureRadius = 10.0f;
    public float secureAngle = 60.0f;

    /// <summary>
    /// Reputation change applied when a witnessed warning is confirmed; negative by default.
    /// </summary>
    public int theftPenalty = -1;

    public Dialog defaultDialog;
    public Dialog warningDialog;

    private float timer;
    /// <summary>
    /// Cosine of secureAngle, filled in Start, so the view-cone test compares a dot product instead
    /// of an angle.
    /// </summary>
    private float secureAngleRatio;
    /// <summary>
    /// Current walk target; distinct from movement.destinationPoint, which is what the agent was
    /// last told.
    /// </summary>
    private Vector3 destinationPoint;
    /// <summary>
    /// Stage saved when Focus is entered, for RestoreStage.
    /// </summary>
    private GuardianBehaviour.Stage previousStage;
    private Vector3 focusPoint;

    private Zone zone;

    private void Start()
    {
        // Example: secureAngle 60 gives 0.5, so a hero more than 60 degrees off the facing
        // direction yields a dot product below 0.5.
        secureAngleRatio = Mathf.Cos(secureAngle * Mathf.Deg2Rad);
    }

    public override void Init(WastelanderController controller)
    {
        base.Init(controller);

        wastelander.view.miniMapPoint.SetDefaultColor();
        wastelander.movement.SetUseNavMeshAgent(true);
        controller.EquipOptimalWeapon();

        // Starts at the guard's own position, so the first None step only walks if the unit stands
        // more than STOPPING_DISTANCE away from it.
        destinationPoint = position;

        SetStage(Stage.None);
    }

    public override void UpdateBehaviour(float deltaTime)
    {
        switch (stage)
        {
            case Stage.None:
                // Without a guardPoint the guard stays in None and never patrols.
                if (guardPoint != null)
                {
                    if (Utils.IsRangeHigh(wastelander.position, destinationPoint, STOPPING_DISTANCE))
                    {
                        wastelander.movement.Move(destinationPoint);

                        SetStage(Stage.Follow);
                    }
                    else
                    {
                        wastelander.movement.Stop();

                        timer = secureTime.random;

                        SetStage(Stage.Secure);
                    }
                }
                break;
            case Stage.Follow:
                // Once within STOPPING_DISTANCE the guard stops and waits a random secureTime.
                // Otherwise Move is re-sent only if the agent's target has drifted from
                // destinationPoint.
                if (Utils.IsRangeLow(wastelander.position, destinationPoint, STOPPING_DISTANCE))
                {
                    wastelander.movement.Stop();

                    timer = secureTime.random;

                    SetStage(Stage.Secure);
                }
                else if (Utils.IsRangeHigh(wastelander.movement.destinationPoint, destinationPoint, STOPPING_DISTANCE))
                {
                    wastelander.movement.Move(destinationPoint);
                }
                break;
            case Stage.Secure:
                // The timer is decremented inside the test. When it runs out, the next patrol
                // point is taken. If that point is far, the guard walks off and the break leaves
                // the switch, skipping the hero check below. If it is close, the wait simply
                // restarts.
                if ((timer -= deltaTime) <= 0.0f)
                {
                    destinationPoint = guardPoint.GetNextPoint();

                    if (Utils.IsRangeHigh(destinationPoint, wastelander.position, STOPPING_DISTANCE))
                    {
                        wastelander.movement.Move(destinationPoint);

                        SetStage(Stage.Follow);
                        break;
                    }
                    else
                    {
                        timer = secureTime.random;
                    }
                }

                // Within secureRadius the guard turns to the hero only when the hero is outside
                // the secureAngle cone, so small movements in front of it cause no turning.
                if (Utils.IsRangeLow(hero.position, wastelander.position, secureRadius))
                {
                    Vector3 direction = (hero.position - wastelander.position).normalized;

                    if (Vector3.Dot(forward, direction) < secureAngleRatio)
                    {
                        wastelander.Look(hero.position);
                    }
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
        }

        // A witnessed warning takes priority. The reputation penalty, the loss of this area's
        // access key, the alarm and the attack all happen together in that update.
        if (CheckWarnings())
        {
            player.UpdateReputation(theftPenalty);
            if (guardPoint != null)
            {
                player.RemoveAccessKey(guardPoint.secureAreaId);
            }

            wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);

            player.controller.Attack(wastelander);
        }
        else if (IsAggressiveBehaviour())
        {
            if (controller.CheckVisibility(hero.pivot))
            {
                wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);

                player.controller.Attack(wastelander);
            }
        }
        else if (guardPoint != null && player.reputation < guardPoint.securityLevel && !player.CheckAccessKey(guardPoint.secureAreaId))
        {
            // This rule applies only to a player below securityLevel without the access key, and
            // only while the hero is visible. Inside the area the guard attacks. Outside it the
            // player gets one warning dialog per area, recorded with SetWarning.
            if (controller.CheckVisibility(hero.pivot))
            {
                if (guardPoint.Contains(hero.position))
                {
                    wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);

                    player.controller.Attack(wastelander);
                }
                else if (!player.IsWarned(guardPoint.secureAreaId))
                {
                    wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);

                    player.SetWarning(guardPoint.secureAreaId);
                    player.controller.StartDialog(wastelander);
                }
            }
        }
    }

    /// <summary>
    /// Walks the zone's warnings and consumes each visible one by removing it, which is why i only
    /// advances on invisible entries. It returns true at the first visible warning whose point is
    /// within its range of the hero, leaving later entries for the next update. A visible warning
    /// with the hero far away is still removed. A null zone yields false.
    /// </summary>
    private bool CheckWarnings()
    {
        if (zone != null)
        {
            for (int i = 0; i < zone.warnings.Count;)
            {
                Zone.Warning warning = zone.warnings[i];

                if (controller.CheckVisibility(warning.point))
                {
                    zone.warnings.RemoveAt(i);

                    if (Utils.IsRangeLow(hero.position, warning.point, warning.range))
                    {
                        return true;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Must run before CheckWarnings can see anything, since zone starts null.
    /// </summary>
    public override void OnInitInZone(Zone zone)
    {
        this.zone = zone;
    }

    public override bool OnBribe(Item item)
    {
        // The success chance drops linearly with the reputation shortfall. For example,
        // securityLevel 10 and reputation 5 give 1 - 5/10 = 0.5. Reputation at or above
        // securityLevel gives 1 or more, so the bribe always works.
        float rate = 1.0f - (guardPoint.securityLevel - player.reputation) * (1.0f / Mathf.Abs(guardPoint.securityLevel));

        // Either result moves loyalty off zero, so IsBribePossible reports false afterwards.
        if (UnityEngine.Random.value < rate)
        {
            wastelander.loyalty = 1;

            player.AddAccessKey(guardPoint.secureAreaId);

            return true;
        }
        else
        {
            wastelander.loyalty = -1;

            return false;
        }
    }

    public override void OnFocusSet(Hero hero)
    {
        // Only reacts when the hero is within interaction radius; otherwise the call does nothing.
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

    private void SetStage(GuardianBehaviour.Stage value, bool savePreviuos = false)
    {
        // Setting the current stage again is ignored, so a second Focus request keeps the stage
        // saved by the first rather than overwriting it with Focus.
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
        // If the saved stage matches the current one, the guard restarts from None instead.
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
        // Same access rule as the warning check in UpdateBehaviour, so guards with access, or with
        // no area to guard, see the default dialog.
        return (guardPoint == null || player.reputation >= guardPoint.securityLevel || player.CheckAccessKey(guardPoint.secureAreaId)) ? defaultDialog.Instantiate(player, this) : warningDialog.Instantiate(player, this);
    }

    public override bool IsBribePossible()
    {
        return guardPoint != null && wastelander.loyalty == 0;
    }

    /// <summary>
    /// Unlike OnFocusSet, this stops movement in any stage, aims rather than looks, and applies no
    /// distance check.
    /// </summary>
    public override void OnDialogInit(Hero hero)
    {
        wastelander.movement.Stop();
        wastelander.Aim(hero.position);

        focusPoint = hero.position;

        SetStage(Stage.Focus, true);
    }

    /// <summary>
    /// Sleep and pause only halt a walking guard; waking or resuming takes no action here.
    /// </summary>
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
}
