/*
 * Handyman job to carry a resource delivery from its pickup point to the block it goes to. Both
 * construction and loading link the delivery back to this job through deliveryJob. The job stops
 * mattering when the delivery or its target is gone. It counts as workable only while employees
 * can get from pickup to target, and assignment hands it to the employee's
 * DeliverResourcesBehaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeliveryJob : Job {

	public DeliveryJob() {}

	public DeliveryJob(ResourceDelivery resourceDelivery) {
		this.resourceDelivery = resourceDelivery;
		resourceDelivery.deliveryJob = this;
	}

	[SerializedReference]
	public ResourceDelivery resourceDelivery { get; private set; }

	public override bool hasBecomeIrrelevant (){
		return base.hasBecomeIrrelevant() || resourceDelivery == null || resourceDelivery.deliverTo == null;
	}

	public override bool canBeAssignedTo(Employee employee) {
		if(!(employee is Handyman) || !ConnectivityMapper.Instance.canReachEmployees(employee.transform.position, resourceDelivery.getPickupPosition())) {
			return false;
		}

		return isWithinProximity(employee.transform.position, resourceDelivery.getPickupPosition());
	}

	public override bool canBeWorkedOn() {
		// Checks the route from pickup to destination; the route from each employee to the pickup
		// is checked in canBeAssignedTo.
		return ConnectivityMapper.Instance.canReachEmployees(resourceDelivery.getPickupPosition(), resourceDelivery.deliverTo.centerPosition);
	}

	public override Vector3 getZoneAssocPosition() {
		return resourceDelivery.deliverTo.centerPosition;
	}

	protected override void onAssignTo(Employee employee) {
		var deliveryBehaviour = employee.getBehaviour<DeliverResourcesBehaviour>();
		deliveryBehaviour.job = this;
		employee.changeBehaviour(deliveryBehaviour);
	}

	public override string getDescription() {
		return I18N.GetString("Deliver resources to {0}", resourceDelivery.deliverTo.getCustomizedName());
	}

	public override void drawDebugUI() {
		if(GUILayout.Button("Jump to crate")) {
			GameController.Instance.cameraController.focusOn(resourceDelivery.getPickupPosition());
		}

		base.drawDebugUI();
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values) {

		base.deserialize(context, values);

		// Deferred until loading has finished so the referenced delivery exists before the
		// back-link is set; a null reference is skipped.
		Deserializer.Instance.addAfterDeserializationHandler(() => {
			if(resourceDelivery != null) {
				resourceDelivery.deliveryJob = this;
			}
		});
	}
}
