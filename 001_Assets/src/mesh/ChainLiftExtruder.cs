// The chain of a lift hill: a flat box whose texture repeats a whole number of times over the segment's length,
// so the ChainLiftAnimator can scroll it seamlessly.
public class ChainLiftExtruder : BoxExtruder {

	public ChainLiftExtruder(float width, float height, float length) : base (width, height) {
		setUVRange (0f, 1f, length, 1f);
	}
}
