/*
 * Behaviour-tree action that closes the attraction gate of the EntranceExit stored under
 * inEntranceExit and succeeds on the same tick.
 */
using UnityEngine;

public class CloseAttractionGateAction : BehaviourTree.Node {

	string inEntranceExit;

	public CloseAttractionGateAction(string inEntranceExit) {
        this.inEntranceExit = inEntranceExit;
    }

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
		dataContext.get<EntranceExit>(inEntranceExit).attractionGate.close();
        return Result.SUCCESS;
    }
}
