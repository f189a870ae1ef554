// Base of the flat rides whose ride is one main axis spinning round (TopSpin); they run their own tick.
public abstract class RotationRide : FlatRide
{
}
