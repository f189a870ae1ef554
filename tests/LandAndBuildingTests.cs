using System.Linq;
using UnityEngine;
using Xunit;

// Land and building jobs J01-J10, done with the mouse on the park's land in the region x 0..9, z 14..29.
public class LandAndBuildingTests
{
    static Park Park { get { return GameSession.Park; } }

    // the camera looks down on the region so the mouse can point at its tiles
    static void MouseAt(Vector3 world)
    {
        GameSession.Look(new Vector3(5f, 25f, 10f), new Vector3(5f, 0f, 22f), world);
    }

    static Vector3 Tile(int x, int z) { return new Vector3(x + 0.5f, Park.getTerrain(x, z).getHighestHeight(), z + 0.5f); }

    static void Press(int button, bool down) { Input.SetMouseButton(button, down); GameSession.Frames(1); }

    // drag a rectangle from one tile to another with the given mouse button
    static void Drag(int button, int x0, int z0, int x1, int z1)
    {
        MouseAt(Tile(x0, z0)); Press(button, true);
        MouseAt(Tile(x1, z1)); GameSession.Frames(1);
        Press(button, false);
    }

    // J01 terraform: a 2x2 brush raises the land (its edge smoothed); flattened without smoothing a step stays beside, with it all is level again
    [Fact]
    public void TerraformerRaisesTheLandUnderTheBrush()
    {
        var patch = Park.getTerrain(2, 20);
        var tool = GameSession.OpenTool<Terraformer>("Landscape");
        float before = patch.getHighestHeight();
        tool.transform.Find("onChangeToolSize").GetComponent<UnityEngine.UI.Slider>().value = 2f;
        MouseAt(Tile(2, 20)); Press(0, true);
        Input.SetMousePosition(Input.mousePosition + new Vector3(0f, 300f, 0f)); GameSession.Frames(1);
        Press(0, false);
        Assert.True(patch.getHighestHeight() > before);
        Assert.True(Park.getTerrain(3, 21).getHighestHeight() > before && Park.getTerrain(1, 20).getHighestHeight() > before);
        var smoothen = tool.transform.Find("changeSmoothen").GetComponent<UnityEngine.UI.Toggle>();
        GameSession.Press(smoothen); // off
        Assert.Same(smoothen.GetComponent<Parkitect.UI.SmoothenToggle>().disabledSprite, smoothen.image.sprite);
        GameSession.Press(tool.transform.Find("setToolType(1)").GetComponent<UnityEngine.UI.Button>()); // flatten
        var errors = new System.Collections.Generic.List<string>(); // the step's land renders (its cliff's overhangs) without errors
        Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += log;
        try { Drag(0, 4, 22, 2, 20); } // to the height of the first tile's corner
        finally { Application.logMessageReceived -= log; }
        Assert.Empty(errors);
        Assert.Equal(before, patch.getHighestHeight());
        Assert.True(Park.getTerrain(1, 20).getHighestHeight() > before);
        GameSession.Press(smoothen);
        Drag(0, 5, 23, 1, 19);
        Assert.Equal(before, Park.getTerrain(1, 20).getHighestHeight());
        GameSession.CloseTool(tool);

        var painter = GameSession.OpenTool<TerrainTypeTool>("Landscape"); // repaint: the second type picked in the tool's window
        painter.GetComponentsInChildren<TerrainTypeEntry>()[1].toggle.isOn = true;
        Drag(0, 2, 20, 2, 20);
        GameSession.CloseTool(painter);
        Assert.Equal(1, patch.TerrainType);
    }

    // J03 land ownership
    [Fact]
    public void LandOwnershipToolBuysTilesForSaleAtTheLandPrice()
    {
        var park = Park;
        for (int x = 0; x <= 1; x++) for (int z = 28; z <= 29; z++) park.getTerrain(x, z).Ownership = LandPatch.OwnershipState.FOR_SALE; // as a scenario offers them
        park.parkInfo.setMoney(100000f);
        // what guests pay meanwhile (a pretzel, an admission) is netted
        float Paid() => park.parkInfo.getMonthlyTransactions().Sum(m => System.Enum.GetValues<MonthlyTransactions.Transaction>().Where(t => t != MonthlyTransactions.Transaction.LAND).Sum(m.getSum));
        float paid = Paid();
        var tool = GameSession.OpenTool<LandOwnershipTools>("Landscape");
        Drag(0, 0, 28, 1, 29);
        GameSession.CloseTool(tool);
        Assert.Equal(LandPatch.OwnershipState.OWNED, park.getTerrain(1, 29).Ownership);
        Assert.Equal(100000f - 4 * park.parkInfo.landTilePrice + Paid() - paid, park.parkInfo.money, 1);
    }

