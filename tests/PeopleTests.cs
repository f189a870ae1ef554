using System.Linq;
using Parkitect.UI;
using UnityEngine;
using Xunit;

// Guests and staff jobs J22-J29, in the region x 10..19, z 14..29 (paths north of the cross path at z=13).
public class PeopleTests
{
    static Park Park { get { return GameSession.Park; } }

    // a guest walking around inside the park with nothing planned
    static Guest GuestInPark()
    {
        Guest guest = null;
        // The guest must be in the park with no long-term plan, roaming and not banned. No other
        // person may be within one unit of him, so a click lands on him.
        GameSession.Frames(30000, () => (guest = Park.getGuests().FirstOrDefault(g => g.visitingState == Guest.VisitingState.IN_PARK
            && g.longTermPlan == null && g.currentBehaviour is RoamingBehaviour && !g.isBanned // no one beside him takes a click on him
            && Object.FindObjectsOfType<Person>().All(p => p == g || Vector3.Distance(p.transform.position, g.transform.position) > 1f))) != null);
        Assert.NotNull(guest);
        return guest;
    }

    /// <summary>
    /// The centre of a tile at ground height. Tile(12, 16) is (12.5, landHeight, 16.5).
    /// </summary>
    static Vector3 Tile(int x, int z) { return new Vector3(x + 0.5f, Park.landHeight, z + 0.5f); }

