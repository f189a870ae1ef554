/*
 * Gives the person a one in ten chance per run to start a long-term plan, and always succeeds.
 */
using System;
using BehaviourTree;
using UnityEngine;

public class TriggerLongTermPlanAction : Node {

	private Person person;

	public TriggerLongTermPlanAction () {
		
	}

	override public void initialize (DataContext dataContext) {
		person = dataContext.person;
	}

	protected override Result run(float deltaTime, DataContext dataContext) {

		// Range with integers excludes 10, so the result is one of ten values and 0 comes up one
		// time in ten.
		if (UnityEngine.Random.Range(0,10) == 0){
			person.triggerLongTermPlan();
		}

		return Result.SUCCESS;
	}
}
