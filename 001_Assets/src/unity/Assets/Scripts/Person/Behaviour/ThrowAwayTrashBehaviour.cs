using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A guest carrying trash walks to a trash bin on the path it just reached and throws the trash in.
/// </summary>
public class ThrowAwayTrashBehaviour : TreeBehaviour, OnReachNewBlockListener
{
    private TrashBin trashBin;

    protected override BehaviourTree.Node setupTree()
    {
        return new WalkToPositionAction("binPosition", 0.2f);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        Path path = person.currentBlock as Path;
        trashBin = (path != null) ? path.getEmptyTrashBin() : null;
        if (trashBin == null)
        {
            onFailed();
            return;
        }

        dataContext.set("binPosition", path.makeValidWalkToPosition(person.transform.position, trashBin.transform.position));
    }

    protected override void onFinished()
    {
        if (trashBin != null && trashBin.canBeUsed())
        {
            foreach (Trash trash in new List<Trash>(person.getFromInventory<Trash>()))
            {
                trashBin.addTrash(trash);
                person.removeFromInventory(trash);
                trash.Kill();
            }
        }

        base.onFinished();
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        Path path = person.currentBlock as Path;
        return path != null && path.hasTrashBins() && person.currentBehaviour is RoamingBehaviour && person.doesCarryTrash();
    }

    public void onReachNewBlock(Person person)
    {
        if (!enforceTriggerOnReachNewBlock(person) || ((Path) person.currentBlock).getEmptyTrashBin() == null)
            return;

        person.instantlyChangeBehaviour<ThrowAwayTrashBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Throwing away trash");
    }
}
