/*
 * Drives a person with a behaviour tree: first a falling step, then a repeating cycle of choosing
 * a terrain position and walking to it, passed between the two actions under the "position" key.
 */
using UnityEngine;

public class TerrainTraversalBehaviour : TreeBehaviour {

	public TerrainTraversalBehaviour () {
	}


	protected override BehaviourTree.Node setupTree ()
	{
		return new BehaviourTree.Sequence (
			new FallingAction (),
			new BehaviourTree.Loop (
				new DecideNextWalkToTerrainPositionAction ("position"),
				new WalkToPositionAction ("position", true)
			)
		);
	}

	public override void onChangeToThisBehaviour (PersonBehaviour fromBehaviour, bool isDeserialized)
	{
		base.onChangeToThisBehaviour (fromBehaviour, isDeserialized);
		person.onMoved ();
	}

	protected override void onFailed ()
	{
		base.onFailed ();
		// A failure still notifies the reached-new-block listeners.
		person.triggerOnReachedNewBlockListeners ();
	}

	public override bool canBeInterrupted ()
	{
		return true;
	}

	public override string getDescription ()
	{
		return I18N.GetString ("Wandering around");
	}
}
