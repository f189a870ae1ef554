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
        int before = park.getGuestCount();
        GameSession.Frames(20000, () => park.getGuestCount() > before);
        Assert.True(park.getGuestCount() > before);
        var guest = park.getGuests()[park.getGuests().Count - 1];
        Assert.False(string.IsNullOrEmpty(guest.getName()));
        Assert.NotNull(guest.getFromInventoryFirst<ParkTicket>());
        Assert.True(guest.Money > 0);
    }
}