    // a path tile placed as the builders place it
    static Path PathAt(int x, int z)
    {
        // An existing path is reused, so tests can lay the same tiles more than once.
        var block = Park.blockData.getBlock(Tile(x, z)) as Path;
        if (block != null) return block;
        var path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path, Tile(x, z), Quaternion.identity);
        path.Initialize();
        return path;
    }

    // the player picks the guest up with the pick-up button of the guest's window and clicks on a tile to drop them there
    static void DropAt(Guest guest, int x, int z)
    {
        GameSession.ClickOn(guest);
        var window = GameSession.InfoWindow<GuestInfoWindow>(guest);
        GameSession.Press(window.GetComponentInChildren<GuestInfoTab>().transform.Find("pickUp").GetComponent<UnityEngine.UI.Button>());
        // The window is closed so it does not cover the tile the click goes to.
        window.windowFrame.close();
        // The camera is placed 20 up and 7 south of the tile and looks at its centre.
        GameSession.Look(new Vector3(x + 0.5f, 20f, z - 7f), Tile(x, z), Tile(x, z));
        GameSession.Frames(2);
        // The button is held down for one frame, then released: a single click.
        Input.SetMouseButton(0, true); GameSession.Frames(1); Input.SetMouseButton(0, false);
        GameSession.Frames(1);
    }

    // J22 guests choose plans; needs change
    [Fact]
    public void HungryGuestLooksForFoodAndABannedGuestLeavesThePark()
    {
        var guest = Park.spawnGuest(); // a new guest on his way in: no plan, no cooldowns yet
        GameSession.Frames(2);
        // Hunger is full and every other need is empty, so food is the need that drives his plan.
        guest.Hunger = 1f; guest.Thirst = 0f; guest.ToiletUrgency = 0f; guest.Happiness = 0.8f; guest.Money = 50f;
        GameSession.Frames(120);
        Assert.True(guest.Thirst > 0f);
        Assert.True(guest.Happiness < 0.8f);
        bool pickedFood = false;
        GameSession.Frames(5000, () =>
        {
            // The plan is only triggered once he is in the park. Before that he is still on his
            // way in.
            if (guest.visitingState == Guest.VisitingState.IN_PARK) guest.triggerLongTermPlan();
            pickedFood |= guest.longTermPlan is GetFoodPlan;
            // A food plan or a thought about wanting food both count, whichever comes first.
            return pickedFood || guest.thoughts.Any(t => t.text.Contains("something to eat"));
        });
        Assert.True(pickedFood || guest.thoughts.Any(t => t.text.Contains("something to eat")));
        guest.setIsBanned(true);
        // Banning sets a leave-park plan at once.
        Assert.IsType<LeaveParkPlan>(guest.longTermPlan);
        GameSession.Frames(15000, () => !Park.getPeople().Contains(guest)); // he walks off the park to the spawn and is removed there
        Assert.Equal(Guest.VisitingState.LEFT_PARK, guest.visitingState);
        Assert.Contains(guest.experienceLog.getExperiences(), e => e is LeftParkExperience);
        Assert.DoesNotContain(guest, Park.getPeople());
    }

    // J24 walk and path-find
    [Fact]
    public void GuestFindsABlockPathAndWalksItButNotToAnUnconnectedPath()
    {
        // Tiles 14 to 17 at x = 12 join the cross path at z = 13.
        for (int z = 14; z <= 17; z++) PathAt(12, z);
        // Nothing connects this tile to the park's paths.
        var island = PathAt(17, 22);
        var guest = GuestInPark();
        foreach (var plan in new[] { Person.COOLDOWN_GET_MONEY, Person.COOLDOWN_GO_TO_TOILET, Person.COOLDOWN_GET_FOOD, Person.COOLDOWN_GO_ON_ATTRACTION, Person.COOLDOWN_LEAVE_PARK })
            guest.setCooldownOn(plan, 100000); // no plan of his own takes him off the walk
        var go = guest.getBehaviour<GoToLocationBehaviour>();
        go.targetPosition = Tile(12, 17);
        guest.changeBehaviour(go);
        bool reached = false;
        go.addOnReachedLocationHandler(p => reached = true);
        GameSession.Frames(3000, () => reached);
        Assert.True(reached);
        // PathAt returns the block already laid there, so Same compares it with the tile he stands
        // on.
        Assert.Same(PathAt(12, 17), guest.currentBlock);

        guest.changeBehaviour(guest.getBehaviour<RoamingBehaviour>()); // a new walk, not the one just finished
        go = guest.getBehaviour<GoToLocationBehaviour>();
        go.targetPosition = island.centerPosition;
        guest.changeBehaviour(go);
        bool cantReach = false;
        go.addOnCantReachLocationHandler(() => cantReach = true);
        GameSession.Frames(3000, () => cantReach);
        Assert.True(cantReach);
        Assert.Same(PathAt(12, 17), guest.currentBlock); // no path, no walk
    }

    // J25 person appearance
    [Fact]
    public void GuestBodyIsStitchedWithHairAndAFaceAndTheHeadLooksAround()
    {
        var guest = GuestInPark();
        var body = Assert.IsType<SkinnedMeshRenderer>(guest.bodyRenderer);
        Assert.NotNull(body.sharedMesh);
        Assert.True(guest.head.childCount > 0);
        guest.Happiness = 1f; guest.Nausea = 0f;
        GameSession.Frames(30);
        var faces = ScriptableSingleton<PeopleFaceMaterialManager>.Instance.mouthMaterials;
        // Full happiness with no nausea gives the VERY_HAPPY mouth. The enum value is the index
        // into the materials.
        Assert.Same(faces[(int)PeopleFaceMaterialManager.MouthType.VERY_HAPPY], guest.mouthRenderer.sharedMaterial);
        guest.startHeadLook();
        GameSession.Frames(30);
        Assert.NotNull(guest.head.GetComponent<HeadLook>());
        guest.stopHeadLook();
    }

    // J26 inspect people
    [Fact]
    public void GuestWindowRenamesAndThePickUpToolMovesTheGuest()
    {
        var guest = GuestInPark();
        GameSession.ClickOn(guest);
        var window = GameSession.InfoWindow<GuestInfoWindow>(guest);
        GameSession.Press(window.GetComponentInParent<UIWindowFrame>().GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name.EndsWith("(Clone)"))); // the title bar's rename button
        var rename = Object.FindObjectsOfType<PersonRenameWindow>().Last();
        foreach (var (field, name) in new[] { ("firstNameInput", "Zed"), ("nicknameInput", "Zippy"), ("lastNameInput", "Zulu") })
            GameSession.Type(rename.transform.Find(field).GetComponent<UnityEngine.UI.InputField>(), name);
        GameSession.Press(rename.transform.Find("confirm").GetComponent<UnityEngine.UI.Button>());
        // getName leaves out the nickname. The UI name puts it in quotes between the first and
        // last names.
        Assert.Equal("Zed Zulu", guest.getName());
        Assert.Equal("Zed \"Zippy\" Zulu", guest.getNameForUI());
        int floats = Object.FindObjectsOfType<EmotiFloat>().Length;
        guest.think(new Thought("Zed is here!", Thought.Emotion.HAPPY)); // a thought floats up over the guest as its emotion's icon
        Assert.Equal(floats + 1, Object.FindObjectsOfType<EmotiFloat>().Length);
        Assert.All(Object.FindObjectsOfType<EmotiFloat>(), f => Assert.NotNull(f.icon.sprite));
        var inventory = GameSession.OpenTab<PersonInventoryTab>(window).GetComponentsInChildren<UIItemEntry>(); // his inventory tab lists what he holds (his park ticket), each with its picture
        // One frame per entry gives each picture time to replace the loading texture before the
        // check.
        GameSession.Frames(inventory.Length);
        // The tab lists the items in the same order as the inventory.
        Assert.Equal(guest.getFromInventory<Item>(), inventory.Select(e => e.item));
        Assert.All(inventory, e => Assert.NotSame(ScriptableSingleton<UIAssetManager>.Instance.loadingTexture, e.GetComponentInChildren<UnityEngine.UI.RawImage>().texture));
        window.windowFrame.close();

        PathAt(12, 16);
        DropAt(guest, 12, 16);
        Assert.IsType<TerrainTraversalBehaviour>(guest.currentBehaviour);
        // Flooring the position gives the tile the guest was dropped on, (12, 16).
        Assert.Equal(12, Mathf.FloorToInt(guest.transform.position.x));
        Assert.Equal(16, Mathf.FloorToInt(guest.transform.position.z));
        Assert.IsNotType<PickedUpBehaviour>(guest.currentBehaviour);
    }

    // J27 hire and manage staff
    [Fact]
    public void StaffTabHiresAJanitorWhoIsPaidAndCanBeFired()
    {
        var park = Park;
        int staff = park.getEmployees().Count;
        PathAt(12, 16);
        // The hired janitor is placed by a click on the centre of tile (12, 16).
        var janitor = GameSession.Hire<JanitorManagementTab, Janitor>(() => GameSession.Click(12.5f, 16.5f));
        Assert.Equal(staff + 1, park.getEmployees().Count);
        Assert.NotNull(janitor.costume);
        // Wages are booked as negative sums, so a paid wage makes the total drop below paid.
        System.Func<float> wages = () => park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(MonthlyTransactions.Transaction.WAGES));
        float paid = wages();
        GameSession.Frames(5000, () => wages() < paid);
        Assert.True(wages() < paid);

        GameSession.ClickOn(janitor);
        var info = GameSession.InfoWindow<EmployeeInfoWindow>(janitor).GetComponentInChildren<EmployeeInfoTab>();
        // J04: the zone chosen in the zone dropdown of his window confines him
        var zone = park.getZones().First();
        var zones = info.GetComponentInChildren<ZoneSelectionDropdown>().GetComponent<UnityEngine.UI.Dropdown>();
        // The zone is chosen by its name among the dropdown's options.
        zones.value = zones.options.FindIndex(o => o.text == zone.Name);
        Assert.Same(zone, janitor.assignedToZone);
        var camera = GameController.Instance.cameraController;
        GameSession.Press(info.transform.Find("follow").GetComponent<UnityEngine.UI.Button>()); // J43 the camera follows him
        Assert.Same(janitor.gameObject, camera.lockedOnto);
        info.GetComponentInParent<UIWindowFrame>().close();
        var list = GameSession.OpenFromMenu<StaffManagementWindow>(); // his entry in the staff window: a click opens his window, its camera button, its fire button
        var employees = GameSession.OpenTab<StaffManagementTab>(list); // the employee list
        System.Func<Employee[]> listed = () => employees.GetComponentsInChildren<EmployeeEntry>().Select(e => e.getObject()).ToArray();
        // The list shows every employee in the park's own order.
        Assert.Equal(park.getEmployees(), listed());
        var entry = GameSession.OpenTab<JanitorManagementTab>(list).GetComponentsInChildren<EmployeeEntry>().Single(e => e.getObject() == janitor);
        GameSession.Press(entry.transform.Find("onClicked").GetComponent<UnityEngine.UI.Button>());
        Assert.NotNull(GameSession.InfoWindow<EmployeeInfoWindow>(janitor));
        GameSession.Press(entry.transform.Find("onFocusCameraClicked").GetComponent<UnityEngine.UI.Button>());
        Assert.Same(janitor.gameObject, camera.lockedOnto);
        GameSession.Press(entry.transform.Find("fire").GetComponent<UnityEngine.UI.Button>());
        // Firing waits on a confirm dialog.
        GameSession.Confirm();
        // Reopening the tab rebuilds the list after the firing.
        GameSession.OpenTab<StaffManagementTab>(list);
        Assert.Equal(park.getEmployees(), listed());
        list.windowFrame.close();
        // The fired janitor is removed by the next frame.
        GameSession.Frames(1);
        Assert.DoesNotContain(janitor, park.getEmployees());
    }

    // J29 litter and trash
    [Fact]
    public void SickGuestVomitsOnThePath()
    {
        for (int z = 14; z <= 17; z++) PathAt(12, z);
        var guest = GuestInPark();
        // Vomit already in the park is excluded, so only his counts.
        var old = Object.FindObjectsOfType<Vomit>();
        DropAt(guest, 12, 16);
        guest.Nausea = 1f;
        // setPukeCountdown starts the random countdown to his vomiting.
        guest.setPukeCountdown();
        Vomit vomit = null;
        // the test keeps him sick (a visit to the toilets eases nausea), till his countdown, drawn at random, runs out as he roams
        GameSession.Frames(6000, () => { guest.Nausea = 1f; return (vomit = Object.FindObjectsOfType<Vomit>().Except(old).FirstOrDefault()) != null; });
        Assert.NotNull(vomit);
        Assert.Contains(guest.thoughts, t => t.text == "I feel sick...");
        // The vomit must lie on a path block.
        Assert.IsType<Path>(Park.blockData.getBlock(vomit.transform.position));
    }
}
