using System.Linq;
using UnityEngine;
using Xunit;

// Staff jobs J28-J29 in the region x 10..19, z 22..29, on a staff path at x=11, z 23..27 apart from the park's paths.
public class StaffJobTests
{
    static Park Park { get { return GameSession.Park; } }

    /// <summary>
    /// Every tile is taken at the park's land height, not at its terrain.
    /// </summary>
    static Vector3 Tile(int x, int z) { return new Vector3(x + 0.5f, Park.landHeight, z + 0.5f); }

    static T Place<T>(Prefabs prefab, Vector3 position, Quaternion rotation) where T : SerializedMonoBehaviour
    {
        // Placed straight from the prefab with no builder or tool. Initialize runs right after,
        // before anything uses the object.
        var o = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<T>(prefab, position, rotation);
        o.Initialize();
        return o;
    }

    static Path PathAt(int x, int z)
    {
        // An existing path is reused, so repeated calls from both tests keep one path per tile.
        return Park.blockData.getBlock(Tile(x, z)) as Path ?? Place<Path>(Prefabs.Path, Tile(x, z), Quaternion.identity);
    }

    /// <summary>
    /// Five tiles at x 11, from z 23 to 27.
    /// </summary>
    static void StaffPath() { for (int z = 23; z <= 27; z++) PathAt(11, z); }

    // the camera looks down on a tile and the player clicks it
    static void Click(Vector3 world)
    {
        // The camera sits 12 above and 8 back along -z, looking at the tile.
        GameSession.Look(world + new Vector3(0, 12, -8), world, world);
        GameSession.Frames(2);
        Input.SetMouseButton(0, true); GameSession.Frames(1); Input.SetMouseButton(0, false);
        GameSession.Frames(1);
    }

    /// <summary>
    /// Shared by both tests, so the janitor is hired only once.
    /// </summary>
    static Janitor janitor;

    // a janitor hired in the staff tab, picked up with the pick-up tool and dropped on the staff path (once for both tests)
    static Janitor Janitor()
    {
        // Reused only while he is still on the staff; otherwise a new one is hired.
        if (janitor != null && Park.getEmployees().Contains(janitor)) return janitor;
        // The click drops him on the staff path at 11,26.
        return janitor = GameSession.Hire<Parkitect.UI.JanitorManagementTab, Janitor>(() => Click(Tile(11, 26)));
    }

