/*
 * Lets a beast wander outside battle. It asks the zone for a wander point near it, walks there,
 * waits a random time, then picks again. Each update it also starts an attack through the player's
 * controller when the beast sees the hero.
 */
using UnityEngine;

public class NormalBeastBehaviour : BeastBehaviour {
	public Stage stage;
	public Interval waitTime;
	public WanderPoint wanderPoint;

	float timer;

	Zone zone;

	public override void Init(BeastController controller) {
		base.Init(controller);
		beast.view.miniMapPoint.SetAggressiveColor();
		beast.movement.SetUseNavMeshAgent(true);
		stage = Stage.None;
	}

	public override void OnInitInZone(Zone zone) {
		this.zone = zone;
	}

	public override void UpdateBehaviour(float deltaTime) {
		switch(stage) {
		case Stage.None:
			// This needs zone from OnInitInZone. A null point leaves the beast in None, so it
			// tries again on the next update.
			wanderPoint = zone.GetWanderPoint(beast.position);
			if (wanderPoint != null) {
				wanderPoint.ResetProgress();
				beast.movement.Move(wanderPoint.position);
				stage = Stage.Follow;
			}
			break;
		case Stage.Follow:
			// Reaching anywhere within the point's radius counts as arrival.
			if (Utils.IsRangeLow(beast.position, wanderPoint.position, wanderPoint.radius)) {
				beast.movement.Stop();
				timer = waitTime.random;
				stage = Stage.Wait;
			} else if (Utils.IsRangeHigh(beast.movement.destinationPoint, wanderPoint.position, wanderPoint.radius)) {
				beast.movement.Move(wanderPoint.position);
			}
			break;
		case Stage.Wait:
			if (timer > 0) {
				timer -= deltaTime;
			} else {
				stage = Stage.None;
			}
			break;
		}
		if (controller.CheckVisibility(hero.pivot)) {
			beast.view.Alert();
			player.controller.Attack(beast);
		}
	}

	public enum Stage {
		None,
		Follow,
		Wait
	}
}
