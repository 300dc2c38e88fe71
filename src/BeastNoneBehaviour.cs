/*
 * Stops the beast as soon as it takes this behaviour.
 */
using UnityEngine;

public class BeastNoneBehaviour : BeastBehaviour {
	public override void Init(BeastController controller) {
		base.Init(controller);
		beast.movement.Stop();
	}
}
