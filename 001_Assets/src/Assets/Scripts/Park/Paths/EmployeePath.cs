/// <summary>
/// A path only staff may use; guests never step onto it. Inside a zone it serves the staff assigned there (or to no zone).
/// </summary>
public class EmployeePath : Path
{
    public Zone zone { get; private set; }

    public void attachToZone(Zone zone)
    {
        this.zone = zone;
    }

    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        if (byPerson == null || !byPerson.isEmployee())
            return false;
        Employee employee = byPerson as Employee;
        if (zone != null && employee != null && employee.assignedToZone != null && employee.assignedToZone != zone)
            return false;
        return base.canBeSteppedOn(fromBlock, byPerson);
    }
}
