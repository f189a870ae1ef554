/*
 * Drives ride windows, support generation and ride graphs through GameSession's simulated clicks,
 * typing and frame stepping, then checks the park's objects against what the UI shows. The teacups
 * and the mini coaster are built on first use, cached in static fields, and shared by every test
 * that reads FlatRide or Coaster. The support tests lower the land under a track segment or path
 * tile, check the supports that appear, then raise it by the same amount and expect them to be
 * gone. The graphs test runs the coaster in testing mode until it has recorded stats, then follows
 * which track visualizer is active as the graph choice and ride status change.
 */
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Ride window and support jobs J16, J19, J21, built with the mouse in the region x 27..29, z 19..29 (a path tile at x 7, z 9).
public class RideWindowAndSupportTests
{
    static Park Park { get { return GameSession.Park; } }

    /// <summary>
    /// Null until FlatRide is first read; it then holds the one set of teacups every later read
    /// returns.
    /// </summary>
    static FlatRide flatRide;

    // Teacups centred on (28,27) with their entrance and exit on the south side
    static FlatRide FlatRide
    {
        get
        {
            if (flatRide != null) return flatRide;
            flatRide = GameSession.BuildFlatRide(Prefabs.Teacups, 28, 27);
            return flatRide;
        }
    }

    static TrackedRide coaster;

    // a mini coaster heading north (the builder turned once with R) from a two tile station at x=27 (z 23..24), its loop
    // of straights and right curves east of it (x 27..28, z 21..26); its entrance and exit west of the station (x 26)
    static TrackedRide Coaster
    {
        get
        {
            if (coaster != null) return coaster;
            // The out parameter fills coaster before the loop and the entrance exist, so the
            // cached field is set as soon as the builder opens.
            var tb = GameSession.OpenTrackBuilder(Prefabs.MiniCoaster, 27, 23, true, out coaster);
            GameSession.BuildLoop(tb);
            GameSession.Press(tb.transform.Find("startBuildingEntrance").GetComponent<UnityEngine.UI.Button>()); // its entrance and exit west of the station
            // The first click places the entrance and the second the exit, both on x 26 beside the
            // two station tiles.
            GameSession.Click(26.5f, 23.5f);
            GameSession.Click(26.5f, 24.5f);
            tb.GetComponentInParent<UIWindowFrame>().close();
            GameSession.Frames(2);
            return coaster;
        }
    }

    /// <summary>
    /// Clicks the ride to open its info panel, then returns the AttractionInfoWindow that
    /// GameSession finds for that ride.
    /// </summary>
    static AttractionInfoWindow OpenWindow(Attraction ride)
    {
        GameSession.ClickOn(ride);
        return GameSession.InfoWindow<AttractionInfoWindow>(ride);
    }

