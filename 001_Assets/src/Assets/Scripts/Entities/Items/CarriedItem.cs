/// <summary>
/// Items that are carried in a hand while in the inventory (food, trash bags, deliveries).
/// </summary>
public interface CarriedItem
{
}
