/*
 * Behaviour-tree action that looks, one land patch per tick, for a block in a zone that the person
 * can reach, and writes the first one found to outBlock. It fails after every patch has been
 * tried.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindReachableBlockInZoneAction : BehaviourTree.Node {

	Person person;

	string inZone;
	string outBlock;

	Zone targetZone;

	List<LandPatch> landPatches;

	int landPatchOffset;
	int landPatchPosition;

    public FindReachableBlockInZoneAction(string inZone, string outBlock) {
		this.inZone = inZone;
		this.outBlock = outBlock;
    }

	public override void initialize(BehaviourTree.DataContext dataContext) {
		base.initialize(dataContext);

		person = dataContext.person;

		targetZone = dataContext.get<Zone>(inZone);

		landPatches = targetZone.getLandPatches();

		landPatchPosition = 0;

		// A random start spreads people over the zone. With 5 patches and an offset of 3, the
		// order is 3, 4, 0, 1, 2. With no patches the offset is 0, and run fails on its first
		// tick.
		landPatchOffset = Random.Range(0, landPatches.Count);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
		if (landPatchPosition >= landPatches.Count) {
			return Result.FAILED;
		}

		int actualIndex = (landPatchOffset + landPatchPosition) % landPatches.Count;

		LandPatch landPatch = landPatches[actualIndex];
		landPatchPosition++;

		// Every height level of the patch's column is checked, and the lowest reachable block
		// wins.
		for (int y = 0; y < GameController.Instance.park.ySize; y++) {

			Block block = GameController.Instance.park.blockData.getBlock(landPatch.x, y, landPatch.z);

			if (block == null) {
				continue;
			}

			if (ConnectivityMapper.Instance.canReach(person, person.transform.position, block.centerPosition)) {
				dataContext.set(outBlock, block);
				return Result.SUCCESS;
			}

		}

		return Result.RUNNING;
	}
}
