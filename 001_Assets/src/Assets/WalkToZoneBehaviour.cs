/*
 * Makes a person walk toward a chosen zone through a behaviour tree whose steps pass values by key
 * in a data context. Initialize stores targetZone under the key the first action reads. The
 * sequence then picks a reachable block in the zone, turns it into a position and finds a path to
 * it. Finally it follows that path while also checking whether the person is in the zone. A
 * missing zone fails at once, and every failure puts the go-to-zone cooldown on the person.
 */
using UnityEngine;

public class WalkToZoneBehaviour : TreeBehaviour {
    
    [System.NonSerialized()]
    [SerializedReference()]
    public Zone targetZone;
    
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindReachableBlockInZoneAction("targetZone", "targetBlock"),
            new TurnBlockIntoWalkToPositionAction("targetBlock", "targetPosition"),
            new FindBlockPathAction("targetPosition", "path", true),
            
            new BehaviourTree.Parallel(
                BehaviourTree.Parallel.Fail.IfAllNodesFail,
                BehaviourTree.Parallel.Succeed.IfOneNodeSucceeds, // doesn't even fail if one fails
                
                new IsInZoneCondition("targetZone"),
                new FollowBlockPathAction("path")
                
                // if person ends up in this zone somehow, success
                // if person fails to find/follow a path into the zone, failure
            )
        );
    }
    
    /// <summary>
    /// Returns before the base handler runs, so a null zone never reaches the tree.
    /// </summary>
    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        if (targetZone == null)
        {
            this.onFailed();
            return;
        }
        
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }
    
    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized); // make sure to call this first!
        dataContext.set("targetZone", targetZone);
    }
    
    protected override void onFailed()
    {
        base.onFailed();
        
        person.setCooldownOn(Person.COOLDOWN_GO_TO_ZONE, 60);
    }
    
    public override string getDescription()
    {
        return I18N.GetString("Heading for zone \"{0}\"", this.targetZone.Name);
    }
}
