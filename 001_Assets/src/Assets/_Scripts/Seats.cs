using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The seats of a ride, car or bench: one Seat for each child transform whose name starts with "Seat".
// The seats keep their state in savegames; their transforms are attached again when the object is set up.
public class Seats : SerializedRawObject, IEnumerable<Seat>
{
    [Serialized]
    protected List<Seat> seats = new List<Seat>();

    private List<Transform> seatTransforms = new List<Transform>();

    public int Count
    {
        get { return seats.Count; }
    }

    public Seat this[int index]
    {
        get { return seats[index]; }
    }

    public virtual void initialize(Transform transform)
    {
        seatTransforms.Clear();
        Utility.recursiveFindTransformsStartingWith("Seat", transform, seatTransforms);
        attachSeatTransforms();
    }

    public virtual Seat getFreeSeat()
    {
        foreach (Seat seat in seats)
        {
            if (!seat.isOccupied)
            {
                return seat;
            }
        }
        return null;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (seatTransforms.Count > 0)
        {
            attachSeatTransforms();
        }
    }

    private void attachSeatTransforms()
    {
        while (seats.Count < seatTransforms.Count)
        {
            seats.Add(new Seat());
        }
        if (seats.Count > seatTransforms.Count)
        {
            seats.RemoveRange(seatTransforms.Count, seats.Count - seatTransforms.Count);
        }
        for (int i = 0; i < seats.Count; i++)
        {
            seats[i].transform = seatTransforms[i];
        }
    }

    public IEnumerator<Seat> GetEnumerator()
    {
        return seats.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