    // J04 zones
    [Fact]
    public void ZoningToolPaintsAZoneAndRemovesTiles()
    {
        var park = Park;
        var tool = GameSession.OpenTool<ZoningTools>("Landscape");
        Drag(0, 4, 24, 6, 26);
        var zone = park.getTerrain(5, 25).Zone;
        Assert.NotNull(zone);
        Assert.Contains(zone, park.getZones());
        Drag(1, 6, 26, 6, 26);
        GameSession.CloseTool(tool);
        Assert.Null(park.getTerrain(6, 26).Zone);
        Assert.Same(zone, park.getTerrain(4, 24).Zone);
    }

    // J02 water
    [Fact]
    public void WaterToolsFloodAPitUpToTheClickedHeight()
    {
        var park = Park;
        GameSession.Terraform(3, 16, -300f);
        var pit = park.getTerrain(3, 16);
        var slope = park.getTerrain(4, 16);
        Assert.True(slope.getLowestHeight() < slope.getHighestHeight());
        // a water lily picked in the scenery catalog and built in the pit, which floats once it is flooded
        var builder = GameSession.Pick(AssetManager.Instance.getDecoObjects().Single(d => d.name == "WaterLily"));
        ClickAt(Tile(3, 16));
        GameSession.Frames(120, () => Object.FindObjectOfType<DropAnimator>() == null);
        GameSession.CloseTool(builder);
        var lily = Near<Deco>(3, 16).Single();
        var water = GameSession.OpenTool<WaterTools>("Landscape");
        MouseAt(new Vector3(4.5f, (slope.getLowestHeight() + slope.getHighestHeight()) / 2f, 16.5f)); GameSession.Frames(2);
        Press(0, true); Press(0, false);
        GameSession.CloseTool(water);
        Assert.True(pit.WaterHeight > pit.getHighestHeight());
        Assert.Equal(pit.WaterHeight, slope.WaterHeight);
        Assert.False(park.getTerrain(0, 29).hasWater());
        GameSession.Frames(30); // landed on the pit's floor, under the water, its model rides the waves
        Assert.True(lily.transform.position.y < pit.WaterHeight);
        Assert.InRange(lily.transform.Find("Model").position.y, pit.WaterHeight - 0.05f, pit.WaterHeight + 0.05f);
    }

    // the builder the player's click on a catalog entry starts (BuilderTab.getBuilderInstanceFor)
    static Builder Pick(BuildableObject item) { var b = GameSession.Pick(item); GameSession.Frames(2); return b; }

    static void ClickAt(Vector3 world) { MouseAt(world); GameSession.Frames(3); Press(0, true); Press(0, false); }

    static T[] Near<T>(int x, int z) where T : BuildableObject
    {
        return Object.FindObjectsOfType<T>().Where(o => !o.isPreview && Mathf.FloorToInt(o.transform.position.x) == x && Mathf.FloorToInt(o.transform.position.z) == z).ToArray();
    }