    // J16 attraction windows and lists
    [Fact]
    public void TheRidesWindowChangesItsPriceAndSettingsAndTheOverviewSortsAllRides()
    {
        var ride = FlatRide;
        var window = OpenWindow(ride);
        var fee = GameSession.OpenTab<AttractionStateTab>(window).transform.Find("entranceFeeInput");
        GameSession.Type(fee.GetComponent<InputField>(), "3");
        Assert.StartsWith("Teacups", window.GetComponentInParent<UIWindowFrame>().titleText.text);
        Assert.Equal(3f, ride.entranceFee);
        // Pointer down, one frame, pointer up, then 30 frames; the fee going from 3 to 4 shows
        // that one press adds exactly 1.
        var up = fee.Find("Spinner/Up").GetComponent<UnityEngine.EventSystems.EventTrigger>(); // the field's up arrow, pressed and let go
        up.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        GameSession.Frames(1);
        up.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        GameSession.Frames(30);
        Assert.Equal(4f, ride.entranceFee);
        GameSession.OpenTab<AttractionSettingsTab>(window);
        var settings = window.GetComponentInChildren<AttractionSettingsPanel>();
        GameSession.Type(settings.transform.Find("maintenanceIntervalInput").GetComponent<InputField>(), "20");
        settings.transform.Find("fillAmountWaitDropdown").GetComponent<Dropdown>().value = 0;
        // The field was typed as 20 but the ride stores 1200, so the value is multiplied by 60
        // when it is applied.
        Assert.Equal(20 * 60, ride.maintenanceInterval);
        Assert.Equal((Attraction.FillAmountWait)0, ride.fillAmountWait);
        GameSession.OpenTab<AttractionStatsTab>(window);
        // The finance panel is found by its type name among the window's ObjectInfoTab<Attraction>
        // children; Single fails if there is not exactly one.
        var finance = window.GetComponentsInChildren<ObjectInfoTab<Attraction>>().Single(p => p.GetType().Name == "AttractionFinancePanel").GetComponentInChildren<Text>().text;
        Assert.Contains("<b>Total revenue:</b> " + TextUtility.formatMoney(ride.getTotalRevenue()), finance);
        Assert.Contains(window.GetComponentsInChildren<Text>(), t => t.text.Contains("<b>Customers:</b> " + ride.customersCount));
        var revenue = GameSession.OpenTab<AttractionRevenueGraphsTab>(window).GetComponentInChildren<WMG_Axis_Graph>();
        // The plotted point count is the number of histories minus one, capped at 12: with 5
        // histories the series has 4 points, with 20 it has 12.
        Assert.Equal(System.Math.Min(12, ride.transactionHistories.getHistories().Count - 1), revenue.lineSeries.Last().GetComponent<WMG_Series>().pointValues.Count);
        // The rename button is found as the only button in the window frame whose name ends in
        // "(Clone)".
        GameSession.Press(window.GetComponentInParent<UIWindowFrame>().GetComponentsInChildren<Button>().Single(b => b.name.EndsWith("(Clone)"))); // the title bar's rename button
        var rename = Object.FindObjectsOfType<RenameWindow>().Last();
        GameSession.Type(rename.transform.Find("nameInput").GetComponent<InputField>(), "Spinner");
        GameSession.Press(rename.transform.Find("confirm").GetComponent<Button>());
        Assert.Equal("Spinner", ride.getCustomizedName());
        window.GetComponentInParent<UIWindowFrame>().close();
        GameSession.Frames(1);

        // Clicking the park entrance opens a ParkInfoWindow; Last picks the newest one if more
        // than one exists.
        GameSession.ClickOn(Park.parkEntrances[0]);
        var overview = GameSession.OpenTab<AttractionsOverviewTab>(Object.FindObjectsOfType<ParkInfoWindow>().Last());
        GameSession.Frames(1);
        overview.transform.Find("sortDropdown").GetComponent<Dropdown>().value = (int)AttractionListEntry.Sort.NAUSEA;
        GameSession.Frames(2);
        var listed = overview.GetComponentsInChildren<AttractionListEntry>().Select(e => e.getObject()).ToList();
        var expected = Park.getAttractions().ToList();
        // The expected order comes from the overview's own sortAttractions comparer, and only the
        // nausea ratings are compared, so rides with equal ratings may appear in either order.
        expected.Sort(overview.sortAttractions);
        Assert.Equal(expected.Select(a => a.getNauseaRating()), listed.Select(a => a.getNauseaRating()));
        overview.GetComponentInParent<UIWindowFrame>().close();
        GameSession.Frames(1);
    }

    // J19 auto-build supports
    [Fact]
    public void LandLoweredUnderTheTrackGrowsSteelSupportsDownToItAndRaisedAgainRemovesThem()
    {
        var track = Coaster.Track;
        // Takes the first four-long straight whose midpoint lies east of x 28; a midpoint at x
        // 28.5 floors to tile 28, which is the tile that gets lowered.
        var segment = track.trackSegments.OfType<Straight4>().First(s => s.getPoint(0.5f).x > 28f);
        Vector3 mid = segment.getPoint(0.5f);
        int x = Mathf.FloorToInt(mid.x), z = Mathf.FloorToInt(mid.z);
        Assert.Empty(segment.GetComponentsInChildren<Support>());
        GameSession.Terraform(x, z, -300f);
        var supports = segment.GetComponentsInChildren<SupportSteel>();
        Assert.NotEmpty(supports);
        Assert.Contains(supports, s => s is SupportAngledSteel);
        Assert.All(supports, s =>
        {
            // Each support's bottom must match the terrain height at that point to three decimal
            // places, and the support itself must stand more than 0.25 above it.
            Assert.Equal(Park.getTerrain(s.bottom).getPoint(s.bottom).y, s.bottom.y, 3);
            Assert.True(s.transform.position.y - s.bottom.y > 0.25f);
            Assert.NotEmpty(s.GetComponentInChildren<MeshFilter>().sharedMesh.vertices);
        });
        // Raising the land by the amount it was lowered is expected to leave no Support of any
        // kind under the segment once one frame has run.
        GameSession.Terraform(x, z, 300f);
        GameSession.Frames(1);
        Assert.Empty(segment.GetComponentsInChildren<Support>());
    }

