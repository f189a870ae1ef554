using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Coaster jobs J16-J21: a mini coaster built with the mouse and the track builder window in the region x 20..29, z 19..29.
public class CoasterTests
{
    static Park Park { get { return GameSession.Park; } }

    /// <summary>
    /// Static, so every test in the class shares the one coaster once it is found or built.
    /// </summary>
    static TrackedRide coaster;

    // a mini coaster: a two tile station at z=24 (x 22..23) heading west, a loop of straights and right curves back to it,
    // its entrance and exit south of the station with a queue and a path from the park's cross path at z=13
    static TrackedRide Coaster
    {
        get
        {
            if (coaster != null) return coaster;
            // Matched on x and z only, since y is taken from the ride itself; a squared distance
            // under 0.01 means within 0.1 of the station tile's centre.
            coaster = Park.getAttractions().OfType<TrackedRide>().FirstOrDefault(r => (r.transform.position - new Vector3(23.5f, r.transform.position.y, 24.5f)).sqrMagnitude < 0.01f);
            if (coaster != null) return coaster; // a loaded savegame holds it already
            coaster = GameSession.BuildRide(Prefabs.MiniCoaster, 23, 24, false, (23.5f, 23.5f), (22.5f, 23.5f));
            var paths = GameSession.OpenTool<PathBuilder>("Paths");
            // The path runs north along x=20 from the cross path at z=13 to z=22, then east to
            // x=22.
            GameSession.Drag(20, 13, 20, 22); GameSession.Drag(20, 22, 22, 22);
            // Index 2 picks the third path type for the tile at (23,22); the frame lets the choice
            // take hold before that drag.
            GameSession.Press(paths.pathTypeToggles[2]); GameSession.Frames(1);
            GameSession.Drag(23, 22, 23, 22);
            GameSession.CloseTool(paths);
            return coaster;
        }
    }

    // J17, J20 a ride of another kind from the tracked rides tab: go-karts heading north from a two tile station at x=17
    // (z 9..10), their loop x 17..18, z 7..12, entrance and exit west of the station, beside the park's entrance path
    [Fact]
    public void GoKartsPickedInTheTrackedRidesTabRaceAGuestRoundTheirCircuit()
    {
        var karts = GameSession.BuildRide(Prefabs.GoKarts, 17, 9, true, (16.5f, 9.5f), (16.5f, 10.5f));
        Assert.True(karts.Track.isClosedTrack);
        GameSession.SetStatus(karts, "opened", "1");
        // The wait ends after 20000 frames at most, so the assert below is what fails the test if
        // no one rides.
        GameSession.Frames(20000, () => karts.Track.trains.Any(t => t.velocity > 0 && t.cars.Any(c => c.getFilledAmount() > 0)));
        Assert.Contains(karts.Track.trains, t => t.velocity > 0 && t.cars.Any(c => c.getFilledAmount() > 0));
        var station = karts.GetComponentInChildren<MouseCollider>().getBounds().center; // the player clicks the station once no one stands on it
        // The station is closed only once no Person is within 1.5 of its centre.
        GameSession.Frames(6000, () => UnityEngine.Object.FindObjectsOfType<Person>().All(p => Vector3.Distance(p.transform.position, station) > 1.5f));
        GameSession.SetStatus(karts, "closed");
    }

