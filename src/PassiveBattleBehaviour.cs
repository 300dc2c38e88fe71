/// <summary>
/// Battle behaviour for peaceful objects
/// </summary>
public class PassiveBattleBehaviour : WastelanderBehaviour
{
    // Reputation penalty for hit
    public int reputationPenalty;

    private bool reputationUpdated;

    /// <summary>
    /// Called with start behaviour
    /// </summary>
    public override void Init(WastelanderController controller)
    {
        base.Init(controller);
        // Peaceful units hold position in cover instead of navigating.
        wastelander.movement.SetUseNavMeshAgent(false);
        wastelander.SetCover(true);

        // The penalty applies at most once per instance. After the first hit the handler
        // unsubscribes itself, and the flag stops Init and Release from touching the subscription
        // again.
        if (!reputationUpdated)
        {
            wastelander.onHit += OnUnitHit;
        }
    }

    /// <summary>
    /// Called with end behaviour
    /// </summary>
    public override void Release(WastelanderController controller)
    {
        if (!reputationUpdated)
        {
            wastelander.onHit -= OnUnitHit;
        }

        wastelander.SetCover(false);
    }

    private void OnUnitHit(Target target, Hit hit)
    {
        reputationUpdated = true;
        player.UpdateReputation(reputationPenalty);
        // Unsubscribes through the hit target, which is the wastelander subscribed in Init.
        target.onHit -= OnUnitHit;
    }

    /// <summary>
    /// Called when start turn behaviour
    /// </summary>
    public override void StartTurn(WastelanderController controller)
    {
        // Passive units act on no turn.
        controller.FinishTurn();
    }
}
