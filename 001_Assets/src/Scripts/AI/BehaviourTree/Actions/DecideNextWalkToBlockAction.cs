/*
 * Picks the next block for a person to wander to from the blocks connected to their current one,
 * and writes it to outBlock. Neighbours are split by direction and by the person's rules into
 * interesting, normal, prohibited, behind-but-allowed and behind-and-prohibited candidates. A
 * random interesting block wins first, then a random normal block, with the other groups as
 * fallbacks. After choosing, the two-entry blackList is updated when the person turns at a right
 * angle, and it is read by the next run of the same node instance. That history is the only state
 * carried from one run to the next.
 */
using UnityEngine;

public class DecideNextWalkToBlockAction : BehaviourTree.Node {

	Person person;

	string outBlock;

	bool failIfNoBlockFound;

	//preallocated arrays to avoid garbage heap grow
	Block[] possibleNormalBlocks = new Block[3];
	Block[] possibleInterestingBlocks = new Block[3];
	Block[] possibleProhibitedBlocks = new Block[3];
    /// <summary>
    /// Blocks the person should not turn into on later runs; entries are set, kept or cleared only
    /// in the final step of run.
    /// </summary>
    Block[] blackList = new Block[2];

    public DecideNextWalkToBlockAction(string outBlock) {
        this.outBlock = outBlock;
	}

	public DecideNextWalkToBlockAction setFailIfNoBlockFound(bool failIfNoBlockFound) {
		this.failIfNoBlockFound = failIfNoBlockFound;
		return this;
	}

