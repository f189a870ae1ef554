using UnityEngine;

/// <summary>
/// A seat inside a rabbit hole: whoever takes it is hidden until freed.
/// </summary>
public class SeatRabbitHole : Seat
{
    public SeatRabbitHole()
    {
    }

    public SeatRabbitHole(RabbitHole rabbitHole)
    {
        transform = rabbitHole.transform;
    }

    public override void beOccupied(Person person)
    {
        base.beOccupied(person);
        setVisible(person, false);
    }

    public override void beFreed()
    {
        if (occupiedByPerson != null)
            setVisible(occupiedByPerson, true);
        base.beFreed();
    }

    private static void setVisible(Person person, bool visible)
    {
        foreach (Renderer renderer in person.GetComponentsInChildren<Renderer>(true))
            renderer.enabled = visible;
    }
}
