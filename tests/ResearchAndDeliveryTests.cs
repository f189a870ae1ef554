using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

// Research and deliveries (J31, J38) in the region x 0..5, z 7..11, on a path along z=12 from x=1 to x=5.
public class ResearchAndDeliveryTests
{
    public ResearchAndDeliveryTests(ITestOutputHelper o) { }

    static Park Park { get { return GameSession.Park; } }

    /// <summary>
    /// Tile (x, z) maps to the centre of that tile at land height, e.g. (3, 12) gives (3.5,
    /// landHeight, 12.5).
    /// </summary>
    static Vector3 Tile(int x, int z) { return new Vector3(x + 0.5f, Park.landHeight, z + 0.5f); }

    /// <summary>
    /// camX is shared by all tests in this class. A test that moves it sets it back to 3 in its
    /// finally block, so the next test's Hover looks at its own region.
    /// </summary>
    static float camX = 3f;

    // the camera looks down on the region so the mouse can point at a tile

    static void Hover(int x, int z)
    {
        // The camera sits at (camX, 20, 0) and looks down toward (camX, 0, 10), across the region,
        // while the mouse points at the tile's centre.
        GameSession.Look(new Vector3(camX, 20f, 0f), new Vector3(camX, 0f, 10f), Tile(x, z));
        GameSession.Frames(3);
    }

    // the person the pick-up tool holds is dropped on a tile with a click
    static void Drop(int x, int z)
    {
        Hover(x, z);
        // Press and release fall on separate frames, so the tool sees the button go down and then
        // come up.
        Input.SetMouseButton(0, true); GameSession.Frames(1); Input.SetMouseButton(0, false); GameSession.Frames(1);
    }

    /// <summary>
    /// Build receives this class's Hover, so the builder aims the mouse through this class's
    /// camera.
    /// </summary>
    static List<BuildableObject> Build(Builder builder, (int x, int z) from, (int x, int z) to) { return GameSession.Build(builder, from, to, Hover); }

    static Builder Pick(Prefabs item) { return GameSession.Pick(item); }

    // J31 utility buildings and deliveries (the deliveries pad route): the scenario author places the stand-alone deliveries
    // pad with the editor's utility tab and saves the scenario while it still drops into place; in the game played from
    // it an order goes onto the pad and a handyman carries it to the shop
    [Fact]
    public void HandymanCarriesTheOrderedCrateFromTheDeliveriesPadToTheShop()
    {
        // The current park is saved first, so the finally block can load it back after the
        // scenario game.
        string kept = GameController.savegamesPath + "deliveries-kept.park", path = GameController.scenariosPath + "Deliveries pad.scenario";
        GameController.Instance.saveGame(kept, false);
        GameSession.OpenScenarioEditor();
        GameSession.LoadFromOptions(GameController.builtInScenariosPath + "/Sandbox small.scenario");
        var tab = GameSession.OpenTool<UtilityBuildingBuilderTab>("UtilityBuildingBuilderWindow");
        // The deliveries pad is one tile at (1, 11), beside the path that is built later along
        // z=12.
        Build(GameSession.Pick(tab.GetComponentsInChildren<UIItemEntry>().Single(e => e.item is DeliveriesPad)), (1, 11), (1, 11));
        GameSession.SaveFromOptions("Deliveries pad");
        var park = GameSession.StartFromTitle(path, true);
        try
        {
            var pad = park.deliveriesPads.Single();
            Assert.StartsWith(nameof(Prefabs.DeliveriesPadStandalone), pad.name);
            Assert.Equal(park.landHeight, pad.transform.position.y); // where it landed
            // This is enough money to build the path and the shop and to hire the handyman.
            park.parkInfo.setMoney(100000f);
            Build(GameSession.OpenTool<PathBuilder>("Paths"), (5, 12), (1, 12));
            // The handyman is dropped onto the new path at (3, 12), between the pad and the shop.
            var handyman = GameSession.Hire<HandymanManagementTab, Handyman>(() => Drop(3, 12));
            // Building the shop orders its ingredient, and the order appears as a crate on the pad
            // addressed to this shop.
            var shop = (ProductShop)Build(Pick(Prefabs.PretzelStall), (4, 11), (4, 11)).Single();
            var flour = shop.products.Single().ingredients.Single().resource;
            var crate = pad.getDeliveries().Single();
            Assert.Same(shop, crate.deliverTo);
            Assert.Equal(0f, shop.stock.getAmount(flour));
            Assert.NotNull(crate.deliveryJob);
            // The wait needs both the stock and the handyman's count, so the asserts below read a
            // finished delivery.
            GameSession.Frames(10000, () => shop.stock.getAmount(flour) > 0 && handyman.cratesDelivered > 0);
            // One crate fills the shop with 100 units of flour.
            Assert.Equal(100f, shop.stock.getAmount(flour));
            Assert.Empty(pad.getDeliveries());
            Assert.Equal(1, handyman.cratesDelivered);
        }
        finally
        {
            GameSession.LoadFromOptions(kept); // the park played before
            // The scenario file is unregistered and deleted, so a later run can save under the
            // same name again.
            SavegameManager.Scenarios.unregisterFile(path);
            System.IO.File.Delete(path);
        }
    }

