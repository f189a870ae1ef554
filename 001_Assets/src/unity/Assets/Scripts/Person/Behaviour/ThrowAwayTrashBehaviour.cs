using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A guest carrying trash walks to a trash bin on the path it just reached and throws the trash in; having carried it too
/// long, the guest drops it on a path without a bin to use.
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
        return path != null && (path.hasTrashBins() || hasCarriedTrashTooLong(person)) && person.currentBehaviour is RoamingBehaviour && person.doesCarryTrash();
    }

    public void onReachNewBlock(Person person)
    {
        if (!enforceTriggerOnReachNewBlock(person))
            return;
        Path path = (Path) person.currentBlock;
        if (path.hasTrashBins() && path.getEmptyTrashBin() != null)
            person.instantlyChangeBehaviour<ThrowAwayTrashBehaviour>();
        else if (hasCarriedTrashTooLong(person)) // no bin to use here: the guest drops it on the path (litter)
        {
            foreach (Trash trash in person.getFromInventory<Trash>())
                person.removeFromInventory(trash, true);
        }
    }

    private static bool hasCarriedTrashTooLong(Person person)
    {
        return person.getFromInventory<Trash>().Exists(trash => trash.hasBeenCarriedForTooLong(person));
    }

    public override string getDescription()
    {
        return I18N.GetString("Throwing away trash");
    }
}
