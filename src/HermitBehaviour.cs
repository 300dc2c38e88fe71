/*
 * Drives a hostile loner that patrols the points given by its PatrolPoint and waits at each while
 * glancing left and right; it first heals if it starts below full health. UpdateBehaviour steps
 * the stage machine, then attacks whenever the hero is visible, whatever the stage. Init
 * subscribes to the player's reputation event and Release unsubscribes, so the two must be paired.
 */
using UnityEngine;

public class HermitBehaviour : WastelanderBehaviour
{
    public enum Stage
    {
        None = 0,
        Follow = 1,
        Wait = 2,
        Recover = 3
    }

    public PatrolPoint patrolPoint;
    public HermitBehaviour.Stage stage;

    public Interval waitTime;
    public Interval ratateAngle;
    public Interval rotateTime;

    private float waitTimer;
    private float rotateTimer;
    private Vector3 destinationPoint;
    private HermitBehaviour.Stage previousStage;

    /// <summary>
    /// Always hostile, so the minimap colour chosen in Init and OnReputationUpdated is always the
    /// aggressive one.
    /// </summary>
    public override bool IsAggressiveBehaviour()
    {
        return true;
    }

    public override void Init(WastelanderController controller)
    {
        base.Init(controller);

        wastelander.movement.SetUseNavMeshAgent(true);
        controller.EquipOptimalWeapon();

        if (IsAggressiveBehaviour())
        {
            wastelander.view.miniMapPoint.SetAggressiveColor();
        }
        else
        {
            wastelander.view.miniMapPoint.SetDefaultColor();
        }

        // Release removes this handler; without that, the player would keep calling into a
        // released behaviour.
        player.onReputationUpdated += OnReputationUpdated;

        // A damaged hermit heals in Recover before patrolling.
        if (wastelander.healthRate < 1.0f)
        {
            SetStage(Stage.Recover);
        }
        else
        {
            SetStage(Stage.None);
        }
    }

    public override void Release(WastelanderController controller)
    {
        player.onReputationUpdated -= OnReputationUpdated;

        base.Release(controller);
    }

    private void OnReputationUpdated(Player player, int delta)
    {
        if (IsAggressiveBehaviour())
        {
            wastelander.view.miniMapPoint.SetAggressiveColor();
        }
        else
        {
            wastelander.view.miniMapPoint.SetDefaultColor();
        }
    }

    public override void UpdateBehaviour(float deltaTime)
    {
        switch (stage)
        {
            case Stage.None:
                // patrolPoint is used without a null check, so one must be assigned before the
                // first update.
                destinationPoint = patrolPoint.GetNextPoint();

                wastelander.movement.Move(destinationPoint);

                SetStage(Stage.Follow);
                break;
            case Stage.Follow:
                // Arriving starts a random wait. rotateTimer is not reset, so the first glance
                // comes when its remaining time runs out.
                if (Utils.IsRangeLow(destinationPoint, wastelander.position, STOPPING_DISTANCE))
                {
                    wastelander.movement.Stop();

                    waitTimer = waitTime.random;

                    SetStage(Stage.Wait);
                }
                else if (Utils.IsRangeHigh(wastelander.movement.destinationPoint, destinationPoint, STOPPING_DISTANCE))
                {
                    wastelander.movement.Move(destinationPoint);
                }
                break;
            case Stage.Wait:
                // The rotation timer runs independently of waitTimer, so one wait can hold several
                // glances, or none if waitTime is short.
                if (waitTimer <= 0.0f)
                {
                    destinationPoint = patrolPoint.GetNextPoint();

                    wastelander.movement.Move(destinationPoint);

                    SetStage(Stage.Follow);
                }
                else
                {
                    waitTimer -= deltaTime;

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
            case Stage.Recover:
                // Heals 2 * deltaTime per update and leaves Recover only when healthRate is
                // exactly 1.0; None then picks the first patrol point.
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

        // Visibility is checked on every update in every stage, including Recover.
        if (controller.CheckVisibility(hero.pivot))
        {
            wastelander.view.soundSystem.Play(UnitSoundSystem.Sound.Alarm);

            player.controller.Attack(wastelander);
        }
    }

    private void SetStage(HermitBehaviour.Stage value, bool savePreviuos = false)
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
        SetStage(previousStage);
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
    /// Editor aid: while the object is selected, a yellow line runs from this behaviour's position
    /// to the current patrol target.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(position, destinationPoint);
    }
}
