/// <summary>
/// A path only staff may use; guests never step onto it.
/// </summary>
public class EmployeePath : Path
{
    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        return byPerson != null && byPerson.isEmployee() && base.canBeSteppedOn(fromBlock, byPerson);
    }
}
