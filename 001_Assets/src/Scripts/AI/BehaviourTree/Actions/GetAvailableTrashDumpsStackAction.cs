/*
 * Behaviour-tree action that gathers the trash dumps that can take a bag and that employees can
 * reach from the person. It stores them as a stack with the nearest on top, and fails if there are
 * none.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetAvailableTrashDumpsStackAction : BehaviourTree.Node {

    string outStack;

    /// <summary>
    /// Reused on every run; the same Stack instance goes into the data context each time and is
    /// cleared on the next run.
    /// </summary>
    List<Block> availableBlocks = new List<Block>();
    Stack<Block> resultStack = new Stack<Block>();

    public GetAvailableTrashDumpsStackAction(string outStack) {
        this.outStack = outStack;
    }

    protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
        availableBlocks.Clear();
        resultStack.Clear();

        foreach (ITrashBagReceiver trashBagReceiver in dataContext.gameController.park.trashBagReceivers) {
            if (!trashBagReceiver.canReceiveTrashBag()) {
                continue;
            }

            if (!ConnectivityMapper.Instance.canReachEmployees(dataContext.person.transform.position, trashBagReceiver.getTrashDumpBlock().centerPosition)) {
                continue;
            }

            availableBlocks.Add(trashBagReceiver.getTrashDumpBlock());
        }

        if (availableBlocks.Count <= 0) {
            return Result.FAILED;
        }

        // Sorts from farthest to nearest, so pushing in order leaves the nearest on top. Dumps 5,
        // 2 and 8 units away sort as 8, 5, 2, and Pop returns 2 first.
        availableBlocks.Sort((Block x, Block y) => {
            return Vector3.Distance(dataContext.person.currentPosition, y.centerPosition).CompareTo(
                   Vector3.Distance(dataContext.person.currentPosition, x.centerPosition));
        });

        foreach (Block block in availableBlocks) {
            resultStack.Push(block);
        }

        dataContext.set(outStack, resultStack);

        return Result.SUCCESS;
    }

}
