/*
 * Behaviour-tree action that opens the attraction gate of the EntranceExit stored under
 * inEntranceExit and succeeds on the same tick.
 */
using UnityEngine;

public class OpenAttractionGateAction : BehaviourTree.Node {

	string inEntranceExit;

	public OpenAttractionGateAction(string inEntranceExit) {
        this.inEntranceExit = inEntranceExit;
    }

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
		dataContext.get<EntranceExit>(inEntranceExit).attractionGate.open();

		return Result.SUCCESS;
    }
}