    // J31 utility buildings and deliveries (the depot route): the player builds a depot, joins it by a transport path to the
    // scenario author's deliveries building and connects the shop; crates go to the depot and a handyman carries them on
    [Fact]
    public void DeliveriesBuildingSendsTheCrateToTheDepotWhereAHandymanPicksItUp()
    {
        var park = Park;
        park.parkInfo.setMoney(100000f);
        // camX moves to 25 so Hover looks at this test's region around x 22..27.
        camX = 25f;
        // The deliveries building is placed straight from its prefab at (23.5, 5.5), facing -z,
        // the way a scenario author would place it.
        var db = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<DeliveriesBuilding>(Prefabs.DeliveriesBuilding, new Vector3(23.5f, park.landHeight, 5.5f), Quaternion.LookRotation(Vector3.back));
        // No builder places it, so the test initializes it itself.
        db.Initialize();
        // Everything built goes into this list, so the finally block removes it from the shared
        // park even when an assert fails.
        var built = Build(GameSession.OpenTool<PathBuilder>("Paths"), (27, 12), (22, 12));
        try
        {
            Hover(27, 9); // the mouse where the depot goes as it is picked (its ghost turns to face a path it starts beside)
            var depot = (Depot)Build(Pick(Prefabs.Depot), (27, 9), (27, 9)).Single();
            built.Add(depot);
            // The depot stands on (27, 9), and its entrance lies at (27.5, 11.5), beside the path
            // on z=12.
            Assert.Equal(new Vector3(27.5f, park.landHeight, 11.5f), depot.entrance.centerPosition);
            var transport = Build(GameSession.OpenTool<TransportSystemBuilder>("UtilityBuildingBuilderWindow"), (25, 8), (25, 6));
            built.AddRange(transport);
            // A drag from z 8 to z 6 covers three tiles and so builds three transport pieces.
            Assert.Equal(3, transport.Count);
            var handyman = GameSession.Hire<HandymanManagementTab, Handyman>(() => Drop(24, 12));
            var shop = (ProductShop)Build(Pick(Prefabs.PretzelStall), (23, 11), (23, 11)).Single();
            built.Add(shop);
            var flour = shop.products.Single().ingredients.Single().resource;
            var crate = db.GetComponentInChildren<DeliveriesPad>().getDeliveries().Single();
            shop.setDepot(depot); // what the depot window's connected shops panel does for the player's pick
            // Once the shop is connected, the crate on the deliveries building goes to the depot's
            // platform, and it is the same crate object.
            Assert.Same(crate, depot.deliveriesPlatform.getDeliveries().Single());
            Assert.Equal(0f, shop.stock.getAmount(flour));
            GameSession.Frames(10000, () => shop.stock.getAmount(flour) > 0 && handyman.cratesDelivered > 0);
            Assert.Equal(100f, shop.stock.getAmount(flour));
            Assert.Empty(depot.deliveriesPlatform.getDeliveries());
            Assert.Equal(1, handyman.cratesDelivered);
            // The handyman is not in the built list, so he is removed here.
            handyman.Kill();
        }
        finally
        {
            camX = 3f;
            // Unity's null check skips objects that have already been destroyed.
            foreach (var b in built) if (b != null) b.Kill();
            db.Kill();
        }
    }