    // J05 place objects
    [Fact]
    public void ShopFromTheCatalogIsBuiltWhereTheGhostFollowsTheMouse()
    {
        var park = Park;
        park.parkInfo.setMoney(50000f);
        var shop = AssetManager.Instance.getShopObjects().First(s => s.isAvailable());
        var tab = GameSession.CatalogEntry<Parkitect.UI.ShopBuilderTab, Parkitect.UI.ShopBuilderEntry>("Shops", shop).GetComponentInParent<Parkitect.UI.ShopBuilderTab>();
        int listed = tab.GetComponentsInChildren<Parkitect.UI.ShopBuilderEntry>().Length;
        string word = shop.getName().Split(' ')[0]; // typed into the filter box over the entries: the others are hidden
        GameSession.Type(tab.GetComponentInChildren<Parkitect.UI.UIFilterBox>().GetComponentInChildren<UnityEngine.UI.InputField>(), word);
        GameSession.Frames(1);
        var shown = tab.GetComponentsInChildren<Parkitect.UI.ShopBuilderEntry>();
        Assert.All(shown, e => Assert.Contains(word, e.item.getName()));
        Assert.InRange(shown.Length, 1, listed - 1);
        var builder = GameSession.Pick(shown.Single(e => e.item == shop));
        MouseAt(Tile(2, 25)); GameSession.Frames(30);
        var ghost = GameObject.Find("Ghost");
        Assert.Equal(2, Mathf.FloorToInt(ghost.transform.position.x));
        Assert.Equal(25, Mathf.FloorToInt(ghost.transform.position.z));
        var month = park.parkInfo.getMonthlyTransactions().Last();
        float built = month.getSum(MonthlyTransactions.Transaction.CONSTRUCTION);
        ClickAt(Tile(2, 25));
        GameSession.Frames(2); // the shop starts its drop, and blocks others once it has landed
        GameSession.Frames(120, () => Object.FindObjectOfType<DropAnimator>() == null);
        Assert.Single(Near<Shop>(2, 25));
        Assert.True(shop.price > 0f);
        Assert.Equal(built - shop.price, month.getSum(MonthlyTransactions.Transaction.CONSTRUCTION), 1);
        // scenery can't be built inside the shop
        builder = Pick(AssetManager.Instance.getDecoObjects().First(d => d.GetType() == typeof(Deco) && d.isAvailable()));
        ClickAt(Tile(2, 25));
        var bubble = Object.FindObjectOfType<Parkitect.UI.MessageBubble>();
        GameSession.CloseTool(builder);
        Assert.Empty(Near<Deco>(2, 25));
        Assert.Equal("This location is already occupied.", bubble.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }

    // J05 can't-build reasons
    [Fact]
    public void BuildingOnLandTheParkDoesNotOwnFailsWithTheReason()
    {
        var park = Park;
        var tile = park.getTerrain(9, 29);
        tile.Ownership = LandPatch.OwnershipState.NONE;
        var entry = GameSession.CatalogEntry<Parkitect.UI.ShopBuilderTab, Parkitect.UI.ShopBuilderEntry>("Shops", AssetManager.Instance.getShopObjects().First(s => s.isAvailable()));
        var builder = GameSession.Pick(entry);
        ClickAt(Tile(9, 29));
        var bubble = Object.FindObjectOfType<Parkitect.UI.MessageBubble>();
        Object.Destroy(builder.gameObject);
        entry.GetComponentInParent<Parkitect.UI.UIWindowFrame>(true).close();
        tile.Ownership = LandPatch.OwnershipState.OWNED;
        Assert.Empty(Near<Shop>(9, 29));
        Assert.Equal("The park does not own building rights for this location.", bubble.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }

    static Path PathAt(int x, int z) { return Park.blockData.getBlock(new Vector3(x + 0.5f, Tile(x, z).y, z + 0.5f)) as Path; }

    // drags the path from (10,13) west to (7,13) with the path tool
    static void DragPath()
    {
        var builder = GameSession.OpenTool<PathBuilder>("Paths");
        MouseAt(Tile(10, 13)); GameSession.Frames(3);
        Press(0, true);
        MouseAt(Tile(7, 13)); GameSession.Frames(3);
        Press(0, false);
        GameSession.CloseTool(builder);
    }

    // J06 paths
    [Fact]
    public void PathBuilderDragsConnectedPathTilesWestFromTheCrossPath()
    {
        var park = Park;
        DragPath();
        var west = park.blockData.getBlock(new Vector3(7.5f, Tile(7, 13).y, 13.5f)) as Path;
        Assert.NotNull(west);
        var joined = park.blockData.getBlock(new Vector3(10.5f, Tile(10, 13).y, 13.5f)) as Path;
        Assert.NotNull(joined);
        Assert.Contains(joined.findAdjacent(joined.centerPosition, park.blockData, false), n => n.block is Path && Mathf.FloorToInt(n.block.centerPosition.x) == 11);
    }

    // J07 path attachments
    [Fact]
    public void BenchIsAttachedToTheSideOfThePathUnderTheMouse()
    {
        if (PathAt(8, 13) == null) DragPath();
        // guests tire as they walk through their visit: some want a rest (RestingBehaviour: above 0.6); the bench is built then, so that no unhappy guest has wrecked it first
        GameSession.Frames(30000, () => Park.getGuests().Any(g => g.Tiredness > 0.6f));
        Assert.Contains(Park.getGuests(), g => g.Tiredness > 0.6f);
        var bench = AssetManager.Instance.getPathAttachmentObjects().OfType<Seating>().First();
        var builder = Pick(bench);
        ClickAt(Tile(8, 13) + new Vector3(0f, 0f, 0.3f));
        GameSession.CloseTool(builder);
        var built = Near<PathAttachment>(8, 13);
        Assert.NotEmpty(built);
        Assert.Contains(built[0], PathAt(8, 13).GetComponentsInChildren<PathAttachment>());
        // a text sign on the next tile, its text typed into its window
        builder = Pick(AssetManager.Instance.getPathAttachmentObjects().OfType<PathTextSign>().First());
        ClickAt(Tile(9, 13) + new Vector3(0f, 0f, -0.3f));
        GameSession.CloseTool(builder);
        var sign = Near<PathTextSign>(9, 13).Single();
        GameSession.ClickOn(sign);
        var window = GameSession.InfoWindow<Parkitect.UI.PathTextSignInfoWindow>(sign);
        GameSession.Type(window.transform.Find("textInput").GetComponent<UnityEngine.UI.InputField>(), "Exit");
        Assert.Equal("Exit", sign.text);
        GameSession.Press(window.GetComponentInChildren<Parkitect.UI.TextSymbolsPanel>().transform.Find("→").GetComponent<UnityEngine.UI.Button>()); // a symbol beside the field
        Assert.Equal("Exit→", sign.text);
        window.GetComponentInParent<Parkitect.UI.UIWindowFrame>().close();
        // a trash bin on the first tile, clicked on its top from above: its window opens
        builder = Pick(AssetManager.Instance.getPathAttachmentObjects().OfType<TrashBin>().First());
        ClickAt(Tile(7, 13) + new Vector3(0f, 0f, 0.3f));
        GameSession.CloseTool(builder);
        var bin = Near<TrashBin>(7, 13).Single();
        GameSession.ClickOn(bin);
        GameSession.InfoWindow<Parkitect.UI.TrashBinInfoWindow>(bin).GetComponentInParent<Parkitect.UI.UIWindowFrame>().close();
        GameSession.Frames(1);
        // tired guests sit down on a bench they pass (the test keeps them tired, so the first to pass it sits)
        System.Func<Guest> sitting = () => Park.getGuests().FirstOrDefault(g => g.SittingOn != null && g.SittingOn.transform.IsChildOf(built[0].transform));
        GameSession.Frames(30000, () => { foreach (var g in Park.getGuests()) g.Tiredness = Mathf.Max(g.Tiredness, 0.9f); return sitting() != null; });
        Assert.NotNull(sitting());
    }

    // J08 scenery
    [Fact]
    public void DecoAndFenceArePlacedOnTheLand()
    {
        var park = Park;
        var deco = AssetManager.Instance.getDecoObjects().First(d => d.GetType() == typeof(Deco) && d.isAvailable());
        var builder = Pick(deco);
        ClickAt(Tile(6, 20));
        GameSession.Frames(120, () => builder == null);
        GameSession.CloseTool(builder); // a scenery builder stays open for the next one: the player closes the catalog
        Assert.NotEmpty(Near<Deco>(6, 20));
        var fence = AssetManager.Instance.getDecoObjects().OfType<Fence>().First();
        builder = Pick(fence);
        MouseAt(Tile(6, 22) + new Vector3(0f, 0f, 0.3f)); GameSession.Frames(3); // the tiles' north edge
        Press(0, true);
        MouseAt(Tile(8, 22) + new Vector3(0f, 0f, 0.3f)); GameSession.Frames(3);
        Press(0, false);
        GameSession.CloseTool(builder);
        Assert.Equal(3, Object.FindObjectsOfType<Fence>().Count(f => !f.isPreview && f.transform.position.z == 23f && f.transform.position.x > 6f && f.transform.position.x < 9f));
        // the fence's ghost is sheared on a sloped edge (beside a lowered tile), flat on a flat one, and sheared again back on the slope
        GameSession.Terraform(1, 17, -300f);
        builder = Pick(fence);
        var flatMesh = fence.flatGO.GetComponent<MeshFilter>().sharedMesh;
        System.Func<Mesh[]> ghostMeshes = () => GameObject.Find("Ghost").GetComponentsInChildren<MeshFilter>().Select(m => m.sharedMesh).ToArray();
        MouseAt(Tile(2, 17) + new Vector3(0f, 0f, 0.3f)); GameSession.Frames(3);
        Assert.DoesNotContain(flatMesh, ghostMeshes());
        MouseAt(Tile(2, 14) + new Vector3(0f, 0f, 0.3f)); GameSession.Frames(3);
        Assert.Contains(flatMesh, ghostMeshes());
        MouseAt(Tile(2, 17) + new Vector3(0f, 0f, 0.3f)); GameSession.Frames(3);
        Assert.DoesNotContain(flatMesh, ghostMeshes());
        GameSession.CloseTool(builder);
        builder = Pick(AssetManager.Instance.getDecoObjects().OfType<Wall>().First(w => w.GetType() == typeof(Wall) && w.isAvailable()));
        ClickAt(Tile(4, 22));
        GameSession.Frames(120, () => builder == null);
        GameSession.CloseTool(builder);
        var wall = Near<Wall>(4, 22).Single();
        Assert.Single(Enumerable.Range(0, 4), side => park.walls.getWallsForSide(4, 22, side).Contains(wall)); // one side of its tile
        // a building part picked in the scenery window's structures tab stands on the edge of its tile nearest the mouse (the south one)
        var part = AssetManager.Instance.getStructureObjects().First();
        builder = GameSession.Pick(part);
        ClickAt(Tile(3, 19) + new Vector3(0f, 0f, -0.3f));
        GameSession.CloseTool(builder);
        var structure = Near<Structure>(3, 19).Single();
        Assert.Equal(part.getReferenceName(), structure.getReferenceName());
        Assert.Equal(new Vector3(3.5f, 19f), new Vector3(structure.transform.position.x, structure.transform.position.z));
    }
}