    // J19 supports under paths: land lowered under a path tile grows pillars down to it, raised again removes them
    [Fact]
    public void LandLoweredUnderAPathGrowsPillarsDownToItAndRaisedAgainRemovesThem()
    {
        var land = Park.getTerrain(7, 9);
        float height = land.getHighestHeight();
        var builder = GameSession.OpenTool<PathBuilder>("Paths");
        GameSession.Click(7.5f, 9.5f);
        GameSession.CloseTool(builder);
        // The new path is fetched from the block data at the land height read before building, at
        // the centre of tile (7,9).
        var path = (Path)Park.blockData.getBlock(new Vector3(7.5f, height, 9.5f));
        Assert.Empty(path.GetComponentsInChildren<Support>());
        GameSession.Terraform(7, 9, -300f);
        var supports = path.GetComponentsInChildren<SupportPillar>();
        Assert.NotEmpty(supports);
        Assert.All(supports, s =>
        {
            Assert.Equal(Park.getTerrain(s.bottom).getPoint(s.bottom).y, s.bottom.y, 3);
            Assert.True(s.transform.position.y - s.bottom.y > 0.25f);
        });
        GameSession.Terraform(7, 9, 300f);
        // The land must come back to the height read before the test.
        Assert.Equal(height, land.getHighestHeight());
        Assert.Empty(path.GetComponentsInChildren<Support>());
    }

    // J21 ride ratings: G-force graphs and the track coloured by a stat
    [Fact]
    public void TheGraphsPanelPlotsATestRunsGForcesAndColoursTheTrackByThem()
    {
        var ride = Coaster;
        GameSession.SetStatus(ride, "testing");
        // Steps up to 8000 frames, stopping early once the test run has recorded at least one
        // stats data point.
        GameSession.Frames(8000, () => ride.previousStatsDataPoints.Count > 0);
        Assert.NotEmpty(ride.previousStatsDataPoints);
        var window = OpenWindow(ride);
        var graphs = GameSession.OpenTab<TrackedRideGraphsPanel>(window);
        var series = graphs.GetComponentInChildren<WMG_Axis_Graph>().lineSeries.Select(l => l.GetComponent<WMG_Series>()).ToList();
        // The first plotted series must contain the vertical G of the first recorded data point.
        Assert.Contains(series[0].pointValues.list, v => v.y == ride.previousStatsDataPoints[0].vertG);
        GameSession.Frames(3);
        var visualizer = Object.FindObjectsOfType<VisualizeVerticalGs>().Single();
        // Every track segment must carry a "VisualizeVerticalGs" material replacement while the
        // vertical G graph is shown.
        Assert.All(ride.Track.trackSegments, s => Assert.NotNull(s.GetComponent<MaterialReplacementManager>().getReplacementEntry("VisualizeVerticalGs")));
        var choice = graphs.transform.Find("graphDropdown").GetComponent<Dropdown>(); // the velocity graph chosen: the track coloured by speed
        choice.value = choice.options.FindIndex(o => o.text == "Velocity");
        GameSession.Frames(3);
        Assert.Single(Object.FindObjectsOfType<VisualizeVelocity>());
        // Unity's overloaded == treats a destroyed object as null, so this checks that switching
        // to the velocity graph destroyed the vertical G visualizer.
        Assert.True(visualizer == null);
        window.GetComponentInParent<UIWindowFrame>().close();
        GameSession.SetStatus(ride, "closed");
        GameSession.Frames(300, () => visualizer == null);
        Assert.True(visualizer == null);
        // The null-conditional covers segments left with no MaterialReplacementManager, so neither
        // a missing manager nor a missing entry fails the check.
        Assert.All(ride.Track.trackSegments, s => Assert.Null(s.GetComponent<MaterialReplacementManager>()?.getReplacementEntry("VisualizeVerticalGs")));
    }
}
