/*
 * Behaviour-tree action that lets a person fall under gravity each tick until they reach the
 * terrain or a block top below them. It then lands them, zeroes their velocity and succeeds.
 */
using UnityEngine;

public class FallingAction : BehaviourTree.Node {

	Person person;

	public FallingAction() {
	}

	public override void initialize(BehaviourTree.DataContext dataContext) {

		person = dataContext.person;
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {

		person.interpolateMovement();

		Vector3 pos = person.currentPosition;

		float floorY = dataContext.gameController.park.getHeightAt(pos);

		Block currentBlock = dataContext.gameController.park.blockData.getBlock(pos);
		if (currentBlock != null) {

			float blockY = currentBlock.getTopSideY(pos);

			// A block top above the person is ignored, so a block overhead cannot lift them onto
			// it.
			if (blockY < pos.y) {
				floorY = blockY;
			}

		}

		person.velocity.y -= 9.81f * deltaTime;

		// The drop per tick is a third of velocity times deltaTime, capped at 0.45 units. With a
		// velocity of -3 and a deltaTime of 0.1 the drop is -0.1.
		float distY = Mathf.Max(-0.45f, person.velocity.y * (1.0f / 3.0f) * deltaTime);

		pos.y += distY;
		if (pos.y < floorY) {
			pos.y = floorY;
            person.currentPosition = pos;
			person.velocity = Vector3.zero;

            return Result.SUCCESS;
		}
        person.currentPosition = pos;

		return Result.RUNNING;
	}
}