    // J17 design a coaster track; J18 generate track meshes
    [Fact]
    public void TheTrackBuilderClosesACircuitOfMeshedSegments()
    {
        var track = Coaster.Track;
        Assert.True(track.isClosedTrack);
        // The circuit starts with the two station pieces, then one straight and two right curves.
        Assert.Equal(new[] { "Station", "Station", "Straight4", "RightCurve4", "RightCurve4" }, track.trackSegments.Take(5).Select(s => s.GetType().Name));
        Assert.All(track.trackSegments, s =>
        {
            Assert.NotEmpty(s.GetComponent<MeshFilter>().sharedMesh.vertices);
            Assert.NotNull(s.GetComponent<BoundingMesh>());
            Assert.NotNull(s.GetComponentInChildren<MouseCollider>());
        });
        // A curve piece (index 3) carries more vertices than the straight before it (index 2).
        Assert.True(track.trackSegments[3].GetComponent<MeshFilter>().sharedMesh.vertexCount > track.trackSegments[2].GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // the player right-clicks the last straight (its builder edits the track there) and presses Delete: the piece is gone,
        // its price given back (built just now), and he builds it again
        var last = track.trackSegments.Last();
        var box = last.GetComponentInChildren<MouseCollider>().getBounds();
        // The camera sits 12 above and 8 south of the piece, looking at its centre, with the mouse
        // on that centre.
        GameSession.Look(box.center + new Vector3(0, 12, -8), box.center, box.center);
        // The button is held for one whole frame and released in the next, so the game sees a full
        // click.
        Input.SetMouseButton(1, true); GameSession.Frames(1); Input.SetMouseButton(1, false); GameSession.Frames(1);
        // The click opens one builder; it is the only active TrackBuilder.
        var tb = Object.FindObjectsOfType<TrackBuilder>().Single(b => b.gameObject.activeInHierarchy);
        // Count, money and refund are read before the delete so the change can be checked exactly.
        int count = track.trackSegments.Count; float money = Park.parkInfo.money, price = last.getRealPrice();
        GameSession.Press(KeyCode.Delete);
        Assert.True(track.trackSegments.Count == count - 1 && Park.parkInfo.money == money + price);
        GameSession.Build(tb.curveButtons[2].toggle);
        GameSession.CloseTool(tb);
    }

    // J20 run trains on a tracked ride; J21 ride ratings
    [Fact]
    public void TrainsCarryGuestsRoundTheCircuitAndTheFirstLapRatesTheRide()
    {
        var ride = Coaster;
        GameSession.SetStatus(ride, "opened", "1");
        Assert.True(ride.Track.trains.Count > 0);
        // Each car of every train wears the ride's chosen colours.
        Assert.All(ride.Track.trains.SelectMany(t => t.cars), c => Assert.Equal(ride.carColors, c.customColors.getColors()));
        // Happiness is capped at 0.3; happier guests keep their value.
        foreach (var g in Park.getGuests()) g.Happiness = Mathf.Min(g.Happiness, 0.3f); // bored guests look for a ride
        GameSession.Frames(20000, () => ride.getGuestsOnRideCount() > 0 && ride.Track.trains.Any(t => t.velocity > 0 && t.cars.Any(c => c.getFilledAmount() > 0)));
        var train = ride.Track.trains.First(t => t.velocity > 0 && t.cars.Any(c => c.getFilledAmount() > 0));
        float position = train.currentTrackPosition;
        // A moving train has to change its track position within 60 frames.
        GameSession.Frames(60);
        Assert.NotEqual(position, train.currentTrackPosition);
        // Ride length time stays 0 until a full lap has been measured.
        GameSession.Frames(6000, () => ride.stats.rideLengthTime > 0);
        Assert.True(ride.stats.rideLengthTime > 0 && ride.stats.maxVelocity > 0 && ride.stats.ratingIntensity > 0 && ride.stats.ratingExcitement > 0);
        // The lap's samples sit in whichever of the two lists currently holds them.
        Assert.NotEmpty(ride.statsDataPoints.Count > 0 ? ride.statsDataPoints : ride.previousStatsDataPoints);
        float revenue = ride.getTotalRevenue(); // rated, it is still worth the fee
        GameSession.Frames(20000, () => ride.getTotalRevenue() > revenue);
        Assert.True(ride.getTotalRevenue() > revenue);
        GameSession.SetStatus(ride, "closed"); // its trains leave the track
        Assert.Empty(ride.Track.trains);
    }
}