    public override void initialize(BehaviourTree.DataContext dataContext) {
		person = dataContext.person;
    }
	
	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {

		Block bestBlock = null;
        Block backgroundBlock = null;
		Block veryBackgroundBlock = null;

		if (person.currentBlock == null) {
			return Result.FAILED;
		}

		int possibleNormalBlocksCount = 0;
		int possibleInterestingBlocksCount = 0;
		int possibleProhibitedBlocksCount = 0;
		
		Vector3 forwardDirection = person.walkingDirection;
		if (person.previousBlock != null) {
			// Forward is the last step taken, flattened onto the ground plane, so a slope does not
			// tilt the behind test.
			forwardDirection = person.currentBlock.transform.position - person.previousBlock.transform.position;
			forwardDirection.y = 0;
			forwardDirection.Normalize();
		}

		foreach (BlockNeighbour neighbour in person.currentBlock.getConnected()) {

			Block neigbourBlock = neighbour.block;

			bool isProhibited = false;

			bool canWanderOnto = person.canWanderOnto(person.currentBlock, neigbourBlock);
			bool shouldAvoidSteppingOnto = person.shouldAvoidSteppingOnto(person.currentBlock, neigbourBlock);
            if (!canWanderOnto || shouldAvoidSteppingOnto || blackList[0] == neigbourBlock || blackList[1] == neigbourBlock) {
                isProhibited = true;
			}

			Vector3 targetDir = neigbourBlock.transform.position - person.currentBlock.transform.position;
			targetDir.y = 0;
			targetDir.Normalize();
						
			// A dot product below -0.5 means the neighbour is more than 120 degrees from forward.
			// Of several such blocks, the last one seen in each group is kept.
			if (Vector3.Dot(forwardDirection, targetDir) < -0.5f) { //the block is behind the person

				if (canWanderOnto) {

                    if (!isProhibited) {

						backgroundBlock = neigbourBlock;
                    } else {

						veryBackgroundBlock = neigbourBlock;
                    }
                }

			} else {

				if (canWanderOnto) {
					if (!shouldAvoidSteppingOnto) {

                        // Here isProhibited can only come from the blackList, because
                        // canWanderOnto is true and shouldAvoidSteppingOnto is false.
                        if (isProhibited) { //add for possible back up
							possibleProhibitedBlocks[possibleProhibitedBlocksCount] = neigbourBlock;
							possibleProhibitedBlocksCount++;
						} else { //add for possible normal paths
							if (possibleNormalBlocksCount < possibleNormalBlocks.Length) {
								possibleNormalBlocks[possibleNormalBlocksCount] = neigbourBlock;
                                possibleNormalBlocksCount++;
							}
						}
							
					}
				} else {

					// Blocks the person may not wander onto, such as an entrance, are still
					// offered when steppable, with a chance set by the highest interest any
					// WalkToInterestCalculator returns. For example, an interest of 0.3 puts the
					// block in the list on about 30% of runs.
					if (neigbourBlock.canBeSteppedOn(person.currentBlock, person)) {

                        //add for possible interests
						float maxInterest = 0;
						foreach (PersonBehaviour behaviour in person.GetComponents<PersonBehaviour>()) {
							if (behaviour is WalkToInterestCalculator) {
								float personInterest = (behaviour as WalkToInterestCalculator).calculateInterest(neigbourBlock, person);
								if (personInterest > maxInterest) {
									maxInterest = personInterest;
								}
							}
						}
						if ((maxInterest > 0) && (UnityEngine.Random.value < maxInterest)) {
							possibleInterestingBlocks[possibleInterestingBlocksCount] = neigbourBlock;
                            possibleInterestingBlocksCount++;
						}

                    }

				}
			}            
        }

        // bestBlock is still null at this point, so this applies whenever there are no normal
        // forward blocks. A clear block behind is preferred; otherwise the blacklisted forward
        // blocks become the normal set and the prohibited block behind is the backup.
        if ((possibleNormalBlocksCount <= 0) && (bestBlock == null)) {
			if (backgroundBlock == null) {
                for (int i = 0; i < possibleProhibitedBlocksCount; i++) {
                    possibleNormalBlocks[i] = possibleProhibitedBlocks[i];
                }
                possibleNormalBlocksCount = possibleProhibitedBlocksCount;
				bestBlock = veryBackgroundBlock;
			} else {
				bestBlock = backgroundBlock;
			}
        }

		//first, try to walk towards something interesting
		if (possibleInterestingBlocksCount > 0) {
			bestBlock = possibleInterestingBlocks[Random.Range(0, possibleInterestingBlocksCount)];
		} else {

        	//second, try to walk towards somewhere else
			if (possibleNormalBlocksCount <= 0) {
				// Each stored prohibited block passed canWanderOnto when it was stored. So this
				// can add forward blacklisted blocks even when a block behind was chosen above,
				// and they then replace it.
				for (int i = 0; i < possibleProhibitedBlocksCount; i++) {
					Block possibleProhibitedBlock = possibleProhibitedBlocks[i];
					if ((bestBlock == null) || person.canWanderOnto(person.currentBlock, possibleProhibitedBlock)) {
						possibleNormalBlocks[possibleNormalBlocksCount] = possibleProhibitedBlock;
						possibleNormalBlocksCount++;
	                }
	            }
			}

			if (possibleNormalBlocksCount > 1) {
				bestBlock = possibleNormalBlocks[Random.Range(0, possibleNormalBlocksCount)];
			} else if (possibleNormalBlocksCount == 1) {
				bestBlock = possibleNormalBlocks[0];
			}
		}

		//fallback
		if (bestBlock == null) {
			if (failIfNoBlockFound) {
				return Result.FAILED;
			} else {
				if (person.currentBlock != null) {
					bestBlock = person.currentBlock;
				} else if (person.previousBlock != null && person.canWanderOnto(null, person.previousBlock)) {
					bestBlock = person.previousBlock;
				}
			}
		}

        //final touch
        if (person.previousBlock != null) {

            int dotProductTest = IntVector3.Dot(person.previousBlock.intPosition - person.currentBlock.intPosition,
                                                person.currentBlock.intPosition - bestBlock.intPosition);

			// On a grid of unit steps the dot product is 0 for a right-angle turn or for staying
			// put, 1 for going straight on and -1 for turning back.
			bool blockNormalConnected = Mathf.Abs(dotProductTest) < 1;

			if (blockNormalConnected) {

                blackList[0] = null;
                blackList[1] = null;

                Vector3 comparator = forwardDirection;

                if (Mathf.Abs(comparator.x) > Mathf.Abs(comparator.z)) {
                    comparator.x = Mathf.Sign(comparator.x);
                    comparator.z = 0;
                }
                else {
                    comparator.x = 0;
                    comparator.z = Mathf.Sign(comparator.z);
                }

                Vector3 dir = bestBlock.intPosition - person.currentBlock.intPosition;

                // Blacklists the one or two blocks next to the previous block in the new
                // direction, when they are connected. Example: stepping east from (0,0) to (1,0),
                // then turning north to (1,1), gives dir (0,1), so (0,1) and then (0,2) are
                // blacklisted. From (1,1) the west neighbour (0,1) is then prohibited, which stops
                // a tight U-turn back beside the old path.
                Block backBlock = GameController.Instance.park.blockData.getBlock(person.previousBlock.centerPosition + dir);
				if ((backBlock != null) && person.previousBlock.isConnectedTo(backBlock)) {
                    
                    blackList[0] = backBlock;
                    
                    Block veryBlackBlock = GameController.Instance.park.blockData.getBlock(backBlock.centerPosition + dir);
					if ((veryBlackBlock != null) && backBlock.isConnectedTo(veryBlackBlock)) {
                        blackList[1] = veryBlackBlock;
                    }

                }

            } else if (dotProductTest < 0) {

                // Turning back clears the history; going straight on keeps it.
                blackList[0] = null;
                blackList[1] = null;
            }

        }

        dataContext.set(outBlock, bestBlock);

		return Result.SUCCESS;
	}
}
