using System.Linq;
using Parkitect.UI;
using UnityEngine;
using Xunit;

// Ride jobs J14-J21, built with the mouse on the park's land in the region x 20..29, z 14..29.
public class RideTests
{
    static Park Park { get { return GameSession.Park; } }




    // a 3x3 flat ride centred on tile (x, z) with its entrance and exit on the south side, a queue and a path to the
    // park's path at z=13, built as the player does: pick it in the build tab, click, then place entrance and exit
    static FlatRide BuildFlatRide(Prefabs kind, int x, int z)
    {
        var ride = GameSession.BuildFlatRide(kind, x, z);
        var paths = GameSession.OpenTool<PathBuilder>("Paths");
        // This builds the park path along z=13 out to x+1 and the tile (x+1, z-3) south of the
        // ride. For the Carousel at (24, 17) these are (20..25, 13) and (25, 14).
        GameSession.Drag(20, 13, x + 1, 13); GameSession.Drag(x + 1, z - 3, x + 1, z - 3);
        // A different path type is picked before the tile at (x-1, z-3), the ride's queue.
        GameSession.Press(paths.pathTypeToggles[2]); GameSession.Frames(1);
        GameSession.Drag(x - 1, z - 3, x - 1, z - 3);
        GameSession.CloseTool(paths);
        return ride;
    }

    /// <summary>
    /// The Carousel is built once and shared by every test in the class, so each test must leave it
    /// open.
    /// </summary>
    static FlatRide carousel;

    // the Carousel south of the park's cross path, built once and opened as the player opens it
    static FlatRide CarouselRide
    {
        get
        {
            if (carousel != null) return carousel;
            carousel = BuildFlatRide(Prefabs.Carousel, 24, 17);
            GameSession.SetStatus(carousel, "opened");
            return carousel;
        }
    }

    // J14 build a flat ride and run it
    [Fact]
    public void AFlatRideLoadsQueuedGuestsRunsItsRoundsAndLetsThemOut()
    {
        var ride = CarouselRide;
        Assert.NotNull(ride.getEntrance());
        Assert.NotNull(ride.getExit());
        // A 3x3 flat ride has one platform per tile: 9.
        Assert.Equal(9, ride.GetComponentsInChildren<FlatRidePlatform>().Length);
        var station = ride.getStationControllers()[0];
        // The axis angle is taken before the rounds, to show below that it turns while running.
        var axis = ((Carousel)ride).mainAxis.localEulerAngles;
        GameSession.Frames(20000, () => station.getState() == StationController.State.ACTIVE && ride.getGuestsOnRideCount() > 0);
        Assert.Equal(StationController.State.ACTIVE, station.getState());
        Assert.True(ride.getGuestsOnRideCount() > 0);
        GameSession.Frames(30);
        Assert.NotEqual(axis, ((Carousel)ride).mainAxis.localEulerAngles);
        GameSession.Frames(20000, () => station.getState() == StationController.State.WAITING_FOR_ENTERING_GUESTS);
        Assert.Equal(StationController.State.WAITING_FOR_ENTERING_GUESTS, station.getState());
        Assert.Equal(0, ride.getGuestsOnRideCount());
    }

    // J15 operate an attraction
    [Fact]
    public void AnOpenRideEarnsEntranceFeesAndClosingSendsItsQueueAway()
    {
        var ride = CarouselRide;
        GameSession.SetStatus(ride, null, "1");
        // Boarding means some guest of the park is on his way to a seat of this ride.
        System.Func<bool> boarding = () => GameSession.Park.getGuests().Any(g => g.currentBehaviour is WalkToSeatBehaviour w && w.StationController.getAttraction() == ride);
        GameSession.Frames(20000, () => ride.getTotalRevenue() > 0f && ride.getQueueingGuestsCount() > 0 && boarding());
        Assert.True(ride.getTotalRevenue() > 0f);
        var queued = ride.getStationControllers()[0].queueingPeople.ToList();
        Assert.NotEmpty(queued);
        Assert.True(boarding());
        GameSession.SetStatus(ride, "closed");
        Assert.All(queued, p => Assert.IsNotType<QueueingBehaviour>(p.currentBehaviour));
        // a guest sent off on his way to a seat leaves it free, not reserved for no one
        var seats = (Seats)typeof(FlatRide).GetField("seats", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ride);
        Assert.All(seats, seat => Assert.False(seat.isOccupied));
        // It is reopened for the other tests sharing this ride.
        GameSession.SetStatus(ride, "opened");
    }

    // J45 ride music: the settings pick a song of the ride jukebox, it plays at the entrance; "None" stops it
    [Fact]
    public void TheRideSettingsPickASongThatPlaysAtItsEntrance()
    {
        var ride = CarouselRide;
        GameSession.ClickOn(ride);
        var window = GameSession.InfoWindow<AttractionInfoWindow>(ride);
        GameSession.OpenTab<AttractionSettingsTab>(window);
        var settings = window.GetComponentInChildren<AttractionSettingsPanel>();
        var song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(0);
        var music = settings.transform.Find("rideMusicDropdown").GetComponent<UnityEngine.UI.Dropdown>();
        // Option 0 is "None", so option 1 is the jukebox's first song, index 0.
        music.value = 1;
        var played = Fabric.EventManager.Instance.GetLastPosted(ride.getEntrance().gameObject);
        Assert.Equal((song.songEvent.name, Fabric.EventAction.PlaySound), (played.eventName, played.action));
        music.value = 0;
        Assert.Equal(Fabric.EventAction.StopSound, Fabric.EventManager.Instance.GetLastPosted(ride.getEntrance().gameObject).action);
        Assert.Null(ride.rideMusicReferenceName);
        // J14 rounds: the player drags the rounds slider to its end, and back
        var roundsUI = window.GetComponentInChildren<AttractionSettingRoundsUI>();
        var rounds = roundsUI.transform.Find("roundsCountSlider").GetComponent<UnityEngine.UI.Slider>();
        float was = rounds.value;
        rounds.value = rounds.maxValue;
        Assert.Equal(((int)rounds.maxValue).ToString(), roundsUI.transform.Find("roundsCountText").GetComponent<UnityEngine.UI.Text>().text);
        // The old rounds value is restored, since the ride is shared.
        rounds.value = was;
        window.GetComponentInParent<UIWindowFrame>().close();
        GameSession.Frames(1);
    }
}
