/// <summary>
/// Leaves the wastelander idle: after base initialisation it only stops movement.
/// </summary>
public class NoneBehaviour : WastelanderBehaviour
{
    public override void Init(WastelanderController controller)
    {
        base.Init(controller);

        wastelander.movement.Stop();
    }
}
