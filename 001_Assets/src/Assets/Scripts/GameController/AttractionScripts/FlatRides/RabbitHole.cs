using UnityEngine;

/// <summary>
/// A hidden spot of a flat ride where riders vanish for the ride (e.g. the inside of a building) instead of sitting on a visible seat.
/// </summary>
public class RabbitHole : MonoBehaviour
{
    public int seatCount = 1;
}
