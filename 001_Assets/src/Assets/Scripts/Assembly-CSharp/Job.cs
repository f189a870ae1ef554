/*
 * Base for park jobs that JobAgency hands out to employees. It tracks its state, creation park
 * time, a cooldown that grows after failed tries, and the employees who rejected it. The agency
 * calls onCreate when it adds the job, assignTo when it picks an employee, and onRemove when the
 * job is finished or cancelled. Subclasses decide who may take the job, whether it can be worked
 * on, where it is and how it is described.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Job : SerializedRawObject {

	public enum State {
		WAITING,
		ACTIVE,
		CANCELLED
	}

	public delegate void OnRemovedHandler(bool finished);

	public delegate void OnStateChangedHandler();


	public event OnStateChangedHandler OnStateChanged;
	public event OnRemovedHandler OnRemoved;

	[Serialized]
	public State state {
		get {
			return __state;
		}
		// Every set fires onStateChanged, even when the value does not change.
		private set {
			__state = value;

			onStateChanged();
		}
	}
	public Employee assignedTo { get; private set; }

	[Serialized]
	[DontSerializeIn (SerializationContext.Context.Scenario)]
	public int createdAtTime = 0;
	/// <summary>
	/// Seconds added per cooldown; it starts at 4, is multiplied on each increase, and is capped at
	/// 60.
	/// </summary>
	private float cooldownStep = 4f;

	private State __state;
	private float cooldownUntil = 0;
	private List<Employee> rejectedByEmployees = new List<Employee>();
	private bool removed = false;

	protected Job() {}

	public virtual void Initialize() {

	}

	public void onCreate() {
		this.state = State.WAITING;
		this.createdAtTime = ParkInfo.ParkTime;
		Initialize();
	}

	public void onRemove(bool finished) {
		// A second call does nothing, so OnRemoved fires at most once.
		if(removed) {
			return;
		}

		removed = true;

		// A finished job keeps its last state; only a cancel sets CANCELLED.
		if(!finished) {
			state = State.CANCELLED;
		}

		onRemoved(finished);
	}

	public bool isValid() {
		return !removed;
	}

	public void increaseCooldown(float multiplicator) {
		// With 1.5 the step goes 4, 6, 9, 13.5 and so on up to 60; nothing here lowers it again.
		cooldownStep *= multiplicator;
		if(cooldownStep > 60f) {
			cooldownStep = 60f;
		}

		cooldownUntil = Time.time + cooldownStep;
	}

	public bool isOnCooldown() {
		return Time.time < cooldownUntil;
	}

	public void addRejectedBy(Employee employee) {
		if(!rejectedByEmployees.Contains(employee)) {
			rejectedByEmployees.Add(employee);
		}

		// A rejection also frees the job back to WAITING so the agency can offer it again.
		onNotBeingWorkedOnAnymore();
	}

	public void onNotBeingWorkedOnAnymore() {
		this.assignedTo = null;
		state = State.WAITING;
	}

	public virtual void onCanCurrentlyNotBeWorkedOnByAnyone() {}

	public void resetRejectedBy() {
		rejectedByEmployees.Clear();
	}

	public bool hasBeenRejectedBy(Employee employee) {
		return rejectedByEmployees.Contains(employee);
	}

	public override bool canBeReferenced() {
		return true;
	}

	public void assignTo(Employee employee) {
		// Only hands the job to the subclass; assignedTo and ACTIVE are set only through
		// setBeingWorkedOnBy.
		this.onAssignTo(employee);
	}

	public void setBeingWorkedOnBy(Employee employee) {
		this.assignedTo = employee;
		this.state = State.ACTIVE;
	}

	public virtual void drawDebugUI() {
		GUILayout.Label("[" + state + "] " + ToString());
		GUILayout.Label(getDescription());
		GUILayout.Label(getStateDescription());
		GUILayout.Label("Rejected by: " + rejectedByEmployees.Count);
		if(this.isOnCooldown()) {
			GUILayout.Label("Cooldown: " + Mathf.RoundToInt(cooldownUntil - Time.time) + "s");
		}
		GUILayout.Space(20f);
	}

	protected abstract void onAssignTo(Employee employee);
	public abstract bool canBeAssignedTo(Employee employee);
	public abstract bool canBeWorkedOn();
	public abstract Vector3 getZoneAssocPosition();

	public abstract string getDescription();

	protected bool isWithinProximity(Vector3 position, Vector3 targetPosition) {
		float dist = (position - targetPosition).magnitude;

		// The radius grows with the job's age at 100 units per minute, with a floor of 10: after 3
		// s it is 10 (5 raised to the floor), after 90 s it is 150.
		float completionTimeInS = (ParkInfo.ParkTime - createdAtTime);

		float maxProximity = Mathf.Max(10f, completionTimeInS / 60f * 100f);

		return dist <= maxProximity;
	}

	public virtual bool hasBecomeIrrelevant (){
		return state == State.CANCELLED;
	}

	protected virtual void onRemoved(bool finished) {
		if(OnRemoved != null) {
			OnRemoved(finished);
		}
	}

	protected virtual void onStateChanged() {
		if(OnStateChanged != null) {
			OnStateChanged();
		}
	}

	public virtual string getStateDescription() {
		if(assignedTo != null) {
			return I18N.GetString("Being worked on by {0} ({1})", assignedTo.getName(), assignedTo.getJobName());
		}

		var waitingMinutes = Mathf.RoundToInt((ParkInfo.ParkTime - this.createdAtTime) / 60f);

		if(waitingMinutes < 5) {
			return I18N.GetString("Waiting for available worker...");
		}

		return I18N.GetString("Waiting for available worker since {0} minutes...", waitingMinutes);
	}

	public virtual bool exposeInUI() {
		return true;
	}
}
