/// <summary>
/// A path attachment with seats that can't be vandalized while any seat is reserved or occupied.
/// When it dies, every seated person is switched to roaming and then each seat is freed.
/// </summary>
public class Seating : PathAttachment
{
    /// <summary>
    /// Seats are left out of blueprints, and the existing instance is kept when loading.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint), DontInstantiateNewWhenDeserializing]
    private Seats seats = new Seats();

    public bool hasBackRest = true;

    protected override void Awake()
    {
        base.Awake();

        seats.initialize(transform);
    }

    public Seat getFreeSeat()
    {
        return seats.getFreeSeat();
    }

    public override bool canBeVandalized()
    {
        if (!base.canBeVandalized())
            return false;

        foreach (var seat in seats)
        {
            if (seat.isOccupied)
                return false;
        }

        return true;
    }

    protected override void onKill()
    {
        base.onKill();

        foreach (Seat seat in seats)
        {
            if (seat.occupiedByPerson != null)
            {
                seat.occupiedByPerson.instantlyChangeBehaviour<RoamingBehaviour>();
            }
            seat.beFreed();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Utility.drawSeatsGizmo(transform);
    }
}
