/*
 * Behaviour-tree action that removes the item read at initialize from the person's inventory, and
 * succeeds only when removeFromInventory reports success.
 */
using UnityEngine;

public class DropItemAction : BehaviourTree.Node {

    protected Item item;

    string inItem;

    public DropItemAction(string inItem) {
        this.inItem = inItem;
    }

    public override void initialize(BehaviourTree.DataContext dataContext) {
        item = dataContext.get<Item>(inItem);
    }

    protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {

        if (dataContext.person.removeFromInventory(item, true)) {
            return Result.SUCCESS;
        }

        return Result.FAILED;
    }
}
