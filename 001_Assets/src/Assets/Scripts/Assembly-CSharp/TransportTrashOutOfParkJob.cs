/*
 * Janitor job to take a trash bag out of the park. It ends once the bag is gone, checks reach,
 * distance and zone against the bag's pickup position, and on assignment switches the employee to
 * TransportTrashOutOfParkBehaviour.
 */
using UnityEngine;

public class TransportTrashOutOfParkJob : Job {

	public TransportTrashOutOfParkJob() {}

	public TransportTrashOutOfParkJob(TrashBag trashBag) {
		this.trashBag = trashBag;
	}

	[SerializedReference]
	public TrashBag trashBag { get; private set; }

	public override bool hasBecomeIrrelevant (){
		return base.hasBecomeIrrelevant() || trashBag == null;
	}

	public override bool canBeAssignedTo(Employee employee) {
		if(!(employee is Janitor) || !ConnectivityMapper.Instance.canReachEmployees(employee.transform.position, trashBag.getPickupPosition())) {
			return false;
		}

		return isWithinProximity(employee.transform.position, trashBag.getPickupPosition());
	}

	public override Vector3 getZoneAssocPosition() {
		return trashBag.getPickupPosition();
	}

	public override bool canBeWorkedOn() {
		// Always workable; only the janitor, reach and distance checks in canBeAssignedTo limit
		// who takes it.
		return true;
	}

	protected override void onAssignTo(Employee employee) {
		var behaviour = employee.getBehaviour<TransportTrashOutOfParkBehaviour>();
		behaviour.job = this;
		employee.changeBehaviour(behaviour);
	}

	public override string getDescription() {
		return I18N.GetString("Transport trash out of park");
	}
}
