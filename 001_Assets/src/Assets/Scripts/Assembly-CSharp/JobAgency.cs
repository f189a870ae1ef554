/*
 * Holds the park's job list and matches jobs to employees. work is an endless coroutine: once per
 * second it marks the zones that hold waiting, relevant, workable jobs. It then walks the jobs
 * newest first, cancels irrelevant ones, and offers each waiting job that is off cooldown to
 * employees who have not rejected it, can take it, and are not tied to another zone that still has
 * work. Rejections and cooldowns feed into later rounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JobAgency : SerializedRawObject {

	public delegate void OnNewJobHandler(Job job);

	public enum RejectionReason {
		UNREACHABLE,
		IMPOSSIBLE
	}

	public event OnNewJobHandler onNewJob;

	public Park park;

	[Serialized]
	private List<Job> jobs = new List<Job>();

	private HashSet<Zone> zonesWithTasksLeftToDo = new HashSet<Zone>();

	public void rejectJob (Employee employee, Job job, RejectionReason rejectionReason){

		if(job == null) {
			Debug.LogWarning("The job that's supposed to be rejected is null.");
			return;
		}

		// Only IMPOSSIBLE lengthens the cooldown; UNREACHABLE just records the rejection.
		if(rejectionReason == RejectionReason.IMPOSSIBLE) {
			job.increaseCooldown(1.5f);
		}


		job.addRejectedBy(employee);
	}

	public void addJob(Job job) {
		if(jobs.Contains(job)) {
			Debug.LogWarning("This job already exists in the job agencys job list!");
			return;
		}

		// onCreate sets WAITING and the creation time before listeners see the job.
		job.onCreate();
		jobs.Add(job);

		if(onNewJob != null) {
			this.onNewJob(job);
		}
	}

	public void cancelJob(Job job) {
		if(job == null) {
			Debug.LogWarning("Canceling a job that is null.");
		}
		else {
			job.onRemove(false);
		}

		jobs.Remove(job);
	}

	public delegate bool JobSelector<T>(T job) where T : Job;

	public void cancelJobs<T>(JobSelector<T> jobSelector) where T : Job {
		// findJobs yields lazily while cancelJob removes from the list; this holds because the
		// scan runs from the end and each removal only shifts items already passed.
		foreach(Job job in this.findJobs(jobSelector)) {
			this.cancelJob(job);
		}
	}

	public T findJob<T>(JobSelector<T> jobSelector) where T : Job {
		for(int i = jobs.Count - 1; i >= 0; i--) {
			if(jobs[i] is T) {
				var castJob = jobs[i] as T;

				if(jobSelector(castJob)) {
					return castJob;
				}
			}
		}

		return null;
	}

	public IEnumerable<T> findJobs<T>(JobSelector<T> jobSelector) where T : Job {
		for(int i = jobs.Count - 1; i >= 0; i--) {
			if(jobs[i] is T) {
				var castJob = jobs[i] as T;

				if(jobSelector(castJob)) {
					yield return castJob;
				}
			}
		}
	}

	public void onJobFinished(Job job) {
		job.onRemove(true);
		jobs.Remove(job);
	}

	public IEnumerator work() {

		while(true) {

			IList<Employee> employees = park.getEmployees();

			zonesWithTasksLeftToDo.Clear();

			//calculate which zones have pending jobs, to let employees focus on rides in other zones when there are no tasks left in their zone
			for(int i = jobs.Count -1; i >= 0; i--) {
				var job = jobs[i];

				if(job == null || job.state != Job.State.WAITING || job.hasBecomeIrrelevant() || !job.canBeWorkedOn()) {
					continue;
				}

				var jobZonePos = job.getZoneAssocPosition();
				foreach(var zone in GameController.Instance.park.getZones()) {
					if(zonesWithTasksLeftToDo.Contains(zone)) {
						continue;
					}

					if(zone.contains(job.getZoneAssocPosition())) {
						zonesWithTasksLeftToDo.Add(zone);
						break;
					}
				}
			}

			//start jobs
			for(int i = jobs.Count -1; i >= 0; i--) {
				// Yields inside this loop let other code run, which may shrink the list, so i can
				// be past the end.
				if(i >= jobs.Count) {
					continue;
				}

				var job = jobs[i];
				
				if(job == null) {
					//an null job should never be added to this list
					jobs.RemoveAt(i);
					continue;
				}

				// cancel jobs that have become irrelevant (i. e. the thing is gone it concerned, a garbage bag has been repositioned, ...)
				if(job.hasBecomeIrrelevant()) {
					this.cancelJob(job);
					continue;
				}

				if(	job.state != Job.State.WAITING || job.isOnCooldown() || !job.canBeWorkedOn()) {
					continue;
				}

				bool employeesWhoCouldTheoreticallyWorkOnThisExist = false;
				bool foundSomeoneToWorkOnThis = false;

				for(int j = 0; j < employees.Count; j++) {
					var employee = employees[j];

					if(job.hasBeenRejectedBy(employee) || !job.canBeAssignedTo(employee)) {
						continue;
					}

					// An employee tied to a zone that still has work stays there; they take jobs
					// outside it only once their own zone has none.
					if(employee.assignedToZone != null && zonesWithTasksLeftToDo.Contains(employee.assignedToZone) && !employee.assignedToZone.contains(job.getZoneAssocPosition())) {
						continue;
					}

					employeesWhoCouldTheoreticallyWorkOnThisExist = true;

					if(employee.canWorkOnJob()) {
						foundSomeoneToWorkOnThis = true;
						job.assignTo(employee);
						break;
					}
					else {
						// Each busy employee costs one frame, which spreads the search over
						// several frames.
						yield return null;
					}
				}

				// When nobody fits at all, e.g. no mechanic can reach the ride, the cooldown grows
				// by 1.5 times; an empty staff list leaves it unchanged.
				if(!employeesWhoCouldTheoreticallyWorkOnThisExist && employees.Count > 0) {
					job.increaseCooldown(1.5f);
				}

				if(!foundSomeoneToWorkOnThis) {
					// Clearing rejections lets the same employees be asked again next round.
					job.resetRejectedBy();
					job.onCanCurrentlyNotBeWorkedOnByAnyone();
				}
			}

			yield return new WaitForSeconds(1f);
		}
	}

	public ICollection<Job> getJobList() {
		return jobs.AsReadOnly();
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
		
		base.deserialize(context, values);

		// Deferred until loading has finished so each job's references are set before Initialize
		// runs.
		Deserializer.Instance.addAfterDeserializationHandler(() => {

			foreach(Job job in jobs) {
				job.Initialize();
			}

		});

	}
}
