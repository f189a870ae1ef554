/*
 * Janitor job to clean one toilet: it ends once the toilet is gone or cleaned, goes only to
 * janitors who can reach the toilet and are close enough, and on assignment hands itself to the
 * employee's CleanToiletBehaviour and switches to it.
 */
using UnityEngine;

public class CleanToiletJob : Job {

	public CleanToiletJob() {}

	public CleanToiletJob(Toilet toilet) {
		this.toilet = toilet;
	}

	[SerializedReference]
	public Toilet toilet { get; private set; }

	public override bool hasBecomeIrrelevant (){
		return base.hasBecomeIrrelevant() || toilet == null || toilet.isCleaned();
	}

	public override bool canBeAssignedTo(Employee employee) {
		if(!(employee is Janitor) || !ConnectivityMapper.Instance.canReachEmployees(employee.transform.position, toilet.centerPosition)) {
			return false;
		}

		return isWithinProximity(employee.transform.position, toilet.centerPosition);
	}

	public override bool canBeWorkedOn() {
		// Always workable; only hasBecomeIrrelevant and the checks in canBeAssignedTo limit it.
		return true;
	}

	public override Vector3 getZoneAssocPosition() {
		return toilet.centerPosition;
	}

	protected override void onAssignTo(Employee employee) {
		var cleanToiletBehaviour = employee.getBehaviour<CleanToiletBehaviour>();
		cleanToiletBehaviour.job = this;
		employee.changeBehaviour(cleanToiletBehaviour);
	}

	public override string getDescription() {
		return I18N.GetString("Cleaning {0}", toilet.getCustomizedName());
	}

	public override bool exposeInUI() {
		return true;
	}
}
