/*
 * Behaviour-tree condition that succeeds only when the centre of the person's current block lies
 * in the zone stored under inZone. It fails when the person is off blocks or the zone is null.
 */
using UnityEngine;

public class IsInZoneCondition : BehaviourTree.Node {

	Person person;

	string inZone;

	Zone targetZone;

	public IsInZoneCondition(string inZone) {
		this.inZone = inZone;
	}

    public override void initialize(BehaviourTree.DataContext dataContext) {
		base.initialize(dataContext);

		person = dataContext.person;

		targetZone = dataContext.get<Zone>(inZone);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {

		if (person.currentBlock == null || targetZone == null) {
			return BehaviourTree.Node.Result.FAILED;
		}

		if (targetZone.contains(person.currentBlock.centerPosition)) {
			return BehaviourTree.Node.Result.SUCCESS;
		}

		return BehaviourTree.Node.Result.FAILED;
	}
}
