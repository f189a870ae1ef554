using UnityEngine;

public abstract class SpecificPersonJob : Job {

	[SerializedReference]
	protected Person person;

	public SpecificPersonJob() {}

	public SpecificPersonJob(Person person) {
		this.person = person;
	}

	/// <summary>
	/// Only the stored person qualifies. There is no reach or proximity check.
	/// </summary>
	public override bool canBeAssignedTo(Employee employee) {
		return employee == person;
	}
}
