/*
 * Mechanic maintenance job at an attraction: it puts a mechanic check in front of the shared exit,
 * reach and proximity checks, and on assignment hands itself to MaintainAttractionBehaviour.
 */
using UnityEngine;

public class MaintainAttractionJob : AttractionJob {

	public MaintainAttractionJob() : base(null) {}
	public MaintainAttractionJob(Attraction attraction) : base(attraction) { }

	public override bool canBeAssignedTo(Employee employee) {
		if(!(employee is Mechanic)) {
			return false;
		}

		return base.canBeAssignedTo(employee);
	}

	protected override void onAssignTo(Employee employee) {
		var maintainBehaviour = employee.getBehaviour<MaintainAttractionBehaviour>();
		maintainBehaviour.job = this;
		employee.changeBehaviour(maintainBehaviour);
	}

	public override string getDescription() {
		return I18N.GetString("Maintain {0}", attraction.getCustomizedName());
	}
}
