/*
 * Tracks whether one seat is taken, either by a reservation flag or by a seated Person. It keeps
 * that person in step when the sitting type changes, when the seat is freed and after a save is
 * loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class Seat : SerializedRawObject
{
    public enum SittingType
    {
        BENCH,
        /// <summary>
        /// BENCH is 0 and the numbering restarts at 4, making FLAT, HORSE and CAR 5, 6 and 7.
        /// </summary>
        NORMAL_RIDE = 4,
        FLAT,
        HORSE,
        CAR
    }

    [SerializedReference]
    public Person occupiedByPerson { get; private set; }

    public Transform transform;

    [Serialized, DontSerializeIfValue(false)]
    private bool reserved;

    private SittingType __sittingType;
    public SittingType sittingType
    {
        get
        {
            return __sittingType;
        }
        set
        {
            __sittingType = value;
            // Only a person actually sitting on this seat has its animation refreshed.
            if (occupiedByPerson != null && occupiedByPerson.SittingOn == this)
            {
                //update person animations
                occupiedByPerson.setSittingTypeFromSeat(this);
            }
        }
    }

    public override bool canBeReferenced()
    {
        return true;
    }

    public bool isOccupied
    {
        // A reservation counts as occupied even before any person is assigned.
        get { return reserved || occupiedByPerson != null; }
    }

    public void reserve()
    {
        reserved = true;
    }

    public virtual void beOccupied(Person person)
    {
        occupiedByPerson = person;
    }

    public virtual void beFreed()
    {
        reserved = false;
        if (occupiedByPerson != null)
        {
            Person occupyingPerson = occupiedByPerson;
            // The reference is cleared before standUp runs, so the seat already reads as free
            // during that call.
            occupiedByPerson = null;
            occupyingPerson.standUp();
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // Reseating waits until loading has finished, then sits the stored person back down on
        // this seat.
        Deserializer.Instance.addAfterDeserializationHandler(delegate
        {
            if (occupiedByPerson != null)
            {
                occupiedByPerson.sitDownOn(this);
            }
        });
    }
}
