using UnityEngine;

/// <summary>
/// The seats of a flat ride with rabbit holes: its regular seats plus the hidden seats of every rabbit hole.
/// </summary>
public class SeatsRabbitHole : Seats
{
    public override void initialize(Transform transform)
    {
        base.initialize(transform);
        foreach (RabbitHole rabbitHole in transform.GetComponentsInChildren<RabbitHole>(true))
        {
            for (int i = 0; i < rabbitHole.seatCount; i++)
                seats.Add(new SeatRabbitHole(rabbitHole));
        }
    }
}
