using Xunit;

// J13 start a park, J23 guests arrive
public class ParkTests
{
    [Fact]
    public void TheStartLoadsTheSandboxScenarioIntoARunningPark()
    {
        var park = GameSession.Park;
        Assert.Equal("Sandbox small", park.parkName);
        Assert.True(System.IO.Directory.Exists(GameController.savegamesPath));
        Assert.NotEmpty(park.spawns);
    }

    [Fact]
    public void GuestsArriveThroughTheEntranceWithATicketAndMoney()
    {
        var park = GameSession.Park;
        var before = new System.Collections.Generic.HashSet<Guest>(park.getGuests());
        Guest guest = null;
        GameSession.Frames(20000, () => (guest = System.Linq.Enumerable.FirstOrDefault(park.getGuests(), g => !before.Contains(g))) != null);
        Assert.NotNull(guest);
        Assert.False(string.IsNullOrEmpty(guest.getName()));
        Assert.NotNull(guest.getFromInventoryFirst<ParkTicket>());
        Assert.True(guest.Money > 0);
    }
}
