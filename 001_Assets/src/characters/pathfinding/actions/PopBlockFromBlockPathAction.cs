/*
 * Takes the next step of a block path and writes the block at its coordinates under the output
 * key. The path list is read once in initialize and consumed from its end, so its last element is
 * the next step.
 */
using System.Collections.Generic;
using BehaviourTree;


public class PopBlockFromBlockPathAction : Node {

	private List<Pathfinding.PathNode> path;
	private string inPath;
	private string outBlock;

	public PopBlockFromBlockPathAction (string inPath, string outBlock) {
		this.inPath = inPath;
		this.outBlock = outBlock;
	}

	override public void initialize (DataContext dataContext) {
		path = dataContext.get<List<Pathfinding.PathNode>> (inPath);

	}

	protected override Result run(float deltaTime, DataContext dataContext) {
		if (path != null && path.Count > 0){
			Pathfinding.PathNode node = path[path.Count - 1];
			// Removing from the list itself shortens the path stored in the data context too.
			path.RemoveAt(path.Count - 1);
			dataContext.set(outBlock,  dataContext.gameController.park.blockData.getBlock(node.x, node.y, node.z));
			return Result.SUCCESS;
		}

		return Result.FAILED;
	}
}
