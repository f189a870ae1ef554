/*
 * Chooses a random point on an adjacent land patch for a person walking on open terrain, not on
 * blocks, and writes it to outPosition. A neighbour qualifies if it has the same park ownership as
 * the current patch, has no water, has no non-path block at its centre, and has matching values
 * along the shared edge. If no neighbour qualifies, a new point on the current patch is used.
 */
using UnityEngine;

public class DecideNextWalkToTerrainPositionAction : BehaviourTree.Node {

	const float walkingRange = 0.1f; //interval of random navigation area of each patch, measured from the patch edges, in percentage of the length of the edge

	Person person;

	string outPosition;

    LandPatch[] possibleLandPatches = new LandPatch[4];

    public DecideNextWalkToTerrainPositionAction(string outPosition) {
        this.outPosition = outPosition;
	}

    public override void initialize(BehaviourTree.DataContext dataContext) {
		person = dataContext.person;
    }
	
	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {

		if (person.currentBlock != null) {
			return BehaviourTree.Node.Result.FAILED;
		}

		LandPatch currentLandPatch = dataContext.gameController.park.getTerrain(person.transform.position);

        if (currentLandPatch == null) {
            // A person standing on no land patch is removed from the game rather than left without
            // a target.
            person.Kill();
            return BehaviourTree.Node.Result.FAILED;
        }

		int possibleLandPatchesCount = 0;

		//find where to walk
		//iterate through all land patches and queue possible directions
		foreach (LandPatchNeighbour landNeighbour in currentLandPatch.getAdjacent()) {
			
			LandPatch landPatch = landNeighbour.landPatch;

			if (currentLandPatch.BelongsToPark != landPatch.BelongsToPark) {
                continue;
			}
            
			if (landPatch.hasWater()) {
				continue;
			}
            
            Block block = dataContext.gameController.park.blockData.getBlock(landPatch.CenterPosition);
            if (block != null && !(block is Path)) { //obstructed by an obstacle (not path)
                continue;
            }

			int edgeId = landNeighbour.side;
            int oppositeEdgeId = (landNeighbour.side + 1) % 4;

            // Example for side 0: the current patch's h[0] and h[1] are compared with the
            // neighbour's h[3] and h[2]. Side 0 maps to 3 through the wrap-around, and opposite 1
            // maps to 2.
            int neighbourEdgeId = edgeId - 1;
            if (neighbourEdgeId < 0) {
                neighbourEdgeId += 4;
            }
            int oppositeNeighbourEdgeId = (oppositeEdgeId + 1) % 4;

			if ((currentLandPatch.h[edgeId] == landPatch.h[neighbourEdgeId]) && (currentLandPatch.h[oppositeEdgeId] == landPatch.h[oppositeNeighbourEdgeId])) {
				possibleLandPatches[possibleLandPatchesCount] = landPatch;
				possibleLandPatchesCount++;
			}
		}

        LandPatch bestLandPatch = currentLandPatch;

		if (possibleLandPatchesCount > 0) {
			bestLandPatch = possibleLandPatches[UnityEngine.Random.Range(0, possibleLandPatchesCount)];
		}

		Vector3 newPos = new Vector3(bestLandPatch.x, 0, bestLandPatch.z);

        // Offsets of 0.1 to 0.9 keep the point at least 10% of an edge away from the patch borders
        // before getPoint maps it onto the patch.
        newPos.x += Random.Range(walkingRange, 1.0f - walkingRange);
        newPos.z += Random.Range(walkingRange, 1.0f - walkingRange);

        newPos = bestLandPatch.getPoint(newPos);

		dataContext.set(outPosition, newPos);

		return BehaviourTree.Node.Result.SUCCESS;
	}
}
