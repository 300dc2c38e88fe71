/*
 * Drives a boss wastelander that walks to a key point and then stands guard there, glancing left
 * and right at random intervals. UpdateBehaviour runs a three-stage machine. None decides between
 * walking (Follow) and guarding (Secure), Follow re-sends the move until the boss is inside
 * securePoint.radius, and Secure turns the head on a timer. After every stage step, a boss with
 * negative loyalty that can see the hero starts an attack through the player's controller.
 */
using UnityEngine;

public class BossBehaviour : WastelanderBehaviour
{
    public enum Stage
    {
        None = 0,
        Follow = 1,
        Secure = 2,
    }

    /// <summary>
    /// Range for the random turn angle in degrees, used as the Y rotation in Secure; the turn
    /// direction is picked separately.
    /// </summary>
    public Interval ratateAngle;
    public Interval rotateTime;

    public KeyPoint securePoint;
    public BossBehaviour.Stage stage;

    /// <summary>
    /// Seconds until the next glance; counted down only in Secure and refilled from rotateTime.
    /// </summary>
    private float rotateTimer;

    /// <summary>
    /// The minimap colour is decided once here from loyalty; nothing in this class recolours it if
    /// loyalty later changes.
    /// </summary>
    public override void Init(WastelanderController controller)
    {
        base.Init(controller);

        if (IsAggressiveBehaviour())
        {
            wastelander.view.miniMapPoint.SetAggressiveColor();
        }
        else
        {
            wastelander.view.miniMapPoint.SetDefaultColor();
        }

        wastelander.movement.SetUseNavMeshAgent(true);
        controller.EquipOptimalWeapon();

        SetStage(Stage.None);
    }

    private void SetStage(BossBehaviour.Stage value)
    {
        stage = value;
    }

    public override void UpdateBehaviour(float deltaTime)
    {
        switch (stage)
        {
            case Stage.None:
                // With no securePoint the boss stays in None and never moves.
                if (securePoint != null)
                {
                    // Far from the point, the boss walks to it; otherwise it guards in place.
                    // rotateTimer is not refilled on the guard path, so a zero timer makes Secure
                    // glance on its first update.
                    if (Utils.IsRangeHigh(securePoint.position, wastelander.position, securePoint.radius))
                    {
                        SetStage(Stage.Follow);

                        wastelander.movement.Move(securePoint.position);
                    }
                    else
                    {
                        SetStage(Stage.Secure);

                        wastelander.movement.Stop();
                    }
                }
                break;
            case Stage.Follow:
                // Arrival refills the glance timer, so the first look waits a random rotateTime.
                // Before arrival, Move is re-sent only when the agent's destination has drifted
                // outside the point's radius, rather than on every update.
                if (Utils.IsRangeLow(securePoint.position, wastelander.position, securePoint.radius))
                {
                    rotateTimer = rotateTime.random;

                    SetStage(Stage.Secure);

                    wastelander.movement.Stop();
                }
                else if (Utils.IsRangeHigh(securePoint.position, wastelander.movement.destinationPoint, securePoint.radius))
                {
                    wastelander.movement.Move(securePoint.position);
                }
                break;
            case Stage.Secure:
                if (rotateTimer <= 0.0f)
                {
                    rotateTimer = rotateTime.random;

                    // Mathf.Sign of Random.value - 0.5 gives -1 or +1, choosing one side or the
                    // other. The forward vector is rotated that many degrees about Y and added to
                    // the position to give the look target. For example, sign -1 with angle 30
                    // looks 30 degrees to the opposite side of +30.
                    wastelander.Look(wastelander.position + Quaternion.Euler(0, Mathf.Sign(UnityEngine.Random.value - 0.5f) * ratateAngle.random, 0) * wastelander.forward);
                }
                else
                {
                    rotateTimer -= deltaTime;
                }
                break;
        }

        // Runs after the stage step in every stage, so an aggressive boss attacks while walking as
        // well as while guarding.
        if (IsAggressiveBehaviour() && controller.CheckVisibility(hero.pivot))
        {
            player.controller.Attack(wastelander);
        }
    }

    public override bool IsAggressiveBehaviour()
    {
        return wastelander.loyalty < 0;
    }

    /// <summary>
    /// Only Follow has movement to halt; unpausing takes no action here.
    /// </summary>
    public override void OnPause(bool value)
    {
        if (value && stage == Stage.Follow)
        {
            wastelander.movement.Stop();
        }
    }
}
