/*
 * Checks that the game starts into a running park and that guests arrive once it is open, driving
 * the game through GameSession's frames, clicks and presses. The second test closes the park from
 * its state tab, types an entrance fee, reopens it, then waits for a guest who was not there
 * before.
 */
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

    // the park window's state tab (a click on the park entrance) closes the park, sets its entrance fee and opens it again
    [Fact]
    public void GuestsArriveThroughTheEntranceWithATicketAndMoney()
    {
        var park = GameSession.Park;
        GameSession.ClickOn(park.parkEntrances[0]);
        var tab = GameSession.OpenTab<Parkitect.UI.ParkStateTab>(UnityEngine.Object.FindObjectsOfType<Parkitect.UI.ParkInfoWindow>()[^1]);
        GameSession.Press(tab.transform.Find("closedToggle").GetComponent<UnityEngine.UI.Toggle>());
        Assert.Equal(Park.State.CLOSED, park.state);
        // The fee is typed while the park is closed and takes effect once it is opened again.
        GameSession.Type(tab.transform.Find("entranceFeeInput").GetComponent<UnityEngine.UI.InputField>(), "0.5");
        GameSession.Press(tab.transform.Find("openedToggle").GetComponent<UnityEngine.UI.Toggle>());
        Assert.Equal(Park.State.OPENED, park.state);
        tab.GetComponentInParent<Parkitect.UI.UIWindowFrame>().close();
        // Guests already in the park are recorded so that the wait finds only a newcomer.
        var before = new System.Collections.Generic.HashSet<Guest>(park.getGuests());
        Guest guest = null;
        // The condition assigns guest as a side effect, so the loop ends on the first newcomer or
        // after 20000 frames.
        GameSession.Frames(20000, () => (guest = System.Linq.Enumerable.FirstOrDefault(park.getGuests(), g => !before.Contains(g))) != null);
        Assert.NotNull(guest);
        Assert.False(string.IsNullOrEmpty(guest.getName()));
        // The ticket price must match the 0.5 typed above.
        Assert.Equal(0.5f, guest.getFromInventoryFirst<ParkTicket>().pricePaid);
        Assert.True(guest.Money > 0);
        // With "N0", 1234 guests show as "1,234" under an en-US culture.
        Assert.Equal(park.getGuests().Count.ToString("N0"), UnityEngine.Object.FindObjectOfType<Parkitect.UI.GuestCountVisualizer>().GetComponent<UnityEngine.UI.Text>().text); // the guest count display
    }
}