    // J31 staff rooms: a worn-out janitor walks into the staff room by the cross path, rests and comes out fit for jobs
    [Fact]
    public void AWornOutJanitorRestsInTheStaffRoom()
    {
        var park = Park;
        park.parkInfo.setMoney(100000f);
        // camX moves to 12 for the staff room region, and the finally block sets it back.
        camX = 12f;
        try
        {
            Hover(12, 10); // the mouse where the room goes as it is picked, as for the depot
            var builder = Pick(Prefabs.StaffRoom);
            var built = new List<BuildableObject>();
            builder.OnBuilt += b => built.Add(b);
            // dragged toward the path at z=12, the room faces it; beside two paths its ghost faces one and the other by turns,
            // and a drag that turns it builds nothing, so the player drags again
            for (int i = 0; i < 4 && built.Count == 0; i++)
            {
                Hover(12, 10); GameSession.Frames(1 + i % 2);
                Input.SetMouseButton(0, true); GameSession.Frames(1);
                Hover(12, 12); GameSession.Frames(1);
                Input.SetMouseButton(0, false); GameSession.Frames(2);
            }
            GameSession.CloseTool(builder);
            var room = (StaffRoom)built.Single();
            // The janitor is dropped at (14, 13) on the cross path, away from the room.
            var janitor = GameSession.Hire<JanitorManagementTab, Janitor>(() => Drop(14, 13));
            janitor.Tiredness = 1f; // as after a long day's walking
            // At full tiredness the janitor takes no jobs until he has rested.
            Assert.False(janitor.canWorkOnJob());
            GameSession.Frames(600, () => room.staffInsideCount > 0);
            Assert.IsType<TakeBreakBehaviour>(janitor.currentBehaviour);
            // staffServedCount rises once the rest has ended and the janitor has left the room.
            GameSession.Frames(3000, () => room.staffServedCount > 0);
            Assert.Equal(0, room.staffInsideCount);
            Assert.True(janitor.canWorkOnJob());
            janitor.Kill();
            room.Kill();
        }
        finally { camX = 3f; }
    }

    // the scenario author opens the shipped scenario in the editor, locks an item in the editor window's research tab and
    // saves the scenario under a name of its own: its path
    static string LockInEditor(string referenceName)
    {
        GameSession.OpenScenarioEditor();
        GameSession.LoadFromOptions(GameController.builtInScenariosPath + "/Sandbox small.scenario");
        var window = GameSession.OpenFromMenu("ScenarioEditorWindow");
        var entry = GameSession.OpenTab<ResearchEditorTab>(window).GetComponentsInChildren<ResearchRuleEntry>().First(e => e.getObject().referenceName == referenceName);
        // Pressing the entry's toggle locks the item for the saved scenario.
        GameSession.Press(entry.transform.Find("lockedToggle").GetComponent<Toggle>());
        window.GetComponentInParent<UIWindowFrame>().close();
        // The name must match the file name that the next line returns.
        GameSession.SaveFromOptions("Research locked");
        return GameController.scenariosPath + "Research locked.scenario";
    }

