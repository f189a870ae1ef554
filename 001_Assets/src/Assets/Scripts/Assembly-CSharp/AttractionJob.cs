/*
 * Shared base for attraction jobs: the target is the exit of a station controller, searched from a
 * saved station index, and that exit's center drives the reach, proximity and zone checks. When a
 * round finds nobody to take the job, the index moves on by one, so the next round tries a later
 * station.
 */
using System;
using UnityEngine;

public abstract class AttractionJob : Job {

	[Serialized]
	private int stationIndex = 0;

	public AttractionJob(Attraction attraction) {
		this.attraction = attraction;
	}

	[SerializedReference]
	public Attraction attraction { get; private set; }

	public Exit getAttractionExitForRepair() {
		if(attraction == null) {
			return null;
		}

		var stationControllers = attraction.getStationControllers();

		// An index past the end, e.g. 3 with three stations, starts the search over at the first
		// station.
		if(stationIndex >= stationControllers.Count) {
			stationIndex = 0;
		}

		for(int i = stationIndex; i < stationControllers.Count; i++) {
			var exit = stationControllers[i].getExit();

			if(exit != null) {
				return exit;
			}

			// The loop never wraps, so null can come back even when an earlier station has an
			// exit.
			stationIndex = i + 1;
		}

		return null;
	}

	public override void onCanCurrentlyNotBeWorkedOnByAnyone () {
		base.onCanCurrentlyNotBeWorkedOnByAnyone ();

		stationIndex++;
	}

	public override bool canBeAssignedTo(Employee employee) {

		Block target = getAttractionExitForRepair();

		if(target == null || !ConnectivityMapper.Instance.canReachEmployees(employee.transform.position, target.centerPosition)) {
			return false;
		}

		return isWithinProximity(employee.transform.position, target.centerPosition);
	}

	public override Vector3 getZoneAssocPosition() {
		return getAttractionExitForRepair().centerPosition;
	}

	public override bool hasBecomeIrrelevant (){
		return base.hasBecomeIrrelevant() || attraction == null;
	}

	public override bool canBeWorkedOn() {
		return getAttractionExitForRepair() != null;
	}
}
