/*
 * Walks a shopkeeper to the job's shop center along a found block path. On arrival the person
 * switches straight to selling.
 */
using UnityEngine;

/// <summary>
/// A shopkeeper walks to the shop of his job and starts selling there.
/// </summary>
public class ManShopBehaviour : ExecuteJobBehaviour
{
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("targetPosition", "path"),
            new FollowBlockPathAction("path")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        dataContext.set("targetPosition", ((ManShopJob) job).shop.centerPosition);
    }

    protected override void onFinished()
    {
        base.onFinished();

        // The switch comes after base.onFinished, so selling is the behaviour the person ends up
        // in.
        person.instantlyChangeBehaviour<SellProductsBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Walking to {0}", ((ManShopJob) job).shop.getCustomizedName());
    }
}
