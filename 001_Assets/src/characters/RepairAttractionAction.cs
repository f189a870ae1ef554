using BehaviourTree;
using UnityEngine;


/// <summary>
/// RepairAttractionAction plays the person's repair animation and, once it has finished,
/// repairs the attraction.
/// </summary>
public class RepairAttractionAction : Node
{
	private string inAttraction;

	private bool startedAnimation;
	private Person person;
	private Attraction attraction;

	public RepairAttractionAction(string inAttraction)
	{
		this.inAttraction = inAttraction;
	}

	public override void initialize(DataContext dataContext)
	{
		base.initialize (dataContext);

		person = dataContext.person;
		attraction = dataContext.get<Attraction>(inAttraction);

		// Grab the tools!
		person.animator.SetTrigger(Mechanic.animationTriggerRepairAttraction);
		// The node instance is reused, so the flag is reset on every start.
		startedAnimation = false;
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		// get() returns null when the key is absent.
		if (attraction == null)
			return Result.FAILED;

		// Wait for animation to start.
		if (person.animator.IsInOrTransitioningToState(
				Mechanic.animationLayerIndexOneOffAnimations, 
				Mechanic.animationRepairingAttraction)){
			startedAnimation = true;
			return Result.RUNNING;
		}

		// The trigger takes effect only on a later frame. Until the repair state has been seen,
		// keep waiting rather than repairing at once.
		if (!startedAnimation) {
			return Result.RUNNING;
		}

		// Now wait for the animation to end.
		attraction.repair();

		// Only mechanics count repaired rides.
		Mechanic mechanic = person as Mechanic;
		if (mechanic != null){
			mechanic.raiseRidesRepaired();
		}

		return Result.SUCCESS;
	}
}
