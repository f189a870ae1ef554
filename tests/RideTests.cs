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
        var paths = UnityEngine.Object.Instantiate((PathBuilder)GameAssets.Prefab(typeof(PathBuilder)));
        GameSession.Frames(2);
        GameSession.Drag(20, 13, x + 1, 13); GameSession.Drag(x + 1, z - 3, x + 1, z - 3);
        paths.toggleQueue(true); GameSession.Frames(2);
        GameSession.Drag(x - 1, z - 3, x - 1, z - 3);
        UnityEngine.Object.Destroy(paths.gameObject);
        GameSession.Frames(2);
        return ride;
    }

    static FlatRide teacups;

    // the Teacups south of the park's cross path, built once and opened as the player opens it
    static FlatRide Teacups
    {
        get
        {
            if (teacups != null) return teacups;
            teacups = BuildFlatRide(Prefabs.Teacups, 24, 17);
            teacups.setState(Attraction.State.OPENED);
            return teacups;
        }
    }

    // J14 build a flat ride and run it
    [Fact]
    public void AFlatRideLoadsQueuedGuestsRunsItsRoundsAndLetsThemOut()
    {
        var ride = Teacups;
        Assert.NotNull(ride.getEntrance());
        Assert.NotNull(ride.getExit());
        Assert.Equal(9, ride.GetComponentsInChildren<FlatRidePlatform>().Length);
        var station = ride.getStationControllers()[0];
        var axis = ((Teacups)ride).mainAxis.localEulerAngles;
        GameSession.Frames(20000, () => station.getState() == StationController.State.ACTIVE && ride.getGuestsOnRideCount() > 0);
        Assert.Equal(StationController.State.ACTIVE, station.getState());
        Assert.True(ride.getGuestsOnRideCount() > 0);
        GameSession.Frames(30);
        Assert.NotEqual(axis, ((Teacups)ride).mainAxis.localEulerAngles);
        GameSession.Frames(20000, () => station.getState() == StationController.State.WAITING_FOR_ENTERING_GUESTS);
        Assert.Equal(StationController.State.WAITING_FOR_ENTERING_GUESTS, station.getState());
        Assert.Equal(0, ride.getGuestsOnRideCount());
    }

    // J15 operate an attraction
    [Fact]
    public void AnOpenRideEarnsEntranceFeesAndClosingSendsItsQueueAway()
    {
        var ride = Teacups;
        ride.setEntranceFee(1f);
        GameSession.Frames(20000, () => ride.getTotalRevenue() > 0f && ride.getQueueingGuestsCount() > 0);
        Assert.True(ride.getTotalRevenue() > 0f);
        var queued = ride.getStationControllers()[0].queueingPeople.ToList();
        Assert.NotEmpty(queued);
        ride.setState(Attraction.State.CLOSED);
        Assert.All(queued, p => Assert.IsNotType<QueueingBehaviour>(p.currentBehaviour));
        ride.setState(Attraction.State.OPENED);
    }

    // J45 ride music: the settings pick a song of the ride jukebox, it plays at the entrance; "None" stops it
    [Fact]
    public void TheRideSettingsPickASongThatPlaysAtItsEntrance()
    {
        var ride = Teacups;
        ride.onOpenInfoWindow();
        GameSession.Frames(1);
        var window = Object.FindObjectsOfType<AttractionInfoWindow>().Last();
        Object.Instantiate((AttractionSettingsTab)GameAssets.Prefab(typeof(AttractionSettingsTab)), window.transform).setObject(ride);
        var settings = window.GetComponentInChildren<AttractionSettingsPanel>();
        var song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(0);
        settings.onRideMusicChanged(1);
        var played = Fabric.EventManager.Instance.GetLastPosted(ride.getEntrance().gameObject);
        Assert.Equal((song.songEvent.name, Fabric.EventAction.PlaySound), (played.eventName, played.action));
        settings.onRideMusicChanged(0);
        Assert.Equal(Fabric.EventAction.StopSound, Fabric.EventManager.Instance.GetLastPosted(ride.getEntrance().gameObject).action);
        Assert.Null(ride.rideMusicReferenceName);
        window.GetComponentInParent<UIWindowFrame>().close();
        GameSession.Frames(1);
    }
}
