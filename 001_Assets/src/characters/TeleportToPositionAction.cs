/*
 * Moves the person straight to a position read from the data context and finishes in one run. By
 * default it also stops them, clearing velocity and walking animation speed.
 */
using BehaviourTree;
using UnityEngine;

public class TeleportToPositionAction : Node {
	private string inPosition;

	private bool dontMove;

	public TeleportToPositionAction (string inPosition, bool dontMove = true) {
		this.inPosition = inPosition;
		this.dontMove = dontMove;
	}

	protected override Result run(float deltaTime, DataContext dataContext) {
		Vector3 position = dataContext.get<Vector3>(inPosition);
		dataContext.person.transform.position = position;

		// Called before velocity is cleared, so the person learns of the jump even when dontMove
		// is false.
		dataContext.person.onMoved();
		if (dontMove) {
			dataContext.person.velocity = Vector3.zero;
			dataContext.person.setAnimationSpeedFromWalkingSpeed(0);
		}

		return Result.SUCCESS;
	}
}
