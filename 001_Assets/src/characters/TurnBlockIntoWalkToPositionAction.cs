using System;
using BehaviourTree;
using UnityEngine;

public class TurnBlockIntoWalkToPositionAction : Node {

	private Person person;
	private string inBlock;
	private string outPosition;

	public TurnBlockIntoWalkToPositionAction (string inBlock, string outPosition) {
		this.inBlock = inBlock;
		this.outPosition = outPosition;
	}

	override public void initialize (DataContext dataContext) {
		person = dataContext.person;
	}
		
	protected override Result run(float deltaTime, DataContext dataContext) {

		Block targetBlock = dataContext.get<Block>(inBlock);
		if (targetBlock == null) {
			return Result.FAILED;
		}

		// Mix up where people walk a bit...
		// Make the x or z pos the same, and put other on a block corner.
		// Determine which to use by the directionity.

		Vector3 blockDelta;
		// Direction of travel between blocks. Without a current block, the reverse of the facing
		// direction stands in for it.
		if (person.currentBlock != null) {
			blockDelta = (targetBlock.transform.position - person.currentBlock.transform.position).normalized;
		} else {
			blockDelta = -person.transform.forward;
		}
		// Flattened, so only x and z decide which axis gets varied.
		blockDelta.y = 0;

		Vector3 position = targetBlock.intPosition;

		// If we're already on the target, stay here for a bit window shopping. Just go someplace random.
		if (targetBlock == person.currentBlock) {
			// Same block: scatter on both axes within the walk range.
			position.x += UnityEngine.Random.Range(
				targetBlock.getMinWalkRange(), 
				targetBlock.getMaxWalkRange());
			position.z += UnityEngine.Random.Range(
				targetBlock.getMinWalkRange(), 
				targetBlock.getMaxWalkRange());
		} else if (Mathf.Abs(blockDelta.x) > .1f) {
			position.x += UnityEngine.Random.Range(
				targetBlock.getMinWalkRange(), 
				targetBlock.getMaxWalkRange());
			position.z = targetBlock.centerPosition.z + UnityEngine.Random.Range(-.1f, .1f);
		} else {
			position.z += UnityEngine.Random.Range(
				targetBlock.getMinWalkRange(), 
				targetBlock.getMaxWalkRange());
			position.x = targetBlock.centerPosition.x + UnityEngine.Random.Range(-.1f, .1f);
		}

		// Clamp it.
		position = targetBlock.makeValidWalkToPosition(person.transform.position, position);

		// Later nodes read the result under outPosition.
		dataContext.set(outPosition, position);
		return Result.SUCCESS;
	}
}
