/*
 * Turns the person toward a rotation read from the data context. Visible people turn smoothly
 * until within half a degree of it, while invisible ones snap at once; both finish on the exact
 * rotation.
 */
using BehaviourTree;
using UnityEngine;

public class RotateToQuaternionAction : Node {
	private Person person;
	private string inRotation;

	private Quaternion targetRotation;

	public RotateToQuaternionAction (string inRotation) {
		this.inRotation = inRotation;
	}

	override public void initialize (DataContext dataContext) {
		base.initialize (dataContext);
		person = dataContext.person;
		targetRotation = dataContext.get<Quaternion> (inRotation);

		person.currentRotation = targetRotation;
	}

	protected override Result run(float deltaTime, DataContext dataContext) {
		if (person.isVisible) {
			person.interpolateMovement ();
			// The 0.5 degree tolerance lets the interpolation end, and the assignment below
			// removes the leftover error.
			if (Quaternion.Angle (person.transform.rotation, targetRotation) > 0.5f) {
				return Result.RUNNING;
			}
		}

		person.transform.rotation = targetRotation;

		return Result.SUCCESS;
	}
}
