/*
 * Behaviour-tree action that puts the item read at initialize into the person's inventory when
 * they are within 1 unit of its pickup position.
 */
using UnityEngine;

public class PickupItemAction : BehaviourTree.Node {

    protected Item item;

    string inItem;

    public PickupItemAction(string inItem) {
        this.inItem = inItem;
    }

    public override void initialize(BehaviourTree.DataContext dataContext) {
        item = dataContext.get<Item>(inItem);
    }

    protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
        if (item == null || Vector3.Distance(dataContext.person.transform.position, item.getPickupPosition()) > 1) {
            return Result.FAILED;
        }

        // An item already held is not added again, so repeating the action still succeeds.
        if (!dataContext.person.isInInventory(item)) {
            dataContext.person.addToInventory(item);
        }
        
        return Result.SUCCESS;
    }

}
