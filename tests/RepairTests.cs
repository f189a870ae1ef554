using System.Linq;
using UnityEngine;
using Xunit;

// Ride repair (J15, J28) with a flat ride of its own at x 6..8, z 17..19, exit at (8,16) and a staff path (8..9,15).
public class RepairTests
{
    static Park Park { get { return GameSession.Park; } }

    // J15 operate an attraction (condition, breakdown, repair) / J28 mechanic jobs via the job agency
    [Fact]
    public void ABrokenRideIsRepairedByAHiredMechanic()
    {
        var park = Park;
        var ride = GameSession.BuildFlatRide(Prefabs.Teacups, 7, 18);
        var paths = GameSession.OpenTool<PathBuilder>("Paths");
        GameSession.Drag(8, 15, 9, 15);
        GameSession.CloseTool(paths);
        GameSession.SetStatus(ride, "opened");

        var mechanic = GameSession.Hire<Parkitect.UI.MechanicManagementTab, Mechanic>(() => GameSession.Click(9.5f, 15.5f));

        ride.setCondition(Attraction.Condition.RESTRAINTS_STUCK_OPEN);
        Assert.True(ride.isBroken());
        var job = park.jobAgency.findJob<RepairAttractionJob>(j => j.attraction == ride);
        GameSession.Frames(600, () => job.state == Job.State.ACTIVE);
        Assert.Same(mechanic, job.assignedTo);
        GameSession.Frames(3000, () => !ride.isBroken());
        Assert.Equal(Attraction.Condition.OPERATIONAL, ride.getCondition());
        Assert.Equal(1, mechanic.ridesRepaired);
        Assert.False(job.isValid());
        Assert.True(ride.isOpened());
        Assert.False(ride.getExit().attractionGate.opened);
        // the park's statistics count the repair among the attractions repaired
        var window = GameSession.OpenFromMenu<Parkitect.UI.ParkFinanceWindow>();
        var stats = GameSession.OpenTab<Parkitect.UI.ParkStatsTab>(window).GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToList();
        window.windowFrame.close();
        Assert.Contains(stats, t => t.Contains("Total attractions repaired:</b> " + TextUtility.formatNumber((long)park.getEmployees().OfType<Mechanic>().Sum(m => m.ridesRepaired))));

        // J28 maintain: once the inspection interval (here none) has passed, the mechanic inspects the ride
        int interval = ride.maintenanceInterval;
        ride.maintenanceInterval = 0;
        GameSession.Frames(3000, () => mechanic.ridesMaintained > 0);
        ride.maintenanceInterval = interval;
        Assert.Equal(1, mechanic.ridesMaintained);
        Assert.InRange(ParkInfo.ParkTime - ride.lastInspectionTime, 0, 1);
        Assert.False(ride.getExit().attractionGate.opened);
    }
}
