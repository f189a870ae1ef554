using UnityEngine;

/// <summary>
/// Walks back onto the block the person came from, then continues roaming.
/// </summary>
public class TurnAroundBehaviour : TreeBehaviour
{
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new TurnBlockIntoWalkToPositionAction("block", "position"),
            new WalkToPositionAction("position")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        dataContext.set("block", person.previousBlock != null ? person.previousBlock : person.currentBlock);
    }

    public override string getDescription()
    {
        return I18N.GetString("Walking around");
    }
}