    /// <summary>
    /// This is the research spending summed over every month's transactions. Costs are recorded as
    /// negatives, so after a team uses 500 the sum drops by 500.
    /// </summary>
    static float Research(Park park) { return park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(MonthlyTransactions.Transaction.RESEARCH)); }

    // J38 research
    [Fact]
    public void ResearchTeamHiredInTheResearchTabUnlocksTheLockedShop()
    {
        string kept = GameController.savegamesPath + "research-kept.park";
        GameController.Instance.saveGame(kept, false);
        var balloons = (Shop)AssetManager.Instance.getPrefab(Prefabs.BalloonShop);
        // The balloon shop is locked in the scenario, so only research can unlock it.
        string item = balloons.getResearchReferenceName(), path = LockInEditor(item);
        var park = GameSession.StartFromTitle(path, false); // the scenario played as a new game, not in sandbox mode
        var research = park.scenario.research;
        try
        {
            Assert.False(research.isUnlocked(item));
            Assert.False(balloons.isAvailable());
            park.parkInfo.setMoney(100000f);
            // The research total is read before hiring, so only this team's spending is compared
            // at the end.
            float spent = Research(park);
            var window = GameSession.OpenFromMenu<ParkFinanceWindow>();
            GameSession.Frames(1);
            var tab = GameSession.OpenTab<ResearchTab>(window);
            var dropdown = tab.GetComponentInChildren<Dropdown>();
            // The dropdown is matched by the shops category's display name, not by its position.
            dropdown.value = dropdown.options.FindIndex(c => c.text == research.getCategory(ResearchCategoryType.SHOPS).name);
            tab.GetComponentInChildren<Slider>().value = ResearchTeam.BUDGET_MAX;
            GameSession.Press(tab.transform.Find("hireButton").GetComponent<Button>());
            var team = research.getTeams().Single();
            Assert.Equal(ResearchCategoryType.SHOPS, team.categoryType);
            // With one team hired, no further team can be added here.
            Assert.False(research.canAddNewTeam);
            window.windowFrame.close();
            GameSession.Press(KeyCode.Alpha3); // the fastest speed
            GameSession.Frames(3000, () => team.getState() == ResearchTeam.State.IN_RESEARCH);
            Assert.Equal(item, team.researchItem.referenceName);
            GameSession.Frames(600);
            // After 600 more frames the research is partway, neither at its start nor at its end.
            Assert.InRange(team.getProgress(), 0.01f, 0.99f);
            GameSession.Frames(30000, () => research.isUnlocked(item)); // a failed try (5%) is cleaned up and tried again
            Assert.True(research.isUnlocked(item));
            Assert.True(balloons.isAvailable());
            Assert.True(team.budgetUsed > 0);
            // The park's research total fell by exactly what the team used, e.g. -200 before and
            // 300 used gives -500.
            Assert.Equal(spent - team.budgetUsed, Research(park), 0.01);
            var entry = GameSession.OpenTab<ResearchTab>(GameSession.OpenFromMenu<ParkFinanceWindow>()).GetComponentInChildren<ResearchTeamEntry>(); // the team's entry in the tab
            var aim = entry.transform.Find("researchAimDropdown").GetComponent<Dropdown>(); // its aim changed to the next category
            // This moves to the next option, wrapping from the last back to 0.
            aim.value = (aim.value + 1) % aim.options.Count;
            // The dropdown's options follow the order of getCategories().
            Assert.Equal(research.getCategories()[aim.value].categoryType, team.categoryType);
            Assert.NotEqual(ResearchCategoryType.SHOPS, team.categoryType);
            GameSession.Press(entry.transform.Find("fireButton").GetComponent<Button>());
            // Firing asks for confirmation first.
            GameSession.Confirm();
            Assert.Empty(research.getTeams());
        }
        finally
        {
            // Speed is set back from the fastest, so later tests run at speed 1.
            GameSession.Press(KeyCode.Alpha1);
            GameSession.LoadFromOptions(kept); // the park played before
            SavegameManager.Scenarios.unregisterFile(path);
            System.IO.File.Delete(path);
        }
    }
}
