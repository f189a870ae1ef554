/*
 * Behaviour-tree action that scrubs the toilet stored under inToilet a little on each tick, stays
 * RUNNING until it reports clean, then credits a janitor.
 */
using UnityEngine;

class CleanToiletAction : BehaviourTree.Node {

    const float fullCleanDuration = 30.0f;

    string inToilet;

    Person person;
    
    Toilet toilet;

    public CleanToiletAction(string inToilet) {
        this.inToilet = inToilet;
    }

    public override void initialize(BehaviourTree.DataContext dataContext) {
        base.initialize(dataContext);

        toilet = dataContext.get<Toilet>(inToilet);

        person = dataContext.person;
    }

    protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
        if (toilet == null) {

            return Result.FAILED;
        }

        // Passes the share of a 30-second full clean covered by this tick; a 0.5 s tick passes 0.5
        // / 30, about 0.0167.
        toilet.clean(deltaTime * 1.0f / fullCleanDuration);

        if (!toilet.isCleaned()) {

            return Result.RUNNING;
        }

        Janitor janitor = person as Janitor;

        if (janitor != null) {

            janitor.raiseToiletsScrubbed();

        }

        return Result.SUCCESS;
    }
}
