// The belt of a conveyor lift (log flume): a double sided strip whose texture repeats once per metre,
// scrolled by the ChainLiftAnimator.
public class ConveyorBeltExtruder : PlaneExtruder {

	public ConveyorBeltExtruder(float width) : base (width, true) {
		setUVRange (0f, 1f, 1f, 1f);
	}
}