    // J28 staff jobs via the job agency
    [Fact]
    public void AJanitorTakesTheCleanToiletJobButNotOneHeCannotReach()
    {
        StaffPath();
        // Placed beside path tile 11,24 and turned to face -x, towards the path.
        var toilet = Place<Toilet>(Prefabs.Toilets, Tile(12, 24), Quaternion.LookRotation(Vector3.left));
        // A path tile of its own, not joined to the staff path, puts the second toilet out of his
        // reach.
        PathAt(16, 28);
        var apart = Place<Toilet>(Prefabs.Toilets, Tile(17, 28), Quaternion.LookRotation(Vector3.left));
        var janitor = Janitor();
        // Soiling posts a clean job for each toilet, and the jobs are found below by their toilet.
        toilet.soil(80f);
        apart.soil(80f);
        var job = Park.jobAgency.findJob<CleanToiletJob>(j => j.toilet == toilet);
        var unreachable = Park.jobAgency.findJob<CleanToiletJob>(j => j.toilet == apart);
        Assert.Equal(Job.State.WAITING, job.state);
        // Waits for both: he works the reachable job, and the other goes on cooldown.
        GameSession.Frames(600, () => job.state == Job.State.ACTIVE && unreachable.isOnCooldown());
        Assert.True(unreachable.isOnCooldown());
        Assert.Same(janitor, job.assignedTo);
        var window = GameSession.OpenFromMenu<Parkitect.UI.StaffManagementWindow>(); // the staff window's jobs tab lists the job; a click on it follows the janitor
        var jobs = GameSession.OpenTab<Parkitect.UI.JobsTab>(window);
        // The entry keeps its job in a private field, read by reflection.
        System.Func<Parkitect.UI.JobEntry, object> jobOf = e => typeof(Parkitect.UI.JobEntry).GetField("job", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(e);
        var entry = jobs.GetComponentsInChildren<Parkitect.UI.JobEntry>().Single(e => jobOf(e) == job);
        Assert.Contains(jobs.GetComponentsInChildren<Parkitect.UI.JobEntry>(), e => jobOf(e) == unreachable); // and the job no one has taken
        Assert.Equal(job.getDescription(), entry.transform.Find("jobDescriptionText").GetComponent<UnityEngine.UI.Text>().text);
        GameSession.Press(entry.transform.Find("jobEntryButton").GetComponent<UnityEngine.UI.Button>());
        Assert.Same(janitor.gameObject, GameController.Instance.cameraController.lockedOnto);
        // Released so the camera does not stay on him in later tests.
        GameController.Instance.cameraController.lockOnto(null);
        window.windowFrame.close();
        // Up to 3000 frames for him to walk there and scrub.
        GameSession.Frames(3000, () => toilet.isCleaned());
        Assert.True(toilet.isCleaned());
        Assert.True(janitor.toiletsScrubbed > 0);
        Assert.False(job.isValid());
        // The unreachable job returns to waiting, still untaken, and its toilet stays dirty.
        Assert.Equal(Job.State.WAITING, unreachable.state);
        Assert.True(apart.requiresCleaning());
    }

    // J29 litter and trash disposal (J48 the flies of a full bin)
    [Fact]
    public void AJanitorSweepsTrashEmptiesTheBinAndHaulsTheBagToTheDump()
    {
        StaffPath();
        var path = PathAt(11, 25);
        var vomit = Place<Vomit>(Prefabs.Vomit1, Tile(11, 25), Quaternion.identity);
        // Placed half a unit above the path tile the vomit is on.
        var trash = Place<Trash>(Prefabs.PopCanTrash, Tile(11, 25) + Vector3.up * 0.5f, Quaternion.identity);
        // Up to 120 frames until the mess makes the path dirty.
        GameSession.Frames(120, () => path.isDirty());
        Assert.True(path.dirtCount > 0);
        var janitor = Janitor();
        GameSession.Frames(3000, () => vomit == null && trash == null);
        Assert.True(vomit == null && trash == null);
        Assert.False(path.isDirty());

        // Money is raised to at least 10000 before the bin is bought.
        Park.parkInfo.setMoney(Mathf.Max(Park.parkInfo.money, 10000f));
        var builder = GameSession.Pick(Prefabs.TrashBinGeneric1);
        TrashBin bin = null;
        // The builder reports the built bin; bin stays null until then.
        builder.OnBuilt += b => bin = (TrashBin)b;
        GameSession.Frames(2);
        Click(Tile(11, 24));
        GameSession.CloseTool(builder);
        Assert.Contains(Park.trashBagReceivers, r => r is TrashDump); // the shipped park's dump by its entrance path, apart from the staff path
        // A dump at the staff path's far end, one tile past z 27.
        var dump = Place<TrashDump>(Prefabs.TrashDumpStandalone, Tile(11, 28), Quaternion.identity);
        while (!bin.requiresEmptying()) bin.addTrash((Trash)AssetManager.Instance.getPrefab(Prefabs.PopCanTrash));
        // The loop stops at requiresEmptying, by which point the bin is at least 80% full.
        Assert.True(bin.getFillPercentage() >= 0.8f);
        var flies = Object.FindObjectsOfType<FlySwarm>().Single(f => Vector3.Distance(f.transform.position, bin.transform.position) < 1f); // J48: flies swarm over the full bin
        Assert.InRange(flies.GetComponentsInChildren<Fly>().Length, 3, 6);
        var fly = flies.GetComponentInChildren<Fly>();
        var at = fly.transform.position;
        GameSession.Frames(3);
        Assert.NotEqual(at, fly.transform.position); // and circle it
        // Bags that already exist, so the new bag can be told apart by Except.
        var bags = Object.FindObjectsOfType<TrashBag>();
        TrashBag bag = null;
        GameSession.Frames(3000, () => (bag = Object.FindObjectsOfType<TrashBag>().Except(bags).FirstOrDefault()) != null);
        Assert.NotNull(bag);
        // Contents drop to zero once the janitor has bagged them.
        Assert.Equal(0f, bin.Contents);
        GameSession.Frames(1500, () => flies == null); // and leave the emptied one
        Assert.True(flies == null);
        Assert.True(janitor.trashBinsEmptied > 0);
        // The bag's transport job ends once it is delivered.
        GameSession.Frames(3000, () => !bag.transportJob.isValid());
        Assert.False(bag.transportJob.isValid());
        // The bag lies on the dump placed above.
        Assert.Same(dump, Park.blockData.getBlock(bag.transform.position));
    }
}
