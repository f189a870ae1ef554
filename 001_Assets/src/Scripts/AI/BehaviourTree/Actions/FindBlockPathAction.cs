/*
 * Behaviour-tree action that finds a path of blocks to a target position and stores it under
 * outPath. In blocking mode the search runs inside run. Otherwise initialize queues the search
 * with PathfindingScheduler, stops the person and starts a pathfinding animation. run then waits
 * for the callback, a minimum animation time and the animator leaving its pathfinding state before
 * it reads the result from the shared Pathfinding object.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindBlockPathAction : BehaviourTree.Node {

    const float playAnimationForAtLeastSeconds = 1.5f;

    string inTargetPosition;

	string outPath;

	bool blocking;

	Person person;
	Pathfinding pathfinding;

	bool isRunning;
	float startTime;

	public FindBlockPathAction(string inTargetPosition, string outPath) : this(inTargetPosition, outPath, false) {
    }

    public FindBlockPathAction(string inTargetPosition, string outPath, bool blocking) {
        this.inTargetPosition = inTargetPosition;
		this.outPath = outPath;
		this.blocking = blocking;
    }

    public override void initialize(BehaviourTree.DataContext dataContext) {
		person = dataContext.person;
        Vector3 targetPosition = dataContext.get<Vector3>(inTargetPosition);
		pathfinding = new Pathfinding(dataContext.person.transform.position, targetPosition, person);

		if (!blocking) {

			person.velocity = Vector3.zero;
			person.setAnimationSpeedFromWalkingSpeed(0.0f);

			//initiate non-interfering search params
			person.animator.SetFloat(Person.animationParamWalkingSpeed, 0);
			person.animator.SetBool(Person.animationParamIsPathfindingRunning, true);
			person.animator.SetTrigger(Person.animationParamTriggerStartPathfinding);
	        
			isRunning = true;
			// Time.time is game time, so the minimum animation length below is measured in scaled
			// seconds.
			startTime = Time.time;

			PathfindingScheduler.Instance.add(new PathfindingSchedulerJob(pathfinding, onNonBlockingPathfindingCompleted));

		}
    }

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
		if (blocking) {

			pathfinding.run();

		} else {

			if (isRunning) {
				return BehaviourTree.Node.Result.RUNNING;
			}

			float elapsedTime = Time.time - startTime;
			// The person keeps the pathfinding animation for at least 1.5 s even when the search
			// ends sooner.
			if (elapsedTime < playAnimationForAtLeastSeconds) {
				return BehaviourTree.Node.Result.RUNNING;
			}

		}
        
        // Clearing the bool lets the animator leave the pathfinding state; the next checks wait
        // until it has fully left.
        if (person.animator.GetBool(Person.animationParamIsPathfindingRunning)) {
			//kick pathfinding off
            person.animator.SetBool(Person.animationParamIsPathfindingRunning, false);

            return BehaviourTree.Node.Result.RUNNING;
        }

        if (person.animator.IsInOrTransitioningToTaggedState(Person.animationLayerIndexBase, Person.animationTagPathfinding)) {
            return BehaviourTree.Node.Result.RUNNING;
        }

        person.animator.ResetTrigger(Person.animationParamTriggerStartPathfinding);

		List<Pathfinding.PathNode> path = pathfinding.path;

		// A null path is stored too, so on failure outPath holds null and not an older path.
		dataContext.set(outPath, path);

		if (path != null) {
            if (path.Count > 0) {
                path.RemoveAt(path.Count - 1); //remove first element as it's the current block that we just left
            }

			return Result.SUCCESS;
		} else {
            return Result.FAILED;
        }

    }

    /// <summary>
    /// Only clears the flag; the path is read later from pathfinding.path and not from this
    /// argument.
    /// </summary>
    void onNonBlockingPathfindingCompleted(List<Pathfinding.PathNode> path) {

		isRunning = false;
	}
}
