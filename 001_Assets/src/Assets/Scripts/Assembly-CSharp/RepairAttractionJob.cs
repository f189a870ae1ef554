/*
 * Mechanic repair job at an attraction that also keeps an ongoing broken-ride notification.
 * Initialize opens the notification, both on creation and after loading. Each state change writes
 * the state description into it, and removal cancels it once.
 */
using UnityEngine;
using Parkitect.UI;

public class RepairAttractionJob : AttractionJob {

	NotificationBarEntry notificationBarEntry;

	public RepairAttractionJob() : base(null) {}
	public RepairAttractionJob(Attraction attraction) : base(attraction) { }

	public override void Initialize() {
		base.Initialize();

		this.notificationBarEntry = NotificationBar.Instance.addOngoingNotification(
			new Notification(I18N.GetString("{0} is broken.", attraction.getCustomizedName()), Notification.Type.BROKEN_RIDE, attraction.getCameraFocusPoint()),
			isDeserialized
		);
	}

	protected override void onStateChanged() {
		base.onStateChanged();

		// The entry is null before Initialize and after removal, so a state change at those times
		// is ignored; onCreate sets WAITING before calling Initialize.
		if(notificationBarEntry != null) {
			notificationBarEntry.setAdditionalText(getStateDescription());
		}
	}

	protected override void onRemoved(bool finished) {
		base.onRemoved(finished);

		if(notificationBarEntry != null) {
			notificationBarEntry.cancel();
			notificationBarEntry = null;
		}
	}

	public override bool canBeAssignedTo(Employee employee) {
		if(!(employee is Mechanic)) {
			return false;
		}

		return base.canBeAssignedTo(employee);
	}

	protected override void onAssignTo(Employee employee) {
		var repairBehaviour = employee.getBehaviour<RepairAttractionBehaviour>();
		repairBehaviour.job = this;
		employee.changeBehaviour(repairBehaviour);
	}

	public override string getDescription() {
		return I18N.GetString("Repair {0}", attraction.getCustomizedName());
	}
}
