using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests for saving and loading parks, blueprints, starting a new park and the load picker, each
/// run on the park GameSession holds.
/// </summary>
public class SavegameTests
{
    // the park as the player sees it: its name, money, every saved object by kind and place (a running ride's trains and cars and
    // what people hold by kind only: they move on in the frame the load ends, and a load sets each car behind its train), the guests, what they hold and their money;
    // not trash just dropped off the paths, which is gone in its first frame
    // trash off the paths, or still falling to its path (dropped by a guest carrying it too long as he reaches his tile on loading)
    static bool Loose(Vector3 at)
    {
        // The block under the point decides; where there is no block at all, the trash counts as
        // loose.
        var block = GameController.Instance.park.blockData.getBlock(at);
        // Trash more than 0.06 above the block's top is off it: on a top at y 1.00, trash at 1.07
        // is loose and trash at 1.05 lies on the path.
        return block == null || at.y > block.getTopSideY(at) + 0.06f;
    }

    /// <summary>
    /// The whole list is compared, so any object gained, lost or moved by a load fails the assert.
    /// </summary>
    static List<string> Snapshot()
    {
        var park = GameController.Instance.park;
        // Guests are listed below by name rather than by position. The sort keeps the comparison
        // independent of the order in which a load recreates objects.
        var list = GameController.Instance.getSerializedObjects().Where(o => o != null && o.canBeSerialized() && !(o is Person)
                && !(o is Trash && Loose(o.transform.position)))
            .Select(o => o.getReferenceName() + (o is Car || o is Train || o.GetComponentInParent<Person>(true) != null ? "" : " " + o.transform.position.ToString("F2")))
            .Concat(park.getGuests().Select(g => "guest " + g.getName() + string.Concat(g.getFromInventory<Item>().Where(i => i == null || i.canBeSerialized() && !(i is Trash t && t.hasBeenCarriedForTooLong(g))) // what he holds, on him (not trash he drops as he reaches his tile)
                .Select(i => i == null ? " (gone)" : " " + i.getReferenceName() + (i.transform.IsChildOf(g.transform) ? "" : " (off him)"))))).OrderBy(s => s).ToList();
        // the money less ride admissions: a guest who boards in the frame the load ends pays as in play
        float money = park.parkInfo.money - park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION));
        // The entry is inserted after sorting, so the park's name and money always come first.
        list.Insert(0, park.parkName + " " + money.ToString("F2"));
        return list;
    }

    // J12 save and load savegames (.park gzipped from the save window, plain .txt)
    [Fact]
    public void ASavedParkLoadsBackEqualInBothForms()
    {
        var park = GameSession.Park;
        // Waits up to 6000 frames for a first guest, so the snapshot holds guests and what they
        // carry.
        GameSession.Frames(6000, () => park.getGuestCount() > 0);
        // Books the difference so the money becomes exactly 31234: from 20000 it books 11234.
        park.parkInfo.moneyTransaction(31234f - park.parkInfo.money, MonthlyTransactions.Transaction.REWARD);
        GameSession.SaveFromOptions("saves-/test"); // the game pauses while the options menu is open; the name field drops the '/'
        // Taken after the options save, so the .park file and the snapshot describe the same
        // moment.
        var before = Snapshot();
        int date = ParkInfo.ParkTime;
        string packed = GameController.savegamesPath + "saves-test.park", plain = GameController.savegamesPath + "saves-test.txt";
        // The same park is written again as plain text, next to the packed file.
        GameController.Instance.saveGame(plain, false);
        // A gzip stream always begins with the bytes 1f 8b.
        Assert.Equal(new byte[] { 0x1f, 0x8b }, File.ReadAllBytes(packed).Take(2));
        Assert.StartsWith("{\"@type\":\"SavegameHeader\"", File.ReadAllText(plain));
        // as a savegame of an older build, the plain one holds ids of objects that were not saved (the guests' park tickets)
        File.WriteAllText(plain, File.ReadAllText(plain).Replace("\"inventory\":[]", "\"inventory\":[\"0\"]").Replace("\"inventory\":[\"", "\"inventory\":[\"0\",\""));

        // The plain file is loaded first. Both loads are compared with the one snapshot taken
        // before them.
        foreach (var file in new[] { plain, packed })
        {
            // The old park is read before the assignment, so the assert proves the load built a
            // new park. From here on, park refers to the new one.
            Assert.NotSame(park, park = GameSession.LoadFromOptions(file));
            Assert.Equal(before, Snapshot());
            // The clock may move one tick between the save and the load.
            Assert.InRange(ParkInfo.ParkTime, date, date + 1);
            // a loaded guest leaves the park, walks off the map at the spawn and is removed
            GameSession.Frames(600, () => park.getGuests().Any(g => g.currentBehaviour is RoamingBehaviour));
            var guest = park.getGuests().First(g => g.currentBehaviour is RoamingBehaviour);
            // A banned guest ends up LEFT_PARK, the walk out that the loaded guest must manage.
            guest.setIsBanned(true);
            // Allows up to 20000 frames for his walk to the spawn and his removal from the park's
            // people.
            GameSession.Frames(20000, () => !park.getPeople().Contains(guest));
            Assert.Equal(Guest.VisitingState.LEFT_PARK, guest.visitingState);
            Assert.DoesNotContain(guest, park.getPeople());
        }
    }

    // the camera looks down on the region x 21..29, z 7..13 so the mouse can point at its tiles
    static void MouseAt(int x, int z)
    {
        // Aims at the tile's centre at its highest terrain height, so the mouse lands on that
        // tile's ground.
        GameSession.Look(new Vector3(25f, 20f, 2f), new Vector3(25f, 3f, 10f), new Vector3(x + 0.5f, GameController.Instance.park.getTerrain(x, z).getHighestHeight(), z + 0.5f));
        GameSession.Frames(2);
    }

    /// <summary>
    /// Press and release each get a frame of their own. Either one can also be sent alone.
    /// </summary>
    static void Click(bool down, bool up) { if (down) { Input.SetMouseButton(0, true); GameSession.Frames(1); } if (up) { Input.SetMouseButton(0, false); GameSession.Frames(1); } }

    // a group of objects wherever it stands and however it is turned: each object as seen from each other one
    static List<string> Shape(IEnumerable<BuildableObject> objects)
    {
        var list = objects.ToList();
        // Offsets and turns are taken in a's own frame, so moving or turning the whole group
        // leaves the strings unchanged. For example, b one unit along a's x axis always reads
        // (1.00, 0.00, 0.00). Two objects give two lines, and the sort removes any dependence on
        // FindObjectsOfType order.
        return list.SelectMany(a => list.Where(b => b != a).Select(b => a.getReferenceName() + " > " + b.getReferenceName() + " "
            + (Quaternion.Inverse(a.transform.rotation) * (b.transform.position - a.transform.position)).ToString("F2") + " "
            + (Quaternion.Inverse(a.transform.rotation) * b.transform.rotation).eulerAngles.ToString("F0"))).OrderBy(s => s).ToList();
    }

    // J11 blueprints: select objects, save them as a PNG blueprint, build it again
    [Fact]
    public void SelectedObjectsBecomeABlueprintThatBuildsThemAgain()
    {
        var park = GameSession.Park;
        park.parkInfo.moneyTransaction(100000f, MonthlyTransactions.Transaction.REWARD);
        // Exactly the Deco type, not a subclass, and one the player can build now.
        var deco = AssetManager.Instance.getDecoObjects().First(d => d.GetType() == typeof(Deco) && d.isAvailable());
        foreach (var (x, z) in new[] { (22, 8), (23, 10) })
        {
            var builder = GameSession.Pick(deco);
            MouseAt(x, z);
            Click(true, true);
            // The builder counts as gone once Unity destroys it, within up to 120 frames.
            // CloseTool follows in case it stays open.
            GameSession.Frames(120, () => builder == null);
            GameSession.CloseTool(builder);
        }
        // The box x 21..25, z 7..12 holds the two clicked tiles. Previews are left out, and the
        // box stays clear of x 27, where the copies go.
        var originals = Object.FindObjectsOfType<Deco>().Where(d => !d.isPreview && d.transform.position.x > 21f && d.transform.position.x < 25f && d.transform.position.z > 7f && d.transform.position.z < 12f).Cast<BuildableObject>().ToList();
        Assert.Equal(2, originals.Count);

        var blueprints = GameSession.OpenFromMenu("Blueprints");
        var panel = GameSession.OpenTab<BlueprintCreationPanel>(blueprints);
        GameSession.Press(panel.individualSelectionToggle);
        foreach (var (x, z) in new[] { (22, 8), (23, 10) }) // a click on each object picks it (the camera over it, clear of the panel)
        {
            GameSession.MouseOver(x + 0.5f, z + 0.5f); GameSession.Frames(2);
            Click(true, true);
        }
        Assert.True(panel.createButton.interactable);
        GameSession.Press(panel.createButton);
        // The newest window holding a SaveBlueprintWindow is the one the create button opened.
        var window = UIWindowsController.Instance.getWindows().Select(w => w.GetComponentInChildren<SaveBlueprintWindow>(true)).Last(w => w != null);
        GameSession.Frames(1);
        GameSession.Type(window.transform.Find("filenameInput").GetComponent<InputField>(), "saves-blueprint");
        GameSession.Press(window.transform.Find("saveButton").GetComponent<Button>());
        string file = GameController.blueprintsPath + "saves-blueprint.png";
        // Every PNG file starts with the bytes 89 'P' 'N' 'G'.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
        var listed = BlueprintManager.Instance.getAllBlueprints().Single(b => b.path == file);
        Assert.Equal("saves-blueprint", listed.blueprintHeader.name);

        var entry = GameSession.OpenTab<BlueprintBuildingPanel>(blueprints).GetComponentsInChildren<BlueprintBuilderEntry>().Single(e => e.getObject().path == file);
        GameSession.Press(entry.button);
        var blueprintBuilder = Object.FindObjectOfType<BlueprintBuilder>();
        // Built east of x 25, so the copies and the originals fall in separate boxes.
        MouseAt(27, 11);
        Click(true, true);
        GameSession.Frames(120, () => blueprintBuilder == null);
        blueprints.GetComponentInParent<UIWindowFrame>().close();
        var copies = Object.FindObjectsOfType<Deco>().Where(d => !d.isPreview && d.transform.position.x > 25f && d.transform.position.z > 7f && d.transform.position.z < 14f).Cast<BuildableObject>().ToList();
        // Shape compares only places and turns relative to each other, so the copies may stand
        // anywhere.
        Assert.Equal(Shape(originals), Shape(copies));
    }

    // J13 start a new park from the new game window (the title's Start); the park played before is loaded back afterwards
    [Fact]
    public void TheNewGameWindowStartsTheChosenScenario()
    {
        var park = GameSession.Park;
        string kept = GameController.savegamesPath + "saves-kept.park";
        // Saved before the new park replaces this one; ContinueFromTitle brings it back at the
        // end.
        GameController.Instance.saveGame(kept, false);
        // Taken after the save, so it matches what the kept file holds.
        var before = Snapshot();
        var started = GameSession.StartFromTitle(GameController.builtInScenariosPath + "/Sandbox small.scenario", false);
        Assert.Equal("Sandbox small", started.parkName);
        Assert.False(started.isSandbox);
        Assert.Equal(0, started.getGuestCount());
        // A park started from a scenario has no loaded savegame path.
        Assert.Null(GameController.Instance.loadedSavegamePath);

        GameSession.ContinueFromTitle(kept);
        // Continuing must restore the exact park the kept file was saved from.
        Assert.Equal(before, Snapshot());
    }

    // J12 the load picker refuses files that are no savegames (with the game's warning) and savegames of a newer version
    [Fact]
    public void ThePickerRefusesFilesThatAreNoSavegames()
    {
        var park = GameSession.Park;
        string notASave = GameController.savegamesPath + "saves-notes.txt", newer = GameController.savegamesPath + "saves-newer.txt";
        File.WriteAllText(notASave, "shopping list: popcorn, balloons\n");
        // A well-formed header whose versions are newer than the game's.
        File.WriteAllText(newer, "{\"@type\":\"SavegameHeader\",\"name\":\"Future park\",\"savegameVersion\":99,\"gameVersion\":99}\n");
        var warnings = new List<string>();
        // Every log message is collected, whatever its type, so the game's warning can be found.
        Application.LogCallback log = (message, trace, type) => warnings.Add(message);
        Application.logMessageReceived += log;
        // Rebuilds the file list from disk. The finally unhooks the log and removes both files
        // even when the scan throws.
        try { SavegameManager.Savegames.updateCache(); }
        finally { Application.logMessageReceived -= log; File.Delete(notASave); File.Delete(newer); }
        // Neither refused file appears in the picker's list.
        Assert.DoesNotContain(SavegameManager.Savegames.getFiles(), f => f.path == notASave || f.path == newer);
        Assert.Contains(warnings, w => w.Contains("Might not be a savegame at all?"));
    }
}
